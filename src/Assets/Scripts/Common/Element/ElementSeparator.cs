/*
 * A separator element with no content of its own: it reports a default CommonContent, ignores
 * SetCommonContent by returning itself, and any two separators compare equal.
 */
using System;
using UnityEngine;

namespace BreakFast
{
    [Serializable]
    public class ElementSeparator : Element
    {
        /// <summary>
        /// Serialized so the stored data records the separator type.
        /// </summary>
        [SerializeField] private ElementType Type = ElementType.Separator;

        #region Base class
        // common ui動的構成
        public override Element.CommonContentType CommonContent => default;
        public override ElementType GetElementType() => this.Type;
        public override Element SetCommonContent(Element.CommonContentType commonContent) => this;
        #endregion

        #region Object members

        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            if(obj is not ElementSeparator)
            {
                return false;
            }
            // Any separator equals any other, and the constant hash below keeps that consistent.
            return true;
        }

        public override int GetHashCode()
        {
            return 1;
        }
        
        #endregion

        public override void PrepareSerialize(JsonSerializationOptions options)
        {
        }

        public override void Dispose()
        {
        }
    }
}
