// Stand-in for UnityEngine.UI.Image and RawImage: a sprite (or texture) graphic; its preferred size is
// the sprite's rect size. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Sprite and texture graphics whose setters mark the changed parts dirty. The override sprite,
    /// when set, or else the sprite supplies the texture, the native size and the layout sizes.
    /// </summary>
    public class Image : MaskableGraphic, ICanvasRaycastFilter, ILayoutElement
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        [SerializeField] Sprite m_Sprite;
        [System.NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] bool m_FillCenter = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [Range(0, 1)] [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get => activeSprite;
            set
            {
                if (m_OverrideSprite == value) return;
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : sprite;

        public Type type
        {
            get => m_Type;
            set
            {
                if (m_Type == value) return;
                m_Type = value;
                SetVerticesDirty();
            }
        }

        public bool preserveAspect { get => m_PreserveAspect; set { m_PreserveAspect = value; SetVerticesDirty(); } }

        public bool fillCenter { get => m_FillCenter; set { m_FillCenter = value; SetVerticesDirty(); } }

        public FillMethod fillMethod { get => m_FillMethod; set { m_FillMethod = value; SetVerticesDirty(); } }

        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                m_FillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        public bool fillClockwise { get => m_FillClockwise; set { m_FillClockwise = value; SetVerticesDirty(); } }

        public int fillOrigin { get => m_FillOrigin; set { m_FillOrigin = value; SetVerticesDirty(); } }

        public override Texture mainTexture
        {
            get
            {
                if (activeSprite == null)
                    return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTextureCache;
                return activeSprite.texture;
            }
        }

        protected Image()
        {
        }

        public override void SetNativeSize()
        {
            if (activeSprite == null) return;
            // Uses the sprite's pixel rect as it is; Unity divides it by the image's
            // pixelsPerUnit, so sizes agree only when that is 1.
            var size = activeSprite.rect.size;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = size;
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        /// <summary>
        /// Unity also divides by pixelsPerUnit, and for sliced or tiled images it uses the sprite's
        /// minimum size from its borders instead of its rect.
        /// </summary>
        public virtual float preferredWidth => activeSprite == null ? 0 : activeSprite.rect.size.x;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight => activeSprite == null ? 0 : activeSprite.rect.size.y;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;

        // No pixel reads: every point of the rect counts.
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage()
        {
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTextureCache;
            }
        }

        public Texture texture
        {
            get => m_Texture;
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set
            {
                if (m_UVRect == value) return;
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        public override void SetNativeSize()
        {
            var tex = mainTexture;
            if (tex == null) return;
            int w = Mathf.RoundToInt(tex.width * uvRect.width);
            int h = Mathf.RoundToInt(tex.height * uvRect.height);
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(w, h);
        }
    }
}
