/*
 * Builds a nested context-menu tree by keeping a stack of open menus, with a root menu with an
 * empty title at the bottom. Push adds a submenu item to the menu on top and makes that submenu
 * current; AddItem and AddSeparator always write into the current menu; Pop returns to the parent.
 * Scoped wraps Push so a using block pops on dispose, which keeps Push and Pop balanced. Build is
 * meant to run once every Push has been popped, and turns each top-level item into its own titled
 * menu.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using UnityEngine;
namespace BreakFast
{

    public class BfContextMenuBuilder
    {
        private Stack<BfContextMenu> menuStack;

        /// <summary>
        /// The root menu is pushed here and is never popped by Push calls, so Peek always has a
        /// menu to return while pushes and pops stay balanced.
        /// </summary>
        public BfContextMenuBuilder()
        {
            menuStack = new Stack<BfContextMenu>();
            menuStack.Push(new BfContextMenu(
                "",
                new List<BfContextMenuItem>()));
        }

        /// <summary>
        /// The new item gets an empty shortcut, a no-op click action and a fresh empty child menu,
        /// so it acts only as a submenu opener. Later AddItem calls go into that child until Pop is
        /// called.
        /// </summary>
        public BfContextMenuItem Push(string label, bool enabled = true)
        {
            BfContextMenu parentMenu = menuStack.Peek();
            BfContextMenu childMenu = new BfContextMenu("", new List<BfContextMenuItem>());

            BfContextMenuItem item = new BfContextMenuItem(
                label,
                "",
                () => { },
                false,
                childMenu,
                enabled);

            parentMenu.AddItem(item);
            menuStack.Push(childMenu);

            return item;
        }

        public Scoped ScopedPush(string label, bool enabled = true)
        {
            var item = Push(label, enabled);
            return new Scoped(this, item.ChildMenu, item);
        }

        /// <summary>
        /// Must be paired with an earlier Push; an extra Pop would remove the root, and later Peek
        /// calls would then throw on the empty stack.
        /// </summary>
        public void Pop()
        {
            menuStack.Pop();
        }

        public BfContextMenuItem AddItem(string caption, string shortcut, Action onClick, bool interactable = true, Sprite iconSprite = null)
        {
            return menuStack.Peek().AddItem(caption, shortcut, onClick, interactable, iconSprite);
        }

        public BfContextMenuItem AddItem(BfContextMenuItem item)
        {
            return menuStack.Peek().AddItem(item);
        }

        public BfContextMenuItem AddSeparator()
        {
            return menuStack.Peek().AddSeparator();
        }

        /// <summary>
        /// Reads the menu on top of the stack, which is the root only if every Push was popped.
        /// Each root item becomes one menu titled with the item's label and holding a list copy of
        /// its child's items; for example, Push("File") and Push("Edit") with their pops give two
        /// menus, "File" and "Edit".
        /// </summary>
        public ReadOnlyCollection<BfContextMenu> Build()
        {
            BfContextMenu rootMenu = menuStack.Peek();

            return new ReadOnlyCollection<BfContextMenu>(
                rootMenu.Items
                .Select(item => new BfContextMenu(item.Label, item.ChildMenu.Items.ToList()))
                .ToList());
        }

        /// <summary>
        /// Calls Pop once on Dispose, so `using (builder.ScopedPush("View")) { ... }` adds items
        /// under "View" and then returns to the parent, even if the block throws.
        /// </summary>
        public class Scoped : IDisposable
        {
            public Scoped(BfContextMenuBuilder builder, BfContextMenu menu, BfContextMenuItem item)
            {
                this.builder = builder;
                this.menu = menu;
                this.item = item;
            }

            public void Dispose()
            {
                builder.Pop();
            }

            BfContextMenuBuilder builder;
            BfContextMenu menu;
            BfContextMenuItem item;
        }
    }
}
