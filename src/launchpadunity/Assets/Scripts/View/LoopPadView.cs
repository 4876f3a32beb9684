/*
 * Loop pad view. A press reads the loop's current state from the sound engine: it stops the loop
 * if playing or waiting to play, and starts it if stopped. Presses in any other state are ignored.
 * Update polls the engine every frame and paints the background, label and progress slider from
 * the state it gets. It swaps the sprite only when that state differs from the previous frame's.
 * Start casts the attached pad and caches child components, so AddComponent must attach the pad
 * before Start runs.
 */
using launchpadunity.Assets.Scripts.Model.Pad;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace launchpadunity.Assets.Scripts.View
{
    public class LoopPadView : PadView
    {
        private Text text;
        private Image image;
        private Slider slider;
        private Image sliderBackImage;
        private Image sliderFillImage;
        private LoopPad pad;
        public Sprite activeSprite;
        public Sprite waitingSprite;
        private Color waitingColor;
        /// <summary>
        /// Holds the state read at the most recent press. It stays at loading until the first
        /// press.
        /// </summary>
        private int state = SoundPad.STATE_LOADING;
        /// <summary>
        /// Previous frame's state. Sprites are reassigned only when the current state differs from
        /// it.
        /// </summary>
        private int lastState = -1;

        private void Start()
        {
            // AddComponent attaches the pad right after adding this component, and Start runs
            // later, so attachedPad is set here.
            pad = ( LoopPad ) attachedPad;
            text = GetComponentInChildren<Text>();
            text.text = pad.Text;
            image = GetComponent<Image>();
            slider = GetComponentInChildren<Slider>();
            sliderBackImage = sliderBack.GetComponent<Image>();
            // The fill image is found under the child Slider here, not through the sliderFill
            // field.
            sliderFillImage = slider.transform.Find( "Fill" ).GetComponent<Image>();
            text.raycastTarget = false;
            // Same colour as activeColor at half alpha. For example, (0.2, 0.4, 1, 1) becomes
            // (0.2, 0.4, 1, 0.5).
            waitingColor = new Color( activeColor.r, activeColor.g, activeColor.b, 0.5f );
        }

        private void OnEnable()
        {
            // OnEnable fires when the component is added, before Start fills text and slider. That
            // first call throws, and the exception is ignored.
            try
            {
                text.gameObject.SetActive( true );
                slider.gameObject.SetActive( true );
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
                slider.gameObject.SetActive( false );
            }
            catch( Exception )
            {
            }
        }


        public override void OnPointerDown( PointerEventData eventData )
        {
            // The state is read fresh from the engine at press time, so the press acts on the
            // engine's current state rather than the last painted one.
            state = context.soundEngine.GetState( pad );

            switch( state )
            {
                case LoopPad.STATE_PLAYING:
                    context.soundEngine.StopLoop( pad );
                    break;

                // A loop queued to start is cancelled the same way as a playing one.
                case LoopPad.STATE_WAITING_TO_PLAY:
                    context.soundEngine.StopLoop( pad );
                    break;

                case LoopPad.STATE_STOPPED:
                    context.soundEngine.PlayLoop( pad );
                    break;

            }
        }

        public void Update()
        {
            // State is polled every frame because the engine can change it without any press on
            // this pad.
            int stateAct = context.soundEngine.GetState( attachedPad );

            switch( stateAct )
            {
                case LoopPad.STATE_PLAYING:
                    image.color = activeColor;
                    // Progress comes straight from the engine's reported position for this pad.
                    slider.value = context.soundEngine.GetPosition( attachedPad );
                    sliderBackImage.color = sliderBackColor;
                    sliderFillImage.color = sliderFillColor;
                    text.color = textActiveColor;
                    // Setting the sprite only on a change avoids reassigning it every frame.
                    if ( stateAct != lastState )
                    {
                        image.sprite = activeSprite;
                    }
                    break;

                case LoopPad.STATE_WAITING_TO_PLAY:
                    image.color = activeColor;
                    // Waiting keeps the active background but uses the inactive text colour. The
                    // slider value and colours are left as they were.
                    text.color = textInactiveColor;
                    if ( stateAct != lastState )
                    {
                        image.sprite = waitingSprite;
                    }
                    break;

                case LoopPad.STATE_STOPPED:
                    image.color = inactiveColor;
                    slider.value = 0;
                    sliderBackImage.color = sliderInactiveColor;
                    text.color = textInactiveColor;
                    if ( stateAct != lastState )
                    {
                        // Stopped loops return to the active sprite, with the inactive colour tint
                        // applied.
                        image.sprite = activeSprite;
                    }
                    break;

                // Any other state, such as loading, greys the pad and empties the slider. The
                // label uses inactiveColor rather than textInactiveColor, and the sprite is left
                // unchanged.
                default:
                    image.color = inactiveColor;
                    slider.value = 0;
                    sliderBackImage.color = sliderInactiveColor;
                    text.color = inactiveColor;
                    break;

            }
            // Recorded for every state, including the default case, so the next frame compares
            // against this frame.
            lastState = stateAct;
        }

        /// <summary>
        /// Release does nothing, because loops toggle on press alone.
        /// </summary>
        public override void OnPointerUp( PointerEventData eventData )
        {
        }
    }
}
