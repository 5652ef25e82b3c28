// Stand-in for the serialized state of the scene and prefabs the build does not have: every serialized
// field of the project's scripts that nothing set gets a blank of its type, as the missing scene would
// have held. A component type registered as single (the one MainController, the managers) is that
// instance; any other component is a fresh child object named after the field; art is a blank
// placeholder; lists and arrays are empty; serializable classes (UnityEvent, ...) are new instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class SceneFill
    {
        static readonly List<Component> s_Singles = new List<Component>();
        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();
        static readonly List<(Type owner, string field, Func<object> value)> s_Presets = new List<(Type, string, Func<object>)>();

        static readonly Dictionary<Type, Type[]> s_Companions = new Dictionary<Type, Type[]>();

        // Where the parts of an owner that is not under a canvas go (the scene keeps its UI under one).
        public static Transform UiRoot { get; set; }
        static readonly Assembly s_EngineAssembly = typeof(SceneFill).Assembly;

        // Registers the one scene instance of its type: scene fields of that type point at it.
        public static void Single(Component instance) => s_Singles.Add(instance);

        // The type a field of an abstract type gets (Graphic -> Image, ...).
        public static void UseConcrete(Type abstractType, Type concreteType) => s_Concrete[abstractType] = concreteType;

        // The components the scene's objects of that component always carry beside it (a Button its Image).
        public static void Companion(Type component, params Type[] companions) => s_Companions[component] = companions;

        // The value the scene holds in this field of every component of the type (a prefab, an asset).
        public static void Preset(Type owner, string field, Func<object> value) => s_Presets.Add((owner, field, value));

        public static void Reset()
        {
            s_Singles.Clear();
            s_Presets.Clear();
            s_Companions.Clear();
            UiRoot = null;
        }

        // Fills the empty serialized fields of the project's components under root, and of the objects
        // made for them in turn.
        public static void FillHierarchy(GameObject root)
        {
            foreach (var component in root.GetComponentsInChildren<Component>(true))
                Fill(component, new List<Type>());
        }

        static bool InPrefab(Component c) => !c.gameObject.InScene;

        static void Fill(Component component, List<Type> chain)
        {
            if (!(component is MonoBehaviour)) return;
            chain.Add(component.GetType());
            foreach (var field in SerializedFields.Of(component.GetType()))
            {
                if (field.DeclaringType.Assembly == s_EngineAssembly) continue;
                FillField(component, field, component, chain, 0);
            }
            chain.RemoveAt(chain.Count - 1);
        }

        static void FillField(object target, FieldInfo field, Component owner, List<Type> chain, int depth)
        {
            var value = field.GetValue(target);
            var type = field.FieldType;
            if (value is Object existing && existing != null) return;
            var preset = s_Presets.FirstOrDefault(p => p.field == field.Name && IsOwner(p.owner, target.GetType()));
            if (preset.value != null && (value == null || value is Object || type.IsValueType && value.Equals(Activator.CreateInstance(type))))
            {
                field.SetValue(target, preset.value());
                return;
            }
            if (value != null && !(value is Object))
            {
                if (depth < 5 && !type.IsPrimitive && !type.IsEnum && !(value is string) && !(value is IList) && SerializedFields.IsSerializableType(type) && !type.IsValueType)
                    FillNested(value, owner, chain, depth + 1);
                return;
            }
            var blank = Blank(type, field.Name, owner, chain, depth);
            if (blank != null)
                field.SetValue(target, blank);
        }

        static bool IsOwner(Type owner, Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t == owner || t.IsGenericType && t.GetGenericTypeDefinition() == owner) return true;
            }
            return false;
        }

        static void FillNested(object value, Component owner, List<Type> chain, int depth)
        {
            foreach (var f in SerializedFields.Of(value.GetType()))
                FillField(value, f, owner, chain, depth);
        }

        static object Blank(Type type, string fieldName, Component owner, List<Type> chain, int depth)
        {
            if (type == typeof(string)) return string.Empty;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (!typeof(Object).IsAssignableFrom(type))
            {
                if (type.IsValueType || !SerializedFields.IsSerializableType(type) || type.IsAbstract) return null;
                var instance = SerializedFields.CreateInstance(type);
                if (depth < 5) FillNested(instance, owner, chain, depth + 1);
                return instance;
            }
            if (type == typeof(GameObject))
                return NewChild(owner, fieldName).gameObject;
            if (typeof(Component).IsAssignableFrom(type))
            {
                var single = s_Singles.FirstOrDefault(s => s != null && type.IsInstanceOfType(s));
                if (single != null)
                    return InPrefab(owner) ? null : single;
                if (s_Singles.Any(s => s != null && s.GetType().IsAssignableFrom(type) || s != null && type.IsInstanceOfType(s)))
                    return null;
                var concrete = Concrete(type);
                if (concrete == null || chain.Contains(concrete)) return null;
                var child = NewChild(owner, fieldName);
                if (concrete == typeof(Transform) || concrete == typeof(RectTransform)) return child;
                foreach (var pair in s_Companions.Where(c => c.Key.IsAssignableFrom(concrete)))
                {
                    foreach (var companion in pair.Value)
                    {
                        if (child.gameObject.GetComponent(companion) == null)
                            child.gameObject.AddComponent(companion);
                    }
                }
                var component = child.gameObject.GetComponent(concrete) ?? child.gameObject.AddComponent(concrete);
                Fill(component, chain);
                return component;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
                return Resources.Placeholder(type, fieldName);
            if (Resources.PlaceholderTypes.Any(t => t.IsAssignableFrom(type)) || type == typeof(TextAsset))
                return Resources.Placeholder(type == typeof(Texture) ? typeof(Texture2D) : type, fieldName);
            return null;
        }

        static Type Concrete(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface) return type;
            if (s_Concrete.TryGetValue(type, out var mapped)) return mapped;
            var candidates = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
                })
                .Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(Component).IsAssignableFrom(t))
                .ToArray();
            return s_Concrete[type] = candidates.Length == 1 ? candidates[0] : null;
        }

        static Transform NewChild(Component owner, string fieldName)
        {
            var name = fieldName.TrimStart('_', 'm').Length > 0 ? fieldName : "Blank";
            // A blank part takes no room, so it covers nothing of its owner's.
            var go = new GameObject(name, typeof(RectTransform));
            ((RectTransform)go.transform).sizeDelta = Vector2.zero;
            var parent = owner.transform;
            if (UiRoot != null && owner.GetComponentInParent<Canvas>(true) == null)
                parent = UiRoot;
            if (owner.gameObject.InScene)
                go.transform.SetParent(parent, false);
            else
                go.transform.SetParentInternal(owner.transform);
            return go.transform;
        }
    }
}
