/*
 * Distortion effect pad. Pressing starts distortion in the shared sound engine with the pad's
 * gain, and releasing stops it. The engine id from the press is stored so the release targets the
 * same instance.
 */
using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace launchpadunity.Assets.Scripts.View.Fx
{
    public class DistortionPadView : FxPadView
    {
        private DistortionPad distortionPad;
        private int id;

        public DistortionPadView() {
        }

        public override void AttachPad( BasePad attachedPad )
        {
            base.AttachPad( attachedPad );
            // PadView.AddComponent adds this view only for a DistortionPad, so the cast matches
            // there.
            distortionPad = ( DistortionPad ) attachedPad;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            base.OnPointerDown( eventData );
            id = context.soundEngine.StartDistortion( distortionPad.Gain );
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            base.OnPointerUp( eventData );
            context.soundEngine.StopDistortion( id );
        }
    }
}
