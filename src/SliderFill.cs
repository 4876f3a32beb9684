/*
 * Eases a Slider toward each newly set value: ValueChange stores the slider's new value as the
 * target and puts back the value from the last frame, then Update moves a fraction speed of the
 * way there each frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderFill : MonoBehaviour
{
    private Slider slider;
    private float targetValue;
    private float oldValue;
    
    public float speed = 0.05f;

    private void Awake()
    {
        slider = GetComponent<Slider>();
    }

    public void ValueChange()
    {
        targetValue = slider.value;
        slider.Set(oldValue, false);
    }

    private void Update()
    {
        oldValue = slider.value;
        slider.Set(Mathf.Lerp(slider.value, targetValue, speed), false);
    }
}
