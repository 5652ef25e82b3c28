// Stand-in-only helper: blank art (a 4x4 white texture and a sprite over it) for assets the missing
// scenes and prefabs would have held.
namespace UnityEngine
{
    internal static class PlaceholderArt
    {
        internal static Texture2D BlankTexture(string name)
        {
            var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            texture.Fill(255, 255, 255, 255);
            texture.name = name;
            return texture;
        }

        internal static Sprite BlankSprite(string name)
        {
            var sprite = Sprite.Create(BlankTexture(name), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }
    }
}
