/*
 * Abstract pad that holds a Sample and a channel id; its STATE_LOADING is 2, the code that
 * LoopPad's own state constants skip.
 */
using launchpadunity.Assets.Scripts.Model;

namespace launchpadunity.Assets.Scripts.Model.Pad {
    public abstract class SoundPad : BasePad
    {
        public const int STATE_LOADING = 2;
        protected SoundPad() : base()
        {
        }
    

        public Sample Sample
        {
            get; set;
        }

        public int ChannelId {
            get; set;
        }


    }
}
