/*
 * Filter effect pad. Pressing starts a filter in the sound engine with the pad's low-pass
 * frequency and sweep, and releasing stops it. The id returned on press is kept so the release
 * stops that same filter.
 */
using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace launchpadunity.Assets.Scripts.View.Fx
{
    public class FilterPadView : FxPadView
    {
        private FilterPad filterPad;
        private int id;

        public FilterPadView() {
        }

        public override void AttachPad( BasePad attachedPad )
        {
            base.AttachPad( attachedPad );
            // PadView.AddComponent adds this view only for a FilterPad, so the cast matches there.
            filterPad = ( FilterPad ) attachedPad;
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            base.OnPointerDown( eventData );
            id = context.soundEngine.StartFilter( filterPad.LpfFreq, filterPad.Sweep );
        }

        public override void OnPointerUp( PointerEventData eventData )
        {
            base.OnPointerUp( eventData );
            context.soundEngine.StopFilter( id );
        }
    }
}
