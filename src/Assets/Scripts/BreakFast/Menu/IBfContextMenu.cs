using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.EventSystems;

namespace BreakFast
{
    /// <summary>
    /// A component that has a context menu. BfContextMenuManager asks the first one under the pointer
    /// on a right click and shows the first menu it builds (null: no menu).
    /// </summary>
    public interface IBfContextMenu
    {
        ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender, List<RaycastResult> raycastResults);
    }
}
