/*
 * An effect pad whose only own setting is a float Frequency.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class TremoloPad : FxPad
    {
        public TremoloPad() : base()
        { }

        public float Frequency
        {
            get; set;
        }
    }
}
