// Stand-in for Paroxe.PdfRenderer.PDFPage: one page of a PDFDocument; its size in points comes from PDFium.
using System;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFPage
    {
        // Docnet reports page sizes as whole pixels at a scale; at this scale they are points to 1/1000.
        const double k_SizeScale = 1000.0;

        readonly PDFDocument m_Document;
        readonly int m_PageIndex;
        Vector2? m_SizeInPoints;

        internal PDFPage(PDFDocument document, int pageIndex)
        {
            m_Document = document;
            m_PageIndex = pageIndex;
        }

        internal PDFDocument Document => m_Document;

        internal int PageIndex => m_PageIndex;

        internal bool IsValid => m_Document.IsValid && m_PageIndex >= 0 && m_PageIndex < m_Document.GetPageCount();

        // The page size in points times scale; (0, 0) for a page that cannot be loaded.
        public Vector2 GetPageSize(float scale = 1f)
        {
            if (m_SizeInPoints == null)
            {
                if (!IsValid)
                {
                    PDFLibrary.SetLastError(PDFLibrary.ErrorCode.ERR_PAGE);
                    m_SizeInPoints = Vector2.zero;
                }
                else
                {
                    using (IDocReader reader = m_Document.OpenReader(new PageDimensions(k_SizeScale)))
                    using (IPageReader page = reader.GetPageReader(m_PageIndex))
                    {
                        m_SizeInPoints = new Vector2((float)(page.GetPageWidth() / k_SizeScale), (float)(page.GetPageHeight() / k_SizeScale));
                    }
                }
            }
            return m_SizeInPoints.Value * scale;
        }
    }
}
