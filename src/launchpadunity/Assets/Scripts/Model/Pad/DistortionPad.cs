/*
 * An effect pad whose only own setting is a float Gain.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class DistortionPad : FxPad
    {
        public DistortionPad() : base()
        { }

        public float Gain
        {
            get; set;
        }
    }
}
