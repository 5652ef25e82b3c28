// Stand-in for UIWidgets.ObservableList<T>: a List<T> that raises OnChange after every change,
// once per BeginUpdate/EndUpdate block, and when CollectionChanged() is called.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace UIWidgets
{
    public delegate void OnChange();

    public class ObservableList<T> : IList<T>, IReadOnlyList<T>
    {
        readonly List<T> items;
        readonly bool observeItems;
        int updateLevel;
        bool changedDuringUpdate;

        // Raised after the list (or, when observed, one of its items) changed.
        public event OnChange OnChange;

        public ObservableList()
        {
            items = new List<T>();
            observeItems = true;
        }

        public ObservableList(IEnumerable<T> items, bool observeItems = true)
        {
            this.items = new List<T>(items);
            this.observeItems = observeItems;
            foreach (var item in this.items)
            {
                Observe(item);
            }
        }

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => items[index];
            set
            {
                Unobserve(items[index]);
                items[index] = value;
                Observe(value);
                CollectionChanged();
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            Observe(item);
            CollectionChanged();
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            Observe(item);
            CollectionChanged();
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = items[index];
            items.RemoveAt(index);
            Unobserve(item);
            CollectionChanged();
        }

        public void Clear()
        {
            foreach (var item in items)
            {
                Unobserve(item);
            }
            items.Clear();
            CollectionChanged();
        }

        public bool Contains(T item) => items.Contains(item);

        public int IndexOf(T item) => items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

        public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        // Holds the notifications back until the matching EndUpdate.
        public void BeginUpdate()
        {
            updateLevel++;
        }

        // Ends an update block; the outermost one raises OnChange once if anything changed in it.
        public void EndUpdate()
        {
            if (updateLevel == 0)
            {
                return;
            }
            updateLevel--;
            if (updateLevel == 0 && changedDuringUpdate)
            {
                changedDuringUpdate = false;
                OnChange?.Invoke();
            }
        }

        // Tells the listeners that the collection changed (callers use it after changing an item in place).
        public void CollectionChanged()
        {
            if (updateLevel > 0)
            {
                changedDuringUpdate = true;
                return;
            }
            OnChange?.Invoke();
        }

        void Observe(T item)
        {
            if (observeItems && item is INotifyPropertyChanged notify)
            {
                notify.PropertyChanged += ItemChanged;
            }
        }

        void Unobserve(T item)
        {
            if (observeItems && item is INotifyPropertyChanged notify)
            {
                notify.PropertyChanged -= ItemChanged;
            }
        }

        void ItemChanged(object sender, PropertyChangedEventArgs e)
        {
            CollectionChanged();
        }
    }
}
