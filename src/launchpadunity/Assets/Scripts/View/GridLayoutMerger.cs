using UnityEngine;
using UnityEngine.UI;

namespace launchpadunity.Assets.Scripts.View
{
    /// <summary>
    /// Sizes grid cells so that xCount by yCount cells fill this RectTransform.
    /// </summary>
    public class GridLayoutMerger : MonoBehaviour
    {

        GridLayoutGroup gridLayoutGroup;
        public int xCount = 3;
        public int yCount = 3;
        public float spacing = 10;

        // Use this for initialization
        void Start()
        {
            Merge();
        }

        public void Merge()
        {
            gridLayoutGroup = GetComponent<GridLayoutGroup>();
            gridLayoutGroup.cellSize = new Vector2( 100, 100 );
            RectTransform rt = GetComponent<RectTransform>();
            // Each cell gets its share of the rect minus spacing. For example, a 330-wide rect
            // with xCount 3 and spacing 10 gives 100-wide cells. A count of zero divides by zero.
            gridLayoutGroup.cellSize = new Vector2( rt.rect.size.x / xCount - spacing, rt.rect.size.y / yCount - spacing );
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
