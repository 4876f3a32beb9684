/*
 * Delay effect pad. Pressing starts a delay in the shared sound engine using the pad's time,
 * feedback and mix, and releasing stops it. The id returned on press is kept so the release stops
 * that same effect instance.
 */
using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace launchpadunity.Assets.Scripts.View.Fx
{
    public class DelayPadView : FxPadView
    {
        private DelayPad delayPad;
        private int id;

        public DelayPadView() {
        }

        public override void AttachPad( BasePad attachedPad )
        {
            base.AttachPad( attachedPad );
            // PadView.AddComponent adds this view only for a DelayPad, so the cast matches there.
            delayPad = ( DelayPad ) attachedPad;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            base.OnPointerDown( eventData );
            id = context.soundEngine.StartDelay( delayPad.Time, delayPad.Feedback, delayPad.Mix );
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            base.OnPointerUp( eventData );
            context.soundEngine.StopDelay( id );
        }
    }
}
