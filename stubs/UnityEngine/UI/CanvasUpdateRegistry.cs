// Stand-in for UnityEngine.UI.CanvasUpdate, ICanvasElement and CanvasUpdateRegistry: the elements
// marked for a layout or graphic rebuild, rebuilt once a frame when the canvases are about to render.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Queues canvas elements for layout and graphic rebuilds. On Canvas.willRenderCanvases it runs
    /// the layout passes over the depth-sorted layout queue, then the render passes over the
    /// graphic queue, and then empties both.
    /// </summary>
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);

        Transform transform { get; }

        void LayoutComplete();

        void GraphicUpdateComplete();

        bool IsDestroyed();
    }

    public class CanvasUpdateRegistry
    {
        static CanvasUpdateRegistry s_Instance;

        bool m_PerformingLayoutUpdate;
        bool m_PerformingGraphicUpdate;
        readonly List<ICanvasElement> m_LayoutRebuildQueue = new List<ICanvasElement>();
        readonly List<ICanvasElement> m_GraphicRebuildQueue = new List<ICanvasElement>();
        readonly HashSet<ICanvasElement> m_LayoutQueued = new HashSet<ICanvasElement>();
        readonly HashSet<ICanvasElement> m_GraphicQueued = new HashSet<ICanvasElement>();

        protected CanvasUpdateRegistry()
        {
            Canvas.willRenderCanvases += PerformUpdate;
        }

        public static CanvasUpdateRegistry instance => s_Instance ??= new CanvasUpdateRegistry();

        static bool IsAlive(ICanvasElement element) => element != null && !element.IsDestroyed();

        static int ParentCount(Transform t)
        {
            if (t == null) return 0;
            int count = 0;
            for (var p = t.parent; p != null; p = p.parent)
                count++;
            return count;
        }

        // Layout bottom-up on the queue sorted by depth; then the graphics.
        void PerformUpdate()
        {
            m_LayoutRebuildQueue.RemoveAll(e => !IsAlive(e));
            m_GraphicRebuildQueue.RemoveAll(e => !IsAlive(e));

            m_PerformingLayoutUpdate = true;
            var layout = new List<ICanvasElement>(m_LayoutRebuildQueue);
            layout.Sort((a, b) => ParentCount(a.transform).CompareTo(ParentCount(b.transform)));
            m_LayoutRebuildQueue.Clear();
            m_LayoutRebuildQueue.AddRange(layout);
            for (int i = 0; i <= (int)CanvasUpdate.PostLayout; i++)
            {
                for (int j = 0; j < m_LayoutRebuildQueue.Count; j++)
                {
                    var element = m_LayoutRebuildQueue[j];
                    if (!IsAlive(element)) continue;
                    try
                    {
                        element.Rebuild((CanvasUpdate)i);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            foreach (var element in m_LayoutRebuildQueue.ToArray())
                element.LayoutComplete();
            m_LayoutRebuildQueue.Clear();
            m_LayoutQueued.Clear();
            m_PerformingLayoutUpdate = false;

            // Unity culls its clippers, such as masks, between the layout and graphic passes; this
            // stub has no clipping step.
            m_PerformingGraphicUpdate = true;
            for (int i = (int)CanvasUpdate.PreRender; i < (int)CanvasUpdate.MaxUpdateValue; i++)
            {
                for (int j = 0; j < m_GraphicRebuildQueue.Count; j++)
                {
                    var element = m_GraphicRebuildQueue[j];
                    if (!IsAlive(element)) continue;
                    try
                    {
                        element.Rebuild((CanvasUpdate)i);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            foreach (var element in m_GraphicRebuildQueue.ToArray())
            {
                if (IsAlive(element)) element.GraphicUpdateComplete();
            }
            m_GraphicRebuildQueue.Clear();
            m_GraphicQueued.Clear();
            m_PerformingGraphicUpdate = false;
        }

        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) => TryRegisterCanvasElementForLayoutRebuild(element);

        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element)
        {
            var registry = instance;
            if (element == null || !registry.m_LayoutQueued.Add(element)) return false;
            registry.m_LayoutRebuildQueue.Add(element);
            return true;
        }

        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element) => TryRegisterCanvasElementForGraphicRebuild(element);

        public static bool TryRegisterCanvasElementForGraphicRebuild(ICanvasElement element)
        {
            var registry = instance;
            // Registering during the graphic pass returns false silently here; Unity also logs an
            // error.
            if (element == null || registry.m_PerformingGraphicUpdate || !registry.m_GraphicQueued.Add(element)) return false;
            registry.m_GraphicRebuildQueue.Add(element);
            return true;
        }

        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element)
        {
            if (s_Instance == null) return;
            // While a pass runs, removal from that pass's queue is skipped silently; Unity logs an
            // error instead.
            if (!s_Instance.m_PerformingLayoutUpdate && s_Instance.m_LayoutQueued.Remove(element))
                s_Instance.m_LayoutRebuildQueue.Remove(element);
            if (!s_Instance.m_PerformingGraphicUpdate && s_Instance.m_GraphicQueued.Remove(element))
                s_Instance.m_GraphicRebuildQueue.Remove(element);
        }

        public static bool IsRebuildingLayout() => s_Instance != null && s_Instance.m_PerformingLayoutUpdate;
    }
}
