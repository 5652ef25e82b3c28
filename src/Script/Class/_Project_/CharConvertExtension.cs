/// <summary>
/// CharConvert を char の拡張メソッドとして使う
/// </summary>
public static class CharConvertExtension
{
    /// <summary>
    /// 全角英数字を半角にする (それ以外はそのまま)
    /// </summary>
    public static char TryParseToSingleByte(this char c)
    {
        // Only forwards to CharConvert, where the conversion rules live.
        return CharConvert.TryParseToSingleByte(c);
    }
}
