/*
 * Models one page as a ContentType value holding the title, screen settings, cover image and an
 * EditorContext over a Presentation. NewPage builds a fresh page with a single separator element,
 * and Clone copies an existing page's content under a new guid. Before storing the struct, the
 * constructor fills in derived and missing fields by decoding the cover sprite from bytes and
 * supplying a guid. Validate checks that the video files referenced by image and text elements
 * exist and records the result in Error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using BreakFast;

/// <summary>
/// ドキュメントデータ
/// </summary>
public class Page
{
    //-------------------------------------------------------------
    // Public static routine
    //-------------------------------------------------------------

    public static Page NewPage(string name, byte[] coverImageBytes)
    {
        var elements = new List<Element>()
        {
            new ElementSeparator()
        };

        var presentation = new Presentation(new Presentation.ContentType()
        {
            Elements = new(elements),
            Theme = ThemeType.FlatYellow,
        });

        var content = new ContentType() {
            title = name,
            EditorContextRef = new EditorContext(presentation),
            coverImageData = coverImageBytes,
            screenMode = ScreenMode.Auto, // 自動
            screenWidth = 800
        };

        return new Page(content);
    }


    public static Page NewPage(string name)
    {
        return Page.NewPage(name, Algorithm.ZeroBytes);
    }

    public static Page Clone(Page page)
    {
        // Only the guid is new. coverImageData is the same array as the source page's, and the
        // cached sprite is reused, so the constructor does not decode it again.
        var guid = ImageCacheManager.CreateGuid();

        var content = page.Content;

        return new Page(new ContentType()
        {
            title = content.title,
            screenMode = content.screenMode,
            screenWidth = content.screenWidth,
            coverImageData = content.coverImageData,
            guid = guid,
            coverImage = content.coverImage,
            EditorContextRef = new EditorContext(content.EditorContextRef.CurrentPresentation),
        });
    }

    //-------------------------------------------------------------
    // Parameters
    //-------------------------------------------------------------

    public struct ContentType
    {
        //   ■ プレゼンテーションの最大横幅
        //      単位：ゲームエディターポイント（1ドットの96分の1）
        //      Mobile端末でプレゼンテーションを表示する場合、この値は、プレゼンテーションの画面エリアを取得するためと
        //      プレゼンテーションのアイテムの拡大率を決定するために使用されます。
        //
        //      Mobile端末の場合でも、この値を大きくすると、プレゼンテーションのアイテムがより多く表示されるようになります。
        //      プレゼンテーションのアイテムの拡大率を考慮すると、Mobile端末の横幅よりもこの値を大きくすると、最後までスクロールした場合、
        //      画面の左右に1/2ずつ空白が表示されます。
        //
        //      省略した場合：640
        public int screenWidth;
        //      ■ プレゼンテーションの最大横幅の取得方法
        //      define: ScreenMode
        //      screenWidth（Flash値799以下）を使用
        //          0               = $00　手動
        //
        //      screenWidth（Flash値799以下）とMobile端末からアスペクト比を算出して使用
        //          1[NG]          = $01　自動（横向きをFP、縦向きをスマートフォン）
        //          2[NG]          = $02　自動（横向きをスマートフォン、縦向きをFP）
        //      Mobile端末のアスペクト比を使用
        //          3               = $03　Mobile端末自動（横向きをFP、縦向きをスマートフォン）
        //          4               = $04　Mobile端末自動（横向きをスマートフォン、縦向きをFP）
        //
        //      省略した場合：0
        public ScreenMode screenMode;

        // サムネイルに表示する画像
        public byte[] coverImageData;

        public string title;

        public int number;

        //  guid (C# 独自機能）
        public string guid;

        //  cache
        public Sprite coverImage;

        public EditorContext EditorContextRef;
    }


    //-------------------------------------------------------------
    // members
    //-------------------------------------------------------------

    public ContentType Content { get; private set; }
    public DocumentErrorType Error { get; private set; }

    //-------------------------------------------------------------
    // Public routine
    //-------------------------------------------------------------

    public Page(ContentType content)
    {
        // The cover sprite is decoded only when none is cached and there are bytes, and the loaded
        // image is disposed once the sprite is made.
        if (content.coverImage == null && content.coverImageData is { Length: > 0 })
        {
            using (var coverImage = BreakFast.IO.File.LoadImage(content.coverImageData))
            {
                var coverSprite = coverImage.ToSprite();
                content.coverImage = coverSprite;
            }
        }

        // content is a local copy of the struct, so these fills take effect only through the
        // assignment to Content below.
        Algorithm.AvoidNull(ref content.coverImageData, Algorithm.ZeroBytes);
        Algorithm.AvoidNull(ref content.guid, ImageCacheManager.CreateGuid());

        Content = content;
    }

    public Page Clone()
    {
        return Clone(this);
    }

    /// <summary>
    /// Stops at the first missing video file and ORs VideoFileNotFound into Error, keeping any
    /// earlier flags. Only a pass that finds every file resets Error to None, and elements with an
    /// empty video path are skipped.
    /// </summary>
    public void Validate()
    {
        foreach(var element in Content.EditorContextRef.CurrentPresentation.Elements)
        {
            // Image elements are checked by their own video path, and text elements by the video
            // path of their background.
            if(element.GetElementType()== ElementType.Image)
            {
                var ele = element as ElementImage;
                if(ele.Content.Type == ImageType.Video)
                {
                    if (!string.IsNullOrEmpty(ele.GetVideoPath()))
                    {
                        if (!File.Exists(ele.GetVideoPath()))
                        {
                            Error = Error | DocumentErrorType.VideoFileNotFound;
                            return;
                        }
                    }
                }
            }
            else if(element.GetElementType() == ElementType.Text)
            {
                var ele = element as ElementText;
                if (ele.CommonContent.BackgroundContentType == ImageType.Video)
                {
                    if (!string.IsNullOrEmpty(ele.CommonContent.GetVideoPath()))
                    {
                        if (!File.Exists(ele.CommonContent.GetVideoPath()))
                        {
                            Error = Error | DocumentErrorType.VideoFileNotFound;
                            return;
                        }
                    }
                }
            }
        }

        Error = DocumentErrorType.None;
    }

    public override string ToString()
    {
        // Reads coverImageData.Length, which relies on the constructor having replaced a null
        // array.
        var sep = "\n";
        string[] str = {
            $"No: {Content.number}",
            "ScreenMode: " + Content.screenMode,
            "Title: " + Content.title,
            $"CoverImageData: {Content.coverImageData.Length} bytes",
            "Guid: " + Content.guid
        };

        return string.Join(sep, str);
    }
}
