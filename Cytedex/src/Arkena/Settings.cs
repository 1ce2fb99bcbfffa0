/*
 * Builds the video service's identifier and REST URLs by concatenating the fixed player ID,
 * customer ID and base address with the given arguments; no part is escaped.
 */
namespace Cytedex.Arkena
{
    public class Settings
    {
        private static readonly string PLAYER_ID = "YOUR_PLAYER_ID";
        private static readonly string CUSTOMER_ID = "YOUR_CUSTOMER_ID";
        private static readonly string REST_API_URL = "http://vms.api.qbrick.com/rest/v3/";

        public static string GetMcId(string videoId)
        {
            return videoId + PLAYER_ID;
        }

        public static string GetMediaApiUrl(string videoId, string platform)
        {
            // For videoId "abc" and platform "p" this gives the base address followed by
            // "getmedia/abc?profile=p".
            return REST_API_URL + "getmedia/" + videoId + "?profile=" + platform;
        }

        public static string GetAddViewApiUrl(string videoId)
        {
            return REST_API_URL + "addview/" + CUSTOMER_ID + "/" + videoId;
        }
    }
}
