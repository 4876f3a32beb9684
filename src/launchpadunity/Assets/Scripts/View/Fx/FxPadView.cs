/*
 * Base view for effect pads. It is lit while the pointer is held: OnPointerDown sets isActive,
 * OnPointerUp clears it, and Update paints the image and label from that flag.
 * SaveLinkedComponents caches the label and image, writes the pad's text, and hides the slider. It
 * must run before the first Update, because Update uses those cached references.
 */
using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace launchpadunity.Assets.Scripts.View.Fx
{
    public class FxPadView : PadView
    {
        protected bool isActive;
        public FxPad pad;

        private Text text;
        private Image image;
        /// <summary>
        /// Guards SaveLinkedComponents so repeated calls do no work after the first one.
        /// </summary>
        private bool once;

        public FxPadView() {
        }

        public override void AttachPad( BasePad attachedPad )
        {
            base.AttachPad( attachedPad );
            pad = ( FxPad ) attachedPad;
        }

        private void OnEnable()
        {
            try
            {
                // text is null until SaveLinkedComponents runs. The first enable throws here, and
                // the exception is swallowed.
                text.gameObject.SetActive( true );
            }
            catch( System.Exception )
            {
            }
        }

        private void OnDisable()
        {
            try
            {
                text.gameObject.SetActive( false );
            }
            catch( System.Exception )
            {
            }
        }

        public void SaveLinkedComponents()
        {
            if ( once ) return;
            once = true;

            text = GetComponentInChildren<Text>();
            text.text = pad.Text;

            image = GetComponent<Image>();
            // Effect pads show no progress, so both slider images are made fully transparent.
            sliderBack.GetComponent<Image>().color = new Color( 0, 0, 0, 0 );
            sliderFill.GetComponent<Image>().color = new Color( 0, 0, 0, 0 );
            // The label ignores raycasts, so presses over it reach the pad behind it.
            text.raycastTarget = false;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            isActive = true;
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            isActive = false;
        }

        private void Update()
        {
            if ( isActive )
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
    }
}
