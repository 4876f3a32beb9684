/*
 * Concrete base for effect pads; it adds the integer pair i and j to BasePad.
 */
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model.Pad
{
    public class FxPad : BasePad
    {
        public FxPad() : base()
        { }
        public int i { get; set; }
        public int j { get; set; }
 
    }
}
