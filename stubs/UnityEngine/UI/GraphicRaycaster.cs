// Stand-in for UnityEngine.UI.GraphicRaycaster and CanvasScaler. The raycaster hit-tests the graphics of
// its canvas (and of nested canvases that have no raycaster of their own): every active graphic with
// raycastTarget whose rect contains the screen point and whose raycast filters (canvas groups, project
// filters) let it through, the later in draw order (hierarchy order) the nearer the top.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Raycast walks the canvas hierarchy in pre-order with Collect and lists hits topmost first.
    /// CanvasScaler recomputes the root canvas's scale factor on enable, on each setter and on
    /// every Update.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas m_Canvas;

        protected GraphicRaycaster()
        {
        }

        Canvas canvas => m_Canvas != null ? m_Canvas : m_Canvas = GetComponent<Canvas>();

        /// <summary>
        /// Unity reports the canvas's sorting order only for screen-space overlay canvases and the
        /// base priority otherwise; here every render mode uses it.
        /// </summary>
        public override int sortOrderPriority => canvas != null ? SortingOrder(canvas) : base.sortOrderPriority;

        // A nested canvas sorts with the canvas above it unless it overrides sorting.
        static int SortingOrder(Canvas c)
        {
            while (!c.overrideSorting && c.transform.parent != null)
            {
                var above = c.transform.parent.GetComponentInParent<Canvas>();
                if (above == null) break;
                c = above;
            }
            return c.sortingOrder;
        }

        /// <summary>
        /// A world-space canvas with no worldCamera gets null here; Unity falls back to
        /// Camera.main.
        /// </summary>
        public override Camera eventCamera => canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (canvas == null || !canvas.isActiveAndEnabled) return;
            var hits = new List<(Graphic graphic, int depth, int sortingOrder)>();
            int depth = 0;
            Collect(transform, SortingOrder(canvas), eventData.position, hits, ref depth);
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (var (graphic, d, order) in hits)
            {
                // Distance is always 0 here and depth is Collect's hierarchy count; Unity measures
                // distance along the camera ray for non-overlay canvases and uses the renderer's
                // depth.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    module = this,
                    distance = 0,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                    depth = d,
                    sortingOrder = order
                });
            }
        }

        // Pre-order over the active hierarchy: a graphic's depth is its place in draw order.
        void Collect(Transform t, int sortingOrder, Vector2 position, List<(Graphic, int, int)> hits, ref int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (t != transform)
            {
                var raycaster = t.GetComponent<GraphicRaycaster>();
                if (raycaster != null && raycaster.isActiveAndEnabled) return;
                var nested = t.GetComponent<Canvas>();
                if (nested != null && nested.isActiveAndEnabled && nested.overrideSorting)
                    sortingOrder = nested.sortingOrder;
            }
            foreach (var graphic in t.GetComponents<Graphic>())
            {
                depth++;
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget || graphic.depth == -1 || graphic.canvasRenderer.cull) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, position, eventCamera)) continue;
                if (!graphic.Raycast(position, eventCamera)) continue;
                hits.Add((graphic, depth, sortingOrder));
            }
            for (int i = 0; i < t.childCount; i++)
                Collect(t.GetChild(i), sortingOrder, position, hits, ref depth);
        }
    }

    [RequireComponent(typeof(Canvas))]
    [ExecuteAlways]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0f, 1f)] [SerializeField] protected float m_MatchWidthOrHeight;

        Canvas m_Canvas;

        protected CanvasScaler()
        {
        }

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set { m_UiScaleMode = value; Handle(); } }

        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }

        // The canvas's scale factor follows at once.
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
                Handle();
            }
        }

        public Vector2 referenceResolution { get => m_ReferenceResolution; set { m_ReferenceResolution = value; Handle(); } }

        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set { m_ScreenMatchMode = value; Handle(); } }

        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = value; Handle(); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected override void OnDisable()
        {
            if (m_Canvas != null) m_Canvas.scaleFactor = 1f;
            base.OnDisable();
        }

        protected virtual void Update() => Handle();

        /// <summary>
        /// ConstantPhysicalSize just uses scaleFactor here; Unity derives it from screen DPI and
        /// handles world-space canvases separately.
        /// </summary>
        protected virtual void Handle()
        {
            if (m_Canvas == null || !m_Canvas.isRootCanvas) return;
            float factor = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_ReferenceResolution.x > 0 && m_ReferenceResolution.y > 0)
            {
                float w = Screen.width / m_ReferenceResolution.x;
                float h = Screen.height / m_ReferenceResolution.y;
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.Expand:
                        factor = Mathf.Min(w, h);
                        break;
                    case ScreenMatchMode.Shrink:
                        factor = Mathf.Max(w, h);
                        break;
                    default:
                        float log = Mathf.Lerp(Mathf.Log(w, 2), Mathf.Log(h, 2), m_MatchWidthOrHeight);
                        factor = Mathf.Pow(2, log);
                        break;
                }
            }
            if (m_Canvas.scaleFactor != factor) m_Canvas.scaleFactor = factor;
            m_Canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }
    }
}
