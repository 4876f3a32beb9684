using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace launchpadunity.Assets.Scripts.View.Fx
{
    /// <summary>
    /// Holds a pitch effect only while the pad is pressed, keyed by the id returned on press.
    /// </summary>
    public class PitchPadView : FxPadView
    {
        private PitchPad pitchPad;
        private int id;

        public PitchPadView() {
        }

        public override void AttachPad( BasePad attachedPad )
        {
            base.AttachPad( attachedPad );
            pitchPad = ( PitchPad ) attachedPad;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            base.OnPointerDown( eventData );
            // The id is overwritten on each press, so only the latest pitch effect is stopped on
            // release.
            id = context.soundEngine.StartPitch( pitchPad.Pitch, pitchPad.Sweep );
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            base.OnPointerUp( eventData );
            context.soundEngine.StopPitch( id );
        }
    }
}
