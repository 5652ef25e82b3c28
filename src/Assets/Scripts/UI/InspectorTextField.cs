/*
 * Draws an IMGUI text or password field each OnGUI pass over the screen rectangle of a uGUI
 * RectTransform, clipped to an optional scroll viewport, and writes the edited string back into
 * Text. Update tracks focus from left clicks and raises OnChanged when the text differs from the
 * last reported value. It also keeps a prefab-created text object in sync, shown in place of the
 * field while the hide flags apply. OnGUI applies a skin copy scaled by the parent CanvasScaler
 * and raises OnSubmit on Return. Start must run before OnGUI, because it creates that skin copy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
public class InspectorTextField : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
    [SerializeField]
    private IMECompositionMode imeCompositionMode = IMECompositionMode.On;
    /// <summary>
    /// Passed to GUI.TextField, where -1 means no limit; the password branch does not pass it.
    /// </summary>
    public int MaxLength = -1;
    [SerializeField]
    private string controlName = "";

    public class FocusEvent : UnityEvent<bool> { }

    public class ChangeEvent : UnityEvent<string> { }

    public class SubmitEvent : UnityEvent<string> { }

    /// <summary>
    /// Raised with true when a click gains focus and false when a click elsewhere loses it;
    /// UnsetFocus and ForceFocus change focus without raising it.
    /// </summary>
    public FocusEvent OnFocusChanged = new FocusEvent();

    public ChangeEvent OnChanged = new ChangeEvent();

    public SubmitEvent OnSubmit = new SubmitEvent();

    public TextAnchor TextAlignment = TextAnchor.MiddleLeft;
    
    /// <summary>
    /// Static, so one flag is shared by every field; it combines with the per-field HideTextField
    /// according to hideTextCondition.
    /// </summary>
    public static bool HideAllTextField = false;

    public bool HideTextField = false;

    #region UnityInspector
    /// <summary>
    /// NumberOnly is drawn exactly like RawText; no character filtering happens here.
    /// </summary>
    public enum TextFieldStyle { RawText, PasswordText, NumberOnly }
    public enum HideTextCondition { Or, And }

    [Header("Style")]
    [SerializeField]
    public TextFieldStyle textFieldStyle;
    [SerializeField]
    HideTextCondition hideTextCondition = HideTextCondition.Or;
    [SerializeField]
    Image boundImage;
    [SerializeField]
    Sprite activeBoundSprite;
    [SerializeField]
    Sprite normalBoundSprite;
    #endregion

    #region variable
    [Header("Behaviour")]
    [SerializeField]
    bool immutable;
    [SerializeField]
    private string text;

    public bool Immutable {
        get { return immutable; }
        set { this.immutable = value; }
    }

    [SerializeField]
    RectTransform textFieldTransform;

    [SerializeField]
    RectTransform scrollViewportRectTransform;

    [SerializeField]
    GameObject altTextPrefab;

    [SerializeField]
    bool isEnableTabFocusControl = false;

    [SerializeField]
    bool hasFocus;
    public bool HasFocus { get { return hasFocus; } }

    public string ControlName { get { return controlName; } }

    /// <summary>
    /// Never yields null; a null assignment is stored as "".
    /// </summary>
    public string Text {
        get {
            if (text == null) {
                return "";
            } else {
                return text;
            }
        }
        set {
            if (value == null) {
                this.text = "";
            } else {
                this.text = value;
            }
        }
    }
    private AlternativeTextArea alternativeTextArea;
    /// <summary>
    /// Last text reported through OnChanged. It starts as "", so a non-empty initial Text fires
    /// OnChanged on the first focused Update.
    /// </summary>
    private string preText = "";
    /// <summary>
    /// False means a focus request from ForceFocus is pending for the next OnGUI pass.
    /// </summary>
    private bool isForceFocused = true;
    public GUISkin GUISkin;
    private GUISkin _HighDPIGUISkin;
    /// <summary>
    /// Latch that makes one held Return press submit once, until its KeyUp arrives.
    /// </summary>
    private bool isReturnKeyPressed;

    /// <summary>
    /// Rewrites the shared _HighDPIGUISkin copy on every access; the source GUISkin is left
    /// unchanged. Sizes are multiplied by the parent CanvasScaler's factor, e.g. fontSize 14 at
    /// scale 1.5 gives 21. Backgrounds are cleared so the uGUI Image behind stays visible. The
    /// parent CanvasGroup alpha multiplies the text alpha, e.g. 0.5 × 1 gives 0.5.
    /// </summary>
    private GUISkin CurrentGUISkin {
        get {

            CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler>();
            CanvasGroup canvasGroup = GetComponentInParent<CanvasGroup>();

            _HighDPIGUISkin.textField.fontSize = Mathf.RoundToInt(GUISkin.textField.fontSize * canvasScaler.scaleFactor);

            _HighDPIGUISkin.textField.alignment = TextAlignment;

            _HighDPIGUISkin.textField.overflow.left = Mathf.RoundToInt(GUISkin.textField.overflow.left * canvasScaler.scaleFactor);
            _HighDPIGUISkin.textField.overflow.right = Mathf.RoundToInt(GUISkin.textField.overflow.right * canvasScaler.scaleFactor);
            _HighDPIGUISkin.textField.overflow.top = Mathf.RoundToInt(GUISkin.textField.overflow.top * canvasScaler.scaleFactor);
            _HighDPIGUISkin.textField.overflow.bottom = Mathf.RoundToInt(GUISkin.textField.overflow.bottom * canvasScaler.scaleFactor);

            _HighDPIGUISkin.textField.normal.background = null;
            _HighDPIGUISkin.textField.hover.background = null;
            _HighDPIGUISkin.textField.focused.background = null;

            if (canvasGroup != null) {
                var newColor = GUISkin.textField.normal.textColor;
                newColor.a = canvasGroup.alpha * newColor.a;
                _HighDPIGUISkin.textField.normal.textColor = newColor;
            }

            return _HighDPIGUISkin;
        }
    }
    #endregion

    #region MonoBehaviour
    public void SetScrollViewport(RectTransform rtf) {
        scrollViewportRectTransform = rtf;
    }

    /// <summary>
    /// Runs only in play mode. It copies the unscaled font settings from GUISkin and starts
    /// inactive; Update toggles it on while the field is hidden.
    /// </summary>
    void createAltText() {
        if (Application.isPlaying) {
            GameObject altText = Instantiate<GameObject>(altTextPrefab, this.transform);
            this.alternativeTextArea = altText.GetComponent<AlternativeTextArea>();
            this.alternativeTextArea.TextComponent.font = this.GUISkin.textField.font;
            this.alternativeTextArea.TextComponent.fontSize = this.GUISkin.textField.fontSize;
            this.alternativeTextArea.TextComponent.fontStyle = this.GUISkin.textField.fontStyle;
            this.alternativeTextArea.TextComponent.color = this.GUISkin.textField.normal.textColor;
            altText.SetActive(false);
        }
    }

    void Start() {
        // Must precede any OnGUI pass, since CurrentGUISkin writes into this copy.
        this._HighDPIGUISkin = Instantiate(this.GUISkin);
        if (controlName == "" || controlName == null) {
            controlName = this.GetHashCode().ToString();
        }
        this.createAltText();

        this.detectFocus();
    }

    void Update() {
        if (!Application.isPlaying) {
            return;
        }
        this.detectFocus();
        if (this.hasFocus) {
            this.detectChanged();
        }

        if (this.alternativeTextArea != null) {
            // Comparing first avoids reassigning the same string every frame.
            if (this.alternativeTextArea.Text != this.Text) {
                this.alternativeTextArea.Text = this.Text;
            }

            switch (hideTextCondition) {
                case HideTextCondition.And:
                    alternativeTextArea.gameObject.SetActive(HideAllTextField && HideTextField);
                    break;
                case HideTextCondition.Or:
                    alternativeTextArea.gameObject.SetActive(HideAllTextField || HideTextField);
                    break;
            }
        }

        if (boundImage != null && activeBoundSprite != null && normalBoundSprite != null) {
            boundImage.sprite = (HasFocus) ? activeBoundSprite : normalBoundSprite;
        }
    }

    /// <summary>
    /// Only called while focused, so a Text set from code while unfocused is reported on the next
    /// focused frame.
    /// </summary>
    void detectChanged() {
        if (this.preText != this.Text) {
            this.OnChanged.Invoke(this.Text);
            this.preText = this.Text;
        }
    }

    /// <summary>
    /// Acts only on frames where the left button goes down; focus is otherwise kept as is.
    /// </summary>
    void detectFocus() {
        if (Input.GetMouseButtonDown(0)) {
            if (HideTextField || HideAllTextField) {
                this.hasFocus = false;
                return; 
            }

            var rayCastData = new PointerEventData(EventSystem.current);
            rayCastData.position = Input.mousePosition;
            if (rayCastData.isFocused(this)) {
                if (!hasFocus) {
                    this.hasFocus = true;
                    this.OnFocusChanged.Invoke (hasFocus);
                }
                return;
            } else {
                if (hasFocus) {
                    this.OnFocusChanged.Invoke(false);
                }
                this.hasFocus = false;
            }
        }
    }

    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. The y axis is flipped
    /// because GUI coordinates start at the top. Example: top-left (100,500), bottom-right
    /// (300,460), screen height 800 gives Rect(100,300,200,40).
    /// </summary>
    static Rect GetWorldRectangle(RectTransform r) {
        Vector3[] c = new Vector3[4];
        r.GetWorldCorners(c);
        return new Rect(c[1].x, Screen.height - c[1].y, c[3].x - c[1].x, c[1].y - c[3].y);
    }

    /// <summary>
    /// Unity calls this several times per frame, once per GUI event (layout, repaint, input), so
    /// the key checks below see each event separately.
    /// </summary>
    void OnGUI() {
        if (!Application.isPlaying) {
            return;
        }
        switch (this.hideTextCondition) {
            case HideTextCondition.And:
                if (HideAllTextField && this.HideTextField) return;
                break;
            case HideTextCondition.Or:
                if (HideAllTextField || this.HideTextField) return;
                break;
        }
        
        CanvasGroup canvasGroup = GetComponentInParent<CanvasGroup>();
        CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler>();
        Rect controllWorldRect = GetWorldRectangle(textFieldTransform);
        // Without a viewport, the field clips to its own rectangle.
        Rect scrollViewportWorldRect = GetWorldRectangle(scrollViewportRectTransform == null ? textFieldTransform : scrollViewportRectTransform);

        var beforeSkin = GUI.skin;
        GUI.skin = this.CurrentGUISkin;

        // Inside a ClipScope, GUI coordinates are relative to the clip rectangle, hence the
        // subtraction below.
        using (new GUI.ClipScope(scrollViewportWorldRect)) {
            Rect relativeRect = new Rect(controllWorldRect.x - scrollViewportWorldRect.x, controllWorldRect.y - scrollViewportWorldRect.y, controllWorldRect.width, controllWorldRect.height);

            // Must directly precede the control call, or the name binds to a different control.
            GUI.SetNextControlName (controlName);

            switch (this.textFieldStyle) {
                case TextFieldStyle.NumberOnly:
                case TextFieldStyle.RawText:
                    if (immutable) {
                        GUI.TextField (relativeRect, this.Text, MaxLength);
                    } else {
                        Text = GUI.TextField (relativeRect, this.Text, MaxLength);
                    }
                    break;
                case TextFieldStyle.PasswordText:
                    if (immutable) {
                        GUI.PasswordField (relativeRect, this.Text, '*');
                    } else {
                        Text = GUI.PasswordField (relativeRect, this.Text, '*');
                    }
                    break;
            }
        }

        // Deferred to OnGUI because GUI.FocusControl only works during a GUI event.
        if (!isForceFocused) {
            GUI.FocusControl(controlName);
            this.hasFocus = true;
            isForceFocused = true;
        }

        if (hasFocus) {
            // An empty compositionString means no IME input is in progress, so a Return that
            // confirms a composition does not submit. Empty text is never submitted.
            if (Event.current.keyCode == KeyCode.Return 
                && Input.compositionString.Length < 1
                && Text != ""
                && !isReturnKeyPressed) {
                this.OnSubmit.Invoke(Text);
                isReturnKeyPressed = true;
            }

            if(isReturnKeyPressed && Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Return) {
                isReturnKeyPressed = false;
            }

            // Consuming Tab keeps IMGUI from moving keyboard focus to another control.
            if (!isEnableTabFocusControl) {
                if (Event.current.keyCode == KeyCode.Tab || Event.current.character == '\t') {
                    Event.current.Use();
                }
            }

            Input.imeCompositionMode = this.imeCompositionMode;
            if (Event.current.type == EventType.Repaint) {
                Input.compositionCursorPos += new Vector2(controllWorldRect.x, controllWorldRect.y);
            }
        }

        // for key event
        if (Event.current.isKey && hasFocus && (Event.current.keyCode == KeyCode.A && Event.current.control)) {
            SelectAll();
        }
    }

    /// <summary>
    /// Works on whatever control owns GUIUtility.keyboardControl, not necessarily this field.
    /// </summary>
    public void SelectAll() {
        int controlID = GUIUtility.keyboardControl;
        TextEditor editor = GUIUtility.GetStateObject(typeof(TextEditor), controlID) as TextEditor;

        editor.SelectAll();
    }

    /// <summary>
    /// Each call adds another set of listeners, so calling it twice forwards every event twice.
    /// </summary>
    public void AddEvent(ISearchTextField textField) {
        this.OnFocusChanged.AddListener((bool focus) => {
            textField.OnFocusChanged(focus);
        });

        this.OnChanged.AddListener((string inputText) => {
            textField.OnChanged(inputText);
        });

        this.OnSubmit.AddListener((string inputText) => {
            textField.OnSubmit(inputText);
        });
    }

    /// <summary>
    /// Changes neither OnFocusChanged nor the IMGUI keyboard focus; only the focus state used here
    /// and by Update.
    /// </summary>
    public void UnsetFocus() {
        hasFocus = false;
    }

    /// <summary>
    /// Also resets the Return latch, so a Return arriving after the refocus can submit.
    /// </summary>
    public void ForceFocus() {
        isForceFocused = false;
        isReturnKeyPressed = false;
    }

    /// <summary>
    /// These empty drag handlers make the EventSystem deliver drags to this object, so they are not
    /// passed to a parent handler.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) {
    }

    public void OnEndDrag(PointerEventData eventData) {
    }

    public void OnDrag(PointerEventData eventData) {
    }
    #endregion
}
