/*
 * Builds the data handed to the Chart.js viewer. ChartData and DataSet are plain serializable
 * lists that become the chart's JSON. ChartJSTheme turns Unity colors into CSS rgba strings and
 * picks one background color per data point. ChartRow reads "label,value" text: SplitLines breaks
 * it into lines, ParseCsvLine reads each line into a rounded number, and ParseChartDataToRows
 * keeps only the lines that parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace BreakFast.ChartJS
{
    /// <summary>
    /// Chart.js の data (ビューアーに JSON で渡す)
    /// </summary>
    [Serializable]
    public class ChartData
    {
        [SerializeField]
        public List<string> labels = new List<string>();
        [SerializeField]
        public List<DataSet> datasets = new List<DataSet>();
    }

    /// <summary>
    /// Chart.js の dataset
    /// </summary>
    [Serializable]
    public class DataSet
    {
        [SerializeField]
        public string label = string.Empty;
        [SerializeField]
        public List<double> data = new List<double>();
        [SerializeField]
        public List<string> backgroundColor = new List<string>();
    }

    /// <summary>
    /// グラフの色
    /// </summary>
    public static class ChartJSTheme
    {
        // 白地 (Plain / None) の要素に使う色
        static readonly Color[] PlainColors =
        {
            new Color32(0xF2, 0xB7, 0x05, 0xFF),
            new Color32(0x3B, 0x82, 0xC4, 0xFF),
            new Color32(0xE0, 0x5A, 0x47, 0xFF),
            new Color32(0x4C, 0xA9, 0x6B, 0xFF),
            new Color32(0x8E, 0x6C, 0xC0, 0xFF),
            new Color32(0xF0, 0x8A, 0x3C, 0xFF),
            new Color32(0x4B, 0xB8, 0xC0, 0xFF),
            new Color32(0x8C, 0x8C, 0x8C, 0xFF),
        };

        /// <summary>
        /// CSS の色 "rgba(r,g,b,a)"
        /// </summary>
        public static string ParseColorToCss(Color color)
        {
            Color32 c = color;
            // Converting to Color32 gives 0–255 channels, while alpha stays a 0–1 fraction with at
            // most three decimals and an invariant '.'. For example, Color(1, 1, 1, 0.5f) gives
            // "rgba(255,255,255,0.5)".
            var alpha = Mathf.Clamp01(color.a).ToString("0.###", CultureInfo.InvariantCulture);
            return $"rgba({c.r},{c.g},{c.b},{alpha})";
        }

        /// <summary>
        /// count 個の背景色。
        /// Plain / None の要素は色を順に使い、色のついた要素 (Sub / Primal) は白の濃さを変えて使う。
        /// </summary>
        public static IEnumerable<Color> GetBackgroundColors(ElementColorType colorType, int count)
        {
            // A count of zero or less yields no colors. The colors are produced lazily, as the
            // caller enumerates them.
            for (int i = 0; i < count; i++)
            {
                switch (colorType)
                {
                    case ElementColorType.Sub:
                    case ElementColorType.Primal:
                        {
                            // Alpha falls linearly from 1 on the first element to 0.3 on the last,
                            // so count 3 gives 1, 0.65 and 0.3. With a single element the color
                            // stays opaque, which also avoids dividing by zero.
                            var alpha = count < 2 ? 1f : Mathf.Lerp(1f, 0.3f, (float)i / (count - 1));
                            yield return new Color(1f, 1f, 1f, alpha);
                        }
                        break;

                    default:
                        // The palette repeats after eight elements, so element 8 takes the first
                        // color again.
                        yield return PlainColors[i % PlainColors.Length];
                        break;
                }
            }
        }
    }

    /// <summary>
    /// グラフのデータ 1 行 ("ラベル,値")
    /// </summary>
    public class ChartRow
    {
        public string Label { get; private set; }
        public double Data { get; private set; }
        public int DecimalPlaces { get; private set; }

        public ChartRow(string label, double data, int decimalPlaces)
        {
            Label = label;
            Data = data;
            DecimalPlaces = decimalPlaces;
        }

        /// <summary>
        /// 行に分ける (CRLF, CR, LF)。空の行も返す。
        /// </summary>
        public static IEnumerable<string> SplitLines(string text)
        {
            // Null or empty text gives no lines at all, rather than one empty line.
            if (string.IsNullOrEmpty(text))
            {
                return new string[0];
            }
            return text.GetLFString().Split('\n');
        }

        /// <summary>
        /// "ラベル,値" を読む。値は decimalPlaces 桁に丸める。読めない行は FormatException。
        /// </summary>
        public static ChartRow ParseCsvLine(string line, int decimalPlaces)
        {
            if (line == null)
            {
                throw new FormatException("Chart data line is null.");
            }

            // No quoting is understood, so a label containing a comma gives three cells and the
            // line is rejected.
            var cells = line.Split(',');
            if (cells.Length != 2)
            {
                throw new FormatException($"Chart data line must be \"label,value\": {line}");
            }

            var valueText = cells[1].Trim();
            // NumberStyles.Float with the invariant culture accepts "1.5", "-2" and "1e3" whatever
            // the machine's locale is. NaN and the infinities are rejected, so every row holds a
            // finite number.
            if (!double.TryParse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                || double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new FormatException($"Chart data value is not a number: {line}");
            }

            // Math.Round throws for digit counts outside 0–15, hence the clamp: -1 is treated as
            // 0. Midpoints round to even, so 2.5 with 0 places gives 2, and 3.14159 with 2 places
            // gives 3.14.
            var decimals = Mathf.Clamp(decimalPlaces, 0, 15);
            return new ChartRow(cells[0].Trim(), Math.Round(value, decimals), decimals);
        }

        /// <summary>
        /// 読める行だけを読む (空の行と読めない行は飛ばす)
        /// </summary>
        public static IEnumerable<ChartRow> ParseChartDataToRows(string csv, int decimalPlaces)
        {
            var rows = new List<ChartRow>();
            foreach (var line in SplitLines(csv))
            {
                // Blank lines, including the empty last entry left by a trailing newline, are
                // skipped without a warning. Only lines that have content but fail to parse are
                // logged.
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                try
                {
                    rows.Add(ParseCsvLine(line, decimalPlaces));
                }
                catch (FormatException e)
                {
                    Debug.LogWarning("[ChartRow] " + e.Message);
                }
            }
            // The list is complete before it is returned, so all parsing and warnings happen
            // during this call and not when the result is enumerated.
            return rows;
        }

        /// <summary>
        /// "ラベル,値"
        /// </summary>
        public override string ToString()
        {
            // The row's own decimal count is used, so a row parsed from "a,3.1" with 2 places
            // prints as "a,3.10".
            return $"{Label},{Data.ToString("F" + DecimalPlaces, CultureInfo.InvariantCulture)}";
        }
    }
}
