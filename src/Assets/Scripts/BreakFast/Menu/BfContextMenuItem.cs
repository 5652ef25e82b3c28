using System;
using UnityEngine;

namespace BreakFast
{
    /// <summary>
    /// An item of a context menu: a command, a separator, or the opener of a child menu.
    /// </summary>
    public class BfContextMenuItem
    {
        private Action onClick;

        public BfContextMenuItem(string label, string shortCutLabel, Action onClick, bool isSeparator = false, BfContextMenu childMenu = null, bool isEnabled = true, Sprite iconSprite = null)
        {
            Label = label;
            ShortCutLabel = shortCutLabel;
            this.onClick = onClick;
            IsSeparator = isSeparator;
            ChildMenu = childMenu;
            IsEnable = isEnabled;

            IconSprite = (childMenu != null) ? null : iconSprite;

            // an item that opens a child menu shows an arrow and does nothing itself
            if (childMenu != null)
            {
                ShortCutLabel = "<size=10>▶";
                this.onClick = () => { };
            }
        }

        public static BfContextMenuItem CreateSeparator()
        {
            return new BfContextMenuItem("", "", null, true);
        }

        public string Label { get; private set; }

        public string ShortCutLabel { get; private set; }

        public Sprite IconSprite { get; private set; }

        public bool IsEnable { get; private set; }

        public bool IsSeparator { get; private set; }

        public BfContextMenu ChildMenu { get; private set; }

        public void OnClick()
        {
            if (onClick != null && IsEnable)
            {
                try
                {
                    onClick.Invoke();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
