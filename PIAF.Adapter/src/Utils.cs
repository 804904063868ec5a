using System;
namespace PIAF.Adapter
{
    internal static class Utils
    {
        public static DateTime UnixTimeToManagedTime(long timeUnix)
        {
            if (timeUnix >= 0)
            {
                DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return dtDateTime.AddTicks(timeUnix * TimeSpan.TicksPerSecond);
            }
            else
            {
                return new DateTime(0, DateTimeKind.Utc);
            }
        }

        public static long ManagedTimeToUnixTime(DateTime timeManaged)
        {
            if (timeManaged.Ticks > 0 && timeManaged != DateTime.MaxValue)
            {
                DateTime time = timeManaged.ToUniversalTime();
                DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long secs = (time - dtDateTime).Ticks / TimeSpan.TicksPerSecond;
                return secs;
            }
            else
            {
                return -1;
            }
        }
    }
}
