// Stand-in for UnityEngine.Sprite: a rectangle of a texture with a pivot and a pixels-per-unit scale.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit;

        Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        // pivot is normalised (0..1) over rect.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = pivot,
                m_PixelsPerUnit = pixelsPerUnit
            };
        }

        public Texture2D texture => m_Texture;

        public Rect rect => m_Rect;

        public float pixelsPerUnit => m_PixelsPerUnit;

        // In world units, centred so that the pivot is at the origin.
        public Bounds bounds
        {
            get
            {
                float w = m_Rect.width / m_PixelsPerUnit;
                float h = m_Rect.height / m_PixelsPerUnit;
                var center = new Vector3((0.5f - m_Pivot.x) * w, (0.5f - m_Pivot.y) * h, 0f);
                return new Bounds(center, new Vector3(w, h, 0.2f));
            }
        }
    }
}
