/*
 * Flanger effect pad. Pressing starts a flanger in the sound engine from the pad's settings, and
 * releasing stops it using the id returned on press. The base calls keep the pressed highlight in
 * step.
 */
using System;
using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace launchpadunity.Assets.Scripts.View.Fx
{
    public class FlangerPadView : FxPadView
    {
        private FlangerPad flangerPad;
        private int id;

        public FlangerPadView() {
        }

        public override void AttachPad( BasePad attachedPad )
        {
            base.AttachPad( attachedPad );
            flangerPad = ( FlangerPad ) attachedPad;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            base.OnPointerDown( eventData );
            try
            {
                // The mix, depth and rate overload is tried first.
                id = context.soundEngine.StartFlanger( flangerPad.Mix, flangerPad.Depth, flangerPad.Rate );
            }
            catch( NotImplementedException )
            {
                // If the engine throws NotImplementedException for that overload, this falls back
                // to the dry and wet overload with the same depth and rate.
                id = context.soundEngine.StartFlanger( flangerPad.Dry, flangerPad.Wet, flangerPad.Depth, flangerPad.Rate );
            }
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            base.OnPointerUp( eventData );
            context.soundEngine.StopFlanger( id );
        }
    }
}
