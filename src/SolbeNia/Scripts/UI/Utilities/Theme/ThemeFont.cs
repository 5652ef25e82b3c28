/*
 * Inspector-editable font description holding a display name, CSS family, weight and TextMeshPro
 * asset.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace BreakFast
{
    [System.Serializable]
    public class ThemeFont
    {
        [SerializeField] private string name;
        [SerializeField] private string cssFamily;
        [SerializeField] private int weight;
        [SerializeField] private TMP_FontAsset asset;

        public string Name => name;
        public string CssFamily => cssFamily;
        public int Weight => weight;
        public TMP_FontAsset Asset => asset;

        /// <summary>
        /// Fallback font loaded from Resources by the name LiberationSans SDF, at weight 400.
        /// cssFamily stays null.
        /// </summary>
        public static ThemeFont Default()
        {
            return new ThemeFont
            {
                name = "default",
                weight = 400,
                asset = Resources.Load<TMP_FontAsset>("LiberationSans SDF"),
            };
        }

        public Dictionary<string, object> ToDictionary()
        {
            // Only name and weight are exported; cssFamily and the asset are left out.
            return new Dictionary<string, object> {
                { "name", name },
                { "weight", weight }
            };
        }
    }
}
