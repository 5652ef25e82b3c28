using System;
using System.Collections.Generic;

/// <summary>
/// Builds the data of the menu bar (MenuBarElement) menu by menu.
/// </summary>
public class MenuBuilder {

    #region private
    /// <summary>
    /// The menus of the menu bar
    /// </summary>
    private List<IMenuElement> menus;

    /// <summary>
    /// The menus being built, the innermost on top
    /// </summary>
    private Stack<IMenuElement> menuStack;
    #endregion

    public MenuBuilder() {
        menus = new List<IMenuElement>();
        menuStack = new Stack<IMenuElement>();
    }

    #region public
    /// <summary>
    /// Opens a menu until the returned scope is disposed: a menu of the menu bar at the top level,
    /// a child menu (with the item that opens it) inside a menu.
    /// </summary>
    /// <param name="label">Menu label</param>
    /// <param name="element">The menu to use; a new empty menu when null</param>
    public Scoped ScopedPush(string label, IMenuElement element = null) {
        if (element == null) {
            element = new MenuElement(label, new List<IItemElement>());
        } else {
            element.Label = label;
        }

        IItemElement item = null;
        if (menuStack.Count == 0) {
            menus.Add(element);
        } else {
            item = new ItemElement(label, "", null, false, element);
            menuStack.Peek().Items.Add(item);
        }
        menuStack.Push(element);

        return new Scoped(this, element, item);
    }

    /// <summary>
    /// Closes the innermost menu
    /// </summary>
    public void Pop() {
        menuStack.Pop();
    }

    /// <summary>
    /// Adds an item to the innermost menu
    /// </summary>
    public IItemElement AddItem(string label, string shortCutLabel, Action onClick) {
        return add(new ItemElement(label, shortCutLabel, onClick, false));
    }

    /// <summary>
    /// Adds a separator to the innermost menu
    /// </summary>
    public IItemElement AddSeparator() {
        return add(new ItemElement("", "", null, true));
    }

    public MenuBarElement Build() {
        return new MenuBarElement(new List<IMenuElement>(menus));
    }
    #endregion

    #region private
    private IItemElement add(IItemElement item) {
        if (menuStack.Count == 0) {
            throw new InvalidOperationException("[MenuBuilder] An item needs a menu: call ScopedPush first.");
        }
        menuStack.Peek().Items.Add(item);
        return item;
    }
    #endregion

    #region DataClass
    /// <summary>
    /// The scope of an opened menu
    /// </summary>
    public class Scoped : IDisposable {
        private MenuBuilder builder;

        /// <summary>
        /// The menu
        /// </summary>
        public IMenuElement Element { get; private set; }

        /// <summary>
        /// The item of the parent menu that opens this menu (null for a menu of the menu bar)
        /// </summary>
        public IItemElement Item { get; private set; }

        public Scoped(MenuBuilder builder, IMenuElement element, IItemElement item) {
            this.builder = builder;
            Element = element;
            Item = item;
        }

        public void Dispose() {
            builder.Pop();
        }
    }
    #endregion
}
