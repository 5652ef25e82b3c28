using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Manager class For MenuBarTest.
/// </summary>
public class MenuBarTestManager : MonoBehaviour {

    #region Public
    /// <summary>
    /// The number of clicks Which Finish Test.
    /// </summary>
    public static int MinCount;

    /// <summary>
    /// The data of the correct item.
    /// </summary>
    public static ClickElement TargetItem;
    #endregion

    #region Public-Method
    /// <summary>
    /// Destroy passed object
    /// </summary>
    /// <param name="_Object"></param>
    public static void DestroyObject(GameObject _Object) {
        // Static wrapper so static test code can call Object.Destroy.
        Destroy(_Object);
    }

    /// <summary>
    /// Gets random shortcut text.
    /// </summary>
    /// <returns></returns>
    public static string GetRandomShortCut() {
        // The null entry means roughly one pick in three has no shortcut text.
        string[] _ShortCuts =
        {
            "Ctrl + W",
            "Ctrl + Shift + W",
            null
        };
        // Random.Range with ints excludes the upper bound, so every index from 0 to Length - 1 can
        // be chosen.
        return _ShortCuts[Random.Range(0, _ShortCuts.Length)];
    }

    /// <summary>
    /// Gets random Menu name.
    /// </summary>
    /// <returns></returns>
    public static string GetRandomMenuName() {
        string[] _Menus =
            {
            "File",
            "Edit",
            "Tools",
            "About",
            "Layout",
            "Settings",
            "Widgets"
        };
        return _Menus[Random.Range(0, _Menus.Length)];
    }

    /// <summary>
    /// Gets random item name.
    /// </summary>
    /// <returns></returns>
    public static string GetRandomItemName() {
        string[] _Items =
        {
            "New...",
            "Open...",
            "Save",
            "Save as...",
            "Export HTML...",
            "Export HTML(Base64)...",
            "Export Notebook...",
            "About"
        };
        return _Items[Random.Range(0, _Items.Length)];
    }
    #endregion

    #region private-Method
    /// <summary>
    /// Gets Raycast results for EventSystem.Current.
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    public static List<RaycastResult> GetRaycastResults(PointerEventData eventData) {
        List<RaycastResult> Objects = new List<RaycastResult>();
        // Uses EventSystem.current, which must exist in the scene. A new list is returned on every
        // call.
        EventSystem.current.RaycastAll(eventData, Objects);
        return Objects;
    }
    #endregion

    #region DataClass
    /// <summary>
    /// Data has TargetItem's index.
    /// </summary>
    public struct ClickElement {
        /// <summary>
        /// Index of the menu on the bar and of the item within that menu.
        /// </summary>
        public int MenuIndex;
        public int ItemIndex;
        public ClickElement(int _MenuIndex, int _ItemIndex) {
            this.MenuIndex = _MenuIndex;
            this.ItemIndex = _ItemIndex;
        }
    }
    #endregion
}
