/*
 * A sound pad with a LoopGroupId and state codes 0, 1 and 3; SoundPad defines code 2.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class LoopPad : SoundPad
    {

        public const int STATE_PLAYING = 0;
        public const int STATE_STOPPED = 1;
        public const int STATE_WAITING_TO_PLAY = 3;
    
        public LoopPad() : base()
        { }
        public int LoopGroupId { get; set; }


    }
}
