/*
 * Opens a popup grid of menu items next to a button and closes it on outside clicks, on item
 * clicks or, in hover mode, when the pointer leaves. Open instantiates the holder prefab under the
 * editor canvas and lays out one item per entry with the configured grid. Each item button is
 * wired to run its entry's OnClick and then Close, and the holder is moved to the given parent and
 * position. Update caches MainController and EditorCanvas in static fields shared by all
 * instances, and Open(Vector2) depends on that canvas having been found. Hover opens after a
 * one-second delay; a menu opened by click stays open when the pointer leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class DropdownMenuControl : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Static, so it fires whenever any instance opens a menu.
    /// </summary>
    public static Action OnDropdownMenuOpen = () => { };
    [SerializeField] private bool enableOpenOnMouseOver;
    [Header("Prefabs")]
    [SerializeField] protected GameObject itemHolderPrefab;
    [SerializeField] protected GameObject itemPrefab;
    [Header("Menu Items")]
    [SerializeField] protected List<DropdownMenuElement> items;
    [Header("Layout Parameters")]
    [SerializeField] protected DropdownMenuLayout layout;
    [Header("Menu Holder Property")]
    [SerializeField] protected float holderLeftTailRatio = 0.5f;
    /// <summary>
    /// The live holder instance, or null while closed; every open/closed check reads this field.
    /// </summary>
    [SerializeField] protected GameObject currentOpenedDropdownMenu;

    protected bool isOpen;
    public bool IsOpen => isOpen;
    [Serializable]
    public struct DropdownMenuLayout
    {
        public RectOffset Padding;
        public Vector2 CellSize;
        public Vector2 Spacing;
        public int ColumnCount;
        public DropdownMenuLayout(RectOffset padding, Vector2 cellSize, Vector2 spacing, int columnCount = 4)
        {
            Padding = padding;
            CellSize = cellSize;
            Spacing = spacing;
            ColumnCount = columnCount;
        }
    }
    /// <summary>
    /// Null when no menu is open.
    /// </summary>
    protected DropdownMenuLayoutControl currentMenuLayoutControl
    {
        get
        {
            if (currentOpenedDropdownMenu == null)
            {
                return null;
            }

            return currentOpenedDropdownMenu.GetComponent<DropdownMenuLayoutControl>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Looked up by object name once and then shared across all dropdown controls.
    /// </summary>
    protected static MainController mainControllerRef = null;
    protected static Canvas canvas = null;

    // Update is called once per frame
    void Update()
    {
        if (mainControllerRef == null)
        {
            mainControllerRef = GameObject.Find("MainController").GetComponent<MainController>();
        }

        if (canvas == null)
        {
            canvas = GameObject.Find("EditorCanvas").GetComponent<Canvas>();
        }

        // On a left or right press while a menu is open, the UI under the cursor is raycast. A hit
        // on this control or on the open items container keeps the menu open; anything else closes
        // it.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            if (currentOpenedDropdownMenu != null)
            {
                PointerEventData pointerEventData = new(EventSystem.current);

                pointerEventData.position = Input.mousePosition;

                List<RaycastResult> results = new();
                EventSystem.current.RaycastAll(pointerEventData, results);

                foreach (var r in results)
                {
                    var control = r.gameObject.GetComponent<DropdownMenuControl>();
                    if (control != null && control == this)
                    {
                        return;
                    }

                    if (r.gameObject == currentMenuLayoutControl.ItemsTransform.gameObject)
                    {
                        return;
                    }
                }

                Close();
            }
        }

        // The holder is pinned to this control's world position and its layout is rebuilt every
        // frame, so it follows the button if the button moves.
        if (currentOpenedDropdownMenu != null)
        {
            var bgRectTransform = currentOpenedDropdownMenu.GetComponent<RectTransform>();
            bgRectTransform.position = (Vector2)this.gameObject.GetComponent<RectTransform>().position;
            LayoutRebuilder.ForceRebuildLayoutImmediate(bgRectTransform);
        }
    }

    public void Open(Vector2 position, Transform parent)
    {
        // Built under the canvas first so the layout is computed there, then reparented further
        // down.
        GameObject itemHolder = Instantiate(itemHolderPrefab, canvas.transform);
        var layoutControl = itemHolder.GetComponent<DropdownMenuLayoutControl>();

        layoutControl.GridLayout.padding = layout.Padding;
        layoutControl.GridLayout.spacing = layout.Spacing;
        layoutControl.GridLayout.cellSize = layout.CellSize;
        layoutControl.GridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        layoutControl.GridLayout.constraintCount = layout.ColumnCount;

        layoutControl.LeftTailRatio = holderLeftTailRatio;

        foreach (var item in items)
        {
            var itemControl = Instantiate(itemPrefab, layoutControl.ItemsTransform).GetComponent<DropdownMenuItemControl>();
            itemControl.ItemSprite = item.Sprite;
            itemControl.ItemName = item.ItemName;
            // foreach gives each iteration a fresh variable, so each button's closure calls its
            // own entry before closing the menu.
            itemControl.ItemButton.onClick.AddListener(() =>
            {
                item.OnClick();
                Close();
            });
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutControl.ItemsTransform.GetComponent<RectTransform>());
        // Sizes the background to the rebuilt items grid and offsets the holder.
        layoutControl.OptimizeHolderPosition();

        itemHolder.transform.SetParent(parent);
        itemHolder.transform.position = position;

        currentOpenedDropdownMenu = itemHolder;

        var bgRectTransform = itemHolder.GetComponent<RectTransform>();
        bgRectTransform.position = position;

        // Rebuilt again after reparenting and moving the holder.
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutControl.ItemsTransform.GetComponent<RectTransform>());

        isOpen = true;
        OnDropdownMenuOpen.Invoke();
    }

    public virtual void Open(Vector2 position)
    {
        Open(position, canvas.transform);
    }

    public virtual void Close()
    {
        if (currentOpenedDropdownMenu != null)
        {
            Destroy(currentOpenedDropdownMenu);
            currentOpenedDropdownMenu = null;
        }
        isOpen = false;
        // Cleared so that a later hover-opened menu can be closed by pointer exit again.
        isOpenedByPointerClick = false;
    }

    private bool isPointerEnter = false;
    private bool isOpenedByPointerClick = false;
    private bool ignoreMouseOver;
    private CancellationTokenSource openCancelSource;

    /// <summary>
    /// Toggles the menu. ignoreMouseOver is set in both branches so that a pending hover timer will
    /// not reopen the menu; pointer exit clears it.
    /// </summary>
    public virtual void OnButtonClick()
    {
        if (currentOpenedDropdownMenu == null)
        {
            Vector2 relativePosition = this.gameObject.GetComponent<RectTransform>().position;
            Open(relativePosition);
            isOpenedByPointerClick = true;
        }
        else
        {
            Close();
        }

        ignoreMouseOver = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!enableOpenOnMouseOver) return;
        isPointerEnter = true;

        delayedOpen(1f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Menus opened by a click are not closed by leaving the control.
        if (!enableOpenOnMouseOver || isOpenedByPointerClick) return;

        if (isPointerEnter && currentOpenedDropdownMenu != null)
        {
            Close();
        }

        isPointerEnter = false;
        ignoreMouseOver = false;
    }

    /// <summary>
    /// Cancels the previous pending source so that repeated enters leave only the latest timer.
    /// </summary>
    private void delayedOpen(float delaySeconds)
    {
        if (openCancelSource != null)
        {
            openCancelSource.Cancel();
            openCancelSource = null;
        }

        openCancelSource = new CancellationTokenSource();

        UniTask.Run(
            async () =>
            {
                // Open touches Unity objects, so the work moves to the main thread before waiting.
                await UniTask.SwitchToMainThread();
                await UniTask.Delay(TimeSpan.FromSeconds(delaySeconds));
                // After the delay, opens only if the pointer is still marked inside, nothing is
                // open, no click has happened since, and a raycast hits this exact game object.
                if (isPointerEnter && currentOpenedDropdownMenu == null && !ignoreMouseOver)
                {
                    PointerEventData pointerEventData = new(EventSystem.current);

                    pointerEventData.position = Input.mousePosition;

                    List<RaycastResult> results = new();
                    EventSystem.current.RaycastAll(pointerEventData, results);

                    if (results.Any(r => r.gameObject == this.gameObject))
                    {
                        Vector2 relativePosition = this.gameObject.GetComponent<RectTransform>().position;
                        Open(relativePosition);
                        openCancelSource = null;
                    }
                }
            }, cancellationToken: openCancelSource.Token).Forget(
           e =>
           {
               // Exceptions from the delayed open are logged rather than lost.
               Debug.LogException(e);
           });
    }
}
