/*
 * Keeps every open context-menu level on a static stack, with the deepest submenu on top, and
 * opens and closes menus for the whole editor. A right-click context command asks the first
 * IBfContextMenu under the pointer to build menus and shows the first one at the mouse position. A
 * left click outside all menus, or any item's action, closes the whole stack. The first menu that
 * opens also opens a transparent modal blocker, which closes once the stack is empty.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.EventSystems;
using UIWidgets;

namespace BreakFast
{
    public class BfContextMenuManager : MonoBehaviour
    {
        [Header("References")]
        public MainController MainControllerRef;
        public BreakFastEditor BreakFastEditorRef;

        /// <summary>
        /// Created in Start; the menu components read it to choose how to position a submenu.
        /// </summary>
        public static Stack<BfContextMenuComponent> ContextMenus { get; private set; }

        public static Action OnContextMenuOpen = () => { };
        public static Action OnContextMenuClose = () => { };

        public static GameObject ContextMenuPrefab = null;
        public static Transform EditorCanvasTransform = null;
        
        private static GameObject menuInstance = null;
        private static Action closeModalHelper = null;

        public static bool IsShowingContextMenu()
        {
            return ContextMenus.Count > 0;
        }

        /// <summary>
        /// Opens the blocker only once, however many menu levels open, and keeps a closure holding
        /// its index so the matching Close can be called later.
        /// </summary>
        private static void openModalHelper()
        {
            if (closeModalHelper == null)
            {
                var index = ModalHelper.Open(EditorCanvasTransform, null, Color.clear);
                closeModalHelper = () =>
                {
                    ModalHelper.Close(index);
                };
            }
        }

        /// <summary>
        /// A null menu returns null without opening the blocker or changing the stack. The instance
        /// name carries its depth, for example BfContextMenu[1] for the first submenu.
        /// </summary>
        public static BfContextMenuComponent CreateContextMenu(BfContextMenu menu)
        {
            if (menu == null)
            {
                return null;
            }

            openModalHelper();

            menuInstance = Instantiate(ContextMenuPrefab, EditorCanvasTransform);
            menuInstance.name = String.Format("BfContextMenu[{0}]", ContextMenus.Count);

            var component = menuInstance.GetComponent<BfContextMenuComponent>();
            component.ContextMenu = menu;
            component.AddMenuItems(menu.Items);
            // Running any item's action closes every open level, not only the menu that holds the
            // item.
            component.OnItemActionInvoke += () =>
            {
                DeleteContextMenu();
            };

            ContextMenus.Push(component);
            OnContextMenuOpen();
            return component;
        }


        /// <summary>
        /// Destroys all menus from the top down, closes the blocker and raises OnContextMenuClose.
        /// </summary>
        public static void DeleteContextMenu()
        {
            while (ContextMenus.Count > 0)
            {
                Destroy(ContextMenus.Pop().gameObject);
            }

            if (closeModalHelper != null)
            {
                closeModalHelper();
                closeModalHelper = null;
            }
            OnContextMenuClose();
        }

        /// <summary>
        /// Pops and destroys the target and every menu above it; a target not on the stack leaves
        /// everything in place. The blocker closes only when nothing remains, and this path does
        /// not raise OnContextMenuClose.
        /// </summary>
        public static void DeleteContextMenu(BfContextMenuComponent target)
        {
            if (target == null)
            {
                Debug.LogError("TargetMenuComponent is Null.");
                return;
            }

            while (ContextMenus.Contains(target))
            {
                Destroy(ContextMenus.Pop().gameObject);
            }

            if (closeModalHelper != null && ContextMenus.Count < 1)
            {
                closeModalHelper();
                closeModalHelper = null;
            }
        }

        // Use this for initialization
        void Start()
        {
            ContextMenus = new Stack<BfContextMenuComponent>();

            if (ContextMenuPrefab == null)
            {
                ContextMenuPrefab = Resources.Load<GameObject>("ContextMenu/ContextMenu");
            }

            if (EditorCanvasTransform == null)
            {
                EditorCanvasTransform = GameObject.Find("EditorCanvas").GetComponent<Transform>();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Clicks are ignored while the home screen is showing.
            if (!HomeScreen.Instance.IsShowing)
            {
                handleLeftClick();
                handleRightClick();
            }
        }
        void LateUpdate()
        {

        }

        private void handleLeftClick()
        {
            if (Input.GetMouseButtonDown((int)PointerEventData.InputButton.Left))
            {
                // A hit on any menu component, at any depth, keeps the menus open.
                bool isOverMenu = Algorithm.GetRaycastResults().Any(obj => obj.gameObject.GetComponent<BfContextMenuComponent>());
                if (!isOverMenu)
                {
                    DeleteContextMenu();
                }
            }
        }

        private void handleRightClick()
        {
            if (AppDialog.IsShowingModalDialog())
            {
                return;
            }

            bool rightButtonDown = Input.GetMouseButtonDown((int)PointerEventData.InputButton.Right);

            // The pointer's first raycast hit becomes the selected object before the checks below.
            if (KeyboardShortcut.GetContextMenuCommand())
            {
                var raycastResults = Algorithm.GetRaycastResults();
                bool isInMenu = raycastResults.Any(obj => obj.gameObject.GetComponent<BfContextMenuComponent>());

                EventSystem.current.SetSelectedGameObject(raycastResults.First().gameObject);

                // Issuing the command again while over an open menu keeps that menu instead of
                // rebuilding it.
                if (isInMenu)
                {
                    Debug.Log("ContextMenu is already diplaying.");
                    return;
                }

                DeleteContextMenu();

                // Objects carrying BfContextMenuBlocker suppress context menus for everything
                // under them, after any open menu has already been closed.
                bool isOverBlocker = raycastResults.Any(obj => obj.gameObject.GetComponent<BfContextMenuBlocker>());
                if (isOverBlocker)
                {
                    return;
                }

                // Only the first component that returns a list gets a menu, and only the list's
                // first menu is shown; RebuildLayout(true) then sizes it and places it at the
                // mouse.
                foreach (var result in raycastResults)
                {
                    var component = result.gameObject.GetComponent<IBfContextMenu>();
                    if (component != null)
                    {
                        ReadOnlyCollection<BfContextMenu> menuList = component.BuildContextMenu(this, raycastResults);
                        if (menuList != null)
                        {
                            var menuComponent = CreateContextMenu(menuList.First());
                            menuComponent.RebuildLayout(true);
                            
                            break;
                        }
                    }
                }
            }
        }
    }
}
