// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares
// equal to null; Instantiate copies an object tree with its serialized fields.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int s_NextInstanceId = 1;

        readonly int m_InstanceId;
        internal bool m_Destroyed;
        string m_Name = string.Empty;

        public Object()
        {
            // Instance IDs here count up from 2 and are all positive; Unity gives objects made at
            // runtime negative IDs.
            m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextInstanceId);
        }

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? string.Empty;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceId;

        internal bool IsAlive => !m_Destroyed;

        public override bool Equals(object other) => CompareBaseObjects(this, other as Object) && (other is Object || other == null);

        public override int GetHashCode() => m_InstanceId;

        public override string ToString() => IsAlive ? $"{name} ({GetType().FullName})" : "null";

        static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = lhs is null || lhs.m_Destroyed;
            bool rhsNull = rhs is null || rhs.m_Destroyed;
            if (lhsNull && rhsNull) return true;
            if (lhsNull || rhsNull) return false;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);

        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => Clone(original, null, false, null);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, (position, rotation));

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, false, (position, rotation));

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, (position, rotation));

        static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? placement)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject sourceRoot = original switch
            {
                GameObject go => go,
                Component c => c.gameObject,
                _ => null
            };

            if (sourceRoot == null)
            {
                // An asset such as a ScriptableObject, a Sprite or a texture: a copy of its serialized state.
                var copy = (Object)SerializedFields.CreateInstance(original.GetType());
                SerializedFields.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map;
            GameObject cloneRoot;
            using (EngineLoop.DeferAwake())
            {
                map = new Dictionary<Object, Object>();
                cloneRoot = GameObject.CloneHierarchy(sourceRoot, map);
                foreach (var pair in map)
                {
                    if (pair.Key is Component && pair.Key is not Transform)
                        SerializedFields.CopyFields(pair.Key, pair.Value, map);
                }
                cloneRoot.name = sourceRoot.name + "(Clone)";
                if (parent != null)
                    cloneRoot.transform.SetParent(parent, worldPositionStays);
                if (placement.HasValue)
                {
                    cloneRoot.transform.position = placement.Value.position;
                    cloneRoot.transform.rotation = placement.Value.rotation;
                }
                cloneRoot.MarkInScene();
            }
            return original is GameObject ? cloneRoot : map[original];
        }

        // ---- Destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0f)
            {
                EngineLoop.After(t, () => Destroy(obj));
                return;
            }
            EngineLoop.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored here, and an asset is destroyed like any other object;
        /// Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // There is one scene and it is never unloaded.
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type, false).FirstOrDefault();

        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                    continue;
                }
                foreach (var c in go.ComponentList)
                {
                    if (type.IsInstanceOfType(c) && c.IsAlive)
                        result.Add(c);
                }
            }
            return result.ToArray();
        }
    }
}
