/*
 * Shows statistics for a notebook: words, images, widgets, pages, total video length and an
 * estimated presentation time. A caution icon and message appear when a linked video file is
 * missing. CalculateNotebookContent gathers the current presentation elements of every page into
 * one Statistics pass, and SetStatistics formats each figure with localized units and rebuilds the
 * layout. SetMacroFocus shows the page information only at notebook focus and raises OnSelect when
 * the focus changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BreakFast;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class StatisticsInspectorController : MonoBehaviour
{
    public StatisticsInspectorEvent OnSelect = new StatisticsInspectorEvent();

    [Header("Text References")]
    public TextMeshProUGUI WordCountTextRef;
    public TextMeshProUGUI ImageCountTextRef;

    public TextMeshProUGUI MovieDurationTextRef;
    public TextMeshProUGUI WidgetCountTextRef;
    public TextMeshProUGUI PageCountTextRef;
    public TextMeshProUGUI RequiredTimeTextRef;

    [Header("RectTransforms")]
    public RectTransform PageInfomationRtfRef;
	public RectTransform VideoNotFoundRtfRef;

    [Header("Sprites")]
    public Image MovieIconImageRef;
    public Sprite MovieSpriteRef;
    public Sprite MovieWithCautionSpriteRef;
    
    /// <summary>
    /// Starts at the default MacroFocusState, so a first SetMacroFocus call with that value raises
    /// no OnSelect.
    /// </summary>
    MacroFocusState currentFocus;

    public class StatisticsInspectorEvent : UnityEvent<MacroFocusState>
    {
    }
    
    public void SetMacroFocus(MacroFocusState focus)
    {
        if (currentFocus != focus)
            OnSelect.Invoke(focus);
        currentFocus = focus;
        PageInfomationRtfRef.gameObject.SetActive(focus == MacroFocusState.Notebook);
        // Rebuilt at once so showing or hiding the page information takes effect in this frame
        // rather than the next.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

#region Statistics

    public class Statistics
    {
        public int WordCount;
        public int ImageCount;
        public int WidgetCount;
        public int PageCount;
        
        /// <summary>
        /// Rates used by GetRequiredTime to turn counts into seconds.
        /// </summary>
        public static float SecondsPerWord => 0.6f;
        public static float SecondsPerImage => 60f;
        public static float SecondsPerWidget => 60f;

        public bool HasVideosBrokenLinks
        {
            get; 
            private set;
        }

        public TimeSpan MovieDuration = TimeSpan.Zero;
        
        /// <summary>
        /// Walks the elements once. Text adds body and caption words. Images add caption words, and
        /// then either count as an image or, for video, add their duration. Widgets are only
        /// counted. Any other type adds nothing.
        /// </summary>
        public Statistics(IList<Element> elements)
        {
            // Becomes true once any video has a non-empty path to a file that does not exist; an
            // empty path is not treated as broken.
            HasVideosBrokenLinks = false;

            foreach (var elem in elements)
            {
                var type = elem.GetElementType();
                switch (type)
                {
                    case ElementType.Text:
                        var elementText = elem as ElementText;
                        WordCount += elementText.Content.ContentText.GetWordCount() + elementText.Content.Caption.GetWordCount();
						break;
                    case ElementType.Image:
                        var elementImage = elem as ElementImage;
                        WordCount += elementImage.Content.Caption.GetWordCount();

                        if (elementImage.Content.Type == ImageType.ImageFile)
                        {
                            ImageCount++;
                        }
                        else if (elementImage.Content.Type == ImageType.Video)
                        {
                            MovieDuration += elementImage.Content.VideoDuration;
							// The path is NFC-normalized before the existence check.
							var path = elementImage.GetVideoPath().GetNFCNormalizedString();
							if (!string.IsNullOrEmpty(path) && !System.IO.File.Exists(path))
							{
								HasVideosBrokenLinks = true;
							}
                        }
                        
                        break;
                    case ElementType.Widget:
                        WidgetCount++;
                        break;
                    case ElementType.Separator:
                        break;
                }
            }
        }
        
        public static Statistics CalculateNotebookContent(Notebook notebook)
        {
            var elements = new List<Element>();
            foreach (var page in notebook.Content.pages)
            {
                foreach (var element in page.Content.EditorContextRef.CurrentPresentation.Elements)
                {
                    elements.Add(element);
                }
            }

            // PageCount is set only here, after the constructor runs, so Statistics built straight
            // from an element list reports 0 pages.
            return new Statistics(elements)
            {
				PageCount = notebook.Content.pages.Count,
            };
        }

        public override string ToString()
        {
            return string.Join("\n", new string[]
            {
                $"Text: {WordCount}",
                $"Image: {ImageCount}",
                $"Movie: {MovieDuration}",
                $"Widget: {WidgetCount}",
                $"Page: {PageCount}",
            });
        }

        public TimeSpan GetRequiredTime()
        {
            // Example: 100 words, 2 images and 1 widget give 60 + 120 + 60 = 240 seconds; with 90
            // seconds of video the result is 5 minutes 30 seconds.
            var wordSecs = WordCount * SecondsPerWord;
            var imageSecs = ImageCount * SecondsPerImage;
            var widgetSecs = WidgetCount * SecondsPerWidget;

            var extraSecs = TimeSpan.FromSeconds(wordSecs + imageSecs + widgetSecs);
            return MovieDuration + extraSecs;
        }
    }
    
#endregion

#region Util

    public void SetStatistics(Statistics statistics)
    {
        var requiredTime = statistics.GetRequiredTime();
        RequiredTimeTextRef.text = ParseWithUnit(requiredTime, StatisticsContentType.RequiredTime);
        WordCountTextRef.text = ParseWithUnit(statistics.WordCount, StatisticsContentType.Word);
        ImageCountTextRef.text = ParseWithUnit(statistics.ImageCount, StatisticsContentType.Image);
        var movieTimeSpan = statistics.MovieDuration;
        // "hh" is the hours component only, so a day or more of video drops the day part.
        MovieDurationTextRef.text = movieTimeSpan.ToString(@"hh\:mm\:ss");
        WidgetCountTextRef.text = ParseWithUnit(statistics.WidgetCount, StatisticsContentType.Widget);
        PageCountTextRef.text = ParseWithUnit(statistics.PageCount, StatisticsContentType.Page);

		// The caution message and the movie icon both follow HasVideosBrokenLinks.
		VideoNotFoundRtfRef.gameObject.SetActive(statistics.HasVideosBrokenLinks);
		MovieIconImageRef.sprite = statistics.HasVideosBrokenLinks ? MovieWithCautionSpriteRef : MovieSpriteRef;
        
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    void Update()
    {
    }

    enum StatisticsContentType
    {
        RequiredTime,
        Word,
        Image,
        Page,
        Widget,
    }
    
    /// <summary>
    /// This overload rejects RequiredTime with null. Japanese uses the enum name as the key with no
    /// plural. Other languages use the singular for any count up to 1, so 0 gives "0 Word", and 2
    /// gives "2 Words".
    /// </summary>
    static string ParseWithUnit(int count, StatisticsContentType contentType)
    {
        if (contentType == StatisticsContentType.RequiredTime)
        {
            Debug.LogError("Cannot parse integer number to duration.");
            return null;
        }

        if (SettingsManager.Instance.Language == LanguageEnum.LanguageType.Japanese)
        {
            return $"{count} {LanguageHelper.GetString(LanguageEnum.SectionType.StatisticsInspector, contentType.ToString())}";
        }

        var unitWord = "";
        switch (contentType)
        {
            case StatisticsContentType.Word:
                unitWord = count > 1 ? "Words" : "Word";
                break;
            case StatisticsContentType.Image:
                unitWord = count > 1 ? "Images" : "Image";
                break;
            case StatisticsContentType.Widget:
                unitWord = count > 1 ? "Widgets" : "Widget";
                break;
            case StatisticsContentType.Page:
                unitWord = count > 1 ? "Pages" : "Page";
                break;
        }
        return $"{count} {LanguageHelper.GetString(LanguageEnum.SectionType.StatisticsInspector, unitWord)}";
    }

    static string ParseWithUnit(TimeSpan timeSpan, StatisticsContentType contentType)
    {
        if (contentType != StatisticsContentType.RequiredTime)
        {
            Debug.LogError("Cannot parse.");
            return null;
        }
        
        // TotalMinutes is fractional, so 59 minutes 30 seconds already takes the hours format with
        // 0 hours and 59 minutes, while 45 minutes shows 45. Only the Hours and Minutes components
        // are shown, so seconds and whole days are dropped.
        if (timeSpan.TotalMinutes > 59)
        {
            return string.Format(LanguageHelper.GetString(LanguageEnum.SectionType.StatisticsInspector, "RequiredTimeHours"), timeSpan.Hours, timeSpan.Minutes);
        }
        return string.Format(LanguageHelper.GetString(LanguageEnum.SectionType.StatisticsInspector, "RequiredTimeMinutes"), timeSpan.Minutes);
    }
    #endregion
}

public static class StatisticsInspectorExtention
{
    /// <summary>
    /// Japanese counts characters with newlines removed, spaces included. Other languages treat
    /// newlines as spaces, split on single spaces and drop empty pieces. For example, "a  b\nc"
    /// splits into a, empty, b, c, counting 3. Tabs are not separators.
    /// </summary>
    public static int GetWordCount(this string text)
    {
        if (SettingsManager.Instance.Language == LanguageEnum.LanguageType.Japanese)
            return text.Replace("\n", "").Length;

        return text
            .Replace("\n", " ")
            .Split(' ')
            .Where((word) => !string.IsNullOrEmpty(word))
            .Count();
    }
}
