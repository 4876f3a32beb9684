/*
 * An effect pad carrying five float settings, Dry, Depth, Mix, Wet and Rate, with no logic of its
 * own.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class FlangerPad : FxPad
    {
        public FlangerPad() : base()
        { }
        public float Dry
        {
            get; set;
        }
        public float Depth
        {
            get; set;
        }
        public float Mix
        {
            get; set;
        }
        public float Wet
        {
            get; set;
        }
        public float Rate
        {
            get; set;
        }
    }
}
