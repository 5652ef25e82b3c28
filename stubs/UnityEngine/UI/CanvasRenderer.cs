// Stand-in for UnityEngine.CanvasRenderer, CanvasGroup and ICanvasRaycastFilter: the per-graphic
// render state (colour and alpha that cross-fades set; nothing is drawn) and the group that fades and
// blocks raycasts for a subtree.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        Material m_Material;
        Texture m_Texture;

        /// <summary>
        /// cull only stores the flag; since nothing is drawn, setting it changes no output, unlike
        /// Unity, where it stops the graphic rendering.
        /// </summary>
        public bool cull { get; set; }

        public int absoluteDepth { get; internal set; } = -1;

        public void SetColor(Color color) => m_Color = color;

        public Color GetColor() => m_Color;

        public void SetAlpha(float alpha) => m_Color.a = alpha;

        public float GetAlpha() => m_Color.a;

        public void SetMaterial(Material material, Texture texture)
        {
            m_Material = material;
            m_Texture = texture;
        }

        public Material GetMaterial() => m_Material;
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set => m_IgnoreParentGroups = value;
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }
}
