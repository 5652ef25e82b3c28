/*
 * Extension helpers that return a new Notebook or Page built from the receiver's content, with the
 * title or the cover image replaced.
 */
using UnityEngine;

namespace BreakFast
{
    public static class BFExtension
    {
        // Notebook
        public static Notebook Rename(this Notebook notebook, string title)
        {
            Notebook.ContentType content = notebook.Content;

            content.title = title;

            return new Notebook(content);
        }

        public static Notebook SetCoverImage(this Notebook notebook, byte[] coverImageData, Sprite coverImage)
        {
            Notebook.ContentType content = notebook.Content;

            content.coverImageData = coverImageData;
            content.coverImage = coverImage;
            // Each new cover image gets a newly created guid, because the media selector keys its
            // thumbnail cache by this guid.
            content.guid = ImageCacheManager.CreateGuid();

            return new Notebook(content);
        }

        // Page
        public static Page SetCoverImage(this Page notebook, byte[] coverImageData, Sprite coverImage)
        {
            Page.ContentType content = notebook.Content;

            content.coverImageData = coverImageData;
            content.coverImage = coverImage;
            // As with the notebook version, a fresh guid goes with the new cover bytes.
            content.guid = ImageCacheManager.CreateGuid();

            return new Page(content);
        }

        public static Page Rename(this Page page, string title)
        {
            Page.ContentType content = page.Content;

            content.title = title;

            return new Page(content);
        }
    }
}
