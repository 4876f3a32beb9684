using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace launchpadunity.Assets.Scripts.View.Fx
{
    /// <summary>
    /// Holds a tremolo effect only while the pad is pressed, keyed by the id returned on press.
    /// </summary>
    public class TremoloPadView : FxPadView
    {
        private TremoloPad tremoloPad;
        private int id;

        public TremoloPadView() {
        }

        public override void AttachPad( BasePad attachedPad )
        {
            base.AttachPad( attachedPad );
            tremoloPad = ( TremoloPad ) attachedPad;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            base.OnPointerDown( eventData );
            // The id is overwritten on each press, so only the latest tremolo is stopped on
            // release.
            id = context.soundEngine.StartTremolo( tremoloPad.Frequency );
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            base.OnPointerUp( eventData );
            context.soundEngine.StopTremolo( id );
        }
    }
}
