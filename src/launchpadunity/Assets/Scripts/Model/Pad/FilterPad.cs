/*
 * An effect pad holding a float LpfFreq value and a Sweep flag.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class FilterPad : FxPad
    {
        public FilterPad() : base()
        { }

        public float LpfFreq
        {
            get; set;
        }
        public bool Sweep
        {
            get; set;
        }
    }
}
