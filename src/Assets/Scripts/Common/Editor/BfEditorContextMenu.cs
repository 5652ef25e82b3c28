/*
 * Builds the editor's context menu on demand. If an editor context is open, it first gives the
 * editor object UI focus. It then nests an Editor submenu holding the add-element submenu, a
 * separator and the edit menu items, and returns the built entries as a read-only list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BreakFast
{
    /// <summary>
    /// エディタメニュー用のコンテキストメニュー定義
    /// </summary>
    public class BfEditorContextMenu : MonoBehaviour, IBfContextMenu
    {
        [SerializeField] private BreakFastEditor editorRef;


        /// <summary>
        /// Nil means no editor context is open, and BuildContextMenu then returns null instead of a
        /// menu.
        /// </summary>
        private bool isEditorActive => editorRef.CurrentEditorContext != EditorContext.Nil;

        /// <summary>
        /// コンテキストメニュー構築
        /// </summary>
        public ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender, List<RaycastResult> raycastResults)
        {
            if (!this.isEditorActive)
            {
                return null;
            }

            if (!this.editorRef.HasMacroFocus)
            {
                // Selecting the editor object and setting HasMacroFocus together keeps the two in
                // step before the menu opens.
                EventSystem.current.SetSelectedGameObject(this.editorRef.gameObject);
                this.editorRef.HasMacroFocus = true;
            }

            // コンテキストメニュー項目生成
            var menuBuilder = new BfContextMenuBuilder()   
            {
            };
            using (menuBuilder.ScopedPush("Editor",true))
            {
                using (menuBuilder.ScopedPush(LanguageHelper.GetMenuCaption("LayoutAddElement"), true))
                {
                    this.editorRef.AddElementMenu.Items.ToList().ForEach(item => menuBuilder.AddItem(item));
                }
                menuBuilder.AddSeparator();
                this.editorRef.EditMenu.Items.ToList().ForEach(item => menuBuilder.AddItem(item));
            }
            return new ReadOnlyCollection<BfContextMenu>(menuBuilder.Build());
        }
    }
}
