/*
 * Drives a dialog that previews the pages of a PDF document and collects the page selection and
 * DPI used to import them. SetDocument must be called before anything else: it stores the document
 * and mode, clears the preview cache, shows page 1, resets the range field, and shows or hides the
 * range and resolution controls according to the mode flags. The arrows and the page field move a
 * 1-based current page, and each page is rendered once at a small scale and cached by its 0-based
 * index. Buttons wired through AddAction build a PDFImportSettings from the mode, the select-all
 * toggle or the parsed range, and pass it to the caller's action. Any failure opens an error
 * dialog, and while that dialog exists, Update hides the text fields and skips the base update.
 */
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using System.Collections.Generic;
using UIWidgets;
using Cysharp.Threading.Tasks;
using System;
using System.Linq;
using System.Text.RegularExpressions;

public class PDFDialogManager : DialogManager
{
    /// <summary>
    /// Together with defaultPageIndices {0}, this default selects only the first page.
    /// </summary>
    static readonly string defaultText = "1-1";
    static readonly int[] defaultPageIndices = new int[1] { 0 };

    /// <summary>
    /// Flags enum, so Full sets both bits and HasFlag returns true for each of them; None shows
    /// neither control group.
    /// </summary>
    [System.Flags]
    public enum Mode
    {
        None = 0,
        PageRange = 1 << 0,
        Resolution = 1 << 1,
        Full = PageRange | Resolution
    }

    [Header("Preview")]
    public Image PreviewImageRef;
    public Button LeftArrowButtonRef;
    public Button RightArrowButtonRef;

    [Header("Select Pages")]
    public RectTransform[] PageTransforms;
    public InspectorTextField PageTextFieldRef;
    public InspectorTextField RangeTextFieldRef;
    public Toggle RangeToggleRef;
    public Toggle SelectAllToggleRef;

    [Header("Resolution")]
    public RectTransform[] ResolutionRectTransforms;
    public Toggle[] DpiToggles;

    /// <summary>
    /// Created in Start from DpiToggles and the values 72, 96 and 120; its selection writes into
    /// dpi through OnSelectedDpi.
    /// </summary>
    private ToggleManager<int> dpiToggleManager;
    /// <summary>
    /// Keyed by 0-based page index and replaced in SetDocument, so sprites from an earlier document
    /// are never shown for a new one.
    /// </summary>
    Dictionary<int, Sprite> previewedPages = new Dictionary<int, Sprite>();
    int dpi = PDFLoader.DefaultDpi;
    int[] pageIndices = null;

    PDFDocument document;

    /// <summary>
    /// Holds the 1-based number of the page being previewed, not a count; the arrow and submit
    /// handlers keep it between 1 and PageCount.
    /// </summary>
    int _selectedPageCount;
    /// <summary>
    /// Set when the error dialog is instantiated; through Unity's overloaded equality it reads as
    /// null once that GameObject is destroyed, which ends the hidden-field state in Update.
    /// </summary>
    GameObject pdfErrorDialog;

    Mode mode;

    public System.Action CloseDialog { get; set; }

    /// <summary>
    /// Get the dpi determined by the dpi-buttons
    /// </summary>
    public int Dpi
    {
        get { return dpi; }
    }

    /// <summary>
    /// Get the last displaying page number
    /// </summary>
    public int SelectedPageCount
    {
        get { return _selectedPageCount; }
    }

    /// <summary>
    /// Get the page length of the document
    /// </summary>
    public int PageCount
    {
        // Reads through document, so it throws a NullReferenceException if SetDocument has not
        // been called.
        get { return document.GetPageCount(); }
    }

    public bool IsShowingErrorDialog
    {
        get
        {
            return pdfErrorDialog != null;
        }
    }

    public void SetPageRangeActive(bool active)
    {
        foreach (var item in PageTransforms)
        {
            item.gameObject.SetActive(active);
        }
    }

