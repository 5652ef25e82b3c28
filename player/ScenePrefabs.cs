// The prefabs the scene's components hold in their fields (item templates, menu parts, ...): small
// prefab files in player/Scene/, loaded once and given to every component of the type that holds them.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BreakFast.Player
{
    /// <summary>
    /// Prefabs are loaded from files beside the program and cached by name, and Register hands
    /// SceneFill a loader for each component type and field that holds one.
    /// </summary>
    public static class ScenePrefabs
    {
        /// <summary>
        /// The cache is keyed by prefab name. A cached prefab that now compares equal to null, as a
        /// destroyed Unity object does, is loaded again.
        /// </summary>
        static readonly Dictionary<string, GameObject> s_Loaded = new Dictionary<string, GameObject>();

        public static GameObject Load(string name)
        {
            // The path is built from the name: for example, Load("MenuBar") reads
            // Scene/MenuBar.prefab under the program's base directory.
            if (!s_Loaded.TryGetValue(name, out var prefab) || prefab == null)
                s_Loaded[name] = prefab = Prefab.Load(Path.Combine(AppContext.BaseDirectory, "Scene", name + ".prefab"));
            return prefab;
        }

        // The component of that type on the root of the named prefab.
        public static T Load<T>(string name) where T : Component => Load(name).GetComponent<T>();

        /// <summary>
        /// Each Preset pairs a component type and a field name with a lambda. The lambda loads only
        /// when it is invoked, and then comes from the cache.
        /// </summary>
        public static void Register()
        {
            SceneFill.Preset(typeof(MenuBarControl), "MenuBarPrefab", () => Load("MenuBar"));
            SceneFill.Preset(typeof(MenuBarControl), "MenuPrefab", () => Load("MenuBarMenu"));
            SceneFill.Preset(typeof(MenuBarControl), "ItemHolderPrefab", () => Load("MenuItemHolder"));
            SceneFill.Preset(typeof(MenuBarControl), "ItemPrefab", () => Load("MenuItem"));
            SceneFill.Preset(typeof(MenuBarControl), "ItemSeparatePrefab", () => Load("MenuSeparator"));
            // The two HomeScreen fields get the DocumentItem component of the same cached prefab.
            SceneFill.Preset(typeof(HomeScreen), "documentPrefab", () => Load<DocumentItem>("DocumentItem"));
            SceneFill.Preset(typeof(HomeScreen), "galleryDocumentPrefab", () => Load<DocumentItem>("DocumentItem"));
            SceneFill.Preset(typeof(Notification), "textPrefab", () => Load<NotificationText>("NotificationText"));
            SceneFill.Preset(typeof(MainController), "PrepareAppIndicatorPrefab", () => Load<PrepareAppIndicator>("PrepareAppIndicator"));
            // The search result and history prefabs are shared by DocumentNodeHolder and
            // SearchResultView through the cache.
            SceneFill.Preset(typeof(DocumentNodeHolder), "itemPrefab", () => Load("SearchResultItem"));
            SceneFill.Preset(typeof(DocumentNodeHolder), "historyPrefab", () => Load("SearchHistoryItem"));
            SceneFill.Preset(typeof(SearchResultView), "ItemPrefab", () => Load("SearchResultItem"));
            SceneFill.Preset(typeof(SearchResultView), "HistoryPrefab", () => Load("SearchHistoryItem"));
            SceneFill.Preset(typeof(DropdownMenuControl), "itemHolderPrefab", () => Load("DropdownMenuHolder"));
            SceneFill.Preset(typeof(DropdownMenuControl), "itemPrefab", () => Load("DropdownMenuItem"));
            // The open generic type DropdownList<> is given here rather than any one closed type.
            SceneFill.Preset(typeof(BreakFast.DropdownList<>), "itemPrefab", () => Load<BreakFast.DropdownItem>("DropdownItem"));
            SceneFill.Preset(typeof(ElementPresetList), "itemPrefab", () => Load<ElementPresetItem>("ElementPresetItem"));
            SceneFill.Preset(typeof(BreakFast.BfContextMenuComponent), "SeparatorPrefab", () => Load("MenuSeparator"));

            // Set by the code at run time, or made by it when first needed: the scene holds none.
            SceneFill.Preset(typeof(BreakFast.BfContextMenuComponent), "ItemPrefab", () => null);
            SceneFill.Preset(typeof(DropdownMenuControl), "currentOpenedDropdownMenu", () => null);
            SceneFill.Preset(typeof(ItemElementControl), "MenuElementCtl", () => null);
            SceneFill.Preset(typeof(MenuBarElementControl), "MenuBarCtl", () => null);
            SceneFill.Preset(typeof(DocumentNodeItemBase<>), "DocumentNodeHolderRef", () => null);
        }
    }
}
