/*
 * A sound pad that adds nothing beyond SoundPad's Sample and ChannelId.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class OneshotPad : SoundPad
    {
        public OneshotPad() : base()
        { }

    }
}
