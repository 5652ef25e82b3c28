/*
 * Holds a notebook's content (title, pages, cover bytes and sprite, guid) and creates one either
 * new or as a copy. The constructor decodes the cover sprite when only bytes are given and passes
 * null fields through Algorithm.AvoidNull with defaults before storing Content. Validate has each
 * page validate itself and ORs the pages' error flags into Error.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using BreakFast;

/// <summary>
/// ノートブック (ページの束)
/// </summary>
public class Notebook
{
    //-------------------------------------------------------------
    // Public static routine
    //-------------------------------------------------------------

    public static Notebook NewNotebook(string title, byte[] coverImageBytes)
    {
        // A new notebook starts with a single page titled "New Slide" with a randomly chosen
        // preset colour image.
        var pages = new List<Page>()
        {
            Page.NewPage("New Slide", PresetAsset.GetPresetColorImageBytesRandom())
        };

        var content = new ContentType()
        {
            title = title,
            pages = new ReadOnlyCollection<Page>(pages),
            coverImageData = coverImageBytes,
        };

        return new Notebook(content);
    }

    public static Notebook Clone(Notebook notebook)
    {
        // The copy gets a fresh guid and cloned pages. The cover byte array and sprite are the
        // same objects as the source's, since arrays and sprites are references.
        var guid = ImageCacheManager.CreateGuid();

        var content = notebook.Content;

        return new Notebook(new ContentType()
        {
            title = content.title,
            pages = new ReadOnlyCollection<Page>(content.pages.Select(page => page.Clone()).ToList()),
            coverImageData = content.coverImageData,
            guid = guid,
            coverImage = content.coverImage,
        });
    }

    //-------------------------------------------------------------
    // Parameters
    //-------------------------------------------------------------

    public struct ContentType
    {
        public string title;

        public ReadOnlyCollection<Page> pages;

        // サムネイルに表示する画像
        public byte[] coverImageData;

        //  cache
        public Sprite coverImage;

        //  guid (C# 独自機能）
        public string guid;
    }

    //-------------------------------------------------------------
    // members
    //-------------------------------------------------------------

    public ContentType Content { get; private set; }
    public DocumentErrorType Error { get; private set; }

    //-------------------------------------------------------------
    // Public routine
    //-------------------------------------------------------------

    public Notebook(ContentType content)
    {
        // The cover is decoded only when no sprite is given and the bytes are non-empty. Clone
        // passes the sprite along, so copies skip the decode.
        if (content.coverImage == null && content.coverImageData is { Length: > 0 })
        {
            using (var coverImage = BreakFast.IO.File.LoadImage(content.coverImageData))
            {
                var coverSprite = coverImage.ToSprite();
                content.coverImage = coverSprite;
            }
        }

        Algorithm.AvoidNull(ref content.title, "");
        Algorithm.AvoidNull(ref content.pages, new ReadOnlyCollection<Page>(new List<Page>()));
        Algorithm.AvoidNull(ref content.coverImageData, Algorithm.ZeroBytes);
        Algorithm.AvoidNull(ref content.guid, ImageCacheManager.CreateGuid());

        Content = content;
    }

    public Notebook Clone()
    {
        return Clone(this);
    }

    /// <summary>
    /// ページを検証し、ページのエラーをまとめる
    /// </summary>
    public void Validate()
    {
        // The flags are combined: one page with VideoFileNotFound and the rest None gives
        // VideoFileNotFound. With no pages, Error is None.
        var error = DocumentErrorType.None;
        foreach (var page in Content.pages)
        {
            page.Validate();
            error |= page.Error;
        }

        Error = error;
    }
}
