// Stand-in for the OSIsoft AF SDK and its PI / AF servers (see the README): times, spans and
// ranges of OSIsoft.AF.Time, all kept in UTC.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace OSIsoft.AF.Time
{
    public struct AFTime : IEquatable<AFTime>, IComparable<AFTime>
    {
        public static readonly AFTime MaxValue = new AFTime(DateTime.MaxValue);

        public AFTime(DateTime time)
        {
            // A time of no stated kind is taken as UTC.
            UtcTime = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }

        public DateTime UtcTime { get; }

        public static implicit operator AFTime(DateTime time) => new AFTime(time);

        public static AFTime operator +(AFTime time, AFTimeSpan span) => new AFTime(time.UtcTime + span.Span);

        public static bool operator ==(AFTime lhs, AFTime rhs) => lhs.Equals(rhs);

        public static bool operator !=(AFTime lhs, AFTime rhs) => !lhs.Equals(rhs);

        public bool Equals(AFTime other) => UtcTime == other.UtcTime;

        public override bool Equals(object obj) => obj is AFTime other && Equals(other);

        public override int GetHashCode() => UtcTime.GetHashCode();

        public int CompareTo(AFTime other) => UtcTime.CompareTo(other.UtcTime);

        /// <summary>
        /// An AFTime, a DateTime, or a time text: "*" is now, "*+1m" or "*-2h" now plus or minus an
        /// offset in s, m, h or d, anything else an absolute time.
        /// </summary>
        internal static AFTime Parse(object time)
        {
            if (time is AFTime afTime)
                return afTime;
            if (time is DateTime dateTime)
                return new AFTime(dateTime);
            var text = Convert.ToString(time, CultureInfo.InvariantCulture).Trim();
            var match = Regex.Match(text, @"^\*\s*(?:([+-])\s*(\d+(?:\.\d+)?)\s*([smhd]))?$");
            if (!match.Success)
                return new AFTime(DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
            var now = DateTime.UtcNow;
            if (!match.Groups[1].Success)
                return new AFTime(now);
            var amount = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) * (match.Groups[1].Value == "-" ? -1 : 1);
            switch (match.Groups[3].Value)
            {
                case "s": return new AFTime(now.AddSeconds(amount));
                case "m": return new AFTime(now.AddMinutes(amount));
                case "h": return new AFTime(now.AddHours(amount));
                default: return new AFTime(now.AddDays(amount));
            }
        }
    }

    public struct AFTimeSpan
    {
        public AFTimeSpan(TimeSpan span)
        {
            Span = span;
        }

        internal TimeSpan Span { get; }
    }

    public class AFTimeRange
    {
        public AFTimeRange(AFTime startTime, AFTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public AFTime StartTime { get; }

        public AFTime EndTime { get; }
    }
}
