// Stand-in for TMPro.TMP_FontAsset: a font asset held by reference (no glyph atlas); the plain text
// metric of TMP_Text does not depend on it. A missing one loads as a blank placeholder.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        [SerializeField] Material m_Material;

        // The material the font's text is drawn with (a placeholder made on first use).
        internal Material material
        {
            get
            {
                if (m_Material == null)
                    m_Material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = name + " Material" };
                return m_Material;
            }
            set => m_Material = value;
        }
    }
}
