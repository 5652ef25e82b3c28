/*
 * Inspector panel that edits the pictogram content of the selected widgets: glyph, font style,
 * rotation, scale, flips, color mode and custom color, height and a link URL. UpdateUI copies the
 * first selected element's pictogram into every control. Each control handler compares the new
 * value with that element, writes it into all selected elements through
 * WidgetInspectorController.Apply, commits the result and calls UpdateUI again. Two icon grids,
 * the full font and the recent-use history, show the current glyph highlighted with a rich-text
 * color tag, and a search box can narrow the full grid. Awake must build the toggle and button
 * managers before Start subscribes to them, and the lockScroll flag is shared between the edit
 * handlers and scrollToSelectedIcon.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections.ObjectModel;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

using BreakFast;

/// <summary>
/// Relies on firstElement, elements and invokeCommitElements from WidgetInspectorBase; firstElement
/// supplies the values shown, while edits go to every element in elements.
/// </summary>
public class PictogramWidgetInspector : WidgetInspectorBase
{
	[SerializeField]
	private TextMeshProUGUI searchLabetText = null;

	[SerializeField]
	private InspectorTextField searchTextField = null;

    [SerializeField]
	private IconFont recentlyIconFont;

	[SerializeField]
	private IconFont iconFont;

	[SerializeField]
	private IconFontStyleList fontStyleList;

	[SerializeField]
	private TextMeshProUGUI recentlyTitleText;

	[SerializeField]
	private TextMeshProUGUI allTitleText;

	[Header("Transform")]
	[SerializeField]
	private RotationSpinner rotationSpinner;

	[SerializeField]
	private Image rotationSpinnerLineImage;

	[SerializeField]
	private ScaleSpinner scaleSpinner;

	[SerializeField]
	private Image scaleSpinnerLineImage;

	[SerializeField]
	private Toggle verticalFlipToggle;

	[SerializeField]
	private Toggle horizontalFlipToggle;

	[Header("Color")]
	[SerializeField]
	private Toggle colorAutoToggle;

	[SerializeField]
	private Toggle colorCustomToggle;

	[SerializeField]
	private CanvasGroup customColorGroup;

	[SerializeField]
	private ColorHexInputField customColorInputField;

	[SerializeField]
	private PercentageInputField customColorAlphaInputField;

	[SerializeField]
	private Image[] customColorBoundImages;

	[SerializeField]
	private Image customColorLineImage;

	[SerializeField]
	private Image customColorImage;

	[SerializeField]
	private Color normalIconColor = Color.white;

	[SerializeField]
	private Color activeIconColor = Color.white;

	[SerializeField]
	private List<Button> colorButtons = new List<Button>();

	[SerializeField]
	private RectTransform listViewport;

	[SerializeField]
	private ScrollRect scrollRect;

	[Header("Layout")]
	[SerializeField]
	private List<Toggle> sizeToggles = new List<Toggle>();

	[SerializeField]
	private List<Toggle> heightToggles = new List<Toggle>();

	[Header("LinkToURL")]
	[SerializeField]
	private Button openLinkButton;

	[SerializeField]
	private Toggle linkToUrlToggle;

	[SerializeField]
	private InspectorTextArea linkUrlTextArea;

	[Header("Sprites")]
	[SerializeField]
	private Sprite normalBoundSprite;

	[SerializeField]
	private Sprite activeBoundSprite;

	/// <summary>
	/// Built in Awake from colorAutoToggle and colorCustomToggle, paired with Auto and Custom in
	/// that order.
	/// </summary>
	private ToggleManager<BreakFast.ElementWidget.ContentTypePictogram.ColorMode> colorToggleManager;
	/// <summary>
	/// Built in Awake from heightToggles and the values Low, Medium and High, listed in that order.
	/// </summary>
	private ToggleManager<BreakFast.HightType> heightToggleManager;
	/// <summary>
	/// Each button's value is the color of its image as captured in Awake.
	/// </summary>
	private ButtonManager<Color> colorButtonManager;

	/// <summary>
	/// Set by the edit handlers just before UpdateUI so that scrollToSelectedIcon does not jump to
	/// an off-screen selection after a user edit. UpdateUI clears it after a UniTask yield.
	/// </summary>
	private bool lockScroll = false;

	private static readonly char[] emptyCharArray = new char[0];

	public override void SetViewport(RectTransform viewport)
	{
		this.searchTextField.SetScrollViewport(viewport);
	}

	/// <summary>
	/// Hides the whole panel when nothing is selected or when the first element is not a pictogram.
	/// </summary>
	public override void UpdateUI()
	{
		if (firstElement == null)
		{
			gameObject.SetActive(false);
			return;
		}

		if (firstElement.Content.Type != BreakFast.WidgetType.Pictogram)
		{
			gameObject.SetActive(false);
			return;
		}
		this.SetActive(true);

		var content = this.firstElement.Content.Pictogram;

		// The font style goes to the style list and to both grids before any glyph is laid out, so
		// the positions read below belong to the right font.
		this.fontStyleList.ApplySelection(content.FontStyle);
		this.iconFont.CurrentFontStyle = content.FontStyle;
		this.recentlyIconFont.CurrentFontStyle = content.FontStyle;
		this.rotationSpinner.Value = content.Rotation;
		this.scaleSpinner.Value = content.Scale;
		// SetIsOnWithoutNotify keeps the refresh from re-entering the flip handlers. Even when a
		// control echoes a value back, each handler returns early because the value equals the
		// stored one.
		this.horizontalFlipToggle.SetIsOnWithoutNotify(content.HorizontalFlip);
		this.verticalFlipToggle.SetIsOnWithoutNotify(content.VerticalFlip);
		this.colorToggleManager.Select(content.IconColorMode);

		this.customColorInputField.Value = content.CustomColorCode;
		this.customColorAlphaInputField.Value = content.CustomColorAlpha;
		this.customColorImage.color = content.GetIconColor();

        this.heightToggleManager.Select(content.HeightType);

		// The grid must be parsed and meshed now so that TryGetCharLocalPosition in
		// scrollToSelectedIcon sees current glyph positions.
		this.iconFont.ParseInputTextImmediately();
		this.iconFont.ForceMeshUpdate();

		scrollToSelectedIcon(content.IconUnicode);

		// Highlights the glyph immediately. applySelectionYield repeats this one frame later,
		// after the grids may have rebuilt their text.
		this.replaceCharCode(content.IconUnicode, getRGBString(content.IconUnicode));

		this.applySelectionYield();

		this.linkToUrlToggle.SetIsOnWithoutNotify(content.LinkToURL);
		this.linkUrlTextArea.text = content.LinkedURL;

		// Deferred so that any scroll work triggered during this frame still sees lockScroll as
		// true.
		Algorithm.RunAfterUniTaskYield(() => this.lockScroll = false);
	}

	/// <summary>
	/// The given alpha replaces the alpha of the chosen color. Update passes 0.5, so the focus
	/// lines stay half transparent.
	/// </summary>
	private void updateImageColor(ref Image image, bool isFocused, float alpha = 1)
	{
		Color color = isFocused ? this.activeIconColor : normalIconColor;
		color.a = alpha;
		image.color = color;
	}

	private void updateTextBoundSprite(ref Image image, bool isFocused)
	{
		image.sprite = isFocused ? activeBoundSprite : normalBoundSprite;
	}

	/// <summary>
	/// Copying to a list copies only references, so changing the sprite still reaches the images in
	/// the array.
	/// </summary>
	private void updateTextBoundSprites(ref Image[] images, bool isFocused)
	{
		List<Image> imageList = images.ToList();
		for(int i = 0; i < imageList.Count; i++)
		{
			var image = imageList[i];
			this.updateTextBoundSprite(ref image, isFocused);
		}
	}

	/// <summary>
	/// Keeps the selected glyph in view. y is the glyph's distance from the top of the scroll
	/// content, minus an 8-pixel margin, and normalized converts it to a ScrollRect position where
	/// 1 is the top. Example: content 1000 and viewport 200 with y = 400 give 400 / 800 = 0.5, and
	/// 1 - 0.5 = 0.5. If the glyph is not found, the list goes back to the top.
	/// </summary>
	private void scrollToSelectedIcon(char iconCharCode)
	{
		var scrollContent = this.scrollRect.content;
		var contentHeight = scrollContent.rect.height;
		var localPosition = Vector2.zero;

		if(iconFont.TryGetCharLocalPosition(iconCharCode, out localPosition) == true)
		{
			float y = Mathf.Abs(localPosition.y) + Mathf.Abs(iconFont.rectTransform.anchoredPosition.y) - 8;

			float normalized = y / (contentHeight - this.listViewport.rect.height);
				normalized = Mathf.Clamp01(1 - normalized);

			// areaY is the height of the viewport's top edge above the bottom of the content, and
			// limitMaxY is the height of its bottom edge. At position 0.5 with the numbers above,
			// areaY = 600 and limitMaxY = 400.
			float areaY = Mathf.Lerp(this.listViewport.rect.height, contentHeight, scrollRect.verticalNormalizedPosition);

			float limitMaxY = areaY - this.listViewport.rect.height;
			float limitMinY = contentHeight - y;

			// The glyph is already visible, since limitMinY is its own height above the content
			// bottom. With y = 500, limitMinY = 500, which lies between 400 and 600.
			if (areaY >= limitMinY && limitMinY >= limitMaxY)
			{
				// The view does not move to the glyph here. The layouts are rebuilt and, if the
				// content grew, the position is lowered by that growth as a share of the new
				// height. Example: 1000 growing to 1100 gives 100 / 1100, about 0.09. Shrinking
				// gives 0.
				var before = contentHeight;

				LayoutRebuilder.ForceRebuildLayoutImmediate(this.allTitleText.rectTransform);
				LayoutRebuilder.ForceRebuildLayoutImmediate(this.recentlyIconFont.rectTransform);
				LayoutRebuilder.ForceRebuildLayoutImmediate(this.recentlyTitleText.rectTransform);
				LayoutRebuilder.ForceRebuildLayoutImmediate(iconFont.rectTransform);

				LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContent);

				var after = scrollContent.rect.height;

				float ratio = Mathf.Max(after - before,0) / (after);

				scrollRect.verticalNormalizedPosition -= ratio;
				return;
			}
			// After a user edit, an off-screen selection leaves the scroll position as it is.
			if(lockScroll == true)
			{
				return;
			}
			scrollRect.verticalNormalizedPosition = normalized;
		}
        else
		{
			scrollRect.verticalNormalizedPosition = 1;
		}
	}

	private string getRGBString(char unicode)
	{
		// ToHtmlStringRGB yields six hex digits with no alpha, so the highlight always uses
		// activeIconColor at full opacity.
		return string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGB(activeIconColor), unicode);
	}

	/// <summary>
	/// Rewrites both grids from their parsed text, replacing every occurrence of the glyph with the
	/// markup.
	/// </summary>
	private void replaceCharCode(char charCode, string replace)
	{
		var iconFontText = this.iconFont.GetParsedText();
		this.iconFont.text = iconFontText.Replace(charCode.ToString(), replace);

		var recentlyIconFontText = this.recentlyIconFont.GetParsedText();
		this.recentlyIconFont.text = recentlyIconFontText.Replace(charCode.ToString(), replace);
	}

	/// <summary>
	/// registerHistory is false for clicks from the recent grid, so choosing a recent icon does not
	/// touch the history. Clicking the current icon does nothing.
	/// </summary>
	private void onClickIcon(char charCode, bool registerHistory = true)
	{
		var element = this.firstElement;
		if(element == null)
		{
			return;
		}

		if(charCode == element.Content.Pictogram.IconUnicode)
		{
			return;
		}

		if(registerHistory == true)
		{
			IconHistoryManager.Touch(charCode);
		}

		// Every edit handler follows this pattern: apply the change to all selected elements,
		// commit the returned result, lock scrolling, then refresh from firstElement.
		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.IconUnicode = charCode;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onSelectedIconFontStyle(IconFont.FontStyle iconFontStyle)
	{
		if(firstElement == null)
		{
			return;
		}

		if(iconFontStyle == firstElement.Content.Pictogram.FontStyle)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
            content.Pictogram.FontStyle = iconFontStyle;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onSelectedRotation(int rotation)
	{
		if(firstElement == null)
		{
			return;
		}

		if(rotation == firstElement.Content.Pictogram.Rotation)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.Rotation = rotation;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onSelectedScale(int scale)
	{
		if(firstElement == null)
		{
			return;
		}

		if(scale == firstElement.Content.Pictogram.Scale)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.Scale = scale;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onSelectedHorizontalFlip(bool value)
	{
		if(firstElement == null)
		{
			return;
		}

		if(value == firstElement.Content.Pictogram.HorizontalFlip)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.HorizontalFlip = value;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onSelectedVerticalFlip(bool value)
	{
		if(firstElement == null)
		{
			return;
		}

		if(value == firstElement.Content.Pictogram.VerticalFlip)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.VerticalFlip = value;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onSelectedColorMode(BreakFast.ElementWidget.ContentTypePictogram.ColorMode colorMode)
	{
		if(firstElement == null)
		{
			return;
		}

		if(colorMode == firstElement.Content.Pictogram.IconColorMode)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.IconColorMode = colorMode;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onChangedCustomColor(string colorCode)
	{
		if(firstElement == null)
		{
			return;
		}

		// Also rejects strings that Algorithm.IsValidString reports as invalid, so partial input
		// never reaches the elements.
		if(colorCode == firstElement.Content.Pictogram.CustomColorCode == true
			|| Algorithm.IsValidString(colorCode) == false)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.CustomColorCode = colorCode;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onChangedCustomColorAlpha(int alpha)
	{
		if(firstElement == null)
		{
			return;
		}

		if(alpha == firstElement.Content.Pictogram.CustomColorAlpha)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.CustomColorAlpha = alpha;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	/// <summary>
	/// Preset swatches store the color as six hex digits without '#' and reset the alpha to 100.
	/// The early return compares only the code, so choosing the current color leaves a non-100
	/// alpha unchanged. The color mode is not switched.
	/// </summary>
	private void onClickColorButton(Color color)
	{
		if(firstElement == null)
		{
			return;
		}
		string colorCode = ColorUtility.ToHtmlStringRGB(color);
		if(colorCode == firstElement.Content.Pictogram.CustomColorCode)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.CustomColorCode = colorCode;
			content.Pictogram.CustomColorAlpha = 100;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onSelectedIconHeight(BreakFast.HightType hightType)
	{
		if(firstElement == null)
		{
			return;
		}

		if(hightType == firstElement.Content.Pictogram.HeightType)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.HeightType = hightType;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

		this.UpdateUI();
	}

	private void onSelectedFontStyle(BreakFast.IconFont.FontStyle fontStyle)
	{
		if(firstElement == null)
		{
			return;
		}

		if(fontStyle == firstElement.Content.Pictogram.FontStyle)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(this.elements, (content) =>
		{
			content.Pictogram.FontStyle = fontStyle;
			return content;
		});

		this.invokeCommitElements(result);

		lockScroll = true;

        this.UpdateUI();
    }

	/// <summary>
	/// Waits one Update tick, then re-reads the current glyph from firstElement at that time and
	/// highlights it again. Exceptions are logged, not thrown.
	/// </summary>
	private void applySelectionYield()
	{
		UniTask.Run(async () =>
		{
			await UniTask.Yield(PlayerLoopTiming.Update);

			var charCode = this.firstElement.Content.Pictogram.IconUnicode;
			this.replaceCharCode(charCode, getRGBString(charCode));

		}).Forget((e) => Debug.LogException(e));
	}

	/// <summary>
	/// Each line of the font style's codepoints text must trim to exactly two space-separated
	/// parts, a name and a hex value. Other lines are skipped. A name matches if it contains any
	/// keyword, so an empty keyword list matches nothing. Values that fail to convert are logged
	/// and skipped.
	/// </summary>
	private void onSubmitSearchText(string text)
	{
		if (firstElement == null)
		{
			return;
		}

		var keywords = SearchExtention.NormalizeToKeywords(text);

		Debug.Log(string.Join(",", keywords));

        var codeStrings = this.iconFont.GetCodepointsTextAsset(firstElement.Content.Pictogram.FontStyle).Split('\n');

		List<char> codes = new List<char>();

		foreach (var code in codeStrings)
		{
			string name;
			var splitted = code.Trim().Split(' ');
			if (splitted.Length == 2)
			{
				name = splitted[0];
				var value = splitted[1];

				bool isContains = keywords.Any(w => name.Contains(w));

				if (isContains == true)
				{
					try
					{
						char converted = CharConvert.Hex2BytesCharArrayToNumeric(value.ToArray());
						codes.Add(converted);
					}
					catch(Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		// While results are shown, the recent section and both titles are hidden and only the
		// filtered glyphs remain in the main grid.
		this.recentlyTitleText.gameObject.SetActive(false);
		this.allTitleText.gameObject.SetActive(false);
		this.recentlyIconFont.gameObject.SetActive(false);

		this.iconFont.SetCharArray(codes.ToArray());

		this.iconFont.ParseInputTextImmediately();
		this.iconFont.ForceMeshUpdate();

		applySelectionYield();
	}

	private void onChangedSearchText(string text)
	{
		if (firstElement == null)
		{
			return;
		}

		// Only clearing the box has an effect here: it restores the recent section and the full
		// glyph set from RawTextCharArray. Non-empty text waits for submit.
		if (string.IsNullOrEmpty(text) == true || string.IsNullOrWhiteSpace(text) == true)
		{
			this.setRecentlyIcons(IconHistoryManager.RecentRecords.ToArray());

            this.iconFont.SetCharArray(this.iconFont.RawTextCharArray);

			this.iconFont.ParseInputTextImmediately();
			this.iconFont.ForceMeshUpdate();

			applySelectionYield();
		}
	}

	/// <summary>
	/// The recent section is shown only when the history is non-empty and the search field is
	/// empty. The glyphs are loaded even while it is hidden.
	/// </summary>
	private void setRecentlyIcons(char[] iconUnicodes)
	{
		bool active = false;
		active |= iconUnicodes.Length != 0;
		active &= this.searchTextField.Text.Length < 1;

		this.recentlyTitleText.gameObject.SetActive(active);
		this.allTitleText.gameObject.SetActive(active);

		this.recentlyIconFont.gameObject.SetActive(active);
		this.recentlyIconFont.SetCharArray(iconUnicodes);

		this.recentlyIconFont.ParseInputTextImmediately();
		this.recentlyIconFont.ForceMeshUpdate();
	}

	/// <summary>
	/// Refreshes the recent grid, highlights the glyph again and persists the history through
	/// IconHistoryManager.StoreInDatabase.
	/// </summary>
	private void onHistoryChanged(ReadOnlyCollection<char> records)
	{
		this.setRecentlyIcons(records.ToArray());

		this.applySelectionYield();

		IconHistoryManager.StoreInDatabase();
	}

	/// <summary>
	/// Returns one Primal color per ThemeType value, in enum order.
	/// </summary>
	private IEnumerable<Color> getPrimalThemeColors()
	{
		List<Color> result = new List<Color>();
		foreach (var type in Enum.GetValues(typeof(BreakFast.ThemeType)))
		{
			ThemeType themeType = (ThemeType)type;
			Color color = Theme.GetTheme(themeType).GetElementColor(ElementColorType.Primal);
			result.Add(color);
		}
		return result;
	}

	/// <summary>
	/// Unlike the other handlers, the link handlers leave lockScroll unset, so the UpdateUI that
	/// follows may scroll to an off-screen selected icon.
	/// </summary>
	private void onSelectedLinkToUrl(bool enable)
	{
		if(firstElement == null)
		{
			return;
		}

		if(firstElement.Content.Pictogram.LinkToURL == enable)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(elements, (content) =>
		{
			content.Pictogram.LinkToURL = enable;
			return content;
		});

		this.invokeCommitElements(result);

		this.UpdateUI();
	}

	/// <summary>
	/// The URL is committed only when the text area loses focus and its text differs from the
	/// stored URL.
	/// </summary>
	private void onFocusChangedLinkedUrl(bool focus)
	{
		if(firstElement == null)
		{
			return;
		}

		if(focus == true)
		{
			return;
		}

		if(linkUrlTextArea.text == firstElement.Content.Pictogram.LinkedURL)
		{
			return;
		}

		var result = WidgetInspectorController.Apply(elements, (content) =>
		{
			content.Pictogram.LinkedURL = this.linkUrlTextArea.text;
			return content;
		});

		this.invokeCommitElements(result);

		this.UpdateUI();
	}

	private void onClickedOpenLink()
	{
		string url = firstElement.Content.Pictogram.LinkedURL;
		// A null, empty or whitespace-only URL is ignored.
		if(string.IsNullOrEmpty(url) || string.IsNullOrWhiteSpace(url))
		{
			return;
		}

		Application.OpenURL(url);
	}

	/// <summary>
	/// Runs before Start, which subscribes to these managers.
	/// </summary>
	private void Awake()
	{
		this.heightToggleManager = new ToggleManager<BreakFast.HightType>(this.heightToggles, new BreakFast.HightType[]{
			HightType.Low,
			HightType.Medium,
			HightType.High
		});

		this.colorToggleManager = new ToggleManager<BreakFast.ElementWidget.ContentTypePictogram.ColorMode>(new List<Toggle>()
		{
			colorAutoToggle,
			colorCustomToggle
		},
		new BreakFast.ElementWidget.ContentTypePictogram.ColorMode[]
		{
			BreakFast.ElementWidget.ContentTypePictogram.ColorMode.Auto,
			BreakFast.ElementWidget.ContentTypePictogram.ColorMode.Custom
		});

		var originColors = this.colorButtons.Select(b=>b.image.color).ToArray();
		this.colorButtonManager = new ButtonManager<Color>(this.colorButtons, originColors);
	}

	/// <summary>
	/// Both grids route clicks to onClickIcon; only the full grid records history. The recent
	/// section is filled once here, and later updates come through onHistoryChanged.
	/// </summary>
	private void Start()
	{
		this.iconFont.OnClickIcon += (unicode) => this.onClickIcon(unicode);

		this.recentlyIconFont.OnClickIcon += (unicode) => this.onClickIcon(unicode, false);

		this.rotationSpinner.OnParsedValueChanged += onSelectedRotation;
		this.scaleSpinner.OnParsedValueChanged += onSelectedScale;

		this.horizontalFlipToggle.onValueChanged.AddListener(onSelectedHorizontalFlip);
		this.verticalFlipToggle.onValueChanged.AddListener(onSelectedVerticalFlip);

		this.customColorInputField.OnParsedValueChanged += onChangedCustomColor;
		this.customColorAlphaInputField.OnParsedValueChanged += onChangedCustomColorAlpha;

        this.searchTextField.OnSubmit.AddListener(onSubmitSearchText);
		this.searchTextField.OnChanged.AddListener(onChangedSearchText);

		this.fontStyleList.OnClickItem += onSelectedFontStyle;
		this.heightToggleManager.OnToggleSelected += onSelectedIconHeight;
		this.colorToggleManager.OnToggleSelected += onSelectedColorMode;

		this.colorButtonManager.OnButtonClicked += onClickColorButton;

		this.linkToUrlToggle.onValueChanged.AddListener(onSelectedLinkToUrl);
		this.linkUrlTextArea.OnFocusChanged += onFocusChangedLinkedUrl;
		this.openLinkButton.onClick.AddListener(onClickedOpenLink);

		IconHistoryManager.OnHistoryChanged += onHistoryChanged;

		this.setRecentlyIcons(IconHistoryManager.RecentRecords.ToArray());
	}

	/// <summary>
	/// Runs every frame. The search placeholder shows only when the field is unfocused and empty.
	/// The custom color group is dimmed to half opacity and made non-interactive unless the mode is
	/// Custom.
	/// </summary>
	private void Update()
	{
		bool searchLabelActive = this.searchTextField.HasFocus == false && searchTextField.Text.Length < 1;
		this.searchLabetText.gameObject.SetActive(searchLabelActive);

		if(this.firstElement != null)
		{
			ElementWidget.ContentTypePictogram.ColorMode colorMode = firstElement.Content.Pictogram.IconColorMode;
			this.customColorGroup.alpha = colorMode == ElementWidget.ContentTypePictogram.ColorMode.Custom ? 1f : 0.5f;
			this.customColorGroup.interactable = colorMode == ElementWidget.ContentTypePictogram.ColorMode.Custom;
		}

		bool isCustomFocused = this.customColorAlphaInputField.isFocused || this.customColorInputField.isFocused;
		this.updateImageColor(ref this.customColorLineImage, isCustomFocused, 0.5f);

		this.updateTextBoundSprites(ref this.customColorBoundImages, isCustomFocused);

		this.updateImageColor(ref rotationSpinnerLineImage, this.rotationSpinner.isFocused, 0.5f);
		this.updateImageColor(ref scaleSpinnerLineImage, this.scaleSpinner.isFocused, 0.5f);
	}

	/// <summary>
	/// Forces the layout to rebuild before scrolling to the top, so the normalized position is
	/// taken from the current content height.
	/// </summary>
	private void OnEnable()
	{
		this.scrollRect.Rebuild(CanvasUpdate.Prelayout);

		LayoutRebuilder.ForceRebuildLayoutImmediate(this.iconFont.rectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(this.scrollRect.verticalScrollbar.GetComponent<RectTransform>());
		LayoutRebuilder.ForceRebuildLayoutImmediate(this.scrollRect.GetComponent<RectTransform>());

		this.scrollRect.verticalNormalizedPosition = 1;
	}
}
