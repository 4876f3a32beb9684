/*
 * An effect pad holding a float Pitch and a Sweep flag, in the same shape as FilterPad.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class PitchPad : FxPad
    {


        public PitchPad() : base()
        { }

        public float Pitch
        {
            get; set;
        }
        public bool Sweep
        {
            get; set;
        }
    }
}
