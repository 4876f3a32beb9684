/*
 * An effect pad whose only own setting is a float Time.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class StutterPad : FxPad
    {
        public StutterPad() : base()
        { }

        public float Time
        {
            get; set;
        }
    }
}
