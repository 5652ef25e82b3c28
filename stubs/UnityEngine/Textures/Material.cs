// Stand-in for UnityEngine.Material and UnityEngine.Shader: plain holders of the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Shader m_Shader;
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        // For the stand-in's own loaders (Resources, scene filling).
        Material()
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            mainTexture = source.mainTexture;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            name = source.name;
        }

        public Texture mainTexture { get; set; }

        public void SetColor(string name, Color value) => m_Colors[name] = value;

        public void SetFloat(string name, float value) => m_Floats[name] = value;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader()
        {
        }

        // Every shader name is known: there is nothing to compile.
        public static Shader Find(string name)
        {
            // Unity's Shader.Find gives null for a name it cannot find, but this stub makes a
            // shader for any name and caches it, so the same name always gives the same instance.
            if (!s_Shaders.TryGetValue(name, out var shader))
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }
}
