/*
 * Abstract base for all pad views. It holds the controller context, the pad model and the colours
 * and slider objects that concrete views paint. The static AddComponent factory picks a view class
 * from the pad's runtime type and adds it to the given GameObject. It then sets the context,
 * attaches the pad through the virtual AttachPad chain, looks up the Slider's Background and Fill
 * children, and parses the pad's hex colour strings. Subclasses supply press and release handling.
 * OnEnable and OnDisable show and hide the slider objects.
 */
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.View.Fx;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace launchpadunity.Assets.Scripts.View
{
    public abstract class PadView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Supplies the sound engine and the loop sprites. AddComponent sets it.
        /// </summary>
        public ViewController context;
        public BasePad attachedPad;

        /// <summary>
        /// These defaults apply only until AddComponent overwrites every colour below from the
        /// pad's colour strings.
        /// </summary>
        public Color activeColor = Color.blue;
        public Color inactiveColor = Color.grey;

        public Color sliderBackColor;
        public Color sliderFillColor = new Color(1, 1, 1, 1);
        public Color sliderInactiveColor = new Color(0, 0, 0, 0);

        public Color textActiveColor = Color.magenta;
        public Color textInactiveColor = Color.green;
        public GameObject sliderBack;
        public GameObject sliderFill;

        private void OnEnable()
        {
            // When the component is added to an active object, OnEnable runs before AddComponent
            // assigns the slider objects. The resulting exception is swallowed.
            try
            {
                sliderBack.SetActive( true );
                sliderFill.SetActive( true );
            }
            catch( Exception )
            {
            }
        }

        private void OnDisable()
        {
            try
            {
                sliderBack.SetActive( false );
                sliderFill.SetActive( false );
            }
            catch( Exception )
            {
            }
        }

        public static void AddComponent( GameObject where, ViewController context, BasePad attachedPad )
        {
            PadView newScript;


            // Branches are checked in order and the first matching type wins, so a pad class
            // deriving from another listed class takes the earlier branch.
            if ( attachedPad is LoopPad )
            {
                // Loop views also need the controller's sprites for the playing and waiting looks.
                newScript = where.AddComponent<LoopPadView>();
                ( ( LoopPadView ) newScript ).activeSprite = context.LoopActiveSprite;
                ( ( LoopPadView ) newScript ).waitingSprite = context.LoopWaitingSprite;
            }
            else if ( attachedPad is OneshotPad )
            {
                newScript = where.AddComponent<OneshotPadView>();
            }
            else if ( attachedPad is DelayPad )
            {
                newScript = where.AddComponent<Fx.DelayPadView>();
            }
            else if ( attachedPad is FlangerPad )
            {
                newScript = where.AddComponent<FlangerPadView>();
            }
            else if ( attachedPad is StutterPad )
            {
                newScript = where.AddComponent<StutterPadView>();
            }
            else if ( attachedPad is FilterPad )
            {
                newScript = where.AddComponent<FilterPadView>();
            }
            else if ( attachedPad is PitchPad )
            {
                newScript = where.AddComponent<PitchPadView>();
            }
            else if ( attachedPad is TremoloPad )
            {
                newScript = where.AddComponent<TremoloPadView>();
            }
            else if ( attachedPad is DistortionPad )
            {
                newScript = where.AddComponent<DistortionPadView>();
            }
            else
            {
                // Unknown pad types add no component. The method logs an error and returns before
                // any field is set.
                Debug.LogError( "pad type not implemented" );
                newScript = null;
                return;
            }

            newScript.context = context;
            // AttachPad is virtual, so each view can also keep a typed copy of the pad; for
            // example, DelayPadView casts it to DelayPad.
            newScript.AttachPad( attachedPad );

            // Expects a child named Slider with Background and Fill children. Transform.Find
            // returns null for a missing name, and the chained call then throws.
            newScript.sliderBack =
                where.transform.Find( "Slider" ).Find( "Background" ).gameObject;
            newScript.sliderFill =
                where.transform.Find( "Slider" ).Find( "Fill" ).gameObject;
            // An empty or null colour string becomes transparent black through hexToColor.
            newScript.activeColor = hexToColor( attachedPad.ActiveColor );
            newScript.inactiveColor = hexToColor( attachedPad.InactiveColor );
            newScript.sliderFillColor = hexToColor( attachedPad.SliderFillColor );
            newScript.sliderBackColor = hexToColor( attachedPad.SliderBackColor );
            newScript.textActiveColor = hexToColor( attachedPad.TextActiveColor );
            newScript.textInactiveColor = hexToColor( attachedPad.TextInactiveColor );
        }


        public abstract void OnPointerDown( PointerEventData eventData );

        public abstract void OnPointerUp( PointerEventData eventData );

        public virtual void AttachPad( BasePad attachedPad )
        {
            this.attachedPad = attachedPad;
        }

        /// <param name="hex"> Color in hex with transparency, format ffffff (rgb) or ffffffaa (rgba)</param>
        public static Color hexToColor( string hex )
        {
            // Null or empty input gives fully transparent black.
            if ( String.IsNullOrEmpty( hex ) )
            {
                return new Color(0, 0, 0, 0);
            }

            // Alpha stays opaque unless an eight-character string supplies it.
            byte a = 0xff; // transparency
            // Example: "ff8000" gives r 255, g 128, b 0, a 255, and "ff800080" also sets a to 128.
            // Input under six characters makes Substring throw. A leading # or any non-hex digit
            // makes byte.Parse throw FormatException.
            byte r = byte.Parse( hex.Substring( 0, 2 ), NumberStyles.HexNumber );
            byte g = byte.Parse( hex.Substring( 2, 2 ), NumberStyles.HexNumber );
            byte b = byte.Parse( hex.Substring( 4, 2 ), NumberStyles.HexNumber );

            // Only a length of exactly eight reads alpha. Seven, nine or more characters use the
            // first six and keep alpha at 255.
            if ( hex.Length == 8 )
            {
                a = byte.Parse( hex.Substring( 6, 2 ), NumberStyles.HexNumber );
            }

            // Color32 converts implicitly to Color, dividing each byte by 255.
            return new Color32( r, g, b, a );
        }
    }
}
