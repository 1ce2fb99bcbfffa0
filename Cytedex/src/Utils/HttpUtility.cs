using System.Net;

namespace Cytedex.Utils
{
    /// <summary>
    /// URL and HTML encoding for query values, toast parameters and article HTML; the work is
    /// done by WebUtility.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }

        public static string UrlDecode(string value)
        {
            return WebUtility.UrlDecode(value);
        }

        public static string HtmlEncode(string value)
        {
            return WebUtility.HtmlEncode(value);
        }
    }
}
