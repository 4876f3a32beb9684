using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace launchpadunity.Assets.Scripts.View.Fx
{
    /// <summary>
    /// Holds a stutter effect only while the pad is pressed, keyed by the id returned on press.
    /// </summary>
    public class StutterPadView : FxPadView
    {
        private StutterPad stutterPad;
        private int id;

        public StutterPadView() {
        }

        public override void AttachPad( BasePad attachedPad )
        {
            base.AttachPad( attachedPad );
            stutterPad = ( StutterPad ) attachedPad;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            base.OnPointerDown( eventData );
            // The id is overwritten on each press, so only the latest stutter is stopped on
            // release.
            id = context.soundEngine.StartStutter( stutterPad.Time );
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            base.OnPointerUp( eventData );
            context.soundEngine.StopStutter( id );
        }
    }
}
