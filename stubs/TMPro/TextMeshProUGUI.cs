// Stand-in for TMPro.TextMeshProUGUI: the uGUI text component (TMP_Text on a RectTransform), with its
// preferred sizes as a layout element.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual float minWidth => 0f;

        public virtual float flexibleWidth => -1f;

        public virtual float minHeight => 0f;

        public virtual float flexibleHeight => -1f;

        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }
}
