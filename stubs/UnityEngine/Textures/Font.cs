// Stand-in for UnityEngine.Font: a font asset, held by reference only; no glyphs.
namespace UnityEngine
{
    /// <summary>
    /// Has none of Unity's Font members, such as fontSize.
    /// </summary>
    public class Font : Object
    {
    }
}
