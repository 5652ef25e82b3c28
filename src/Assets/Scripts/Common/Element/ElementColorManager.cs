/*
 * Extension methods that step an ElementColorType to the next value.
 */
using Paroxe.PdfRenderer;
using TMPro;
using UnityEngine;
using Cysharp.Threading.Tasks;
using BreakFast.IO;

namespace BreakFast
{
    public static class ElementColorTypeExtention
    {
        /// <summary>
        /// Cycles Plain to Sub to Primal and back to Plain; any other value, None included,
        /// restarts at Plain.
        /// </summary>
        public static ElementColorType NextColorWithoutNone(this ElementColorType type)
        {
            return type switch
            {
                ElementColorType.Plain => ElementColorType.Sub,
                ElementColorType.Sub => ElementColorType.Primal,
                ElementColorType.Primal => ElementColorType.Plain,
                _ => ElementColorType.Plain
            };
        }

        /// <summary>
        /// Delegates the step to Algorithm.NextEnum instead of using a fixed cycle.
        /// </summary>
        public static ElementColorType NextColorWithNone(this ElementColorType type)
        {
            return Algorithm.NextEnum(type);
        }
    }
}
