/*
 * Holds a presentation as a Content struct with a theme, an element list and a numbering flag.
 * SetTheme and SetNumbering return a new Presentation built from a modified copy of that struct
 * and leave this one unchanged. Equality compares the elements in order, then the remaining struct
 * fields.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BreakFast
{
    [Serializable]
    public class Presentation
    {
        public Presentation(ContentType content)
        {
            Content = content;
        }

        [Serializable]
        public struct ContentType
        {
            [SerializeField] public ThemeType Theme;
            [SerializeField] public ReadOnlyCollection<Element> Elements;
            [SerializeField] public bool Numbering;
        }

        public ReadOnlyCollection<Element> Elements => Content.Elements;
        public ThemeType Theme => Content.Theme;
        public Presentation SetTheme(ThemeType themeType)
        {
            // Copying the struct leaves this instance's Content untouched, and the new
            // Presentation shares the same element collection.
            var content = Content;
            content.Theme = themeType;
            return new Presentation(content);
        }
        public Presentation SetNumbering(bool numbering)
        {
            var content = Content;
            content.Numbering = numbering;
            return new Presentation(content);
        }
        public ContentType Content { get; private set; }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is Presentation))
                return false;
       
            // Both Elements collections must be non-null, since SequenceEqual throws on null.
            var other = (obj as Presentation).Content;

            // ここではplainに比較しない
            if (!Content.Elements.SequenceEqual(other.Elements))
                return false;

            // 同様にplainには比較しない
            var one = Content;
            // other and one are struct copies, so clearing Elements here changes neither
            // Presentation, and the struct's field-wise Equals then compares only Theme and
            // Numbering.
            other.Elements = null;
            one.Elements = null;
            if (!other.Equals(one))
                return false;

            return true;
        }

        /// <summary>
        /// A constant hash keeps equal instances hashing alike, at the cost of putting every
        /// Presentation in one bucket.
        /// </summary>
        public override int GetHashCode() => 1;

        /// <summary>
        /// Yields each element's strings lazily, in element order.
        /// </summary>
        public IEnumerable<string> DisplayStrings()
        {
            foreach (var element in Content.Elements)
                foreach (var displayString in element.DisplayStrings())
                    yield return displayString;

        }
    }
}
