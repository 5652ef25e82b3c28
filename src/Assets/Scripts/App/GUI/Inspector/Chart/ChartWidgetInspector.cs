/*
 * Edits the chart settings of the selected chart widgets: chart type, unit type, usage guide, data
 * text, unit, vertical axis label, decimal places and digit separation. UpdateUI copies the first
 * element's chart into the controls and enables or dims the groups that apply to pie or bar
 * charts. Each handler builds modifications over all selected elements with
 * WidgetInspectorController.Apply, commits them through invokeCommitElements and then refreshes.
 * While the user types, validateChartData checks the data text, counts valid rows and queues a
 * rewrite with full-width digits converted, which OnGUI then runs. When the field loses focus, the
 * text is reformatted row by row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using BreakFast.ChartJS;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;
using LanguageEnum = BreakFast.LanguageEnum;
using LanguageHelper = BreakFast.LanguageHelper;


public class ChartWidgetInspector : WidgetInspectorBase
{
    /// <summary>
    /// Toggle lists for chart type, usage guide and unit type. Awake wraps each one in a
    /// ToggleManager with its own value set.
    /// </summary>
    [SerializeField] List<Toggle> designToggles = new List<Toggle>();
    [SerializeField] List<Toggle> usageToggles  = new List<Toggle>();
    [SerializeField] List<Toggle> unitToggles   = new List<Toggle>();
    
    ToggleManager<ElementWidget.ContentTypeChart.ChartType>          chartTypeToggleManager;
    ToggleManager<ElementWidget.ContentTypeChart.ChartUnitType>      chartUnitTypeToggleManager;
    ToggleManager<ElementWidget.ContentTypeChart.ChartUsageGuideType> chartUsageGuideTypeToggleManager;

    [SerializeField] InspectorScrollTextArea    chartDataTextArea;
    [SerializeField] TextMeshProUGUI            chartDataPlaceholderText;
    [SerializeField] Button                     pasteButton;
    [SerializeField] InspectorTextField         unitTextField;
    [SerializeField] Spinner                    decimalPlacesCountSpinner;
    [SerializeField] InputField                 decimalPlacesCountInputField;
    [SerializeField] Image                      spinnerBoundImage;
    [Header("Sprites")]
    [SerializeField] Sprite                     activeBoundSprite;
    [SerializeField] Sprite                     normalBoundSprite;
    [Header("CanvasGroup")]
    [SerializeField] CanvasGroup                ratioToggleGroup;
    [SerializeField] Toggle                     separateDigitToggle;
    [SerializeField] InspectorTextField         vLabelTextField;
    [SerializeField] CanvasGroup                vLabelGroup;
    [SerializeField] TextMeshProUGUI            itemCountText;
    [SerializeField] Image                      tooltipImage;
    [SerializeField] Sprite                     normalTooltipSprite;
    [SerializeField] Sprite                     disableTooltipSprite;
    /// <summary>
    /// Used only as the second figure in the item count label. Rows beyond it are still counted and
    /// stay in the data.
    /// </summary>
    [SerializeField] int                        maxItemCount = 6;

    /// <summary>
    /// Pending text rewrite queued by validateChartData, run once by OnGUI and then cleared. A
    /// newer validation replaces any rewrite that has not yet run.
    /// </summary>
    Action actionOnGUI;

    /// <summary>
    /// 全角数字文字列(文字列内部の、全角数字のみ)を半角に置き換える
    /// </summary>
    /// <param name="text">置き換え対象文字列</param>
    /// <returns>置き換え後文字列</returns>
    public static string NormalizeZenkakuToHankaku(string text)
    {
        // Works on a copy of the characters. Only full-width digits and the full-width comma
        // change; everything else passes through.
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            // 全角数値なら半角数値に変更
            if ('０' <= chars[i] && chars[i] <= '９')
            {
                // The byte cast keeps the low byte, and OR-ing with the space code sets bit 0x20.
                // Full-width zero U+FF10 gives 0x10 | 0x20 = 0x30, the ASCII '0'; full-width nine
                // U+FF19 gives 0x39, '9'.
                int charNumber = (byte)chars[i] | ' ';
                chars[i] = Convert.ToChar(charNumber);
            }
            // 全角カンマを半角カンマに変更
            else if ('，' == chars[i])
            {
                chars[i] = ',';
            }
        }
        return new string(chars);
    }

    public override void SetViewport(RectTransform viewport)
    {
        // Each text input gets the inspector viewport for its own scrolling.
        chartDataTextArea.InspectorViewportRtf = viewport;
        unitTextField.SetScrollViewport(viewport);
        vLabelTextField.SetScrollViewport(viewport);
    }

    public override void UpdateUI()
    {
        // Hidden when nothing is selected or when the first selected widget isn't a chart. A mixed
        // selection is shown through its first element.
        if (firstElement == null)
        {
            SetActive(false);
            return;
        }

        if (firstElement.Content.Type != WidgetType.Chart)
        {
            SetActive(false);
            return;
        }

        SetActive(true);

        var chart = firstElement.Content.Chart;
        
        chartDataTextArea.text = chart.DataSource;
        chartTypeToggleManager.Select(chart.Type);
        chartUnitTypeToggleManager.Select(chart.UnitType);
        chartUsageGuideTypeToggleManager.Select(chart.UsageGuideType);
        unitTextField.Text                            = chart.Unit;
        vLabelTextField.Text                          = chart.VerticalAxisLabel;
        decimalPlacesCountSpinner.Value               = chart.DecimalPlaces;
        // Set without notification so that showing the stored value doesn't fire
        // onSelectedSepareteDigit and commit it straight back.
        separateDigitToggle.SetIsOnWithoutNotify(chart.SeparateDigit);

        // Pie charts enable the ratio group and dim, disable and hide the vertical label field.
        // Bar charts do the reverse. Any other type enables both groups.
        switch (chart.Type)
        {
            case ElementWidget.ContentTypeChart.ChartType.Pie:
                ratioToggleGroup.alpha        = 1;
                ratioToggleGroup.interactable = true;
                vLabelGroup.alpha             = 0.3f;
                vLabelGroup.interactable      = false;
                vLabelTextField.HideTextField = true;
                break;
            case ElementWidget.ContentTypeChart.ChartType.Bar:
                ratioToggleGroup.alpha        = 0.3f;
                ratioToggleGroup.interactable = false;
                vLabelGroup.alpha             = 1;
                vLabelGroup.interactable      = true;
                vLabelTextField.HideTextField = false;
                break;
            default:
                ratioToggleGroup.alpha        = 1;
                ratioToggleGroup.interactable = true;
                vLabelGroup.alpha             = 1;
                vLabelGroup.interactable      = true;
                vLabelTextField.HideTextField = false;
                break;
        }

        // Also refreshes the item count and the tooltip for the data just loaded.
        validateChartData(chartDataTextArea.text);
    }

    void validateChartData(string text)
    {
        // Kept as a list so normalized lines can be written back by index and later joined into
        // the queued rewrite.
        List<string> normalizedLines = ChartRow.SplitLines(text).ToList();

        var itemCount = 0;
        var hasInvalidLine = false;
        for (int i = 0; i < normalizedLines.Count; i++)
        {
            var normalizedLine = normalizedLines[i];
            // Blank lines are skipped: they count neither as items nor as invalid, and they stay
            // in place in the rewrite.
            if (string.IsNullOrEmpty(normalizedLine) ||  string.IsNullOrWhiteSpace(normalizedLine))
            {
                continue;
            }
            try
            {
                var split = normalizedLine.Split(',');
                // Only a line with exactly two comma fields and a non-blank second field is
                // normalized. The second field is trimmed and its full-width digits converted, and
                // the first field is kept as is; for example "A, １２" becomes "A,12".
                if (split.Length == 2 &&
                    !string.IsNullOrWhiteSpace(split[1]) && !string.IsNullOrEmpty(split[1]))
                {
                    normalizedLines[i] = $"{split[0]},{NormalizeZenkakuToHankaku(split[1].Trim())}";
                    normalizedLine             = normalizedLines[i];
                }
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("[ParseZenkaku] {0}", e.Message);
            }
            try
            {
                // Parsed with zero decimal places purely as a validity check. The result is
                // discarded, and an exception marks the line invalid instead of stopping the loop.
                ChartRow.ParseCsvLine(normalizedLine, 0);
                itemCount++;
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("[ParseCsvLine] {0}", e.Message);
                hasInvalidLine = true;
            }
        }

        // The tooltip sprite and raycast target are switched on only when there is text and at
        // least one row failed to parse.
        var enable = !string.IsNullOrEmpty(text) && hasInvalidLine;
        tooltipImage.sprite        = enable ? normalTooltipSprite : disableTooltipSprite;
        tooltipImage.raycastTarget = enable;

        setItemCount(itemCount);
        
        // The normalized text is not written now but queued for the next OnGUI call, so the field
        // keeps the text as typed during this check.
        actionOnGUI = () =>
                 {
                     chartDataTextArea.text = string.Join("\n", normalizedLines);
                 };
    }

    void onDataChanged(string text)
    {
        validateChartData(text);
    }

    void setItemCount(int count)
    {
        // The localized format receives the valid row count as argument 0 and maxItemCount as
        // argument 1.
        var format = LanguageHelper.GetString(LanguageEnum.SectionType.ChartWidgetInspector, "ItemCount");
        itemCountText.text = string.Format(format, count, maxItemCount);
    }

    /// <summary>
    /// Shared by the data area, the unit field and the vertical label field. Work happens only when
    /// one of them loses focus.
    /// </summary>
    void onFocusChanged(bool focus)
    {
        if (!focus)
        {
            var chart      = firstElement.Content.Chart;
            // Changes are judged against the first element only, although the commit below writes
            // to every selected element.
            var isModified = chart.DataSource != chartDataTextArea.text;
            if (isModified)
            {
                // Each non-blank row is reparsed with the chart's decimal places and replaced by
                // ChartRow's string form. Blank rows are dropped, and a row that fails to parse is
                // logged and kept exactly as typed.
                var lines = ChartRow.SplitLines(chartDataTextArea.text);
                var parsedLines = new List<string>();
                foreach (var line in lines)
                {
                    if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    try
                    {
                        var chartRow = ChartRow.ParseCsvLine(line, chart.DecimalPlaces);
                        parsedLines.Add(chartRow.ToString());
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        parsedLines.Add(line);
                    }
                }
                chartDataTextArea.text = string.Join("\n", parsedLines);
            }

            // Commits only if the data, unit or vertical label differ from the first element, so
            // leaving a field unchanged sends nothing.
            if (isModified ||
                chart.Unit                != unitTextField.Text ||
                chart.VerticalAxisLabel   != vLabelTextField.Text)
            {
                var modifyElements = WidgetInspectorController.Apply(elements, content =>
                {
                    // All three text values are written together, whichever field lost focus.
                    content.Chart.DataSource        = chartDataTextArea.text;
                    content.Chart.Unit              = unitTextField.Text;
                    content.Chart.VerticalAxisLabel = vLabelTextField.Text;
                    return content;
                });
                invokeCommitElements(modifyElements);
                UpdateUI();
            }
        }
    }

    void onSpinnerChanged()
    {
        // The spinner value is read once, outside the lambda, so every element gets the same
        // count.
        var decimalPlacesCount = this.decimalPlacesCountSpinner.Value;
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Chart.DecimalPlaces = decimalPlacesCount;
            return content;
        });
        invokeCommitElements(modifyElements);
        UpdateUI();
    }

    void onSelectedChartType(ElementWidget.ContentTypeChart.ChartType chartType)
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Chart.Type = chartType;
            return content;
        });
        invokeCommitElements(modifyElements);
        UpdateUI();
    }

    void onSelectedChartUnitType(ElementWidget.ContentTypeChart.ChartUnitType chartUnitType)
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Chart.UnitType = chartUnitType;
            return content;
        });
        invokeCommitElements(modifyElements);
        UpdateUI();
    }

    void onSelectedChartUsageGuideType(ElementWidget.ContentTypeChart.ChartUsageGuideType chartUsageGuideType)
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Chart.UsageGuideType = chartUsageGuideType;
            return content;
        });
        invokeCommitElements(modifyElements);
        UpdateUI();
    }

    void onSelectedSepareteDigit(bool separate)
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Chart.SeparateDigit = separate;
            return content;
        });
        invokeCommitElements(modifyElements);
        UpdateUI();
    }

    void onClickPasteButton()
    {
        var clipboardData = GUIUtility.systemCopyBuffer;
        // An empty clipboard leaves the data unchanged.
        if (string.IsNullOrEmpty(clipboardData))
        {
            return;
        }
        // Tab-separated clipboard text becomes comma-separated, so "A\t10" is stored as "A,10".
        // The pasted text is committed as is, without the row reformatting done on focus loss.
        if (clipboardData.Contains("\t"))
        {
            clipboardData = clipboardData.Replace("\t", ",");
        }

        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Chart.DataSource = clipboardData;
            return content;
        });
        invokeCommitElements(modifyElements);
        UpdateUI();
    }

    void onCtrlKeyEvent(KeyCode keycode)
    {
        // On Ctrl+C, commas in the clipboard become tabs, the reverse of the paste conversion, so
        // "A,10" becomes "A\t10".
        if (keycode == KeyCode.C && GUIUtility.systemCopyBuffer.Contains(","))
        {
            GUIUtility.systemCopyBuffer = GUIUtility.systemCopyBuffer.Replace(",", "\t");
        }
    }

    void Awake()
    {
        // The managers are built in Awake so they exist before Start subscribes to them and before
        // UpdateUI selects values on them.
        chartTypeToggleManager = new ToggleManager<ElementWidget.ContentTypeChart.ChartType>(
                                                                 designToggles,
                                                                 new[]
                                                                 {
                                                                     ElementWidget.ContentTypeChart.ChartType.Pie,
                                                                     ElementWidget.ContentTypeChart.ChartType.Bar,
                                                                 });
        chartUnitTypeToggleManager = new ToggleManager<ElementWidget.ContentTypeChart.ChartUnitType>(
                                                                     unitToggles,
                                                                     new[]
                                                                     {
                                                                         ElementWidget.ContentTypeChart.ChartUnitType.None,
                                                                         ElementWidget.ContentTypeChart.ChartUnitType.Quantity,
                                                                         ElementWidget.ContentTypeChart.ChartUnitType.Ratio,
                                                                     });
        chartUsageGuideTypeToggleManager = new ToggleManager<ElementWidget.ContentTypeChart.ChartUsageGuideType>(
                                                                          usageToggles,
                                                                          new[]
                                                                          {
                                                                              ElementWidget.ContentTypeChart.ChartUsageGuideType.None,
                                                                              ElementWidget.ContentTypeChart.ChartUsageGuideType.Show,
                                                                          });
    }

    // Use this for initialization
    void Start()
    {
        // These three data-area events drive the focus-loss commit, live validation and the
        // clipboard tab conversion.
        chartDataTextArea.OnFocusChanged += onFocusChanged;
        chartDataTextArea.OnValueChanged += onDataChanged;
        chartDataTextArea.OnCtrlKeyBind += onCtrlKeyEvent;

        chartTypeToggleManager.OnToggleSelected     += onSelectedChartType;
        chartUnitTypeToggleManager.OnToggleSelected += onSelectedChartUnitType;
        chartUsageGuideTypeToggleManager.OnToggleSelected += onSelectedChartUsageGuideType;
        
        pasteButton.onClick.AddListener(onClickPasteButton);
        unitTextField.OnFocusChanged.AddListener(onFocusChanged);
        // Passed by ref; the helper ties the spinner's input to onSpinnerChanged.
        WidgetInspectorController.BindSpinnerInputEvents(ref decimalPlacesCountSpinner, onSpinnerChanged);
        separateDigitToggle.onValueChanged.AddListener(onSelectedSepareteDigit);
        vLabelTextField.OnFocusChanged.AddListener(onFocusChanged);
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame: the spinner frame shows the active sprite only while its input
        // field has focus.
        spinnerBoundImage.sprite = decimalPlacesCountInputField.isFocused
                                   ? activeBoundSprite
                                   : normalBoundSprite;

        // The placeholder appears only when the data area is empty and not focused.
        var showPlaceholder = string.IsNullOrEmpty(chartDataTextArea.text) && !chartDataTextArea.HasFocus;
        chartDataPlaceholderText.gameObject.SetActive(showPlaceholder);
    }

    void OnGUI()
    {
        // Runs a queued rewrite once and clears it, so each validateChartData result is applied at
        // most once.
        if (actionOnGUI != null)
        {
            actionOnGUI();
            actionOnGUI = null;
        }
    }
}
