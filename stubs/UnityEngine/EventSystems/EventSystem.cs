// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection, the raycast over every
// enabled raycaster, and the per-frame run of the active input module.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;

        GameObject m_CurrentSelected;
        BaseInputModule m_CurrentInputModule;
        bool m_SelectionGuard;
        readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();

        public static EventSystem current
        {
            get => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            // An event system that is not in the list is ignored silently here, where Unity logs
            // an error for it.
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index > 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public bool sendNavigationEvents
        {
            get => m_sendNavigationEvents;
            set => m_sendNavigationEvents = value;
        }

        public int pixelDragThreshold
        {
            get => m_DragThreshold;
            set => m_DragThreshold = value;
        }

        public BaseInputModule currentInputModule => m_CurrentInputModule;

        public GameObject firstSelectedGameObject
        {
            get => m_FirstSelected;
            set => m_FirstSelected = value;
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public bool alreadySelecting => m_SelectionGuard;

        public void UpdateModules()
        {
            GetComponents(m_SystemInputModules);
            m_SystemInputModules.RemoveAll(m => !m.IsActive());
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // Every enabled raycaster's hits, topmost first: by the canvas's sorting order, then (between
        // canvases of equal order) the later enabled on top, then by draw order within a canvas.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var modules = BaseRaycaster.s_Raycasters.ToArray();
            var order = new Dictionary<BaseRaycaster, int>();
            for (int i = 0; i < modules.Length; i++)
            {
                var module = modules[i];
                order[module] = i;
                if (module == null || !module.IsActive()) continue;
                module.Raycast(eventData, raycastResults);
            }
            // Unity's comparison also puts the raycaster whose camera has the greater depth first,
            // then compares renderOrderPriority and sorting layers, and it falls through to
            // sortingOrder rather than to registration order. This stub skips all of that, so two
            // raycasters of equal sortOrderPriority are ranked only by their place in the
            // registration list.
            raycastResults.Sort((lhs, rhs) =>
            {
                if (lhs.module != rhs.module)
                {
                    if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                        return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                    return order[rhs.module].CompareTo(order[lhs.module]);
                }
                if (lhs.sortingOrder != rhs.sortingOrder)
                    return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
                if (lhs.depth != rhs.depth)
                    return rhs.depth.CompareTo(lhs.depth);
                if (lhs.distance != rhs.distance)
                    return lhs.distance.CompareTo(rhs.distance);
                return lhs.index.CompareTo(rhs.index);
            });
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        // Ticks the modules and lets the first that wants to run process this frame's input.
        protected virtual void Update()
        {
            if (current != this) return;
            UpdateModules();
            foreach (var module in m_SystemInputModules)
                module.UpdateModule();
            bool changedModule = false;
            foreach (var module in m_SystemInputModules)
            {
                if (module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    if (m_CurrentInputModule != module)
                    {
                        ChangeEventModule(module);
                        changedModule = true;
                    }
                    break;
                }
            }
            if (m_CurrentInputModule == null)
            {
                foreach (var module in m_SystemInputModules)
                {
                    if (module.IsModuleSupported())
                    {
                        ChangeEventModule(module);
                        changedModule = true;
                        break;
                    }
                }
            }
            if (!changedModule && m_CurrentInputModule != null)
                m_CurrentInputModule.Process();
        }

        void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module) return;
            if (m_CurrentInputModule != null)
                m_CurrentInputModule.DeactivateModule();
            if (module != null)
                module.ActivateModule();
            m_CurrentInputModule = module;
        }
    }
}
