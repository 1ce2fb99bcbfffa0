using System;

namespace jalvoLio.Utils
{
    public static class Encoding
    {
        /// <summary>
        /// Escapes a string
        /// </summary>
        /// <param name="value">The value to escape</param>
        /// <returns>The escaped value</returns>
        public static string Encode(string value)
        {
            // Percent-encodes reserved characters so the value can sit inside a URL query.
            return Uri.EscapeDataString(value);
        }
    }
}