    public void SetResolutionActive(bool active)
    {
        foreach (var item in ResolutionRectTransforms)
        {
            item.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Set the Document to be displayed.
    /// </summary>
    public void SetDocument(PDFDocument document, Mode mode = Mode.Full)
    {
        this.document = document;
        this.mode = mode;

        // Initialize params
        previewedPages = new Dictionary<int, Sprite>();
        // Page numbers in this class are 1-based, so this selects the first page.
        _selectedPageCount = 0 + 1;

        // Preview
        UpdatePreview(_selectedPageCount);

        // Range
        RangeTextFieldRef.Text = defaultText;
        pageIndices = defaultPageIndices;
        SelectAllToggleRef.isOn = true;
        RangeToggleRef.isOn = false;

        // Activation
        SetPageRangeActive((mode).HasFlag(Mode.PageRange));
        SetResolutionActive((mode).HasFlag(Mode.Resolution));
    }

    /// <summary>
    /// Get page as sprite. It may be a long process.
    /// </summary>
    private Sprite GetPageAsPreview(int pageCount)
    {
        // Converts the 1-based page number to the 0-based index that the document API and the
        // cache use.
        int index = pageCount - 1;
        PDFPage page = document.GetPage(index);
        // Uses scale 0.1 to keep preview textures much smaller than the 1f size PDFLoader uses for
        // the real import.
        Vector2 pageSize = page.GetPageSize(0.1f);
        Texture2D texture = document.Renderer.RenderPageToTexture(page, (int)pageSize.x, (int)pageSize.y);
        // The pivot is set to the bottom-left corner, and the whole texture is used.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
    }

    /// <summary>
    /// Get page as sprite, using the cached sprite if there is one.
    /// </summary>
    private Sprite GetPageAsPreviewIfNeeded(int pageCount)
    {
        int index = pageCount - 1;
        // Rendering is slow, so each page is rendered at most once for each SetDocument call.
        if (previewedPages.ContainsKey(index))
        {
            return previewedPages[index];
        }
        else
        {
            Sprite sprite = GetPageAsPreview(pageCount);
            previewedPages.Add(index, sprite);
            return sprite;
        }
    }

    /// <summary>
    /// Update image sprite.
    /// </summary>
    private void SetPreviewImage(Sprite previewImageSprite)
    {
        PreviewImageRef.sprite = previewImageSprite;
        // Lock Aspect Ratio
        PreviewImageRef.preserveAspect = true;
    }

    /// <summary>
    /// Show PDF loading error dialog.
    /// </summary>
    private DialogManager ShowPDFErrorDialog(string message)
    {
        _ = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

        Transform canvasTransform = GameObject.Find("EditorCanvas").transform;
        // Opens a clear modal blocker over the canvas; every button of the error dialog closes it
        // through groupIndex.
        var groupIndex = ModalHelper.Open(canvasTransform, null, Color.clear, null);
        GameObject obj = Instantiate(Resources.Load("Dialogs/PDFImportError") as GameObject, canvasTransform);
        DialogManager dialog = obj.GetComponent<DialogManager>();
        dialog.AddActionAll(() =>
        {
            ModalHelper.Close(groupIndex);
        });
        dialog.SetLabel(0, BreakFast.LanguageHelper.GetDialogString("PDFImportErrorTitle"));
        dialog.SetLabel(1, message);

        // Forces the layout to rebuild at once, so the title alignment is computed against the
        // final size of the dialog and not the size before the labels were set.
        LayoutRebuilder.ForceRebuildLayoutImmediate(obj.GetComponent<RectTransform>());
        dialog.UpdateLabelAlignment(0);

        // From here on, IsShowingErrorDialog is true, and Update hides both text fields and stops
        // the base update until the dialog is gone.
        pdfErrorDialog = obj;

        return dialog;
    }

    /// <summary>
    /// Start registers the field listeners and the DPI toggles; dpi begins at PDFLoader.DefaultDpi
    /// (96), which is one of the toggle values, so Select(dpi) marks a matching toggle.
    /// </summary>
    private void Start()
    {
        PageTextFieldRef.TextAlignment = TextAnchor.MiddleCenter;
        PageTextFieldRef.OnSubmit.AddListener(OnSubmitPageText);
        PageTextFieldRef.OnFocusChanged.AddListener(OnFocusChanged);

        RangeTextFieldRef.TextAlignment = TextAnchor.MiddleCenter;
        RangeTextFieldRef.OnSubmit.AddListener(OnSubmitRangeText);
        RangeTextFieldRef.OnFocusChanged.AddListener(OnFocusChanged);

        dpiToggleManager = new ToggleManager<int>(DpiToggles.ToList(), new int[] { 72, 96, 120 });
        dpiToggleManager.OnToggleSelected += OnSelectedDpi;
        dpiToggleManager.Select(dpi);
    }

    /// <summary>
    /// On selected dpi-button.
    /// </summary>
    private void OnSelectedDpi(int dpi)
    {
        this.dpi = dpi;
    }

    /// <summary>
    /// Chooses the pages in order of priority: without the PageRange flag, only the previewed page
    /// (SelectedPageCount - 1); with select-all on, every index from 0 to PageCount - 1; otherwise
    /// the parsed range. CloseDialog runs only after importAction returns, so a parse error or an
    /// exception thrown by the action leaves the dialog open and shows the error message instead.
    /// </summary>
    private void ImportPages(System.Action<PDFImportSettings> importAction)
    {
        try
        {
            if (!mode.HasFlag(Mode.PageRange))
            {
                PDFImportSettings settings = new PDFImportSettings(document, new int[] { SelectedPageCount - 1 }, Dpi);
                importAction(settings);
                CloseDialog?.Invoke();
                return;
            }
            else if (SelectAllToggleRef.isOn)
            {
                int[] all = Enumerable.Range(0, PageCount).ToArray();
                PDFImportSettings settings = new PDFImportSettings(document, all, Dpi);
                importAction(settings);
            }
            else
            {
                // Re-parses the field so text that was typed but never submitted is still used; on
                // success this also moves the preview to the first page of the range.
                OnSubmitRangeText(RangeTextFieldRef.Text);
                if (pageIndices != null)
                {
                    PDFImportSettings settings = new PDFImportSettings(document, pageIndices, Dpi);
                    importAction(settings);
                }
                else
                {
                    throw new System.Exception(BreakFast.LanguageHelper.GetDialogString("PDFImportRangeError"));
                }
            }
            CloseDialog?.Invoke();
        }
        catch (System.Exception e)
        {
            ShowPDFErrorDialog(e.Message);
        }
    }

    /// <summary>
    /// _Buttons comes from the base class; each click on the button at this index runs a full
    /// ImportPages pass with the given action.
    /// </summary>
    public void AddAction(int index, System.Action<PDFImportSettings> action)
    {
        _Buttons[index].onClick.AddListener(() =>
        {
            ImportPages(action);
        });
    }

    /// <summary>
    /// `?` --> `1`. Show PDF preview of the previous one.
    /// </summary>
    public void OnPressedLeftArrow()
    {
        // Clamps at the first page, so pressing left on page 1 keeps page 1 and just redraws it.
        if (_selectedPageCount < 2)
        {
            _selectedPageCount = 1;
        }
        else
        {
            _selectedPageCount--;
        }
        UpdatePreview(_selectedPageCount);
    }

    /// <summary>
    /// `?` --> `this.PageCount`. Show PDF preview of the next one.
    /// </summary>
    public void OnPressedRightArrow()
    {
        // Clamps at the last page; for a 10-page document, pressing right on page 10 keeps page
        // 10.
        if (_selectedPageCount >= PageCount)
        {
            _selectedPageCount = PageCount;
        }
        else
        {
            _selectedPageCount++;
        }
        UpdatePreview(_selectedPageCount);
    }

    /// <summary>
    /// Update displayed text.
    /// </summary>
    private void UpdateDisplayingPageText(int pageCount)
    {
        // Produces text such as "3 / 10". ParsePageExpressionToInt accepts this form back and
        // reads only the number before the slash.
        PageTextFieldRef.Text = $"{pageCount} / {PageCount}";
    }

    /// <summary>
    /// Update preview image by the specific page number.
    /// </summary>
    private void UpdatePreview(int pageCount)
    {
        Sprite sprite = GetPageAsPreviewIfNeeded(pageCount);
        SetPreviewImage(sprite);
        UpdateDisplayingPageText(pageCount);
    }

    /// <summary>
    /// On InputField focus was changed.
    /// </summary>
    private void OnFocusChanged(bool focus)
    {
        // Turns the IME on while either field is being edited and returns it to Auto when focus
        // leaves.
        if (focus)
        {
            Input.imeCompositionMode = IMECompositionMode.On;
        }
        else
        {
            Input.imeCompositionMode = IMECompositionMode.Auto;
        }
    }

    /// <summary>
    /// Listener of the InputField submit.
    /// </summary>
    private void OnSubmitPageText(string text)
    {
        // The parser returns -1 for malformed input or any value below 1, so such text falls into
        // the pageCount < 1 branch and is silently restored.
        int pageCount = ParsePageExpressionToInt(text);
        // A page past the end opens an error dialog with focus removed from the field; closing it
        // restores the current page text and focuses the field again.
        if (pageCount > PageCount)
        {
            var dialog = ShowPDFErrorDialog(string.Format(BreakFast.LanguageHelper.GetDialogString("PDFImportPageError"), pageCount));
            PageTextFieldRef.UnsetFocus();
            dialog.AddActionAll(() =>
            {
                UpdateDisplayingPageText(_selectedPageCount);
                PageTextFieldRef.ForceFocus();
            });
        }
        else if (pageCount < 1)
        {
            UpdateDisplayingPageText(_selectedPageCount);
        }
        else
        {
            _selectedPageCount = pageCount;
            UpdatePreview(_selectedPageCount);
        }
    }

    /// <summary>
    /// Listener of the InputField submit.
    /// </summary>
    private void OnSubmitRangeText(string text)
    {
        pageIndices = ParseRangeExpressionToIndices(text);
        if (pageIndices == null)
        {
            DialogManager dialog = ShowPDFErrorDialog(BreakFast.LanguageHelper.GetDialogString("PDFImportRangeError"));
            RangeTextFieldRef.UnsetFocus();
            dialog.AddActionAll(() =>
            {
                RangeTextFieldRef.Text = defaultText;
                RangeTextFieldRef.ForceFocus();
            });
        }
        else
        {
            // The indices are 0-based, so index 2 previews page 3.
            _selectedPageCount = pageIndices.First() + 1;
            UpdatePreview(_selectedPageCount);
        }
    }

    private int ParsePageExpressionToInt(string expression)
    {
        // Strips both ASCII spaces and ideographic (full-width) spaces before matching.
        string str = expression.Replace(" ", "").Replace("　", "");
        // The doubled braces in the interpolated string produce the regex quantifier {1,}, which
        // means one or more digits.
        string num = $@"[0-9]{{1,}}";
        string number = $@"^{num}/{num}$";

        int page = -1;

        // For "3/10", the result is 3; the total after the slash is ignored.
        if (Regex.IsMatch(str, number))
        {
            page = int.Parse(str.Split('/')[0]);
        }
        else if (Regex.IsMatch(str, $@"^{num}$"))
        {
            page = int.Parse(str);
        }
        else
        {
            return -1;
        }

        // Catches 0 (for example "0" or "0/10"), which the regex lets through.
        if (page >= 1)
        {
            return page;
        }

        return -1;
    }

    private int[] ParseRangeExpressionToIndices(string expression)
    {
        string str = expression.Replace(" ", "").Replace("　", "");
        // Limits each number to as many digits as PageCount has; for 250 pages the pattern becomes
        // [0-9]{1,3}, so input such as "0001" does not match.
        int digitCount = DigitCount(PageCount);
        string num = $"[0-9]{{1,{digitCount}}}";
        string number = $@"^{num}-{num}$";

        try
        {
            if (Regex.IsMatch(str, number))
            {
                int[] starts = str.Split('-').Select(s => int.Parse(s)).ToArray();
                int start = starts[0];
                int end = starts[1];
                // The range must start at 1 or later, end no later than PageCount, and not run
                // backward; for example, "5-3" is rejected.
                if (start < 1 || end > PageCount || start > end)
                {
                    throw new System.Exception($"{expression} is invalid");
                }
                // Converts to 0-based indices: "3-5" gives Range(2, 3), which is {2, 3, 4}.
                return Enumerable.Range(start - 1, end - start + 1).ToArray();
            }
            else if (Regex.IsMatch(str, $@"^{num}$"))
            {
                int start = int.Parse(str);
                if (start < 1 || start > PageCount)
                {
                    throw new System.Exception($"{expression} is invalid");
                }
                return new int[1] { start - 1 };
            }
            else
            {
                throw new System.Exception($"{expression} is invalid");
            }
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// For example, 250 gives Log10 of about 2.398, truncated to 2, plus 1, which is 3 digits; zero
    /// or a negative number gives 0.
    /// </summary>
    private static int DigitCount(int number)
    {
        if (number <= 0)
        {
            return 0;
        }
        else
        {
            return (int)Mathf.Log10(number) + 1;
        }
    }

    /// <summary>
    /// While an error dialog exists, both fields are hidden and base.Update is skipped, so this
    /// dialog's own per-frame handling pauses.
    /// </summary>
    protected override void Update()
    {
        RangeTextFieldRef.HideTextField = IsShowingErrorDialog;
        PageTextFieldRef.HideTextField = IsShowingErrorDialog;
        if (IsShowingErrorDialog)
        {
            return;
        }
        base.Update();
    }

    private void LateUpdate()
    {
        // LateUpdate runs after all Update calls, so this rounds the final position of the frame
        // to whole units.
        var position = transform.position;
        position.x = Mathf.Round(position.x);
        position.y = Mathf.Round(position.y);
        transform.position = position;
    }
}
