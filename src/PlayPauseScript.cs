/*
 * Sprite toggle: each press flips isActive, swaps the child Image to activeImg or inactiveImg, and
 * fires the matching event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PlayPauseScript : MonoBehaviour, IPointerDownHandler
{
    public class MyBoolEvent : UnityEvent<bool>
    {
    }

    public bool isActive = false;
    public Sprite activeImg;
    public Sprite inactiveImg;
    public UnityEvent onActivate;
    public UnityEvent onDeactivate;
    private Image image;

    void Start()
    {
        image = gameObject.GetComponentInChildren<Image>();
    }

    void Update()
    {
    }

    /// <summary>
    /// Changes only the sprite and fires no event. isActive keeps its value, so the next press
    /// still flips from the old state.
    /// </summary>
    public void SetInactive()
    {
        image.sprite = inactiveImg;
    }

    public void OnPointerDown( PointerEventData eventData )
    {
        isActive = !isActive;

        if ( isActive )
        {
            image.sprite = activeImg;
            onActivate.Invoke();
        }
        else
        {
            image.sprite = inactiveImg;
            onDeactivate.Invoke();
        }
    }
}
