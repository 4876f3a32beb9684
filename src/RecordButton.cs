/*
 * A toggle for recording: each pointer press flips isActive and invokes onActivate or
 * onDeactivate. Every frame, the Image found in Start and recText are painted with the matching
 * colour.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class RecordButton : MonoBehaviour, IPointerDownHandler
{

    public bool isActive;

    [Serializable]
    public class MyBoolEvent : UnityEvent<bool>
    {
    }

    public Color activeColor;
    public Color inactiveColor;

    public UnityEvent onActivate;
    public UnityEvent onDeactivate;

    private Image bg;

    public Text recText;

    public void OnPointerDown(PointerEventData eventData)
    {
        // The flag flips before the event fires, so listeners already see the new state in
        // isActive.
        isActive = !isActive;

        if (isActive)
        {
            onActivate.Invoke();
        }
        else
        {
            onDeactivate.Invoke();
        }
    }

    // Use this for initialization
    void Start ()
    {
        // GetComponentInChildren checks this GameObject itself before its children, so bg may be
        // the button's own Image.
        bg = gameObject.GetComponentInChildren<Image>();

    }
	
	// Update is called once per frame
	void Update () {
        bg.color = isActive ? activeColor : inactiveColor;
        recText.color = isActive ? activeColor : inactiveColor;
    }
}
