// Stand-in for UIWidgets drag and drop: DragSupport<T>, IDropSupport<T>, and the list view pair
// ListViewCustomDragSupport / ListViewCustomDropSupport that move an item within or between lists.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIWidgets
{
    // A receiver of dragged data of type T.
    public interface IDropSupport<T>
    {
        bool CanReceiveDrop(T data, PointerEventData eventData);

        void Drop(T data, PointerEventData eventData);

        void DropCanceled(T data, PointerEventData eventData);
    }

    // The drag flow: OnBeginDrag -> InitDrag (sets Data); OnDrag follows the pointer and tells the target
    // under it; OnEndDrag finds the IDropSupport<T> under the pointer (EventSystem.RaycastAll), and
    // when it CanReceiveDrop, it gets Drop and then Dropped(true); otherwise DropCanceled and Dropped(false).
    public abstract class DragSupport<T> : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        // The object that follows the pointer during a drag (the drag view is put under it).
        public RectTransform DragPoint;

        public T Data { get; protected set; }

        public bool IsDragged { get; protected set; }

        protected IDropSupport<T> CurrentTarget;

        protected virtual bool CanDrag(PointerEventData eventData) => true;

        // Sets Data for the drag that starts.
        protected abstract void InitDrag(PointerEventData eventData);

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!CanDrag(eventData))
            {
                return;
            }
            IsDragged = true;
            if (DragPoint == null)
            {
                DragPoint = CreateDragPoint();
            }
            MoveDragPoint(eventData);
            InitDrag(eventData);
            FindCurrentTarget(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsDragged)
            {
                return;
            }
            MoveDragPoint(eventData);
            FindCurrentTarget(eventData);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (!IsDragged)
            {
                return;
            }
            var target = FindTarget(eventData);
            if (target != null && target.CanReceiveDrop(Data, eventData))
            {
                target.Drop(Data, eventData);
                Dropped(true);
            }
            else
            {
                target?.DropCanceled(Data, eventData);
                if (CurrentTarget != null && CurrentTarget != target)
                {
                    CurrentTarget.DropCanceled(Data, eventData);
                }
                Dropped(false);
            }
            CurrentTarget = null;
        }

        // Called when the drag ended, with whether a target took the data.
        public virtual void Dropped(bool success)
        {
            IsDragged = false;
        }

        // Tells the target under the pointer that data may come, and the previous one that it will not.
        protected virtual void FindCurrentTarget(PointerEventData eventData)
        {
            var target = FindTarget(eventData);
            if (target == CurrentTarget)
            {
                return;
            }
            CurrentTarget?.DropCanceled(Data, eventData);
            CurrentTarget = target;
            CurrentTarget?.CanReceiveDrop(Data, eventData);
        }

        // The first object hit under the pointer that has an enabled IDropSupport<T>.
        protected virtual IDropSupport<T> FindTarget(PointerEventData eventData)
        {
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            foreach (var result in results)
            {
                if (!result.isValid)
                {
                    continue;
                }
                var target = result.gameObject.GetComponent<IDropSupport<T>>();
                if (target is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                if (target != null)
                {
                    return target;
                }
            }
            return null;
        }

        RectTransform CreateDragPoint()
        {
            var canvas = GetComponentInParent<Canvas>();
            var root = canvas != null ? canvas.rootCanvas.transform : transform.root;
            var point = new GameObject("DragPoint", typeof(RectTransform));
            var rect = (RectTransform)point.transform;
            rect.SetParent(root, false);
            return rect;
        }

        void MoveDragPoint(PointerEventData eventData)
        {
            var parent = DragPoint.parent as RectTransform;
            if (parent != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, eventData.position, eventData.pressEventCamera, out var local))
            {
                DragPoint.localPosition = local;
            }
            DragPoint.SetAsLastSibling();
        }
    }

    // Drags the item of a list row: Data is the row's item; a copy of the row (DragInfo) shows it under
    // the pointer. After a successful drop the item is removed from its place in the source list, so
    // that a drop on the same list moves it.
    public class ListViewCustomDragSupport<TListView, TComponent, TItem> : DragSupport<TItem>
        where TListView : ListViewCustom<TComponent, TItem>
        where TComponent : ListViewItem
    {
        public TListView ListView;

        // The drag view; shown under DragPoint while dragging.
        public TComponent DragInfo;

        public bool DeleteAfterDrop = true;

        // The index of the dragged row when the drag began.
        protected int Index;

        protected override void InitDrag(PointerEventData eventData)
        {
            if (ListView == null)
            {
                ListView = GetComponentInParent<TListView>();
            }
            var component = GetComponent<TComponent>();
            Index = component.Index;
            Data = GetData(component);
            ShowDragInfo();
        }

        protected virtual TItem GetData(TComponent component)
        {
            return ListView.DataSource[component.Index];
        }

        protected virtual void SetDragInfoData(TItem data)
        {
            if (DragInfo is IViewData<TItem> view)
            {
                view.SetData(data);
            }
        }

        protected virtual void ShowDragInfo()
        {
            if (DragInfo == null)
            {
                return;
            }
            DragInfo.transform.SetParent(DragPoint, false);
            DragInfo.transform.localPosition = Vector3.zero;
            DragInfo.gameObject.SetActive(true);
            SetDragInfoData(Data);
        }

        protected virtual void HideDragInfo()
        {
            if (DragInfo == null)
            {
                return;
            }
            DragInfo.gameObject.SetActive(false);
        }

        public override void Dropped(bool success)
        {
            HideDragInfo();
            if (success && DeleteAfterDrop && ListView != null)
            {
                // A drop on the same list inserted the item again: the original is the occurrence at
                // Index, or the next one when the copy went in before it.
                var items = ListView.DataSource;
                int first = items.IndexOf(Data);
                if (first != -1)
                {
                    int last = first;
                    for (int i = items.Count - 1; i > first; i--)
                    {
                        if (EqualityComparer<TItem>.Default.Equals(items[i], Data))
                        {
                            last = i;
                            break;
                        }
                    }
                    items.RemoveAt(first == Index ? first : last);
                }
            }
            base.Dropped(success);
        }
    }

    // Receives items dropped on a list view: inserts them at the row nearest to the pointer, or at the end.
    public class ListViewCustomDropSupport<TListView, TComponent, TItem> : MonoBehaviour, IDropSupport<TItem>
        where TListView : ListViewCustom<TComponent, TItem>
        where TComponent : ListViewItem
    {
        public TListView ListView;

        protected virtual void Awake()
        {
            if (ListView == null)
            {
                ListView = GetComponent<TListView>();
            }
        }

        public virtual bool CanReceiveDrop(TItem data, PointerEventData eventData)
        {
            return true;
        }

        public virtual void Drop(TItem data, PointerEventData eventData)
        {
            int index = ListView.GetNearestIndex(eventData);
            if (index == -1)
            {
                ListView.DataSource.Add(data);
            }
            else
            {
                ListView.DataSource.Insert(index, data);
            }
        }

        public virtual void DropCanceled(TItem data, PointerEventData eventData)
        {
        }
    }
}
