// Stand-in for UnityEngine.GameObject: components, active state, names, tags, Find by name and path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every GameObject of the one scene, in creation order (prefab assets loaded by Resources are not in it).
        static readonly List<GameObject> s_Scene = new List<GameObject>();

        readonly List<Component> m_Components = new List<Component>();
        Transform m_Transform;
        bool m_ActiveSelf = true;
        bool m_InScene;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_InScene = !Resources.IsLoadingAsset;
            if (m_InScene)
                s_Scene.Add(this);
            m_Transform = components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform();
            Attach(m_Transform);
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                    AddComponent(type);
            }
        }

        internal List<Component> ComponentList => m_Components;

        internal bool InScene => m_InScene;

        internal static IEnumerable<GameObject> SceneObjects() => s_Scene.Where(g => g.IsAlive).ToArray();

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted here. In Unity, assigning a tag that is not defined in the Tag
        /// Manager throws a UnityException, and CompareTag logs an error for such a tag.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// There is no range check here. Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || !IsAlive) return false;
                var parent = m_Transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
                EngineLoop.OnHierarchyActiveChanged(this, isActive);
        }

        // ---- Components ----

        void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    var rect = new RectTransform();
                    rect.CopyHierarchyFrom(m_Transform);
                    m_Components[m_Components.IndexOf(m_Transform)] = rect;
                    rect.m_GameObject = this;
                    m_Transform.m_Destroyed = true;
                    m_Transform = rect;
                }
                return m_Transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
                }
            }
            var component = (Component)SerializedFields.CreateInstance(componentType);
            Attach(component);
            component.name = name;
            EngineLoop.OnComponentAdded(component);
            return component;
        }

        internal void RemoveComponent(Component component)
        {
            m_Components.Remove(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (c.IsAlive && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            return m_Components.FirstOrDefault(c => c.IsAlive && c.GetType().Name == type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_Components.Where(c => c.IsAlive).OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) => m_Components.Where(c => c.IsAlive && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            CollectInChildren(this, type, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents(type));
            foreach (var child in go.m_Transform.Children)
                CollectInChildren(child.gameObject, type, includeInactive, result);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive) => GetComponentsInParent(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                    result.AddRange(t.gameObject.GetComponents(type));
            }
            return result.ToArray();
        }

        // ---- Messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in m_Components.OfType<MonoBehaviour>().ToArray())
                received |= EngineLoop.InvokeMessage(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var path = name.TrimStart('/').Split('/');
            foreach (var go in SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
                var t = go.m_Transform;
                bool match = true;
                for (int i = path.Length - 2; i >= 0; i--)
                {
                    t = t.parent;
                    if (t == null || t.name != path[i]) { match = false; break; }
                }
                if (match && rooted && t.parent != null) match = false;
                if (match) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// In this stub, a tag that is not defined simply matches nothing. Unity's tag lookups
        /// throw a UnityException instead.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) => SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        // ---- Engine side ----

        internal void MarkInScene()
        {
            MarkInSceneRecursive();
            if (activeInHierarchy)
                EngineLoop.OnEnteredScene(this);
        }

        void MarkInSceneRecursive()
        {
            if (!m_InScene)
            {
                m_InScene = true;
                s_Scene.Add(this);
            }
            foreach (var child in m_Transform.Children)
                child.gameObject.MarkInSceneRecursive();
        }

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone;
            using (Resources.AssetScope())
            {
                clone = new GameObject(source.name);
            }
            map[source] = clone;
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.m_ActiveSelf = source.m_ActiveSelf;
            if (source.m_Transform is RectTransform)
                clone.AddComponent(typeof(RectTransform));
            clone.m_Transform.CopyLocalStateFrom(source.m_Transform);
            map[source.m_Transform] = clone.m_Transform;
            foreach (var c in source.m_Components)
            {
                if (c is Transform || !c.IsAlive) continue;
                var copy = (Component)SerializedFields.CreateInstance(c.GetType());
                clone.Attach(copy);
                copy.name = clone.name;
                if (c is Behaviour b)
                    ((Behaviour)copy).SetEnabledSilently(b.enabled);
                map[c] = copy;
            }
            foreach (var child in source.m_Transform.Children)
            {
                var childClone = CloneHierarchy(child.gameObject, map);
                childClone.m_Transform.SetParentInternal(clone.m_Transform);
            }
            return clone;
        }

        internal override void DestroyNow()
        {
            if (!IsAlive) return;
            // As Unity: the whole hierarchy is disabled (OnDisable) before any OnDestroy.
            if (activeInHierarchy)
            {
                foreach (var c in GetComponentsInChildren<Behaviour>(true))
                    EngineLoop.DisableForDestroy(c);
            }
            foreach (var child in m_Transform.Children.ToArray())
                child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in m_Components.ToArray())
                EngineLoop.DestroyComponent(c, wasActive);
            m_Transform.SetParentInternal(null);
            base.DestroyNow();
            s_Scene.Remove(this);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
