/*
 * Each pointer press flips isActive and fires onActivate or onDeactivate to match the new value.
 * Update recolours the first Text found on this object or its children every frame from that flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MyToggleButton : MonoBehaviour, IPointerDownHandler
{
    public class MyBoolEvent : UnityEvent<bool> { }
    public bool isActive = false;
    public Color activeColor;
    public Color inactiveColor;
    public UnityEvent onActivate;
    public UnityEvent onDeactivate;

    private Text bg;

    public void OnPointerDown(PointerEventData eventData)

    {

        isActive = !isActive;
        if ( isActive )
        {
            onActivate.Invoke();
        }
        else
        {
            onDeactivate.Invoke();
        }
    }

    public void Deactivate()
    {
        // Fires onDeactivate even when the flag was already false.
        isActive = false;
        onDeactivate.Invoke();
    }

    void Start()
    {
        bg = gameObject.GetComponentInChildren<Text>();
    }

    void Update()
    {
        bg.color = isActive ? activeColor : inactiveColor;
    }
}
