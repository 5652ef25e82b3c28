/*
 * A context menu's label and its ordered item list. A null list becomes an empty one, so the
 * AddItem overloads can append without a null check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BreakFast
{
    /// <summary>
    /// A context menu: its label and its items.
    /// </summary>
    public class BfContextMenu
    {
        public BfContextMenu(string label, List<BfContextMenuItem> items)
        {
            Label = label;
            Items = items ?? new List<BfContextMenuItem>();
        }

        public string Label { get; private set; }

        public List<BfContextMenuItem> Items { get; private set; }

        public BfContextMenuItem AddItem(string label, string shortCutLabel, Action onClick, bool isEnable = true, Sprite iconSprite = null)
        {
            // The arguments are wrapped as a plain command item, with no separator and no child
            // menu.
            return AddItem(new BfContextMenuItem(label, shortCutLabel, onClick, false, null, isEnable, iconSprite));
        }

        public BfContextMenuItem AddItem(BfContextMenuItem item)
        {
            Items.Add(item);
            return item;
        }

        public BfContextMenuItem AddSeparator()
        {
            return AddItem(BfContextMenuItem.CreateSeparator());
        }
    }
}
