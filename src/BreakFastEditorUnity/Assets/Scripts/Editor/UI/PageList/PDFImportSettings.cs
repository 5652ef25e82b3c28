/*
 * Holds one PDF import request: the source document, the page numbers to import and the DPI, all
 * fixed at construction.
 */
using System.Collections.Generic;

using Paroxe.PdfRenderer;

public class PDFImportSettings
{
    public PDFDocument Document { get; private set; }

    public int[] Pages { get; private set; }

    public int Dpi { get; private set; }

    public PDFImportSettings(PDFDocument document, int[] pages, int dpi)
    {
        Document = document;
        Pages = pages;
        Dpi = dpi;
    }

    /// <summary>
    /// Summarises only the page count and DPI, one per line.
    /// </summary>
    public override string ToString()
    {
        var array = new List<string>()
        {
            $"Pages: {Pages.Length}",
            $"Dpi: {Dpi}",
        };

        return string.Join("\n", array);
    }
}
