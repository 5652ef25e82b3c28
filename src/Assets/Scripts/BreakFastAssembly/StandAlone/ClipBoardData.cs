/*
 * Defines the payloads held in AppClipboard.Data: an empty marker, plus document-backed copies of
 * elements, a page or a notebook that remember the file they came from. Clone returns copies built
 * from the stored objects. Export builds a standalone version in which video images point at
 * absolute paths resolved against that file, so the result no longer relies on the source folder.
 * Page and notebook exports are built on the first call and cached, so later changes to the source
 * are not reflected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System;
using BreakFast;

public class ClipboardData {
}

public class ClipboardDataEmpty : ClipboardData {
}

public abstract class ClipboardDataDocument<T> : ClipboardData {
    public string DocumentFilePath { get; private set; } = null;
    public string DocumentFileDirectory {
        get {
            try {
                // Any exception from path parsing becomes an empty string, so callers get ""
                // rather than an error.
                return Path.GetDirectoryName(DocumentFilePath);
            }
            catch (Exception e) {
                return "";
            }

        }
    }
    public ClipboardDataDocument(string filePath) {
        DocumentFilePath = filePath;
    }

    public abstract T Export();

    public abstract T Clone();

    /// <summary>
    /// Lazily maps each element. Only video images are rebuilt, with the relative path cleared and
    /// the absolute path taken from GetVideoPath against the document file. Every other element,
    /// still images included, passes through as the same instance. The result is deferred, so
    /// callers materialize it with ToList.
    /// </summary>
    protected IEnumerable<Element> CastToAbsolutePath(IEnumerable<Element> elements) {
        return elements.Select(e => {
            if (e.GetElementType() == ElementType.Image) {
                var imageElement = e as ElementImage;
                var imageData = imageElement.Content;
                if (imageData.Type == ImageType.Video) {
                    var newImageData = imageData;
                    var absolutePath = imageElement.GetVideoPath(DocumentFilePath);
                    newImageData.VideoRelativePath = ""; // 相対パスを空にすることで、絶対パスを使うようになる。
                    newImageData.VideoAbsolutePath = absolutePath;
                    return new ElementImage(newImageData, false);
                } else {
                    return e;
                }
            } else {
                return e;
            }
        });
    }
}

public class ClipboardDataElements : ClipboardDataDocument<List<Element>> {
    /// <summary>
    /// Reads the public list, not the exported cache.
    /// </summary>
    public bool IsEmpty { get { return elements.Count < 1; } }
    public List<Element> elements = new List<Element>();
    /// <summary>
    /// Export cache. An empty cache counts as not yet computed, so an empty element list is
    /// re-mapped on every Export call.
    /// </summary>
    private List<Element> _elements = new List<Element>();

    public ClipboardDataElements(string filePath, List<Element> elements) : base(filePath) {
        this.elements = elements;
    }

    public override List<Element> Clone() {
        // Builds a new list from each element's own Clone.
        return elements.Select(e => e.Clone()).ToList();
    }

    public override List<Element> Export() {
        if (_elements.Count < 1) {
            _elements = CastToAbsolutePath(elements).ToList();
        }
        return _elements;
    }
}

public class ClipboardDataPage : ClipboardDataDocument<Page> {
    public Page page;
    /// <summary>
    /// Export cache, where null means not built yet. It is public, so outside code can read or
    /// reset it.
    /// </summary>
    public Page _page = null;

    public ClipboardDataPage(string filePath, Page page) : base(filePath) {
        this.page = page;
    }

    public override Page Clone() {
        return page.Clone();
    }
    public override Page Export() {
        if (_page == null) {
            // Elements come from the editor context's current presentation, and only its theme and
            // elements carry into the new presentation.
            var oldPresentation = page.Content.EditorContextRef.CurrentPresentation;
            var elements = CastToAbsolutePath(oldPresentation.Elements).ToList();
            var newPresentation = new Presentation(new Presentation.ContentType() { Theme = oldPresentation.Theme, Elements = new System.Collections.ObjectModel.ReadOnlyCollection<Element>(elements) });
            // The exported page gets a fresh guid from ImageCacheManager, screen mode Auto and
            // width 800 whatever the source used. Title and cover image fields are copied over.
            _page = new Page(new Page.ContentType() {
                title = page.Content.title,
                coverImageData = page.Content.coverImageData,
                guid = ImageCacheManager.CreateGuid(),
                coverImage = page.Content.coverImage,
                EditorContextRef = new EditorContext(newPresentation),
                screenMode = ScreenMode.Auto,
                screenWidth = 800
            });
        }
        return _page;
    }
}

public class ClipboardDataNotebook : ClipboardDataDocument<Notebook> {
    Notebook notebook;
    /// <summary>
    /// Export cache, where null means not built yet.
    /// </summary>
    Notebook _notebook = null;
    public ClipboardDataNotebook(string filePath, Notebook notebook) : base(filePath) {
        this.notebook = notebook;
    }

    public override Notebook Clone() {
        return notebook.Clone();
    }
    public override Notebook Export() {
        if (_notebook == null) {
            // Each page is rebuilt as in ClipboardDataPage.Export, so a notebook of three pages
            // gets three new guids.
            var pages = notebook.Content.pages.Select(page => {
                var oldPresentation = page.Content.EditorContextRef.CurrentPresentation;
                var elements = CastToAbsolutePath(oldPresentation.Elements).ToList();
                var newPresentation = new Presentation(new Presentation.ContentType() { Theme = oldPresentation.Theme, Elements = new System.Collections.ObjectModel.ReadOnlyCollection<Element>(elements) });
                return new Page(new Page.ContentType() {
                    title = page.Content.title,
                    coverImageData = page.Content.coverImageData,
                    guid = ImageCacheManager.CreateGuid(),
                    coverImage = page.Content.coverImage,
                    EditorContextRef = new EditorContext(newPresentation),
                    screenMode = ScreenMode.Auto,
                    screenWidth = 800
                });
            }).ToList();
            // Only the title, the cover image fields and the rebuilt pages carry over into the
            // exported notebook.
            _notebook = new Notebook(new Notebook.ContentType() {
                title = notebook.Content.title,
                coverImage = notebook.Content.coverImage,
                coverImageData = notebook.Content.coverImageData,
                pages = new System.Collections.ObjectModel.ReadOnlyCollection<Page>(pages)
            });
        }
        return _notebook;
    }
}
