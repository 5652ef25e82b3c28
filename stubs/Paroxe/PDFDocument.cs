// Stand-in for Paroxe.PdfRenderer.PDFDocument: a PDF file opened through Docnet.Core (PDFium).
// The file's bytes are kept; each operation opens a Docnet reader and closes it again, so no native
// handle outlives a call.
using System;
using System.IO;
using Docnet.Core;
using Docnet.Core.Exceptions;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument
    {
        readonly byte[] m_Bytes;
        readonly int m_PageCount;
        PDFRenderer m_Renderer;

        public PDFDocument(string filePath)
        {
            try
            {
                m_Bytes = File.ReadAllBytes(filePath);
            }
            catch (Exception)
            {
                PDFLibrary.SetLastError(PDFLibrary.ErrorCode.ERR_FILE);
                return;
            }
            try
            {
                using (IDocReader reader = OpenReader(new PageDimensions(1.0)))
                {
                    m_PageCount = reader.GetPageCount();
                }
                IsValid = true;
                PDFLibrary.SetLastError(PDFLibrary.ErrorCode.ERR_SUCCESS);
            }
            catch (DocnetLoadDocumentException e)
            {
                PDFLibrary.SetLastError(ToErrorCode(e.ErrorCode));
            }
            catch (DocnetException)
            {
                PDFLibrary.SetLastError(PDFLibrary.ErrorCode.ERR_UNKNOWN);
            }
        }

        public bool IsValid { get; }

        // An invalid document has no pages.
        public int GetPageCount()
        {
            return m_PageCount;
        }

        public PDFPage GetPage(int index)
        {
            return new PDFPage(this, index);
        }

        public PDFRenderer Renderer
        {
            get
            {
                if (m_Renderer == null)
                    m_Renderer = new PDFRenderer();
                return m_Renderer;
            }
        }

        internal IDocReader OpenReader(PageDimensions dimensions)
        {
            return DocLib.Instance.GetDocReader(m_Bytes, dimensions);
        }

        static PDFLibrary.ErrorCode ToErrorCode(uint code)
        {
            if (code > (uint)PDFLibrary.ErrorCode.ERR_PAGE)
                return PDFLibrary.ErrorCode.ERR_UNKNOWN;
            return (PDFLibrary.ErrorCode)code;
        }
    }
}
