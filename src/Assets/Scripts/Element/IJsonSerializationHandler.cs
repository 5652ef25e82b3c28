/*
 * Defines bit-flag JSON serialization options and a hook that objects implement to prepare
 * themselves before JsonUtility writes them.
 */
using System;

namespace BreakFast
{
    [Flags]
    public enum JsonSerializationOptions
    {
        None = 0,
        EmbedImage = 1 << 0,
    }

    /// <summary>
    /// JsonUtility で書き出す直前に呼ばれる
    /// </summary>
    public interface IJsonSerializationHandler
    {
        void PrepareSerialize(JsonSerializationOptions options);
    }
}
