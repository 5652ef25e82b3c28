// Stand-in for Paroxe.PdfRenderer.PDFLibrary: the last error of the PDF library (PDFium's error codes).
namespace Paroxe.PdfRenderer
{
    public static class PDFLibrary
    {
        // Same numbers as PDFium's FPDF_ERR_* codes, which Docnet.Core reports.
        public enum ErrorCode
        {
            ERR_SUCCESS = 0,
            ERR_UNKNOWN = 1,
            ERR_FILE = 2,
            ERR_FORMAT = 3,
            ERR_PASSWORD = 4,
            ERR_SECURITY = 5,
            ERR_PAGE = 6
        }

        static volatile ErrorCode s_LastError = ErrorCode.ERR_SUCCESS;

        public static ErrorCode GetLastError()
        {
            return s_LastError;
        }

        internal static void SetLastError(ErrorCode code)
        {
            s_LastError = code;
        }
    }
}
