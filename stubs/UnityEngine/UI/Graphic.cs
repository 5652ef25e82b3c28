// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and VertexHelper: the base of the drawable UI
// parts, with colour, material, raycast target, cross-fades (applied at once to the renderer's colour)
// and the dirty/rebuild cycle. Nothing is drawn, so the mesh a graphic populates holds nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base for drawable UI. Property setters mark the vertices, material or layout dirty and queue
    /// the graphic with CanvasUpdateRegistry, whose PreRender pass calls Rebuild to refresh
    /// geometry and material. Raycast walks up the hierarchy through the raycast filters.
    /// </summary>
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    [ExecuteAlways]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        static Material s_DefaultUI;
        static Texture2D s_WhiteTexture;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        [System.NonSerialized] RectTransform m_RectTransform;
        [System.NonSerialized] CanvasRenderer m_CanvasRenderer;
        [System.NonSerialized] bool m_VertsDirty;
        [System.NonSerialized] bool m_MaterialDirty;

        static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        protected static Texture2D s_WhiteTextureCache => s_WhiteTexture ??= Texture2D.whiteTexture;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// Only the field changes here; Unity also adds or removes the graphic in its canvas's
        /// raycast registry, which the stub raycaster does not use.
        /// </summary>
        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        // Its place in the draw order of its canvas; -1 when it is not drawn.
        public int depth => canvasRenderer.absoluteDepth;

        public RectTransform rectTransform => m_RectTransform ??= GetComponent<RectTransform>();

        // The nearest enabled canvas above it.
        public Canvas canvas
        {
            get
            {
                foreach (var c in GetComponentsInParent<Canvas>())
                {
                    if (c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null)
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Texture mainTexture => s_WhiteTextureCache;

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetMaterialDirty();
            SetVerticesDirty();
        }

        public virtual void SetLayoutDirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) return;
            m_VertsDirty = true;
            CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }

        public virtual void SetMaterialDirty()
        {
            if (!IsActive()) return;
            m_MaterialDirty = true;
            CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (!gameObject.activeInHierarchy) return;
            if (CanvasUpdateRegistry.IsRebuildingLayout())
            {
                SetVerticesDirty();
            }
            else
            {
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        protected override void OnBeforeTransformParentChanged()
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnTransformParentChanged()
        {
            if (!IsActive()) return;
            SetAllDirty();
        }

        protected override void OnEnable()
        {
            // In Unity absoluteDepth is computed natively and is read-only. This stub sets it to 0
            // on enable and -1 on disable, so depth here is not a draw-order index.
            canvasRenderer.absoluteDepth = 0;
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
            var renderer = m_CanvasRenderer != null ? m_CanvasRenderer : GetComponent<CanvasRenderer>();
            if (renderer != null)
                renderer.absoluteDepth = -1;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnDestroy()
        {
            CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
        }

        /// <summary>
        /// Empty here; Unity re-caches the canvas and re-registers the graphic for raycasts, while
        /// this stub looks the canvas up on each read.
        /// </summary>
        protected override void OnCanvasHierarchyChanged()
        {
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (canvasRenderer == null || canvasRenderer.cull) return;
            if (update != CanvasUpdate.PreRender) return;
            if (m_VertsDirty)
            {
                UpdateGeometry();
                m_VertsDirty = false;
            }
            if (m_MaterialDirty)
            {
                UpdateMaterial();
                m_MaterialDirty = false;
            }
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        /// <summary>
        /// Unity first passes the material through IMaterialModifier components such as masks; this
        /// stub sets the base material unchanged.
        /// </summary>
        protected virtual void UpdateMaterial()
        {
            if (!IsActive()) return;
            canvasRenderer.SetMaterial(material, mainTexture);
        }

        protected virtual void UpdateGeometry()
        {
            using (var vh = new VertexHelper())
                OnPopulateMesh(vh);
        }

        // Nothing is drawn: no mesh.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        protected override void OnDidApplyAnimationProperties() => SetAllDirty();

        public virtual void SetNativeSize()
        {
        }

        // Whether a hit at the screen point counts: the raycast filters up the hierarchy (canvas groups,
        // project filters) must all let it through.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            var t = transform;
            bool ignoreParentGroups = false;
            bool continueTraversal = true;
            while (t != null)
            {
                foreach (var component in t.GetComponents<Component>())
                {
                    if (component is Canvas c && c.overrideSorting)
                        continueTraversal = false;
                    if (!(component is ICanvasRaycastFilter filter)) continue;
                    if (component is Behaviour b && !b.isActiveAndEnabled) continue;
                    bool valid = true;
                    if (component is CanvasGroup group)
                    {
                        if (!ignoreParentGroups && group.ignoreParentGroups)
                        {
                            ignoreParentGroups = true;
                            valid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                        else if (!ignoreParentGroups)
                        {
                            valid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                    }
                    else
                    {
                        valid = filter.IsRaycastLocationValid(sp, eventCamera);
                    }
                    if (!valid) return false;
                }
                t = continueTraversal ? t.parent : null;
            }
            return true;
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        // Cross-fades take effect at once on the renderer's colour; the graphic's own colour stays.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (canvasRenderer == null || (!useRGB && !useAlpha)) return;
            var current = canvasRenderer.GetColor();
            var target = targetColor;
            if (!useRGB) target = new Color(current.r, current.g, current.b, targetColor.a);
            else if (!useAlpha) target = new Color(targetColor.r, targetColor.g, targetColor.b, current.a);
            canvasRenderer.SetColor(target);
        }

        /// <summary>
        /// Applied at once: duration and ignoreTimeScale are ignored, while Unity tweens the alpha
        /// over the duration.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (canvasRenderer == null) return;
            canvasRenderer.SetAlpha(alpha);
        }

        Transform ICanvasElement.transform => transform;

        bool ICanvasElement.IsDestroyed() => IsDestroyed();
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;

        public bool maskable
        {
            get => m_Maskable;
            set
            {
                if (value == m_Maskable) return;
                m_Maskable = value;
                SetMaterialDirty();
            }
        }
    }

    // The mesh a graphic populates; nothing is drawn, so it holds nothing.
    public class VertexHelper : System.IDisposable
    {
        public void Clear()
        {
        }

        public void Dispose() => Clear();
    }
}
