/*
 * Shows one level of a context menu as a vertical list of item prefabs and runs that level's hover
 * and click behaviour. The manager creates it, fills it with AddMenuItems, then calls
 * RebuildLayout to size the columns and clamp the menu inside the screen. Each frame, Update
 * counts how long the pointer has rested on or left a submenu item, and after half a second it
 * opens the child through the manager or deletes it. It also turns a press followed by a release
 * on an enabled leaf item into the item's OnClick and OnItemActionInvoke. Child menus report
 * pointer enter and exit back to this parent through OnEnterMenu and OnExitMenu, which keeps an
 * open child from closing while the pointer is inside it.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.ObjectModel;
namespace BreakFast
{
    [RequireComponent(typeof(Image), typeof(VerticalLayoutGroup))]
    public class BfContextMenuComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Raised after an item's OnClick runs; the manager subscribes to it to close the whole
        /// menu stack.
        /// </summary>
        [NonSerialized]
        public UnityAction OnItemActionInvoke = () => { };
        /// <summary>
        /// Invoked with this menu when the pointer enters or leaves it; the parent menu sets these
        /// on its child so it can track whether the pointer is inside the child.
        /// </summary>
        [NonSerialized]
        public UnityAction<BfContextMenuComponent> OnEnterMenu = (target) => { };
        [NonSerialized]
        public UnityAction<BfContextMenuComponent> OnExitMenu = (target) => { };

        [Header("Prefabs")]
        public GameObject ItemPrefab;
        public GameObject SeparatorPrefab;

        [NonSerialized]
        public BfContextMenu ContextMenu;

        public bool IsPressed { get; private set; }

        //SubMenu Variables
        public BfContextMenuItemComponent CurrentFocusItem { get; private set; }
        public BfContextMenuComponent ChildMenu { get; private set; }
        /// <summary>
        /// True while the pointer is over the open child menu; it stops handleOpenChildMenu from
        /// counting toward closing the child.
        /// </summary>
        private bool keepOpening;
        /// <summary>
        /// Hover delay in seconds, shared by all menus, for both opening and closing a child menu.
        /// </summary>
        private static float invokeThresh = 0.5f;

        /// <summary>
        /// Set when the focused item has a child menu and cleared when the pointer moves to a leaf
        /// item of this menu. While it is set the open timer runs; while it is clear an open
        /// child's close timer runs.
        /// </summary>
        public bool ReadyToInvokeOpen { get; private set; }
        public float ReadyToOpenBuffer { get; private set; }
        public float ReadyToCloseBuffer { get; private set; }


        //SubMenu functions

        private void openChildMenu(BfContextMenuItemComponent item)
        {
            //close old child menu
            //子PopupMenu生成時点で親の子Popupを把握しているため、Popupが複数表示されてた場合は閉じる。
            if (ChildMenu != null)
            {
                // The manager pops and destroys the old child together with every menu opened
                // above it.
                BfContextMenuManager.DeleteContextMenu(ChildMenu);
            }

            ChildMenu = BfContextMenuManager.CreateContextMenu(item.Item.ChildMenu);
            // Routes the child's pointer enter and exit back here so keepOpening follows the
            // pointer.
            ChildMenu.OnEnterMenu = onEnterMenu;
            ChildMenu.OnExitMenu = onExitMenu;

            // Only the item that opened the child keeps the focus highlight; its LateUpdate
            // re-applies it every frame.
            foreach (var component in GetComponentsInChildren<BfContextMenuItemComponent>())
            {
                component.KeepFocusColor = false;
            }
            item.KeepFocusColor = true;

            ChildMenu.RebuildLayout();

            var childPosition = item.GetComponent<RectTransform>();
            var parentLayout = GetComponent<LayoutGroup>();
            var parentPosition = GetComponent<RectTransform>();
            // Places the child's top-left corner at the item's right edge, in canvas units. For
            // example, item x 10, menu x 200, item width 150 and left padding 5 give posX 355.
            int posX = (int)childPosition.anchoredPosition.x + (int)parentPosition.anchoredPosition.x
                        + (int)childPosition.sizeDelta.x - parentLayout.padding.left;
            int posY = (int)childPosition.anchoredPosition.y + (int)parentPosition.anchoredPosition.y
                        + parentLayout.padding.top;

            float scaleFactor = canvasScalerRef.scaleFactor;
            Vector2Int screenPosition = new Vector2Int((int)(posX * scaleFactor), (int)(posY * scaleFactor));
            ChildMenu.fixMenuPosition(screenPosition);
        }
        private void onEnterItem(BfContextMenuItemComponent item)
        {
            CurrentFocusItem = item;

            foreach (var component in GetComponentsInChildren<BfContextMenuItemComponent>())
            {
                component.KeepFocusColor = false;
            }

            // If a child is already open, hovering another submenu item switches to its child at
            // once without waiting for the timer.
            bool _isOpenChildMenu = ChildMenu != null;
            if (item.HasChildMenu)
            {
                ReadyToInvokeOpen = true;

                if (_isOpenChildMenu)
                {
                    openChildMenu(item);
                }
            }
            else if (item.MenuComponent == this)
            {
                ReadyToInvokeOpen = false;
            }
        }
        private void onExitItem(BfContextMenuItemComponent item)
        {
            CurrentFocusItem = null;
        }

        private void onEnterMenu(BfContextMenuComponent menu)
        {
            if (ChildMenu == menu)
            {
                keepOpening = true;
            }
        }

        private void onExitMenu(BfContextMenuComponent menu)
        {
            keepOpening = false;
        }

        /// <summary>
        /// Looked up on each access rather than cached.
        /// </summary>
        public RectTransform RectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }
        public Vector3 Position
        {
            set { RectTransform.anchoredPosition = value; }
        }

        public BfContextMenuItemComponent[] ItemComponents
        {
            get { return GetComponentsInChildren<BfContextMenuItemComponent>(); }
        }

        public BfContextMenuItemComponent AddMenuItem(BfContextMenuItem item)
        {
            if (item.IsSeparator)
            {
                Instantiate(SeparatorPrefab, this.transform);

                return null;
            }
            else
            {
                // Each item's enter and exit events feed this menu's focus tracking. Separators
                // get no component, so null is returned for them.
                var itemComponent = Instantiate(ItemPrefab, this.transform).GetComponent<BfContextMenuItemComponent>();

                //Event Handle
                itemComponent.OnEnterItem += onEnterItem;
                itemComponent.OnExitItem += onExitItem;

                itemComponent.Item = item;

                return itemComponent;
            }
        }

        /// <summary>
        /// The returned list has one entry per input item, with null in place of each separator.
        /// </summary>
        public ReadOnlyCollection<BfContextMenuItemComponent> AddMenuItems(IList<BfContextMenuItem> items)
        {
            List<BfContextMenuItemComponent> itemComponents = new List<BfContextMenuItemComponent>();

            foreach (var item in items)
            {
                itemComponents.Add(AddMenuItem(item));
            }

            return new ReadOnlyCollection<BfContextMenuItemComponent>(itemComponents);
        }

        public void RebuildLayout()
        {
            float labelMaxSize = -1f;
            float shorcutMaxSize = -1f;

            foreach (var itemComponent in ItemComponents)
            {
                if (labelMaxSize < itemComponent.LabelTextRef.preferredWidth)
                {
                    labelMaxSize = Mathf.RoundToInt(itemComponent.LabelTextRef.preferredWidth);
                }

                if (shorcutMaxSize < itemComponent.ShortCutTextRef.preferredWidth)
                {
                    shorcutMaxSize = Mathf.RoundToInt(itemComponent.ShortCutTextRef.preferredWidth);
                }
            }

            foreach (var itemComponent in ItemComponents)
            {
                itemComponent.LabelRtfRef.sizeDelta = new Vector2(labelMaxSize, itemComponent.LabelRtfRef.sizeDelta.y);
                itemComponent.ShortCutRtfRef.sizeDelta = new Vector2(shorcutMaxSize, itemComponent.ShortCutRtfRef.sizeDelta.y);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
        }

        public void RebuildLayout(Vector2 screenPosition)
        {
            RebuildLayout(true);
            fixMenuPosition(screenPosition);
        }

        /// <summary>
        /// With autoFixPosition set, the menu is placed at the current mouse position.
        /// </summary>
        public void RebuildLayout(bool autoFixPosition = true)
        {
            RebuildLayout();
            if (autoFixPosition)
            {
                fixMenuPosition();
            }
        }

        /// <summary>
        /// Found once by name in Awake and shared by all menus; every position here is divided or
        /// multiplied by its scaleFactor.
        /// </summary>
        static CanvasScaler canvasScalerRef = null;

        private void fixMenuPosition()
        {
            float scaleFactor = canvasScalerRef.scaleFactor;
            // Converts the mouse position to the canvas's top-left origin, where y runs negative
            // downward; on a 1080-pixel-high screen, mouse y 1000 becomes -80.
            Vector2 mousePos = new Vector2(Input.mousePosition.x, -Screen.height + Input.mousePosition.y);
            fixMenuPosition(mousePos);
        }
        private void fixMenuPosition(Vector2 position)
        {
            float scaleFactor = canvasScalerRef.scaleFactor;

            // menuPos is the top-left corner in canvas units and menuSize the bottom-right corner,
            // since y grows negative downward.
            Vector2 menuPos = position / scaleFactor;
            Vector2 menuSize = menuPos + new Vector2(RectTransform.sizeDelta.x, -RectTransform.sizeDelta.y);
            Vector2 offset = new Vector2(15f, -15f);

            // The menu counts as fitting horizontally when its right edge, less the 15-unit
            // margin, is left of the screen width, and as fitting vertically when its bottom edge
            // plus 15 lies above the screen bottom.
            bool isLeftBuildable = menuSize.x - offset.x < Screen.width / scaleFactor;
            bool isUpperBuildable = menuSize.y - offset.y > -Screen.height / scaleFactor;

            if (isLeftBuildable && isUpperBuildable)
            {
                Position = menuPos;
            }
            else
            {
                //Fixed menu position why it's behind canvas bounds
                if (BfContextMenuManager.ContextMenus.Count < 2)
                {
                    if (!isLeftBuildable)
                    {
                        menuPos.x -= RectTransform.sizeDelta.x;
                    }
                    if (!isUpperBuildable)
                    {
                        // If the overflow past the bottom is less than half the menu height, the
                        // menu is lifted by just the overflow; otherwise it is lifted by its full
                        // height. For example, with a screen height of 1080, scale 1, top -900 and
                        // height 300, the bottom is -1200 and the overflow is 120, which is under
                        // 150, so the top becomes -780.
                        float remainderUpperRange = Math.Abs(-Screen.height / scaleFactor - menuSize.y);
                        if (remainderUpperRange < RectTransform.sizeDelta.y / 2f)
                        {
                            menuPos.y += remainderUpperRange;
                        }
                        else
                        {
                            menuPos.y += RectTransform.sizeDelta.y;
                        }
                    }

                    Position = menuPos;
                }
                else
                {
                    // For a submenu, the two menus on top of the manager's stack are taken as this
                    // child and its parent, so this branch assumes the child was pushed before
                    // being positioned, as openChildMenu does.
                    var menuComponents = BfContextMenuManager.ContextMenus.ToArray();

                    int PosX = 0;
                    int PosY = 0;

                    BfContextMenuComponent Child = menuComponents[menuComponents.Length - 1];
                    BfContextMenuComponent Parent = menuComponents[menuComponents.Length - 2];

                    RectTransform chRtf = Child.GetComponent<RectTransform>();
                    RectOffset chPadd = Child.GetComponent<LayoutGroup>().padding;
                    RectTransform paRtf = Parent.GetComponent<RectTransform>();
                    RectOffset paPadd = Parent.GetComponent<LayoutGroup>().padding;

                    if (!isLeftBuildable)
                    {

                        // Flips the child to the parent's left side by moving it back across both
                        // widths, less both menus' horizontal padding.
                        int paddingSum = chPadd.horizontal + paPadd.horizontal;
                        PosX = ((int)(chRtf.sizeDelta.x + paRtf.sizeDelta.x - paddingSum)) * -1;
                    }
                    if (!isUpperBuildable)
                    {
                        // menuSize.y plus the screen height is negative by the overflow amount, so
                        // negating it lifts the child by exactly that amount until its bottom
                        // meets the screen edge.
                        PosY = ((int)(menuSize.y + Screen.height / scaleFactor)) * -1;
                    }

                    Debug.Log(PosX);

                    Position = new Vector2(menuPos.x + PosX, menuPos.y + PosY);
                }
            }
        }

        void Awake()
        {
            if (ItemPrefab == null)
            {
                ItemPrefab = Resources.Load<GameObject>("ContextMenu/ContextMenuItem");
            }

            // Requires a GameObject named "EditorCanvas" with a CanvasScaler; only the first menu
            // to wake up performs the lookup.
            if (canvasScalerRef == null)
            {
                canvasScalerRef = GameObject.Find("EditorCanvas").GetComponent<CanvasScaler>();
            }

            CurrentFocusItem = null;
            ReadyToInvokeOpen = false;
            ReadyToOpenBuffer = 0f;
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            handleOpenChildMenu();
            handleItemFunction();
        }

        /// <summary>
        /// With a child open, the close timer grows only while the focused item has no child and
        /// the pointer is outside the child, and past 0.5 s the child is deleted. With no child
        /// open, the open timer grows while a submenu item is focused, resets otherwise, and past
        /// 0.5 s opens the focused item's child.
        /// </summary>
        private void handleOpenChildMenu()
        {
            if (ChildMenu != null)
            {
                if (keepOpening)
                {
                    return;
                }

                if (!ReadyToInvokeOpen)
                {
                    ReadyToCloseBuffer += Time.deltaTime;
                }

                if (ReadyToCloseBuffer > invokeThresh)
                {
                    BfContextMenuManager.DeleteContextMenu(ChildMenu);
                    ReadyToCloseBuffer = 0f;
                }

                return;
            }

            if (ReadyToInvokeOpen)
            {
                ReadyToOpenBuffer += Time.deltaTime;
            }
            else
            {
                ReadyToOpenBuffer = 0f;
            }

            if (ReadyToOpenBuffer > invokeThresh)
            {
                var focusItem = CurrentFocusItem;
                if (focusItem != null && ChildMenu == null && focusItem.Item.ChildMenu != null)
                {
                    openChildMenu(focusItem);
                }
            }
        }

        /// <summary>
        /// Every open menu runs this each frame with its own IsPressed. On press, the scan runs
        /// over hits in the order Algorithm.GetRaycastResults returns them: an enabled leaf item
        /// gets the submit colour if this is the topmost menu, and a hit item belonging to this
        /// menu marks the press as started here.
        /// </summary>
        private void handleItemFunction()
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                List<RaycastResult> raycastResults = Algorithm.GetRaycastResults();
                bool isInMenuClick = false;
                bool isInChildMenuOpenItemClick = false;
                foreach (var item in raycastResults)
                {
                    var target = item.gameObject.GetComponent<BfContextMenuItemComponent>();
                    if (target == null) { continue; }

                    if (target.HasChildMenu && isInChildMenuOpenItemClick && isInMenuClick)
                    {
                        openChildMenu(target);
                        break;
                    }

                    if (target.IsEnable && !target.HasChildMenu)
                    {
                        if (BfContextMenuManager.ContextMenus.Peek() == this)
                        {
                            target.SetSubmitColor();
                        }
                        isInChildMenuOpenItemClick = true;
                    }

                    if (target.MenuComponent.gameObject == this.gameObject)
                    {
                        IsPressed = true;
                        isInMenuClick = true;
                    }

                    if (isInChildMenuOpenItemClick && isInMenuClick)
                    {
                        break;
                    }
                }
            }

            // On release, and only if the press started in this menu, the first item hit decides
            // the result: a submenu item does nothing, and an enabled leaf item runs OnClick and
            // then OnItemActionInvoke. IsPressed is cleared on every release.
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                if (IsPressed)
                {
                    foreach (var item in Algorithm.GetRaycastResults())
                    {
                        var target = item.gameObject.GetComponent<BfContextMenuItemComponent>();
                        if (target == null) { continue; }
                        if (target.HasChildMenu)
                        {
                            break;
                        }

                        if (target.IsEnable)
                        {
                            target.Item.OnClick();
                            OnItemActionInvoke.Invoke();
                            break;
                        }
                    }
                }

                IsPressed = false;
            }
        }

        /// <summary>
        /// Tells the parent menu, if any, that the pointer entered this menu, which sets the
        /// parent's keepOpening.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            OnEnterMenu.Invoke(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnExitMenu.Invoke(this);
        }
    }
}
