// Stand-in for Firebase.Firestore.Timestamp: a UTC point in time as seconds and nanoseconds since the
// Unix epoch. As in the SDK, FromDateTime takes only a DateTime of kind Utc.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Firebase.Firestore
{
    public struct Timestamp
    {
        static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly Regex s_Rfc3339 = new Regex(@"^(\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2})(?:\.(\d{1,9}))?(Z|[+-]\d{2}:\d{2})$", RegexOptions.CultureInvariant);

        readonly long m_Seconds;
        readonly int m_Nanoseconds;

        Timestamp(long seconds, int nanoseconds)
        {
            m_Seconds = seconds;
            m_Nanoseconds = nanoseconds;
        }

        public static Timestamp FromDateTime(DateTime dateTime)
        {
            if (dateTime.Kind != DateTimeKind.Utc)
                throw new ArgumentException("Conversion from DateTime to Timestamp requires the DateTime kind to be Utc", nameof(dateTime));
            long ticks = dateTime.Ticks - s_Epoch.Ticks;
            long seconds = Math.DivRem(ticks, TimeSpan.TicksPerSecond, out long remainder);
            if (remainder < 0)
            {
                seconds--;
                remainder += TimeSpan.TicksPerSecond;
            }
            return new Timestamp(seconds, (int)remainder * 100);
        }

        // A DateTime of kind Utc; precision below 100 ns is lost.
        public DateTime ToDateTime()
        {
            return new DateTime(s_Epoch.Ticks + m_Seconds * TimeSpan.TicksPerSecond + m_Nanoseconds / 100, DateTimeKind.Utc);
        }

        public override string ToString()
        {
            return "Timestamp: " + ToRfc3339();
        }

        internal string ToRfc3339()
        {
            string text = s_Epoch.AddSeconds(m_Seconds).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            if (m_Nanoseconds != 0)
                text += "." + m_Nanoseconds.ToString("D9", CultureInfo.InvariantCulture).TrimEnd('0');
            return text + "Z";
        }

        internal static Timestamp ParseRfc3339(string text)
        {
            Match match = s_Rfc3339.Match(text ?? string.Empty);
            if (!match.Success)
                throw new FormatException("Not an RFC 3339 timestamp: " + text);
            DateTimeOffset time = DateTimeOffset.ParseExact(match.Groups[1].Value + (match.Groups[3].Value == "Z" ? "+00:00" : match.Groups[3].Value),
                "yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
            int nanoseconds = match.Groups[2].Success ? int.Parse(match.Groups[2].Value.PadRight(9, '0'), CultureInfo.InvariantCulture) : 0;
            return new Timestamp(time.ToUnixTimeSeconds(), nanoseconds);
        }
    }
}
