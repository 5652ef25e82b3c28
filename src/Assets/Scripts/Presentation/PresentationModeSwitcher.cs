/*
 * Dropdown menu that chooses between fullscreen and windowed presentation mode. Start builds two
 * menu elements whose click actions set the static IsWindowMode flag, swap the play button's
 * sprite and mark which element is on. Open rebuilds the holder from the items on every call and
 * dims the element that is off. FixedUpdate re-applies the play button sprite from the flag every
 * fixed step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PresentationModeSwitcher : DropdownMenuControl
{
    [SerializeField] private BreakFastEditor editorRef;
    [Header("UI Resources")]
    [SerializeField] private Sprite fullscreenModeSprite;
    [SerializeField] private Sprite windowedModeSprite;
    [SerializeField] private Sprite fullscreenModeBtnSprite;
    [SerializeField] private Sprite windowedModeBtnSprite;
    [Header("References")]
    [SerializeField] private Button PlayButtonRef;

    private MenuElement _fullscreen;
    private MenuElement _windowed;
    
    /// <summary>
    /// Static, so every instance and any other class read one shared mode; each Start resets it to
    /// fullscreen.
    /// </summary>
    public static bool IsWindowMode { get; private set; }
    public bool IsOpen => isOpen;

    private void Start()
    {
        IsWindowMode = false;
        // These IsOn values are only the starting state; Open derives them again from IsWindowMode
        // before drawing.
        _fullscreen = new MenuElement(
            BreakFast.LanguageHelper.GetPresentationModeName("FullScreen"),
            fullscreenModeSprite, ApplyFullscreenMode, !IsWindowMode);
        _windowed = new MenuElement(
            BreakFast.LanguageHelper.GetPresentationModeName("Windowed"),
            windowedModeSprite, ApplyWindowedMode, IsWindowMode);
        // The order added here is the order shown in the menu, with fullscreen first.
        items.Add(_fullscreen);
        items.Add(_windowed);
    }
    
    public void ApplyFullscreenMode()
    {
        IsWindowMode = false;
        
        PlayButtonRef.image.sprite = fullscreenModeBtnSprite;

        _fullscreen.IsOn = true;
        _windowed.IsOn = false;
    }

    public void ApplyWindowedMode()
    {
        IsWindowMode = true;
        
        PlayButtonRef.image.sprite = windowedModeBtnSprite;
        
        _fullscreen.IsOn = false;
        _windowed.IsOn = true;
    }

    private void FixedUpdate()
    {
        PlayButtonRef.image.sprite = IsWindowMode ? windowedModeBtnSprite : fullscreenModeBtnSprite;
    }

    public override void Open(Vector2 position)
    {
        // Refreshed from the static flag so the highlight matches the current mode even if it
        // changed after Start.
        _fullscreen.IsOn = !IsWindowMode;
        _windowed.IsOn = IsWindowMode;
        
        var canvasTransfrom = canvas.transform;
        var holder = Instantiate(itemHolderPrefab, canvas.transform);
        var layoutControl = holder.GetComponent<DropdownMenuLayoutControl>();
        
        layoutControl.GridLayout.padding = layout.Padding;
        layoutControl.GridLayout.spacing = layout.Spacing;
        layoutControl.GridLayout.cellSize = layout.CellSize;
        layoutControl.GridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        layoutControl.GridLayout.constraintCount = layout.ColumnCount;

        
        layoutControl.LeftTailRatio = holderLeftTailRatio;

        foreach (MenuElement item in items)
        {
            var itemControl = Instantiate(itemPrefab, layoutControl.ItemsTransform).GetComponent<DropdownMenuItemControl>();
            
            itemControl.ItemSprite = item.Sprite;
            itemControl.ItemName = item.ItemName;
            // The element that is on is drawn at full opacity; the other is drawn at half alpha,
            // for both its image and its label.
            itemControl.ItemButton.image.color = item.IsOn ? Color.white : new Color(1, 1, 1, 0.5f);
            itemControl.ItemNameTextRef.color = item.IsOn ? Color.black : new Color(0, 0, 0, 0.5f);

            // Each listener captures its own foreach item, so a click runs that element's action
            // and then closes the menu.
            itemControl.ItemButton.onClick.AddListener(() =>
            {
                item.OnClick();
                Close();
            });
        }
        
        // Forces the grid to size itself now so OptimizeHolderPosition works on the final item
        // layout.
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutControl.ItemsTransform.GetComponent<RectTransform>());
        layoutControl.OptimizeHolderPosition();
        
        holder.transform.SetParent(canvasTransfrom);
        holder.transform.position = position;

        currentOpenedDropdownMenu = holder;

        isOpen = true;
        
        OnDropdownMenuOpen.Invoke();
    }
    
    
    /// <summary>
    /// Adds an on/off flag to the base menu element so Open can draw the current choice
    /// highlighted.
    /// </summary>
    public class MenuElement : DropdownMenuElement
    {
        public bool IsOn;
        
        public MenuElement(string itemName, Sprite sprite, Action onClick, bool isOn) : base(itemName, sprite, onClick)
        {
            IsOn = isOn;
        }
    }
}
