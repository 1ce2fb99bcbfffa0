using System;
using System.Linq;

namespace jalvoLio.Utils
{
    /// <summary>
    /// Simple Date class
    /// </summary>
    public class Date
    {
        public Date() { }
        /// <summary>
        /// Converts a DateTime into a unix timestamp (with padding)
        /// </summary>
        /// <returns>The Unix timestamp</returns>
        public static long UnixTime(System.DateTime dt, Int32 padding)
        {
            //margin in tick-based time
            System.DateTime startUnix = new System.DateTime(1970, 1, 1, 0, 0, 0);
            // Divides raw ticks by padding; ticks are 100 ns, so a padding of 10000 yields
            // milliseconds. DateTime.Kind is ignored, so the result carries no time zone
            // correction. Padding of zero throws.
            return (dt.Ticks - startUnix.Ticks) / padding;
        }
        public static long UnixTime(System.DateTime dt)
        {
            // 10000 ticks per millisecond, so the default result is milliseconds since 1970, not
            // seconds.
            return UnixTime(dt,10000);
        }
        /// <summary>
        /// Creates a Unix timestamp from the current Time
        /// </summary>
        /// <returns>The Unix timestamp</returns>
        public static long UnixTime()
        {
            return Date.UnixTime(System.DateTime.UtcNow);
        }
        /// <summary>
        /// Returns the timespan in milliseconds
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        public static long UnixTime(TimeSpan span)
        {
            // Rounds fractional milliseconds to the nearest whole value.
            return Convert.ToInt64(span.TotalMilliseconds);
        }
    }
}
