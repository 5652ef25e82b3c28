/*
 * Holds one element's display state (connection, selection, macro focus, color and theme) and
 * turns it into a background sprite, a background color and a dots image. It also runs in edit
 * mode. Each state setter calls UpdateSprite right away, and Update calls it again every frame
 * before copying the state to the Selection object. Awake finds the BreakFastEditor once for all
 * instances and hooks the presenter-text button, whose click selects the owning element in the
 * editor. SetSelectionActive(false) stops UpdateSprite from changing the visuals.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BreakFast;

/// <summary>
/// Elementの表示に関する管理を行う
/// </summary>
[ExecuteInEditMode]
public class ElementContainerCompornent : MonoBehaviour, IPointerDownHandler
{
    public ConnectionStateType ConnectionState
    {
        get { return _connection; }
        set
        {
            _connection = value;
            UpdateSprite();
        }
    }

    public bool Selected
    {
        get { return _selected; }
        set
        {
            _selected = value;
            UpdateSprite();
        }
    }

    public bool HasMacroFocus
    {
        get { return _hasMacroFocus; }
        set
        {
            _hasMacroFocus = value;
            UpdateSprite();
        }
    }

    [SerializeField]
    ConnectionStateType _connection;

    [SerializeField]
    bool _selected;

    [SerializeField]
    bool _hasMacroFocus;

    [SerializeField]
    ElementColorType _elementColor;

    [SerializeField]
    ThemeType _theme;

    [SerializeField]
    Button presenterTextButton;

    public ElementSelection Selection;

    /// <summary>
    /// Prefabのルートから背景画像を取得する（Imageを前提にする）
    /// </summary>
    [Header("Background")]
    public Image BackgroundImageRef;

    public Sprite BackgroundSingle;
    public Sprite BackgroundConnectedTop;
    public Sprite BackgroundConnectedBottom;
    public Sprite BackgroundConnectedBoth;

    [Header("Between")]
    [SerializeField]
    Image DotsRef;

    /// <summary>
    /// Static, so every container shares the editor found by the first Awake.
    /// </summary>
    private static BreakFastEditor editor;

    /// <summary>
    /// Selectionの表示切り替え
    /// </summary>
    /// <param name="active"></param>
    public void SetSelectionActive(bool active)
    {
        // Only sets the flag; the visuals change on the next UpdateSprite call.
        _isSelectionSpriteActive = active;
    }

    /// <summary>
    /// The color is stored but only applied on the next UpdateSprite; the presenter button shows
    /// only when PresenterText is non-empty.
    /// </summary>
    public void SetCommonData(Element.CommonContentType common)
    {
        _elementColor = common.GetFinalColor();
        presenterTextButton.gameObject.SetActive(!string.IsNullOrEmpty(common.PresenterText));
    }

    public Color ActualBackgroundColor { get { return BackgroundImageRef.color; } }

    public ThemeType ThemeType
    {
        get { return _theme; }
        set
        {
            _theme = value;
            UpdateSprite();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Making this object the EventSystem selection is what ElementCompornent.HasUnityFocus
        // detects when it walks up the parents.
        EventSystem.current.SetSelectedGameObject(this.gameObject, eventData);
    }

    public void UpdateSprite()
    {
        // While inactive, sprite, dots and color are all left untouched.
        if (!_isSelectionSpriteActive) return;

        var backgroundImage = BackgroundImageRef;
        // NoConnection and ConnectedTop hide the dots; ConnectedBottom and ConnectedBoth show
        // them. Any other value changes neither the sprite nor the dots but is still recolored
        // below.
        switch (_connection)
        {
            case ConnectionStateType.NoConnection:
                backgroundImage.IfNotNull(image =>
                {
                    image.sprite = BackgroundSingle;
                });
                DotsRef.IfNotNull(image =>
                {
                    image.enabled = false;
                });
                break;

            case ConnectionStateType.ConnectedTop:
                backgroundImage.IfNotNull(image =>
                {
                    image.sprite = BackgroundConnectedTop;
                });
                DotsRef.IfNotNull(image =>
                {
                    image.enabled = false;
                });
                break;

            case ConnectionStateType.ConnectedBottom:
                backgroundImage.IfNotNull(image =>
                {
                    image.sprite = BackgroundConnectedBottom;
                });
                DotsRef.IfNotNull(image =>
                {
                    image.enabled = true;
                });
                break;

            case ConnectionStateType.ConnectedBoth:
                backgroundImage.IfNotNull(image =>
                {
                    image.sprite = BackgroundConnectedBoth;
                });
                DotsRef.IfNotNull(image =>
                {
                    image.enabled = true;
                });
                break;
        }

        backgroundImage.IfNotNull(image =>
        {
            // The background is recolored from the current theme after the sprite choice, in every
            // case.
            var book = Theme.GetTheme(ThemeType);
            image.color = book.GetElementColor(_elementColor);
        });
    }

    void OnClickPresenterText()
    {
        // Resets the inspector's vertical scrollbar to 0 before handing the owning element to the
        // editor for selection.
        editor.InspectorScrollRectRef.verticalScrollbar.value = 0.0f;
        ElementCompornent component = this.GetComponent<ElementCompornent>();
        editor.SelectComponent(component);
    }

    #region UnityEvent

    private void Awake()
    {
        if (editor == null)
        {
            editor = FindObjectOfType<BreakFastEditor>();
        }
        presenterTextButton.onClick.AddListener(OnClickPresenterText);
    }

    void Start()
    {
    }


    /// <summary>
    /// Runs every frame, in edit mode too, keeping both the background and the Selection object in
    /// step with the serialized fields.
    /// </summary>
    void Update()
    {
        UpdateSprite();

        Selection.HasMacroFocus = _hasMacroFocus;
        Selection.Selected = _selected;
        Selection.ConnectionState = _connection;
        Selection.ColorType = _elementColor;
    }

    private void OnDestroy()
    {
        // Removes the listener added in Awake.
        presenterTextButton.onClick.RemoveListener(OnClickPresenterText);
    }

    #endregion //UnityEvent

    bool _isSelectionSpriteActive = true;
}
