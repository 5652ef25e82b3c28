/*
 * An element holding raw HTML and a height setting. Its content is a serializable struct stored in
 * ElementContent, and the private Content setter copies it in and clones the group state. Changes
 * go through a new instance, as SetCommonContent and Clone show, and equality compares the content
 * values.
 */
using UnityEngine;
using System;

namespace BreakFast
{
    [Serializable]
    public class ElementEmbed : Element
    {
        /// <summary>
        /// エレメントが持つデータのプロパティ
        /// </summary>
        public ElementEmbed.ContentType Content 
        {
            get => this.ElementContent;
            private set
            {
                this.ElementContent = value;
                // State is a class inside a struct, so without this clone two elements built from
                // one content value would share a GroupState, and expanding one would expand the
                // other.
                this.ElementContent.Common.State = value.Common.State.Clone();
            }
        }

        #region ClassSerialized
        [SerializeField] private ElementEmbed.ContentType ElementContent;
        /// <summary>
        /// Serialized with the element so the stored data records that it is an embed.
        /// </summary>
        [SerializeField] private ElementType Type = ElementType.Embed;
        #endregion


        #region Base class

        public override Element.CommonContentType CommonContent => this.Content.Common;

        public ElementEmbed(ContentType contentType)
        {
            // A null RawHtml gets the placeholder heading, and null common strings and bytes get
            // empty values, before the content is stored.
            Algorithm.AvoidNull(ref contentType.RawHtml, "<h1>Embed Element here.</h1>");
            Element.CommonContentType.AvoidNull(ref contentType.Common);
            this.Content = contentType;
        }

        public override ElementType GetElementType() => this.Type;

        public override Element SetCommonContent(Element.CommonContentType commonContent)
        {
            var content = this.Content;
            content.Common = commonContent;
            // Returns a new element rather than changing this one; the constructor clones the
            // group state again.
            return new ElementEmbed(content);
        }

        #endregion

        #region Object members

        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            if(ReferenceEquals(this,obj))
            {
                return true;
            }
            if(!(obj is ElementEmbed))
            {
                return false;
            }
            var p = (obj as ElementEmbed).Content;
            var c = this.Content;
            return p.Equals(c);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override Element Clone()
        {
            return new ElementEmbed(this.Content);
        }
        #endregion

        public override void Dispose()
        {
        }

        /// <summary>
        /// Lists only RawHtml and Height, one per line; the common fields are not included.
        /// </summary>
        public override string ToString()
        {
            return string.Join("\n", new[]
            {
                "RawHtml: " + this.Content.RawHtml,
                $"Height: {this.Content.Height}",
            });
        }

        public static ElementEmbed Default() => 
            new ElementEmbed(new ContentType()
            {
                Common = Element.CommonDefault(),
                RawHtml = "<h1>Embed Element here.</h1>",
                Height = HightType.High,
            });

        [Serializable]
        public struct ContentType
        {
            [SerializeField] public Element.CommonContentType Common;
            [SerializeField] public string RawHtml;
            [SerializeField] public HightType Height;

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                if (!(obj is ElementEmbed.ContentType))
                {
                    return false;
                }

                var value = (ElementEmbed.ContentType)obj;
                // Common is compared with CommonContentType.Equals, which checks the settings and
                // background identifiers but not the byte arrays, sprite, video paths or group
                // state.
                return this.Common.Equals(value.Common) &&
                    this.RawHtml == value.RawHtml &&
                    this.Height == value.Height;
            }

            public override int GetHashCode()
            {
                return this.Common.GetHashCode() ^ this.RawHtml.GetHashCode() ^ (int)this.Height;
            }
        }
    }
}
