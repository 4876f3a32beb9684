/*
 * One-shot pad view. A press asks the sound engine to play the pad's sample and lights the pad
 * until release. Update paints the background and label from the engine's loading state and the
 * held flag. Start hides the slider by making its images transparent, caches the label and image,
 * and writes the pad's text.
 */
using System;
using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace launchpadunity.Assets.Scripts.View
{
    public class OneshotPadView : PadView
    {
        protected bool isActive;
        private OneshotPad pad;
        private Text text;
        private Image image;

        private void OnEnable()
        {
            try
            {
                // text is null before Start, and OnEnable runs first when the component is added,
                // so the exception is swallowed.
                text.gameObject.SetActive( true );
            }
            catch( Exception )
            {
            }
        }

        private void OnDisable()
        {
            try
            {
                text.gameObject.SetActive( false );
            }
            catch( Exception )
            {
            }
        }

        private void Start()
        {
            // AddComponent adds this view only for a OneshotPad and attaches it before Start runs.
            pad = ( OneshotPad ) attachedPad;

            sliderBack.GetComponent<Image>().color = new Color( 0, 0, 0, 0 );
            sliderFill.GetComponent<Image>().color = new Color( 0, 0, 0, 0 );

            text = GetComponentInChildren<Text>();
            text.text = pad.Text;

            image = GetComponent<Image>();
            // The label ignores raycasts, so presses over it reach the pad.
            text.raycastTarget = false;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            context.soundEngine.PlayOneshot( pad );
            // isActive tracks only whether the pointer is held, not whether the sample is still
            // sounding.
            isActive = true;
        }

        private void Update()
        {
            int state = context.soundEngine.GetState( attachedPad );

            // While the engine reports loading, the pad stays grey even when held, and the label
            // uses the background's inactiveColor.
            if ( state == SoundPad.STATE_LOADING )
            {
                image.color = inactiveColor;
                text.color = inactiveColor;
            }
            else if ( isActive )
            {
                image.color = activeColor;
                text.color = textActiveColor;
            }
            else
            {
                image.color = inactiveColor;
                text.color = textInactiveColor;
            }
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            // Releasing only clears the highlight. The engine is not told to stop the sample.
            isActive = false;
        }
    }
}
