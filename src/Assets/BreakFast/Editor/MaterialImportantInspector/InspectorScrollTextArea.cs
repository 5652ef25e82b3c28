/*
 * Draws an IMGUI text area over a uGUI layout inside a ScrollRect and keeps the two in step. Start
 * makes a scaled copy of the GUI skin, stretches TextAreaRtf inside its padding and spawns an
 * inactive alternative text object. Each OnGUI pass clips GUI.TextArea to the visible part of the
 * scroll viewport, stores normalized edits in text, tracks the cursor and IME composition, resizes
 * the LayoutElement through UpdateTextAreaHeight and scrolls the ScrollRect toward the cursor.
 * Update copies text into the alternative object, which is shown while the IMGUI area is hidden,
 * and swaps the frame sprite by focus. In edit mode Start, Update and OnGUI return at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BreakFast;

[ExecuteInEditMode]
public class InspectorScrollTextArea : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private Sprite normalBoundSprite;
    [SerializeField] private Sprite activeBoundSprite;

    [Header("GUIStyle")]
    public GUISkin GUISkin;
    private GUISkin _HighDPIGUISkin;
    /// <summary>
    /// Rebuilds the per-instance copy on every access from the base GUISkin times the parent
    /// CanvasScaler factor, flooring each value; fontSize 13 at factor 1.5 gives 19. Editing the
    /// copy leaves the shared asset untouched, but the copy exists only after Start. Backgrounds
    /// are cleared so IMGUI draws no box of its own.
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

    [Header("Layout")]
    public Image BoundImageRef;
    public RectOffset TextAreaPadding;
    public Image BackgroundImage;
    public RectTransform BackgroundImageRtf => BackgroundImage.GetComponent<RectTransform>();
    public RectTransform TextAreaRtf;
    public LayoutElement LayoutElementRef;
    public RectTransform InspectorViewportRtf;
    public RectTransform ScrollViewportRtf;
    public RectTransform ContentRtf;
    /// <summary>
    /// Cached in Start; every conversion between IMGUI pixels and canvas units multiplies or
    /// divides by its scaleFactor.
    /// </summary>
    private CanvasScaler canvasScalerRef;

    /// <summary>
    /// Shared by all instances; with HideTextArea it stops the IMGUI area from drawing and
    /// activates the alternative text object instead, unless forceToShow is set.
    /// </summary>
    public static bool HideAllTextArea;
    public bool HideTextArea;

    [SerializeField] private Scrollbar scrollbarRef;
    [SerializeField] private ScrollRect scrollRectRef;

    [SerializeField] private GameObject altTextAreaPrefab;
    private GameObject altTextArea;
    private AlternativeText altTextAreaRef;

    private BreakFastEditor editorRef;
    [SerializeField] private bool forceToShow;

    [Header("Content")]
    private string _text = "";

    public RectTransform RectTransform => GetComponent<RectTransform>();

    [Header("for Control by System")]
    [SerializeField] private float visibleHeightOffset = 10f;
    /// <summary>
    /// Name passed to GUI.SetNextControlName and GUI.FocusControl; Start falls back to the instance
    /// hash code when empty.
    /// </summary>
    [SerializeField] private string controlName = "";
    public string text
    {
        get => _text;
        set
        {
            _text = value;
        }
    }

    /// <summary>
    /// Lower bound for the LayoutElement height, refreshed each Update to the scroll viewport
    /// height in canvas units.
    /// </summary>
    private float minTextAreaHeight = 100f;

    /// <summary>
    /// Its height is the laid-out height of the text up to the cursor; OnGUI_UpdateScroll reads
    /// only the height.
    /// </summary>
    private Rect cursorRect;
    private System.Action forceScrollAction { get; set; }
    private bool forceScroll = false;
    private Coroutine scrollCoroutine;

    /// <summary>
    /// Set during a focused OnGUI pass: rawCursorIndex is the TextEditor index and cursorIndex adds
    /// the IME composition length. Both return to -1 at the end of every pass, which
    /// UpdateTextAreaHeight treats as index 0 and GetCursorRect as no text before the cursor.
    /// </summary>
    private int rawCursorIndex = -1;
    private int cursorIndex = -1;
    private int previousCursorIndex = -1;
    private Vector2 graphicalCursorPosition = Vector2.zero;
    private int currentKeyControl;

    private bool _hasFocus;
    public bool HasFocus => _hasFocus;

    public System.Action<bool> OnFocusChanged { get; set; }
    public event System.Action<string> OnValueChanged;
    public event System.Action<KeyCode> OnCtrlKeyBind;

    private void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        // The private copy lets CurrentGUISkin rescale values without changing the GUISkin asset.
        _HighDPIGUISkin = Instantiate<GUISkin>(GUISkin);
        canvasScalerRef = GetComponentInParent<CanvasScaler>();

        TextAreaRtf.anchorMin = Vector2.zero;
        TextAreaRtf.anchorMax = Vector2.one;
        TextAreaRtf.offsetMin = new Vector2(TextAreaPadding.left, TextAreaPadding.top);
        TextAreaRtf.offsetMax = new Vector2(-TextAreaPadding.right, -TextAreaPadding.bottom);

        if (Application.isPlaying)
        {
            // Parented under the text area with a ContentSizeFitter so its height follows its
            // content; pivot (0,1) keeps the top-left corner fixed as it grows downward. It starts
            // inactive until Update decides.
            altTextArea = Instantiate(altTextAreaPrefab, TextAreaRtf.transform);
            altTextAreaRef = altTextArea.GetComponent<AlternativeTextArea>();
            altTextAreaRef.SetFromGUISkinProperties(GUISkin);

            // Flexible Height
            var contentSizefitterRef = altTextArea.AddComponent<ContentSizeFitter>();
            contentSizefitterRef.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            altTextArea.SetActive(false);

            var rtf = altTextArea.GetComponent<RectTransform>();
            rtf.offsetMin = Vector2.zero;
            rtf.offsetMax = Vector2.zero;
            rtf.pivot = new Vector2(0, 1);
        }

        // A per-instance name so FocusControl targets this area.
        if (string.IsNullOrEmpty(controlName))
        {
            controlName = this.GetHashCode().ToString();
        }
        // Ctrl+V pastes are forwarded to this editor, found by GameObject name.
        editorRef = GameObject.Find("BreakFastEditor").GetComponent<BreakFastEditor>();
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        if (altTextAreaRef != null)
        {
            if (altTextAreaRef.Text != text)
            {
                altTextAreaRef.Text = text;
            }
            bool hideAlternativeTextArea = HideTextArea || HideAllTextArea;
            if (forceToShow)
            {
                hideAlternativeTextArea = false;
            }
            // Active exactly when the IMGUI area is hidden, so only one of the two shows the text;
            // forceToShow keeps the IMGUI area and deactivates this one.
            altTextAreaRef.gameObject.SetActive(hideAlternativeTextArea);
        }

        // World height is in screen pixels, so dividing by scaleFactor gives canvas units: 600 px
        // at factor 2 becomes a 300-unit minimum.
        minTextAreaHeight = GetWorldRectangle(ScrollViewportRtf).height / canvasScalerRef.scaleFactor;

        if (Application.isPlaying)
        {
            BoundImageRef.sprite = (HasFocus) ? activeBoundSprite : normalBoundSprite;
        }
    }

    /// <summary>
    /// Measures the text with any IME composition inserted at the cursor, at the scaled width, then
    /// converts back to canvas units and adds padding. At factor 2, CalcHeight 240 becomes 120,
    /// plus padding 10 and 10 is 140, minus Round(1.5 × 2) = 3 gives 137. The LayoutElement gets at
    /// least minTextAreaHeight and the ScrollRect layout is rebuilt at once; the returned value is
    /// the unclamped height.
    /// </summary>
    public float UpdateTextAreaHeight()
    {
        try
        {
            GUIStyle castStyle = new GUIStyle(CurrentGUISkin.textArea);
            int tempRawIndex = rawCursorIndex < 0 ? 0 : rawCursorIndex;
            GUIContent castContent = new GUIContent(text.Insert(tempRawIndex, Input.compositionString));
            float emitHeight = castStyle.CalcHeight(castContent, TextAreaRtf.rect.width * canvasScalerRef.scaleFactor);
            emitHeight /= canvasScalerRef.scaleFactor;
            emitHeight += TextAreaPadding.bottom + TextAreaPadding.top;

            emitHeight -= Mathf.RoundToInt(1.5f * canvasScalerRef.scaleFactor); // TextArea特有のパディング値を修正

            // An unchanged height returns early, avoiding a layout rebuild on every OnGUI event.
            if (Mathf.Abs(LayoutElementRef.preferredHeight - emitHeight) < 0.000001f)
            {
                return LayoutElementRef.preferredHeight;
            }

            LayoutElementRef.preferredHeight = emitHeight < minTextAreaHeight ? minTextAreaHeight : emitHeight;
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRectRef.GetComponent<RectTransform>());

            return emitHeight;
        }
        catch (System.Exception e)
        {
            return LayoutElementRef.preferredHeight;
        }
    }

    /// <summary>
    /// Converts a RectTransform to a top-left-origin screen rect for IMGUI, taking world units as
    /// screen pixels; corners[1] is top-left, corners[3] bottom-right. With Screen.height 800,
    /// top-left (100,700) and bottom-right (400,500) give Rect(100, 100, 300, 200).
    /// </summary>
    public static Rect GetWorldRectangle(RectTransform r)
    {
        var corners = new Vector3[4];
        r.GetWorldCorners(corners);

        Rect newRect = new Rect(corners[1].x, Screen.height - corners[1].y, corners[3].x - corners[1].x, corners[1].y - corners[3].y);

        return newRect;
    }

    /// <summary>
    /// Returns a rect at the text area's top-left whose height is the measured height of the text
    /// before the cursor, composition included. With cursorIndex -1 the measured string is empty;
    /// an index beyond the string makes Substring throw, which OnGUI catches.
    /// </summary>
    private Rect GetCursorRect()
    {
        GUIStyle castStyle = new GUIStyle(CurrentGUISkin.textArea);
        string castString = text.Insert(rawCursorIndex < 0 ? 0 : rawCursorIndex, Input.compositionString);
        string cutString = "";
        if (castString.Length > 0 && cursorIndex > -1)
        {
            cutString = castString.Substring(0, cursorIndex);
        }
        GUIContent castContent = new GUIContent(cutString);
        float emitHeight = castStyle.CalcHeight(castContent, TextAreaRtf.rect.width * canvasScalerRef.scaleFactor);
        emitHeight /= canvasScalerRef.scaleFactor;
        var currentWorldRect = GetWorldRectangle(TextAreaRtf);
        Rect rect = new Rect(currentWorldRect.x, currentWorldRect.y, currentWorldRect.width, emitHeight);

        return rect;
    }
    /// <summary>
    /// Only records the request, since focus is set inside the next OnGUI; selectAll chooses
    /// between selecting everything and moving the cursor to the end.
    /// </summary>
    public void ForceFocus(bool selectAll)
    {
        isForceFocused = false;
        _selectAll = selectAll;
    }

    private bool _selectAll;
    private bool _setSelectAll;
    private bool _setTextEnd;
    private bool isForceFocused = true;

    private void OnGUI()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        if (BackgroundImageRtf == null)
        {
            return;
        }
        int controlId = -1;
        var cachedSkin = GUI.skin;

        GUI.skin = CurrentGUISkin;

        // Shifts the left edge out by 1.45 px per scale unit, keeps the right edge, and moves top
        // and bottom inward; at factor 2, (100, 50, 300, 400) becomes (97.1, 52.9, 302.9, 394.2).
        float scaledRayOffset = 1.45f * canvasScalerRef.scaleFactor;

        var scrollViewportWorldRect = GetWorldRectangle(ScrollViewportRtf);
        var expandedRect = new Rect
        {
            x = scrollViewportWorldRect.x - scaledRayOffset,
            y = scrollViewportWorldRect.y + scaledRayOffset,
            width = scrollViewportWorldRect.width + scaledRayOffset,
            height = scrollViewportWorldRect.height - (scaledRayOffset * 2)
        };

        var controlRect = OnGUI_UpdateInspectorViewport(expandedRect);

        Rect textAreaRect = default(Rect);
        using (new GUI.ClipScope(controlRect))
        {
            // GUI.TextArea is given the id after this one, so comparing it with keyboardControl
            // tells whether this area has focus.
            controlId = GUIUtility.GetControlID(FocusType.Keyboard) + 1;

            // Drawing inside ClipScope is relative to the clip rect, so the screen rect is shifted
            // by the clip origin.
            var worldRect = GetWorldRectangle(TextAreaRtf);

            textAreaRect = new Rect
            {
                x = worldRect.x - controlRect.x,
                y = worldRect.y - controlRect.y,
                width = worldRect.width,
                height = worldRect.height
            };

            GUI.SetNextControlName(controlName);
            bool showTextarea = !HideAllTextArea && !HideTextArea;
            if (forceToShow)
            {
                showTextarea = true;
            }
            if (showTextarea)
            {
                // Edits go through Algorithm.GetLFString and Algorithm.GetNFCNormalizedString
                // before being stored, then reach the alternative object, the height and
                // OnValueChanged.
                var emitTextArea = GUI.TextArea(textAreaRect, text);
                if (text != emitTextArea)
                {
                    text = Algorithm.GetNFCNormalizedString(Algorithm.GetLFString(emitTextArea));
                    altTextAreaRef.Text = text;
                    UpdateTextAreaHeight();
                    OnValueChanged?.Invoke(text);
                }
            }
        }

        // 選択解除（キーによる選択操作）
        bool hasKeyInput = (Event.current.isKey || Input.compositionString.Length > 0);

        bool hasKeyboardFocus = controlId == GUIUtility.keyboardControl;

        // Pending select-all or move-to-end waits until keyboardControl differs from
        // currentKeyControl, then acts on the focused control's TextEditor state object.
        if (_setSelectAll)
        {
            int KeyControl = GUIUtility.keyboardControl;
            if (currentKeyControl != KeyControl)
            {
                (GUIUtility.GetStateObject(typeof(TextEditor), KeyControl) as TextEditor).SelectAll();
                _setSelectAll = false;
            }
        }
        if (_setTextEnd)
        {
            int KeyControl = GUIUtility.keyboardControl;
            if (currentKeyControl != KeyControl)
            {
                (GUIUtility.GetStateObject(typeof(TextEditor), KeyControl) as TextEditor).MoveTextEnd();
                _setTextEnd = false;
            }
        }

        if (!isForceFocused)
        {
            GUI.FocusControl(controlName);
            _setSelectAll = _selectAll;
            _setTextEnd = !_selectAll;
            _hasFocus = true;
            isForceFocused = true;
        }

        if (hasKeyboardFocus)
        {
            Input.imeCompositionMode = IMECompositionMode.On;
            if (Event.current.type == EventType.Repaint)
            {
                // The text area sits relative to the clip rect, so the IME composition position is
                // offset by the clip origin on Repaint.
                Input.compositionCursorPos += new Vector2(controlRect.x, controlRect.y);
            }

            var currentKeyControl = GUIUtility.keyboardControl;
            TextEditor obj = (GUIUtility.GetStateObject(typeof(TextEditor), currentKeyControl) as TextEditor);

            rawCursorIndex = obj.cursorIndex;
            cursorIndex = rawCursorIndex + Input.compositionString.Length;
            // graphicalCursorPos is relative to the text area; adding both origins gives screen
            // coordinates.
            graphicalCursorPosition = controlRect.position + textAreaRect.position + obj.graphicalCursorPos;
            try
            {
                cursorRect = GetCursorRect();
            }
            catch(System.Exception e)
            {
                ;
            }
        }
        UpdateTextAreaHeight();

        // Scrolling runs only when the cursor moved since the last pass or typing or composing
        // happened.
        bool isCursorMoved = previousCursorIndex != cursorIndex;

        // 選択箇所のフォーカス
        if (hasKeyboardFocus && (isCursorMoved || hasKeyInput))
        {
            OnGUI_UpdateScroll();
            forceScroll = true;
        }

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
                // The editor handles the paste only when AppClipboard reports neither outside
                // image nor text data and the area sits under an IElementInspector.
                if (!(AppClipboard.HasOutsideImageData || AppClipboard.HasOutsideTextData))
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

        if (hasKeyboardFocus)
        {
            // Raised on every event while focused, for listeners of OnCtrlKeyBind.
            if (LegacyKeyboardShortcut.GetKeyCtrl(KeyCode.C))
            {
                OnCtrlKeyBind?.Invoke(KeyCode.C);
            }
        }

        // Keeps this pass's cursor for movement detection, then clears the indices so an unfocused
        // pass measures without a cursor.
        previousCursorIndex = cursorIndex;
        rawCursorIndex = -1;
        cursorIndex = -1;
    }

    /// <summary>
    /// Returns when the cursor point lies inside the trimmed viewport. Otherwise the normalized
    /// position (1 is the top) is 1 − cursor height / text height; a cursor within the top 40% of
    /// the viewport goes to 1 and values under 0.3 snap to 0. Text 1000, cursor 800, viewport 300
    /// gives 0.2, snapped to 0; cursor 100 gives 1.
    /// </summary>
    private void OnGUI_UpdateScroll()
    {
        var scrollViewportWorldRect = GetWorldRectangle(ScrollViewportRtf);
        scrollViewportWorldRect.height -= visibleHeightOffset * canvasScalerRef.scaleFactor;

        if (scrollViewportWorldRect.Contains(graphicalCursorPosition))
        {
            return;
        }

        float viewportHeight = ScrollViewportRtf.rect.height;
        float textAreaHeight = TextAreaRtf.rect.height;

        float cursorHeight = cursorRect.height;
        float gap = cursorHeight - viewportHeight;

        float cursorRateOfTextArea = cursorHeight / textAreaHeight;
        float scrollValue = 1f - cursorRateOfTextArea;
        if (gap < 0 && (viewportHeight * 0.4f) > cursorHeight)
        {
            scrollValue = 1f;
        }

        if (scrollValue < 0.3f)
        {
            scrollValue = 0f;
        }

        scrollRectRef.verticalNormalizedPosition = scrollValue;

        // The target is stored and enforced by a fresh coroutine, stopping any earlier one so only
        // the latest value is reapplied.
        forceScrollAction = () =>
        {
            scrollRectRef.verticalNormalizedPosition = scrollValue;
            return;
        };

        if (scrollCoroutine != null)
        {
            StopCoroutine(scrollCoroutine);
        }
        scrollCoroutine = StartCoroutine(delayedInvokeScroll(scrollValue));
    }

    /// <summary>
    /// While forceScroll is set, reapplies the stored scroll at most twice, once during
    /// StartCoroutine and once a frame later, then clears forceScroll.
    /// </summary>
    IEnumerator delayedInvokeScroll(float targetValue)
    {
        int frames = 1;
        while (forceScroll)
        {
            forceScrollAction();
            frames++;
            if (frames > 2)
            {
                break;
            }
            yield return null;
        }
        forceScroll = false;
        yield break;
    }
    /// <summary>
    /// Moves the top edge down to the inspector viewport's top when the rect starts above it,
    /// keeping the bottom and flooring height at 0; y 50, yMax 300, inspector top 120 gives y 120,
    /// height 180.
    /// </summary>
    private Rect OnGUI_UpdateInspectorViewport(Rect viewportRect)
    {
        Rect currentInspectorViewportRect = GetWorldRectangle(InspectorViewportRtf);

        Rect updateViewportRect = viewportRect;
        updateViewportRect.y = (viewportRect.y < currentInspectorViewportRect.y) ? currentInspectorViewportRect.y : viewportRect.y;
        float height = viewportRect.yMax - updateViewportRect.y;
        updateViewportRect.height = (height < 0) ? 0 : height;

        return updateViewportRect;
    }

    private void drawRectOnGUI(Rect rect, Color color)
    {
        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 1, color, 0, 0);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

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
