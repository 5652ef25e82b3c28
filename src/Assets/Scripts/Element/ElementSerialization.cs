/*
 * Converts between Element objects and a plist-style tree of Dictionary<string, object> and
 * List<object>, in both directions, through one set of Bind methods per content type. Each Bind
 * method names every field once with its key and default, and the IBinder passed in sets the
 * direction. As used here, the unpack binder fills content fields from members and the pack binder
 * writes them into members. UnPackElementFromPlist builds a fresh content, binds the type-specific
 * part and then the Common part from the same members dictionary, and constructs the element.
 * PackElementToPlist runs the same binds into an empty dictionary, and the list methods wrap both
 * under an "elements" key.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;


namespace BreakFast
{
    // ====================================================================
    // presentation(Plist形式)のElement圧縮前オブジェクトの(デ)シリアライザ
    // ====================================================================
    public static class ElementSerialization
    {
        // Common部のバインド
        // Pack/UnpackのSwitchを1個にして、Packのし忘れを防
        public static void BindCommon(ref Element.CommonContentType common, IDictionary<string, object> members, IBinder binder)
        {
            // Every Common key carries the "Common." prefix, which keeps it apart from unprefixed
            // type-specific keys such as Caption or Height in the same members dictionary.
            binder.Bind(ref common.ElementColor, "Common.ElementColor", members, ElementColorType.Plain);
            binder.Bind(ref common.AnimationModeValue, "Common.AnimationModeValue", members, AnimationMode.None);
            binder.Bind(ref common.ScrollModeValue, "Common.ScrollModeValue", members, ScrollMode.On);
            binder.Bind(ref common.OverLayFilter, "Common.OverLayFilter", members, false);
            binder.Bind(ref common.ElementLayout, "Common.ElementLayout", members, ElementLayoutType.Vertical);
            binder.Bind(ref common.GridLayout, "Common.GridLayout", members, GridLayoutType.Tile2);
            binder.Bind(ref common.FrameLayout, "Common.FrameLayout", members, FrameLayoutType.StepLeft);
            binder.Bind(ref common.GroupColor, "Common.GroupColor", members, ElementColorType.Plain);
            binder.Bind(ref common.VerticalAlign, "Common.VerticalAlign", members, VerticalAlignType.Middle);
            // A missing BackgroundImageBytes entry falls back to Algorithm.ZeroBytes, the same
            // default the image bytes and video thumbnail use.
            binder.Bind(ref common.BackgroundImageBytes, "Common.BackgroundImageBytes", members, Algorithm.ZeroBytes);
            binder.Bind(ref common.BackgroundImageBlur, "Common.BackgroundImageBlur", members, false);
            binder.Bind(ref common.BackgroundImageTextColorInverse, "Common.BackgroundImageTextColorInverse", members, false);
            binder.Bind(ref common.BackgroundContentType, "Common.BackgroundContentType", members, ImageType.SingleImage);
            // The video paths are bound through locals rather than by direct ref. The results,
            // including the "" default for a missing key, go through PathResolver.Normalize and
            // are stored back, so after an unpack the content holds normalized paths.
            var absPath = common.VideoAbsolutePath;
            var relPath = common.VideoRelativePath;
            binder.Bind(ref absPath, "Common.VideoAbsolutePath", members, "");
            binder.Bind(ref relPath, "Common.VideoRelativePath", members, "");

            common.VideoAbsolutePath = PathResolver.Normalize(absPath);
            common.VideoRelativePath = PathResolver.Normalize(relPath);
            binder.Bind(ref common.PresenterText, "Common.PresenterText", members, "");
            // GroupState is created when absent because the next Bind takes a ref to
            // State.IsExpand, and taking a ref to a field through a null reference throws
            // NullReferenceException. In the pack direction this also leaves the common part with
            // a non-null State.
            if (common.State == null)
            {
                common.State = new Element.GroupState();
            }
            binder.Bind(ref common.State.IsExpand, "Common.State.IsExpand", members, false);

        }

        // Text要素部分のバインド
        public static void BindElement(ref ElementText.ContentType content, IDictionary<string, object> members, IBinder binder)
        {
            // Text keys have no prefix; they cannot clash with another type's keys because
            // PackElementToPlist gives each element its own members dictionary.
            binder.Bind(ref content.ContentText, "ContentText", members, "");
            binder.Bind(ref content.ContentTextBullet, "ContentTextBullet", members, TextBulletMode.None);
            binder.Bind(ref content.Caption, "Caption", members, "");
            binder.Bind(ref content.CaptionBullet, "CaptionBullet", members, TextBulletMode.None);
            binder.Bind(ref content.ContentTextFontType, "ContentTextFontType", members, ElementFontType.Auto);
            binder.Bind(ref content.CaptionFontType, "CaptionFontColor", members, ElementFontType.Auto);
            binder.Bind(ref content.TextSize, "TextSize", members, TextSizeMode.Small);
            binder.Bind(ref content.TextAlignment, "TextAlignment", members, TextAlignmentMode.Left);
            binder.Bind(ref content.TextVerticalAlignment, "TextVerticalAlignment", members, TextVerticalAlignmentMode.Top);
            binder.Bind(ref content.TextHeight, "TextHeight", members, HightType.High);
            binder.Bind(ref content.LinkToURL, "LinkToURL", members, false);
            binder.Bind(ref content.LinkedURL, "LinkedURL", members, "");
        }

        // 画像要素部分（Textも混ざってる）をバインド
        public static void BindElement(ref ElementImage.ContentType content, IDictionary<string, object> members, IBinder binder)
        {
            binder.Bind(ref content.ImageBytes, "Bytes", members, Algorithm.ZeroBytes);
            // The default argument is evaluated before every Bind call, so
            // ImageCacheManager.CreateGuid() runs on each pack and unpack. Only an element whose
            // members lack "Guid" keeps the freshly created value.
            binder.Bind(ref content.ImageGuid, "Guid", members, ImageCacheManager.CreateGuid());
            binder.Bind(ref content.Type, "Type", members, ImageType.SingleImage);
            binder.Bind(ref content.Caption, "Caption", members, "");
            binder.Bind(ref content.ImagePathForDebug, "ImagePathForDebug", members, "");

            // Same local-copy and Normalize round trip as the Common video paths, here under
            // unprefixed keys.
            var absPath = content.VideoAbsolutePath;
            var relPath = content.VideoRelativePath;
            binder.Bind(ref absPath, "VideoAbsolutePath", members, "");
            binder.Bind(ref relPath, "VideoRelativePath", members, "");
            content.VideoAbsolutePath = PathResolver.Normalize(absPath);
            content.VideoRelativePath = PathResolver.Normalize(relPath);

            binder.Bind(ref content.VideoThumbnailBytes, "VideoThumbnailBytes", members, Algorithm.ZeroBytes);
            binder.Bind(ref content.VideoDurationMilisec, "VideoDurationMilisec", members, 0L);
            binder.Bind(ref content.VideoFileByteLength, "VideoFileByteLength", members, 0L);
            binder.Bind(ref content.VideoId, "VideoId", members, "");
            binder.Bind(ref content.VideoUrl, "VideoUrl", members, "");
            binder.Bind(ref content.VideoService, "VideoService", members, WebVideoService.None);
            binder.Bind(ref content.Clip, "Clip", members, ClipMode.Fit);
            binder.Bind(ref content.Height, "Height", members, HightType.High);
            binder.Bind(ref content.LinkToURL, "LinkToURL", members, false);
            binder.Bind(ref content.LinkedURL, "LinkedURL", members, string.Empty);
            binder.Bind(ref content.CropPosition, "CropPosition", members, AlignmentMode.CenterMiddle);
        }

        // ウィジェット要素部分をバインド
        public static void BindElement(ref ElementWidget.ContentTypeDice content, IDictionary<string, object> members, IBinder binder)
        {
            // Each widget kind prefixes its keys with its own name (Dice., WebCamera., Timer.,
            // Universe., Chart., Pictogram.), so all of them can sit side by side in one members
            // dictionary.
            binder.Bind(ref content.Members, "Dice.Members", members, "");
        }

        public static void BindElement(ref ElementWidget.ContentTypeWebCamera content, IDictionary<string, object> members, IBinder binder)
        {
            binder.Bind(ref content.DeviceName, "WebCamera.DeviceName", members, "");
        }

        public static void BindElement(ref ElementWidget.ContentTypeTimer content, IDictionary<string, object> members, IBinder binder)
        {
            // A timer with none of its keys stored unpacks with UseLimitTime true, Minutes 1 and
            // Seconds 30, a 1:30 limit.
            binder.Bind(ref content.UseLimitTime, "Timer.UseLimitTime", members, true);
            binder.Bind(ref content.Minutes, "Timer.Minutes", members, 1);
            binder.Bind(ref content.Seconds, "Timer.Seconds", members, 30);
        }

        public static void BindElement(ref ElementWidget.ContentTypeUniverse content, IDictionary<string, object> members, IBinder binder)
        {
            binder.Bind(ref content.Strings, "Universe.Strings", members, "");
            binder.Bind(ref content.IsFastAnimation, "Universe.IsFastAnimation", members, false);
            binder.Bind(ref content.TextSize, "Universe.TextSize", members, TextSizeMode.Regular);
            binder.Bind(ref content.FlyingStringsSize, "Universe.FlyingStringsSize", members, TextSizeMode.Regular);
        }

        public static void BindElement(ref ElementWidget.ContentTypeChart content, IDictionary<string, object> members, IBinder binder)
        {
            binder.Bind(ref content.DataSource, "Chart.DataSource", members, string.Empty);
            binder.Bind(ref content.Type, "Chart.Type", members, ElementWidget.ContentTypeChart.ChartType.Pie);
            binder.Bind(ref content.UsageGuideType, "Chart.UsageGuideType", members, ElementWidget.ContentTypeChart.ChartUsageGuideType.None);
            binder.Bind(ref content.UnitType, "Chart.UnitType", members, ElementWidget.ContentTypeChart.ChartUnitType.None);
            binder.Bind(ref content.Unit, "Chart.Unit", members, string.Empty);
            binder.Bind(ref content.DecimalPlaces, "Chart.DecimalPlaces", members, 2);
            // The stored key is spelled "Chart.SepareteDigit"; changing the spelling would make
            // previously stored values unpack as the false default.
            binder.Bind(ref content.SeparateDigit, "Chart.SepareteDigit", members, false);
            binder.Bind(ref content.VerticalAxisLabel, "Chart.VerticalAxisLabel", members, string.Empty);
        }

        public static void BindElement(ref ElementWidget.ContentTypePictogram content, IDictionary<string, object> members, IBinder binder)
        {
            // The icon character is stored as its integer code point: it is widened to int, bound,
            // and narrowed back. For example, 'A' packs as 65 and 65 unpacks to 'A'. A missing key
            // gives 0, the '\0' character, and a stored value outside 0–65535 makes Convert.ToChar
            // throw OverflowException.
            var iconUnicodeHex = Convert.ToInt32(content.IconUnicode);
            binder.Bind(ref iconUnicodeHex, "Pictogram.IconUnicode", members, 0);
            content.IconUnicode = Convert.ToChar(iconUnicodeHex);

            binder.Bind(ref content.Rotation, "Pictogram.Rotation", members, 0);
            binder.Bind(ref content.Scale, "Pictogram.Scale", members, 100);
            binder.Bind(ref content.FontStyle, "Pictogram.FontStyle", members, IconFont.FontStyle.OutlinedRegular);
            binder.Bind(ref content.VerticalFlip, "Pictogram.VerticalFlip", members, false);
            binder.Bind(ref content.HorizontalFlip, "Pictogram.HorizontalFlip", members, false);
            binder.Bind(ref content.IconColorMode, "Pictogram.IconColorMode", members, ElementWidget.ContentTypePictogram.ColorMode.Auto);
            // The alpha below is stored under "Pictogram.CustomColorCodeAlpha", a key that differs
            // from the field name, and defaults to 100.
            binder.Bind(ref content.CustomColorCode, "Pictogram.CustomColorCode", members, "000000");
            binder.Bind(ref content.CustomColorAlpha, "Pictogram.CustomColorCodeAlpha", members, 100);
            binder.Bind(ref content.HeightType, "Pictogram.HeightType", members, HightType.Medium);
            binder.Bind(ref content.LinkToURL, "Pictogram.LinkToURL", members, false);
            binder.Bind(ref content.LinkedURL, "Pictogram.LinkedURL", members, string.Empty);
        }

        public static void BindElement(ref ElementWidget.ContentType content, IDictionary<string, object> members, IBinder binder)
        {
            // The shared Type, Title and Caption are bound first. Every widget kind's settings are
            // then bound regardless of Type, so a packed widget carries the keys of all kinds and
            // an unpacked one gets defaults for the kinds it is not.
            binder.Bind(ref content.Type, "Type", members, WidgetType.Timer);
            binder.Bind(ref content.Title, "Title", members, "");
            binder.Bind(ref content.Caption, "Caption", members, "");
            BindElement(ref content.Dice, members, binder);
            BindElement(ref content.WebCamera, members, binder);
            BindElement(ref content.Timer, members, binder);
            BindElement(ref content.Universe, members, binder);
            BindElement(ref content.Chart, members, binder);
            BindElement(ref content.Pictogram, members, binder);
        }

        public static void BindElement(ref ElementEmbed.ContentType content, IDictionary<string, object> members, IBinder binder)
        {
            binder.Bind(ref content.RawHtml, "RawHtml", members, "");
            binder.Bind(ref content.Height, "Height", members, HightType.High);
        }

        // Plistから相当するElementオブジェクトを生成する
        public static Element UnPackElementFromPlist(object plist)
        {
            // The input must be exactly a Dictionary<string, object>, with "type" a boxed int and
            // "members" a Dictionary<string, object>. Any other shape, including a long in "type",
            // raises ArgumentException, while a missing "type" or "members" key raises
            // KeyNotFoundException from the indexer.
            if (plist is Dictionary<string, object> == false)
            {
                throw new System.ArgumentException();
            }
            var items = (Dictionary<string, object>)plist;
            if (items["type"] is int == false)
            {
                throw new System.ArgumentException();
            }
            if (items["members"] as Dictionary<string, object> == null)
            {
                throw new System.ArgumentException();
            }
            // The int is cast to ElementType without a range check; a value with no case below
            // reaches the default branch and throws ArgumentException.
            var type = (ElementType)(int)items["type"];
            var members = (Dictionary<string, object>)items["members"];

            switch (type)
            {
                // A separator carries no content, so its members, including any Common keys, are
                // not read.
                case ElementType.Separator:
                    return new ElementSeparator();
                case ElementType.Text:
                    {
                        var content = new ElementText.ContentType();
                        // The type-specific part is bound before the Common part; both read the
                        // same members dictionary, and the filled content is handed to the
                        // element's constructor.
                        BindElement(ref content, members, Binder.UnPackBinderObject);
                        BindCommon(ref content.Common, members, Binder.UnPackBinderObject);
                        return new ElementText(content);
                    }
                case ElementType.Image:
                    {
                        var content = new ElementImage.ContentType();
                        BindElement(ref content, members, Binder.UnPackBinderObject);
                        BindCommon(ref content.Common, members, Binder.UnPackBinderObject);
                        return new ElementImage(content, true);
                    }
                case ElementType.Widget:
                    {
                        var content = new ElementWidget.ContentType();
                        BindElement(ref content, members, Binder.UnPackBinderObject);
                        BindCommon(ref content.Common, members, Binder.UnPackBinderObject);
                        return new ElementWidget(content);
                    }
                case ElementType.Embed:
                    {
                        var content = new ElementEmbed.ContentType();
                        BindElement(ref content, members, Binder.UnPackBinderObject);
                        BindCommon(ref content.Common, members, Binder.UnPackBinderObject);
                        return new ElementEmbed(content);
                    }
                default:
                    throw new System.ArgumentException();
            }
        }

        // ElementオブジェクトをDictionaryに変換する。
        public static object PackElementToPlist(this Element element)
        {
            // "type (name)" only makes the output readable; UnPackElementFromPlist reads just
            // "type" and "members", so this entry is ignored when reading back.
            var items = new Dictionary<string, object> { { "type", (int)element.GetElementType() }, { "type (name)", element.GetElementType().ToString() } };
            var members = new Dictionary<string, object>();

            // The switch writes the type-specific keys into members. A Separator adds none and
            // gets no Common part either, matching the unpack side, which reads nothing for it.
            switch (element.GetElementType())
            {
                case ElementType.Text:
                    {
                        var content = (element as ElementText).Content;
                        BindElement(ref content, members, Binder.PackBinderObject);
                        break;
                    }
                case ElementType.Image:
                    {
                        var content = (element as ElementImage).Content;
                        BindElement(ref content, members, Binder.PackBinderObject);
                        break;
                    }
                case ElementType.Widget:
                    {
                        var content = (element as ElementWidget).Content;
                        BindElement(ref content, members, Binder.PackBinderObject);
                        break;
                    }
                case ElementType.Embed:
                    {
                        var content = (element as ElementEmbed).Content;
                        BindElement(ref content, members, Binder.PackBinderObject);
                        break;
                    }
                case ElementType.Separator:
                    {
                        break;
                    }
            }
            // Common keys go into the same dictionary after the type-specific ones, taken from
            // element.CommonContent rather than from the content bound above.
            if (element.GetElementType() != ElementType.Separator)
            {
                var commonContent = element.CommonContent;
                BindCommon(ref commonContent, members, Binder.PackBinderObject);
            }

            items["members"] = members;
            return items;
        }

        // IList<Element>を再生可能形式に変換する。
        public static object PackElementsPlist(this IList<Element> element)
        {
            // PackElementToPlist returns object, so the list built here is a List<object>, which
            // is exactly the type UnPackElementsFromPlist checks for under "elements".
            return new Dictionary<string, object>{
            { "elements", element.Select(e => PackElementToPlist(e)).ToList() }};
        }
        // 再生可能情報をList<Element>に直す。
        public static List<Element> UnPackElementsFromPlist(object plist)
        {
            var items = plist as Dictionary<string, object>;
            if (plist is Dictionary<string, object> == false)
            {
                throw new System.ArgumentException();
            }
            // A missing "elements" key throws KeyNotFoundException; a value that is not a
            // List<object> throws ArgumentException.
            var elemArray = items["elements"] as List<object>;
            if (elemArray == null)
            {
                throw new System.ArgumentException();
            }

            // ToList enumerates eagerly, so one malformed element throws and no partial list is
            // returned.
            return elemArray.Select(e => UnPackElementFromPlist(e)).ToList();
        }

    }
}
