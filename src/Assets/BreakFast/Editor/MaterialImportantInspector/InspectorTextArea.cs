/*
 * Draws an IMGUI text area over a uGUI RectTransform inside a ScrollRect. Start builds a sliced
 * background Image child and an inactive alternative text object under it. OnGUI clips
 * GUI.TextArea to the scroll view, stores normalized edits, handles focus, IME and shortcuts, then
 * resizes the LayoutElement and background to the text. Update polls text to raise OnChanged,
 * copies it into the alternative object, shown while the IMGUI area is hidden, and swaps the frame
 * sprite by focus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BreakFast;

/// <summary>
/// RectTransformに使用。TextArea描画クラス
/// </summary>
[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
public class InspectorTextArea : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("AlternativeText")]
    [SerializeField] GameObject altTextPrefab;
    private AlternativeTextArea alternativeTextArea;

    /// <summary>
    /// Shared by every instance; hides all IMGUI areas in favour of their alternative text objects.
    /// </summary>
    public static bool HideAllTextArea;

    /// <summary>
    /// Start points this at the created background child; OnGUI does nothing while it is null.
    /// </summary>
    [SerializeField] public Transform Viewport;
    [SerializeField] public string _text;

    /// <summary>
    /// GUIスタイル情報。焦点領域の色などはここで定義する
    /// </summary>
    public GUISkin GUISkin;
    private GUISkin _HighDPIGUISkin;
    /// <summary>
    /// Rebuilds the instantiated copy on each access: font size and overflow are the base skin's
    /// values times the CanvasScaler factor, floored (14 at 1.5 gives 21), and backgrounds are
    /// cleared. Only usable after Start creates the copy.
    /// </summary>
    private GUISkin CurrentGUISkin
    {
        get
        {
            var scaler = GetComponentInParent<CanvasScaler>();
            _HighDPIGUISkin.textArea.fontSize = Mathf.FloorToInt(GUISkin.textArea.fontSize * scaler.scaleFactor);
            _HighDPIGUISkin.textArea.overflow.left = Mathf.FloorToInt(GUISkin.textArea.overflow.left * scaler.scaleFactor);
            _HighDPIGUISkin.textArea.overflow.right = Mathf.FloorToInt(GUISkin.textArea.overflow.right * scaler.scaleFactor);
            _HighDPIGUISkin.textArea.overflow.top = Mathf.FloorToInt(GUISkin.textArea.overflow.top * scaler.scaleFactor);
            _HighDPIGUISkin.textArea.overflow.bottom = Mathf.FloorToInt(GUISkin.textArea.overflow.bottom * scaler.scaleFactor);

            _HighDPIGUISkin.textArea.normal.background = null;
            _HighDPIGUISkin.textArea.hover.background = null;
            _HighDPIGUISkin.textArea.focused.background = null;

            return _HighDPIGUISkin;
        }

    }

    /// <summary>
    /// テキストエリアのイベント
    /// フォーカス変化時に実行される
    /// </summary>
    public Action<bool> OnFocusChanged = (bool value) => { return; };

    /// <summary>
    /// テキストの変更時に呼ばれるイベント
    /// </summary>
    public Action<string> OnChanged = (string text) => { return; };

    [SerializeField] private string controlName = "";

    #region 外部リソース制御

    [SerializeField]
    private Sprite normalBoundSprite;
    [SerializeField]
    private Sprite activeBoundSprite;

    [SerializeField]
    private bool _hideTextArea;
    public bool HideTextArea
    {
        get { return _hideTextArea; }
        set { _hideTextArea = value; }
    }

    /// <summary>
    /// テキスト
    /// </summary>
    public string text
    {
        // A null field reads as empty, and a null assignment stores an empty string.
        get
        {
            if (_text != null)
            {
                return _text;
            }
            else
            {
                return string.Empty;
            }
        }
        set
        {

            if (value == null)
            {
                _text = "";
            }
            else
            {
                _text = value;
            }
        }
    }

    /// <summary>
    /// フォーカスを持っているときtrueを返す
    /// </summary>
    public bool HasFocus
    {
        get { return _hasFocus; }
    }

    /// <summary>
    /// Replaces the clip source Start took from the parent ScrollRect.
    /// </summary>
    public void SetScrollViewport(RectTransform rtf)
    {
        _ScrollViewRectTransform = rtf;
    }

    #endregion

    #region GUI描画処理
    /// <summary>
    /// Last text passed to OnChanged; Update compares against it.
    /// </summary>
    private string preText = string.Empty;

    private bool _hasFocus;
    private bool _SelectAll;
    private int CurrentkeyControl;
    private bool _SetSelectAll;
    private bool _SetTextEnd;
    /// <summary>
    /// False while a ForceFocus request awaits the next OnGUI.
    /// </summary>
    private bool isForceFocused = true;
    private RectTransform _rtf;
    private RectTransform _backgroundTransform;
    private Rect _viewportRectWorld;
    private Rect _prevViewportRectWorld;
    private RectTransform _ScrollViewRectTransform;
    private Image bgImage;
    private BreakFastEditor editorRef;

    /// <summary>
    /// Measures the text at the scaled width with the scaled skin and divides back, so 300 px at
    /// factor 2 gives 150 units. Expects a LayoutElement on this object; an unchanged height skips
    /// the assignment.
    /// </summary>
    private void UpdateLayoutElement()
    {
        var canvasScaler = GetComponentInParent<CanvasScaler>();

        GUIStyle castStyle = new GUIStyle(CurrentGUISkin.textArea);
        GUIContent castContent = new GUIContent(text);
        float scaleFactor = canvasScaler.scaleFactor;
        float emitHeight = castStyle.CalcHeight(castContent, _rtf.rect.width * scaleFactor) / scaleFactor;

        LayoutElement flexTextArea = GetComponent<LayoutElement>();

        if (Mathf.Abs(flexTextArea.preferredHeight - emitHeight) < 0.000001f)
        {
            return;
        }

        flexTextArea.preferredHeight = emitHeight;
        return;
    }

    void Start()
    {
        if (Application.isPlaying)
        {
            _rtf = GetComponent<RectTransform>();
            // Requires a parent ScrollRect; its rect becomes the clip area.
            _ScrollViewRectTransform = GetComponentInParent<ScrollRect>().GetComponent<RectTransform>();
            _HighDPIGUISkin = Instantiate<GUISkin>(GUISkin);

            // The background child carries a Sliced sprite and the alternative text object;
            // UpdateBackground sizes it.
            GameObject obj = new GameObject("bg", typeof(RectTransform));
            Viewport = obj.GetComponent<Transform>();
            _backgroundTransform = obj.transform as RectTransform;
            _backgroundTransform.SetParent(this.transform, false);

            bgImage = obj.AddComponent<Image>();
            bgImage.color = Color.white;

            bgImage.sprite = normalBoundSprite;
            bgImage.type = Image.Type.Sliced;

            // Falls back to a prefab from Resources when none is assigned.
            if (altTextPrefab == null)
            {
                altTextPrefab = Resources.Load("Inspector/AltText") as GameObject;
            }

            GameObject altTextObject = Instantiate(altTextPrefab, obj.transform);
            alternativeTextArea = altTextObject.GetComponent<AlternativeTextArea>();
            altTextObject.SetActive(false);

            alternativeTextArea.SetFromGUISkinProperties(GUISkin);
            UpdateBackground();
        }
        if (controlName == "" || controlName == null)
        {
            // A per-instance name so FocusControl targets this area.
            controlName = this.GetHashCode().ToString();
        }

        editorRef = GameObject.Find("BreakFastEditor").GetComponent<BreakFastEditor>();
    }

    private void Update()
    {
        if (alternativeTextArea != null)
        {
            if (alternativeTextArea.Text != text)
            {
                alternativeTextArea.Text = text;
            }
            // Active only while the IMGUI area is hidden.
            alternativeTextArea.gameObject.SetActive(HideTextArea || HideAllTextArea);
        }

        // Polling here reports assignments from code as well as typing, at most once per frame; a
        // non-empty initial text fires on the first Update.
        if (preText != text)
        {
            OnChanged(text);
            preText = text;
        }

        if (Application.isPlaying)
        {
            bgImage.sprite = (HasFocus) ? activeBoundSprite : normalBoundSprite;
        }
    }

    private void DisposeSprite()
    {
        if (normalBoundSprite != null)
        {
            Destroy(normalBoundSprite);
        }
        if (activeBoundSprite != null)
        {
            Destroy(activeBoundSprite);
        }
    }

    /// <summary>
    /// Sizes the background to the text area plus the unscaled overflow: width 200 with overflow 4
    /// each side sits 4 units left of the edge and is 208 wide. Height uses the preferred height
    /// the same way.
    /// </summary>
    private void UpdateBackground()
    {
        int left = GUISkin.textArea.overflow.left;
        int right = GUISkin.textArea.overflow.right;

        float width = _rtf.rect.width;

        _backgroundTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, -left, width + left + right);

        int top = GUISkin.textArea.overflow.top;
        int bottom = GUISkin.textArea.overflow.bottom;

        float height = LayoutUtility.GetPreferredHeight(_rtf);

        _backgroundTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -top, height + top + bottom);
    }

    private void OnGUI()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        if (Viewport == null)
        {
            return;
        }
        var cachedSkin = GUI.skin;

        GUI.skin = CurrentGUISkin;

        // Drawing inside the clip is relative to its origin, hence the subtraction for
        // clippedRect.
        _viewportRectWorld = Algorithm.GetCanvasRectangle(_ScrollViewRectTransform);

        int controlId = -1;
        using (new GUI.ClipScope(_viewportRectWorld))
        {
            Rect rect = Algorithm.GetCanvasRectangle(_rtf);

            // GUI.TextArea is given the next id, which is compared with keyboardControl to detect
            // focus.
            controlId = GUIUtility.GetControlID(FocusType.Keyboard) + 1;

            Rect clippedRect = new Rect
            {
                x = rect.x - _viewportRectWorld.x,
                y = rect.y - _viewportRectWorld.y,
                width = rect.width,
                height = rect.height
            };

            GUI.SetNextControlName(controlName);
            if (!HideAllTextArea && !HideTextArea)
            {
                var textareaText = GUI.TextArea(clippedRect, text);
                if(text != textareaText)
                {
                    // Edits pass through Algorithm.GetLFString and
                    // Algorithm.GetNFCNormalizedString before being stored.
                    text = Algorithm.GetNFCNormalizedString(Algorithm.GetLFString(textareaText));
                    alternativeTextArea.Text = text;
                }
            }
        }

        // 選択解除（キーによる選択操作）

        if (_SetSelectAll)
        {
            //以下、選択状態を確定させ、１フレーム間だけ動作を止める

            int KeyControl = GUIUtility.keyboardControl;
            // Runs only once keyboardControl differs from CurrentkeyControl, then acts on the
            // focused control's TextEditor.
            if (CurrentkeyControl != KeyControl)
            {
                (GUIUtility.GetStateObject(typeof(TextEditor), KeyControl) as TextEditor).SelectAll();
                _SetSelectAll = false;
            }
        }
        if (_SetTextEnd)
        {
            //以下、選択状態を確定させ、１フレーム間だけ動作を止める

            int KeyControl = GUIUtility.keyboardControl;
            if (CurrentkeyControl != KeyControl)
            {
                (GUIUtility.GetStateObject(typeof(TextEditor), KeyControl) as TextEditor).MoveTextEnd();
                _SetTextEnd = false;
            }
        }

        if (!isForceFocused)
        {
            // Focuses by name and queues select-all or move-to-end according to the ForceFocus
            // argument.
            GUI.FocusControl(controlName);
            _SetSelectAll = _SelectAll;
            _SetTextEnd = !_SelectAll;
            _hasFocus = true;
            isForceFocused = true;
        }

        if (controlId == GUIUtility.keyboardControl)
        {
            Input.imeCompositionMode = IMECompositionMode.On;
            if (Event.current.type == EventType.Repaint)
            {
                // The text area is placed relative to the clip rect, so the IME composition
                // position is offset by its origin.
                Input.compositionCursorPos += new Vector2(_viewportRectWorld.x, _viewportRectWorld.y);
            }
        }

        bool hasKeyboardFocus = controlId == GUIUtility.keyboardControl;
        // フォーカスイベント
        if (_hasFocus != hasKeyboardFocus)
        {
            _hasFocus = hasKeyboardFocus;

            if (OnFocusChanged != null)
            {
                OnFocusChanged(_hasFocus);
            }
        }

        if (Event.current.isKey & hasKeyboardFocus)
        {
            // ペースト呼び出し
            if (LegacyKeyboardShortcut.GetKeyCtrl(KeyCode.V))
            {
                // The editor handles the paste only when AppClipboard reports no outside text or
                // image data and an IElementInspector is a parent.
                if (!(AppClipboard.HasOutsideTextData || AppClipboard.HasOutsideImageData))
                {
                    if (GetComponentInParent<IElementInspector>() != null)
                    {
                        editorRef.Paste();
                    }
                }
            }

            // 全選択
            if (LegacyKeyboardShortcut.GetKeyCtrl(KeyCode.A))
            {
                int currentKeyControl = GUIUtility.keyboardControl;
                TextEditor obj = (GUIUtility.GetStateObject(typeof(TextEditor), currentKeyControl) as TextEditor);
                obj.SelectAll();
            }
        }

        // Restores the previous skin so later OnGUI drawing is not scaled.
        GUI.skin = cachedSkin;

        // Height and background follow the text after every OnGUI event.
        UpdateLayoutElement();
        if (Application.isPlaying)
        {
            UpdateBackground();
        }
    }

    #endregion

    #region 外部呼び出し用関数

    /// <summary>
    /// フォーカスを強制的に発生させる
    /// </summary>
    public void ForceFocus(bool SelectAll)
    {
        // Only records the request; the next OnGUI focuses the control and selects all or moves
        // the cursor to the end.
        isForceFocused = false;
        _SelectAll = SelectAll;
    }

    #endregion

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }
}
