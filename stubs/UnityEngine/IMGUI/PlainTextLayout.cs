// Stand-in for the engine's text layout, shared by IMGUI and TMPro: plain metrics (every character
// the same width, fixed line height), lines broken at '\n' and, when wrapping, at spaces within a width.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PlainTextLayout
    {
        internal struct Line
        {
            internal int Start;
            internal int Length;

            internal Line(int start, int length)
            {
                Start = start;
                Length = length;
            }
        }

        // The lines of a text: start index and length, not counting the '\n' or the space a break uses.
        // charsPerLine <= 0 breaks at '\n' only. An empty text is one empty line.
        internal static List<Line> BreakLines(string text, int charsPerLine)
        {
            var lines = new List<Line>();
            text ??= string.Empty;
            int paragraphStart = 0;
            while (true)
            {
                int end = text.IndexOf('\n', paragraphStart);
                int paragraphEnd = end < 0 ? text.Length : end;
                int pos = paragraphStart;
                if (charsPerLine > 0)
                {
                    while (paragraphEnd - pos > charsPerLine)
                    {
                        int space = text.LastIndexOf(' ', pos + charsPerLine, charsPerLine + 1);
                        if (space > pos)
                        {
                            lines.Add(new Line(pos, space - pos));
                            pos = space + 1;
                        }
                        else
                        {
                            lines.Add(new Line(pos, charsPerLine));
                            pos += charsPerLine;
                        }
                    }
                }
                lines.Add(new Line(pos, paragraphEnd - pos));
                if (end < 0) break;
                paragraphStart = end + 1;
            }
            return lines;
        }

        // How many characters fit in a width (0 when wrapping is off or the width is unusable).
        internal static int CharsPerLine(float width, float charWidth, bool wrap)
        {
            if (!wrap || charWidth <= 0f || width <= 0f || float.IsInfinity(width)) return 0;
            return Mathf.Max(1, Mathf.FloorToInt(width / charWidth + 0.0001f));
        }

        // The line and column of a caret index.
        internal static void LineAndColumn(List<Line> lines, int index, out int line, out int column)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (index <= lines[i].Start + lines[i].Length)
                {
                    line = i;
                    column = Mathf.Max(0, index - lines[i].Start);
                    return;
                }
            }
            line = lines.Count - 1;
            column = lines[line].Length;
        }

        internal static int LongestLine(List<Line> lines)
        {
            int longest = 0;
            foreach (var l in lines)
                longest = Mathf.Max(longest, l.Length);
            return longest;
        }
    }
}
