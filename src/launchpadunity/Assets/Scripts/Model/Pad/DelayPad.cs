/*
 * An effect pad holding Time, Feedback and Mix as floats, on top of FxPad's i and j.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class DelayPad : FxPad
    {
        public DelayPad() : base()
        { }
        public float Time
        {
            get; set;
        }
        public float Feedback
        {
            get; set;
        }
        public float Mix
        {
            get; set;
        }
    }
}
