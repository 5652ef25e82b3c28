/*
 * Reports the min, preferred and flexible sizes that the object's other layout components give,
 * each rounded up to a whole number. Every getter disables this component inside a
 * ScopedSelfDisable scope, because LayoutUtility only reads enabled components and would otherwise
 * pick this one again. It then asks LayoutUtility for the value and applies Mathf.Ceil before the
 * scope re-enables it. Sizes are computed on read, so the two Calculate methods do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// 整数のみのLayout幅を返す
// (幅が 200.3px の場合、200.3pxを返すが、ときには200.2999pxを返す場合があるため)
public class IntegerLayoutElement : UIBehaviour, UnityEngine.UI.ILayoutElement
{
    /// <summary>
    /// LayoutUtility uses the highest-priority enabled element, so 10 lets these rounded values win
    /// over UI components left at a lower priority.
    /// </summary>
    private int _layoutPriority = 10;

    private RectTransform _rtf;

    public virtual void CalculateLayoutInputHorizontal() { }
    public virtual void CalculateLayoutInputVertical() { }

    private RectTransform rectTransform
    {
        get
        {
            if (_rtf == null)
            {
                // @no-gc-lint 初期化1回のみなので GC 許容
                _rtf = GetComponent<RectTransform>();
            }

            return _rtf;
        }
    }

    /// <summary>
    /// Disables the element when built and re-enables it on Dispose, so a using block restores it
    /// even if the query throws; Dispose always sets enabled to true, whatever it was before.
    /// </summary>
    private struct ScopedSelfDisable : System.IDisposable
    {
        private IntegerLayoutElement _element;

        public ScopedSelfDisable(IntegerLayoutElement e)
        {
            _element = e;
            _element.enabled = false;
        }

        public void Dispose()
        {
            _element.enabled = true;
        }
    }

    public virtual float minWidth
    {
        get
        {
            using (var scopeDisable = new ScopedSelfDisable(this))
            {
                float base_width = UnityEngine.UI.LayoutUtility.GetMinWidth(rectTransform);
                // Rounding up keeps the value whole: 200.3 and 200.2999 both become 201.
                return Mathf.Ceil(base_width);
            }
        }
    }
    public virtual float minHeight
    {
        get
        {
            using (var scopeDisable = new ScopedSelfDisable(this))
            {
                float base_height = UnityEngine.UI.LayoutUtility.GetMinHeight(rectTransform);
                return Mathf.Ceil(base_height);
            }
        }
    }
    public virtual float preferredWidth
    {
        get
        {
            using (var scopeDisable = new ScopedSelfDisable(this))
            {
                float base_width = UnityEngine.UI.LayoutUtility.GetPreferredWidth(rectTransform);
                return Mathf.Ceil(base_width);
            }
        }
    }
    public virtual float preferredHeight
    {
        get
        {
            using (var scopeDisable = new ScopedSelfDisable(this))
            {
                float base_height = UnityEngine.UI.LayoutUtility.GetPreferredHeight(rectTransform);
                return Mathf.Ceil(base_height);
            }
        }
    }
    public virtual float flexibleWidth
    {
        get
        {
            using (var scopeDisable = new ScopedSelfDisable(this))
            {
                float base_width = UnityEngine.UI.LayoutUtility.GetFlexibleWidth(rectTransform);
                // Flexible weights are rounded up too, so 0.5 becomes 1.
                return Mathf.Ceil(base_width);
            }
        }
    }
    public virtual float flexibleHeight
    {
        get
        {
            using (var scopeDisable = new ScopedSelfDisable(this))
            {
                float base_height = UnityEngine.UI.LayoutUtility.GetFlexibleHeight(rectTransform);
                return Mathf.Ceil(base_height);
            }
        }
    }

    public virtual int layoutPriority { get { return _layoutPriority; } }
}
