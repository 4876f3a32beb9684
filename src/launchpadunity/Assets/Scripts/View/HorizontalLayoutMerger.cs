using UnityEngine;
using UnityEngine.UI;

namespace launchpadunity.Assets.Scripts.View
{
    /// <summary>
    /// Merge has no body, so this component has no effect on layout.
    /// </summary>
    public class HorizontalLayoutMerger : MonoBehaviour
    {
        HorizontalLayoutGroup horizontalLayoutGroup;
        public int count = 3;

        // Use this for initialization
        void Start()
        {
            Merge();
        }

        public void Merge()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
