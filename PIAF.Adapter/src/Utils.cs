/*
 * Converts between whole Unix seconds and DateTime, and each direction has a sentinel for
 * out-of-range input.
 */
using System;
namespace PIAF.Adapter
{
    internal static class Utils
    {
        /// <summary>
        /// For example, 86400 gives 1970-01-02 00:00 UTC. Negative input maps to tick zero, year 1,
        /// which the reverse conversion turns back into -1.
        /// </summary>
        public static DateTime UnixTimeToManagedTime(long timeUnix)
        {
            if (timeUnix >= 0)
            {
                DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return unixEpoch.AddTicks(timeUnix * TimeSpan.TicksPerSecond);
            }
            else
            {
                return new DateTime(0, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// The input is converted to UTC first, so local and unspecified times are shifted.
        /// Fractions truncate toward zero: 00:00:01.9 UTC gives 1. Tick zero or DateTime.MaxValue
        /// gives -1.
        /// </summary>
        public static long ManagedTimeToUnixTime(DateTime timeManaged)
        {
            if (timeManaged.Ticks > 0 && timeManaged != DateTime.MaxValue)
            {
                DateTime time = timeManaged.ToUniversalTime();
                DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return (time - unixEpoch).Ticks / TimeSpan.TicksPerSecond;
            }
            else
            {
                return -1;
            }
        }
    }
}
