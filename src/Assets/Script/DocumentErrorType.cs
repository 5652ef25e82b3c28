using System;

namespace BreakFast
{
    /// <summary>
    /// ページ / ノートの検証結果 (Validate)
    /// </summary>
    [Flags]
    public enum DocumentErrorType
    {
        None = 0,
        VideoFileNotFound = 1 << 0,
    }
}
