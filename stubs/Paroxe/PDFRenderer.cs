// Stand-in for Paroxe.PdfRenderer.PDFRenderer: renders a page with Docnet.Core (PDFium) onto a white
// background into a Texture2D of exactly the asked size (row 0 at the bottom, as in Unity).
using System;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (width <= 0 || height <= 0)
                throw new ArgumentException($"Cannot render a PDF page to a {width}x{height} texture.");
            if (!page.IsValid)
            {
                PDFLibrary.SetLastError(PDFLibrary.ErrorCode.ERR_PAGE);
                throw new InvalidOperationException($"PDF page {page.PageIndex} cannot be loaded.");
            }

            byte[] bgra;
            int renderedWidth;
            int renderedHeight;
            // Docnet's viewport is given as (smaller side, larger side), whatever the page's orientation.
            using (IDocReader reader = page.Document.OpenReader(new PageDimensions(Math.Min(width, height), Math.Max(width, height))))
            using (IPageReader pageReader = reader.GetPageReader(page.PageIndex))
            {
                renderedWidth = pageReader.GetPageWidth();
                renderedHeight = pageReader.GetPageHeight();
                bgra = pageReader.GetImage(RenderFlags.RenderAnnotations);
            }

            // PDFium leaves the background transparent: lay the page on white.
            for (int i = 0; i < bgra.Length; i += 4)
            {
                int alpha = bgra[i + 3];
                for (int c = 0; c < 3; c++)
                    bgra[i + c] = (byte)((bgra[i + c] * alpha + 255 * (255 - alpha) + 127) / 255);
                bgra[i + 3] = 255;
            }

            // Docnet keeps the page's aspect ratio and rounds; sample to the asked size, flipping rows
            // so that the page's top row becomes the texture's last row.
            var raw = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int sy = Math.Min(renderedHeight - 1, (int)((long)(height - 1 - y) * renderedHeight / height));
                for (int x = 0; x < width; x++)
                {
                    int sx = Math.Min(renderedWidth - 1, (int)((long)x * renderedWidth / width));
                    Buffer.BlockCopy(bgra, (sy * renderedWidth + sx) * 4, raw, (y * width + x) * 4, 4);
                }
            }

            var texture = new Texture2D(width, height, TextureFormat.BGRA32, false);
            texture.LoadRawTextureData(raw);
            texture.Apply();
            return texture;
        }
    }
}
