// Stand-in for UnityEngine.Resources: assets read from the Resources/ folder of the build output
// (copied there from src/Assets/Resources/). Text files load as TextAsset, images as Texture2D or
// Sprite, `.asset` files as ScriptableObjects, `.prefab` files as prefabs (see Prefab.cs). Missing art
// (sprites, textures, materials, fonts) is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".html", ".htm", ".xml", ".bytes", ".csv", ".yaml", ".md", ".fnt" };
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        [ThreadStatic] static int s_AssetDepth;

        // True while an asset (a prefab or a clone in the making) is being built: its GameObjects are not
        // yet part of the scene.
        internal static bool IsLoadingAsset => s_AssetDepth > 0;

        sealed class AssetScopeHandle : IDisposable
        {
            public void Dispose() => s_AssetDepth--;
        }

        internal static IDisposable AssetScope()
        {
            s_AssetDepth++;
            return new AssetScopeHandle();
        }

        public static string Root => Path.Combine(Application.dataPath, "Resources");

        // Types whose missing assets are blank placeholders rather than null (art the build cannot have).
        internal static readonly List<Type> PlaceholderTypes = new List<Type> { typeof(Sprite), typeof(Texture), typeof(Material), typeof(Shader), typeof(Font), typeof(TMPro.TMP_FontAsset) };

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((path, systemTypeInstance), out var cached) && cached != null)
                    return cached;
                var loaded = LoadUncached(path, systemTypeInstance);
                if (loaded != null)
                {
                    if (string.IsNullOrEmpty(loaded.name)) loaded.name = Path.GetFileName(path);
                    s_Cache[(path, systemTypeInstance)] = loaded;
                }
                return loaded;
            }
        }

        static Object LoadUncached(string path, Type type)
        {
            string file(string ext) => Path.Combine(Root, path + ext);
            bool wantsPrefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);

            if (wantsPrefab && System.IO.File.Exists(file(".prefab")))
            {
                var prefab = Prefab.Load(file(".prefab"));
                if (type == typeof(Object) || type == typeof(GameObject)) return prefab;
                return prefab.GetComponent(type);
            }
            if ((type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type)) && System.IO.File.Exists(file(".asset")))
                return Prefab.LoadAsset(file(".asset"), type);
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                var text = s_TextExtensions.Select(file).FirstOrDefault(System.IO.File.Exists);
                if (text != null) return new TextAsset(System.IO.File.ReadAllBytes(text));
            }
            if (type == typeof(Object) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                var image = s_ImageExtensions.Select(file).FirstOrDefault(System.IO.File.Exists);
                if (image != null)
                {
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(System.IO.File.ReadAllBytes(image));
                    texture.name = Path.GetFileName(path);
                    if (type != typeof(Sprite)) return texture;
                    return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
            }
            if (PlaceholderTypes.Any(t => t.IsAssignableFrom(type)))
                return Placeholder(type, Path.GetFileName(path));
            return null;
        }

        // A blank object standing for art the build does not have.
        internal static Object Placeholder(Type type, string name)
        {
            Object blank;
            if (type == typeof(Sprite)) blank = PlaceholderArt.BlankSprite(name);
            else if (type == typeof(Texture) || type == typeof(Texture2D)) blank = PlaceholderArt.BlankTexture(name);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) blank = ScriptableObject.CreateInstance(type);
            else blank = (Object)SerializedFields.CreateInstance(type);
            blank.name = name;
            return blank;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() => new CompletedOperation();

        sealed class CompletedOperation : AsyncOperation
        {
            public CompletedOperation() => SetDone();
        }
    }
}
