/*
 * A serializable pair of dropdown item colours, set in the inspector and read-only from code. The
 * defaults are a white background and a black label.
 */
using UnityEngine;

namespace BreakFast
{
    /// <summary>
    /// ドロップダウンの項目の配色
    /// </summary>
    [System.Serializable]
    public class DropdownColorSet
    {
        [SerializeField] private Color backgroundColor = Color.white;
        [SerializeField] private Color labelColor = Color.black;

        public Color BackgroundColor => backgroundColor;
        public Color LabelColor => labelColor;
    }
}
