/*
 * Pairs an element with its position in the editor's component list, plus whether it was collected
 * as part of a selected group.
 */
using BreakFast;

public class ElementIndex
{
    public Element ElementRef;
    public int Index;
    public bool IsBelongToGroup
    {
        get
        {
            return _isBelongToGroup;
        }
        private set
        {
            _isBelongToGroup = value;
        }
    }
    private bool _isBelongToGroup;
    public ElementIndex(Element element = null, int index = 0)
    {
        ElementRef = element;
        Index = index;
    }
    public ElementIndex(Element element = null, int index = 0, bool isBelongToGroup = false)
    {
        ElementRef = element;
        Index = index;
        IsBelongToGroup = isBelongToGroup;
    }
    public bool IsNullOrZero
    {
        get
        {
            if (ElementRef == null) return true;
            // Index 0 also counts, so an entry for the first component reports true.
            if (Index < 1) return true;
            return false;
        }
    }
}
