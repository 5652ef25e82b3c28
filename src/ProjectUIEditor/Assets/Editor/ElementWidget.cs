/*
 * A widget element whose serialized state is one ContentType struct holding a sub-struct for each
 * widget kind. Every sub-struct is kept whatever the kind, and Type only chooses which one
 * ToString reports and whether PrepareSerialize builds chart data. Content is set only through its
 * private setter, which fills null strings and clones the common State. SetCommonContent, Clone
 * and Default therefore build new elements through the constructor and never change the element
 * they are called on. PrepareSerialize writes derived colors, and for charts it builds ChartData
 * from the DataSource text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Chart = BreakFast.ChartJS;
using ChartData = BreakFast.ChartJS.ChartData;
using DataSet = BreakFast.ChartJS.DataSet;

namespace BreakFast
{
    [Serializable]
    public class ElementWidget : Element
    {
        [Serializable]
        public struct ContentTypeDice
        {
            [SerializeField]
            public string Members;

            /// <summary>
            /// Members is the only reference-typed field here, so it is the only one normalized.
            /// </summary>
            public static void AvoidNull(ref ContentTypeDice content)
            {
                Algorithm.AvoidNull(ref content.Members);
            }

        }
        [Serializable]
        public struct ContentTypeWebCamera
        {
            [SerializeField]
            public string DeviceName;

            public static void AvoidNull(ref ContentTypeWebCamera content)
            {
                Algorithm.AvoidNull(ref content.DeviceName);
            }
        }

        [Serializable]
        public struct ContentTypeUniverse
        {
            [SerializeField]
            public string Strings;
            [SerializeField]
            public bool IsFastAnimation;
            [SerializeField]
            public TextSizeMode TextSize;
            [SerializeField]
            public TextSizeMode FlyingStringsSize;

            /// <summary>
            /// Only Strings is a reference; the bool and enum fields need no defaulting.
            /// </summary>
            public static void AvoidNull(ref ContentTypeUniverse content)
            {
                Algorithm.AvoidNull(ref content.Strings);
            }
        }

        [Serializable]
        public struct ContentTypeChart
        {
            /// <summary>
            /// Rows of "label,value" text, which PrepareSerialize turns into ChartData.
            /// </summary>
            [SerializeField]
            public string DataSource;
            [SerializeField]
            public ChartType Type;
            [SerializeField]
            public ChartUsageGuideType UsageGuideType;
            [SerializeField]
            public ChartUnitType UnitType;
            [SerializeField]
            public string Unit;
            [SerializeField]
            public int DecimalPlaces;
            [SerializeField]
            public bool SeparateDigit;

            [SerializeField]
            public string VerticalAxisLabel;

            /// <summary>
            /// Filled by PrepareSerialize. AvoidNull leaves it untouched.
            /// </summary>
            [SerializeField]
            public ChartData ChartData;

            public enum ChartType
            {
                Pie,
                Bar,
            }

            public enum ChartUsageGuideType
            {
                None,
                Show,
            }

            public enum ChartUnitType
            {
                None,
                Quantity,
                Ratio,
            }


            /// <summary>
            /// ChartData is not normalized here; it stays whatever was last assigned.
            /// </summary>
            public static void AvoidNull(ref ContentTypeChart content)
            {
                Algorithm.AvoidNull(ref content.DataSource);
                Algorithm.AvoidNull(ref content.Unit);
                Algorithm.AvoidNull(ref content.VerticalAxisLabel);
            }
        }

        [Serializable]
        public struct ContentTypePictogram
        {
            [SerializeField]
            public char IconUnicode;
            [SerializeField]
            public int Rotation;
            [SerializeField]
            public int Scale;
            [SerializeField]
            public bool VerticalFlip;
            [SerializeField]
            public bool HorizontalFlip;
            [SerializeField]
            public ColorMode IconColorMode;
            /// <summary>
            /// RRGGBB hex with no '#', because GetIconColor adds the prefix itself.
            /// </summary>
            [SerializeField]
            public string CustomColorCode;
            /// <summary>
            /// Opacity as a percentage from 0 to 100, divided by 100 to give the alpha component.
            /// </summary>
            [SerializeField]
            public int CustomColorAlpha;
            [SerializeField]
            public HightType HeightType;
            [SerializeField]
            public IconFont.FontStyle FontStyle;
            [SerializeField]
            public bool LinkToURL;
            [SerializeField]
            public string LinkedURL;

            public enum ColorMode
            {
                Auto,
                Custom,
            }

            /// <summary>
            /// The return value of TryParseHtmlString is ignored, and alpha is always overwritten
            /// afterwards. For example, code "FF0000" with alpha 50 gives red at a = 0.5.
            /// </summary>
            public Color GetIconColor()
            {
                var color = Color.black;
                try
                {
                    ColorUtility.TryParseHtmlString("#" + CustomColorCode, out color);
                    var alpha = (float)CustomColorAlpha;
                    color.a = alpha / 100.0f;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    return Color.black;
                }
                return color;
            }

            public static void AvoidNull(ref ContentTypePictogram content)
            {
                // A null color code defaults to "000000", which is black.
                Algorithm.AvoidNull(ref content.CustomColorCode, "000000");
                Algorithm.AvoidNull(ref content.LinkedURL);
            }
        }

        [Serializable]
        public struct ContentType
        {
            /// <summary>
            /// Selects the active sub-struct. Every other sub-struct is still stored and
            /// serialized.
            /// </summary>
            [SerializeField]
            public WidgetType Type;
            [SerializeField]
            public string Title;
            [SerializeField]
            public string Caption;

            [SerializeField]
            public Element.CommonContentType Common;

            [SerializeField]
            public ContentTypeDice Dice;
            [SerializeField]
            public ContentTypeWebCamera WebCamera;
            [SerializeField]
            public ContentTypeTimer Timer;
            [SerializeField]
            public ContentTypeUniverse Universe;
            [SerializeField]
            public ContentTypeChart Chart;
            [SerializeField]
            public ContentTypePictogram Pictogram;

            /// <summary>
            /// The four color strings are written by PrepareSerialize and are not set by the
            /// constructors.
            /// </summary>
            [SerializeField]
            public string BackgroundColor;
            [SerializeField]
            public string TextColor;
            [SerializeField]
            public string BackgroundColorHex;
            [SerializeField]
            public string TextColorHex;
        }

        /// <summary>
        /// Holds only value types, so it has no AvoidNull and AvoidNull(ContentType) skips it.
        /// </summary>
        [Serializable]
        public struct ContentTypeTimer
        {
            [SerializeField]
            public bool UseLimitTime;
            [SerializeField]
            public int Minutes;
            [SerializeField]
            public int Seconds;
        }

        [SerializeField]
        private ElementWidget.ContentType ElementContent;

        /// <summary>
        /// Strings are defaulted, the common content is prepared, and each sub-struct that has
        /// reference fields is normalized. Timer has none, so it is left out.
        /// </summary>
        public static void AvoidNull(ref ElementWidget.ContentType content)
        {
            Algorithm.AvoidNull(ref content.Title);
            Algorithm.AvoidNull(ref content.Caption);
            // The background sprite is created before the common content's own null handling.
            CommonContentType.CreateBackgroundImageSprite(ref content.Common);
            CommonContentType.AvoidNull(ref content.Common);
            ContentTypeDice.AvoidNull(ref content.Dice);
            ContentTypeWebCamera.AvoidNull(ref content.WebCamera);
            ContentTypeUniverse.AvoidNull(ref content.Universe);
            ContentTypeChart.AvoidNull(ref content.Chart);
            ContentTypePictogram.AvoidNull(ref content.Pictogram);
        }

        /// <summary>
        /// Read from Content, so it returns a copy of the struct, and changes to it do not reach
        /// this element.
        /// </summary>
        public override Element.CommonContentType CommonContent { get => Content.Common; }

        public override ElementType GetElementType()
        {
            return ElementType.Widget;
        }

        /// <summary>
        /// Builds a new element through the constructor, so the setter also runs on the new common
        /// content, and this instance is left unchanged.
        /// </summary>
        public override Element SetCommonContent(CommonContentType commonContent)
        {
            var content = Content;
            content.Common = commonContent;
            return new ElementWidget(content);
        }

        /// <summary>
        /// Serialized marker that PrepareSerialize resets to Widget before output.
        /// </summary>
        [SerializeField]
        ElementType Type = ElementType.Widget;

        /// <summary>
        /// Fills every sub-struct with usable sample values so that any widget kind can be shown at
        /// once. The default kind is Timer, set to 1 minute 30 seconds.
        /// </summary>
        public ElementWidget()
        {
            var common_content = CommonDefault();

            Content = new ContentType
            {
                Common = common_content,
                Type = WidgetType.Timer,

                Title = "",
                Caption = "",

                Dice = new ContentTypeDice
                {
                    Members = "Alice\nBob\nEve"
                },
                WebCamera = new ContentTypeWebCamera
                {
                    DeviceName = ""
                },
                Timer = new ContentTypeTimer
                {
                    Minutes = 1,
                    Seconds = 30,
                    UseLimitTime = true,
                },
                Universe = new ContentTypeUniverse
                {
                    Strings = "Design\nBusiness\nPhilosophy\nSocial\nPsychology\nExpression\nMedia",
                    IsFastAnimation = false,
                    TextSize = TextSizeMode.Regular,
                    FlyingStringsSize = TextSizeMode.Small,
                },
                Chart = new ContentTypeChart
                {
                    DataSource = "Breakfast,300\nLunch,200\nDinner,100",
                    Type = ContentTypeChart.ChartType.Pie,
                    UsageGuideType = ContentTypeChart.ChartUsageGuideType.None,
                    UnitType = ContentTypeChart.ChartUnitType.None,
                    Unit = string.Empty,
                    DecimalPlaces = 0,
                    SeparateDigit = false,
                    VerticalAxisLabel = string.Empty,
                },
                Pictogram = new ContentTypePictogram
                {
                    IconUnicode = '\uE0F0',
                    Rotation = 0,
                    Scale = 100,
                    VerticalFlip = false,
                    HorizontalFlip = false,
                    IconColorMode = ContentTypePictogram.ColorMode.Auto,
                    CustomColorCode = ColorUtility.ToHtmlStringRGB(Color.black),
                    CustomColorAlpha = 100,
                    HeightType = HightType.Medium,
                    FontStyle = IconFont.FontStyle.OutlinedRegular,
                    LinkToURL = false,
                    LinkedURL = string.Empty,
                }
            };
        }

        /// <summary>
        /// Goes through the Content setter, so the stored copy is normalized and gets its own
        /// cloned State.
        /// </summary>
        public ElementWidget(ContentType content)
        {
            Content = content;
        }

        public ContentType Content
        {
            get => ElementContent;
            // AvoidNull works on the stored copy, since ContentType is a struct. State is then
            // replaced with a clone of the incoming State, so the element does not keep the
            // caller's State reference.
            private set
            {
                ElementContent = value;
                AvoidNull(ref ElementContent);

                ElementContent.Common.State = value.Common.State.Clone();
            }
        }

        /// <summary>
        /// Yields the same four strings whatever the widget kind.
        /// </summary>
        public override IEnumerable<string> DisplayStrings()
        {
            yield return Content.Title;
            yield return Content.Caption;
            yield return Content.Dice.Members;
            yield return Content.Universe.Strings;
        }

        public override string ToString()
        {
            var lines = new List<string>();
            // Writes a type name line and that kind's fields first. The common lines are appended
            // after the switch.
            switch (Content.Type)
            {
                case WidgetType.Dice:
                    {
                        lines.Add(nameof(ElementWidgetDice));
                        lines.Add($"Members: {Content.Dice.Members}");
                        lines.Add($"Title: {Content.Title}");
                        lines.Add($"Caption: {Content.Caption}");
                    }
                    break;

                case WidgetType.WebCamera:
                    {
                        lines.Add($"{nameof(ElementWidgetDice)}");
                        lines.Add($"DeviceName: {Content.WebCamera.DeviceName}");
                        lines.Add($"Title: {Content.Title}");
                        lines.Add($"Caption: {Content.Caption}");
                    }
                    break;

                case WidgetType.Timer:
                    {
                        lines.Add($"{nameof(ElementWidgetDice)}");
                        lines.Add($"UseLimitTime: {Content.Timer.UseLimitTime}");
                        lines.Add($"Minutes: {Content.Timer.Minutes}");
                        lines.Add($"Seconds: {Content.Timer.Seconds}");
                        lines.Add($"Title: {Content.Title}");
                        lines.Add($"Caption: {Content.Caption}");
                    }
                    break;

                case WidgetType.Universe:
                    {
                        lines.Add($"{nameof(ElementWidgetUniverse)}");
                        lines.Add($"IsFastAnimation: {Content.Universe.IsFastAnimation}");
                        lines.Add($"Strings: {Content.Universe.Strings}");
                        lines.Add($"TextSize: {Content.Universe.TextSize}");
                        lines.Add($"FlyingStringsSize: {Content.Universe.FlyingStringsSize}");
                        lines.Add($"Title: {Content.Title}");
                        lines.Add($"Caption: {Content.Caption}");
                    }
                    break;

                case WidgetType.Chart:
                    {
                        lines.Add($"{nameof(ElementWidgetChart)}");
                        lines.Add($"DataSource: {Content.Chart.DataSource}");
                        lines.Add($"Type: {Content.Chart.Type}");
                        lines.Add($"UsageGuideType: {Content.Chart.UsageGuideType}");
                        lines.Add($"UnitType: {Content.Chart.UnitType}");
                        lines.Add($"Unit: {Content.Chart.Unit}");
                        lines.Add($"DecimalPlaces: {Content.Chart.DecimalPlaces}");
                        lines.Add($"SeparateDigit: {Content.Chart.SeparateDigit}");
                        lines.Add($"VerticalAxisLabel: {Content.Chart.VerticalAxisLabel}");
                    }
                    break;

                case WidgetType.Pictogram:
                    {
                        lines.Add($"{nameof(ElementWidgetPictogram)}");
                        {
                            // The glyph is written as lowercase hex of its code value; for example
                            // 'A' gives "41".
                            var value = Convert.ToInt32(Content.Pictogram.IconUnicode);
                            lines.Add("IconUnicode: " + value.ToString("x"));
                        }
                        lines.Add($"Rotation: {Content.Pictogram.Rotation}");
                        lines.Add($"VerticalFlip: {Content.Pictogram.VerticalFlip}");
                        lines.Add($"HorizontalFlip: {Content.Pictogram.HorizontalFlip}");
                        lines.Add("IconColorMode: " + Content.Pictogram.IconColorMode);
                        lines.Add("CustomColorCode: " + string.Join(",", Content.Pictogram.CustomColorCode));
                        lines.Add("CustomColorAlpha: " + string.Join(",", Content.Pictogram.CustomColorAlpha));
                        lines.Add("HightType: " + Content.Pictogram.HeightType);
                        lines.Add("Caption: " + Content.Caption);
                        lines.Add($"LinkToURL: {Content.Pictogram.LinkToURL}");
                        lines.Add("LinkedURL: " + Content.Pictogram.LinkedURL);
                    }
                    break;
            }

            lines.AddRange(CommonStringLines);

            return string.Join("\n", lines.ToArray());
        }

        /// <summary>
        /// Subclass instances pass the type check. Equality compares the whole Content struct,
        /// inactive sub-structs included.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is ElementWidget))
            {
                return false;
            }

            var d = this.Content;

            if ((obj as ElementWidget).Content.Equals(d) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every instance returns the same hash, which always agrees with the content-based Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 1;
        }

        public override Element Clone()
        {
            return new ElementWidget(Content);
        }

        /// <summary>
        /// The default is built first and then copied with the new kind, so all sample sub-structs
        /// are kept.
        /// </summary>
        public static ElementWidget Default(WidgetType type)
        {
            var element = new ElementWidget();
            var content = element.Content;
            content.Type = type;
            return new ElementWidget(content);
        }

        /// <summary>
        /// Writes to ElementContent directly and does not call the setter, so no null filling or
        /// State cloning happens here.
        /// </summary>
        public override void PrepareSerialize(JsonSerializationOptions options)
        {
            Type = ElementType.Widget;

            // Fixed colors: white background and black text. The hex forms become "#FFFFFF" and
            // "#000000".
            var color = Color.white;
            var text_color = Color.black;

            var content = Content;
            content.BackgroundColor = Chart.ChartJSTheme.ParseColorToCss(color);
            content.TextColor = Chart.ChartJSTheme.ParseColorToCss(text_color);
            content.BackgroundColorHex = string.Format("#{0}", ColorUtility.ToHtmlStringRGB(color));
            content.TextColorHex = string.Format("#{0}", ColorUtility.ToHtmlStringRGB(text_color));
            ElementContent = content;

            if (ElementContent.Type == WidgetType.Chart)
            {
                try
                {
                    var dataString = ElementContent.Chart.DataSource;
                    // Values are rounded to DecimalPlaces with Math.Round's default to-even rule;
                    // for example 2.5 with 0 places gives 2.
                    var chartRows = BreakFast.ChartJS.ChartRow.ParseChartDataToRows(dataString, ElementContent.Chart.DecimalPlaces);
                    var labels = chartRows.Select(r => r.Label).ToList();
                    var datalist = chartRows.Select(r => Math.Round(r.Data, ElementContent.Chart.DecimalPlaces)).ToList();
                    var dataSet = new Chart.DataSet()
                    {
                        label = ElementContent.Title,
                        data = datalist,
                        backgroundColor = Chart.ChartJSTheme.GetBackgroundColors(CommonContent.ElementColor, datalist.Count)
                            .Select(c => Chart.ChartJSTheme.ParseColorToCss(c))
                            .ToList(),
                    };
                    var chartData = new ChartData()
                    {
                        labels = labels,
                        datasets = new List<DataSet>()
                            {
                                dataSet
                            }
                    };

                    // Assigned through the field and not through Content, because Content returns
                    // a copy and a change to that copy would be lost.
                    ElementContent.Chart.ChartData = chartData;
                }
                catch (Exception ex)
                {
                    // A DataSource that fails to parse is logged, and the earlier ChartData is
                    // kept.
                    Debug.LogException(ex);
                }
            }
        }

        public override void Dispose()
        {

        }
    }
}
