using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;

namespace Cytedex
{
    /// <summary>
    /// Sends appview hits to the Google Analytics Measurement Protocol as a GET. The response is
    /// ignored.
    /// </summary>
    public class GATracker
    {
        private const string GA_TRACKER_URL = " http://www.google-analytics.com/collect";

        // Protocol version
        private const string GA_VERSION_KEY_AND_VALUE = "v=1";

        // Google Analytics Tracking ID
        private const string GA_TRACKING_ID_KEY = "tid";

        // Unique ID of the user (UUID)
        private const string GA_CLIENT_ID_KEY = "cid";

        // Type of hit
        private const string GA_HIT_TYPE_KEY_AND_VALUE = "t=appview";

        // Name of application
        private const string GA_APP_NAME_KEY_AND_VALUE = "an=KWP";

        // Version of application
        private const string GA_APP_VERSION_KEY = "av";

        // Screen name / content description
        private const string GA_CONTENT_DESCRIPTION_KEY = "cd";

        // Query string template
        private const string QUERY_TEMPLATE = " http://www.google-analytics.com/collect?v=1&tid={0}&cid={1}&t=appview&an=KWP&av={2}&cd={3}";

        public static void ShowMainSectionEvent(string sectionName)
        {
            // Screen paths are lower-cased with spaces removed, for example "Talous Uutiset"
            // becomes "/päänäkymä/talousuutiset". A null name throws NullReferenceException.
            TrackEvent(new List<string> { "päänäkymä", sectionName.ToLower().Replace(" ", "") });
        }

        public static void ShowSubSectionsEvent(string sectionName)
        {
            TrackEvent(new List<string> { "muut", sectionName.ToLower().Replace(" ", "") });
        }

        public static void ShowDailyPaperSectionEvent(string sectionName)
        {
            TrackEvent(new List<string> { "päivänlehti", sectionName.ToLower().Replace(" ", "") });
        }

        public static void ShowArticleEvent(string articleId, string articleTitle, string sectionName)
        {
            // Only sectionName and articleTitle are used; both must be non-null. The title keeps
            // underscores and is URI-escaped, like the stock name.
            TrackEvent(new List<string> { sectionName.ToLower().Replace(" ", ""), Uri.EscapeDataString(articleTitle.ToLower().Replace(" ", "_")) });
        }

        internal static void ShowStockEvent(string stockId, string stockName)
        {
            TrackEvent(new List<string> { "arvopaperi", Uri.EscapeDataString(stockName.ToLower().Replace(" ", "_")) });
        }

        // Card UID is not available in WP8, so UID is generated in application level
        private static string GetGAUid()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            Guid gaUid;
            // The GUID persists in application settings, so the same client id is reused across
            // runs. A failed Save only loses persistence.
            bool exists = settings.TryGetValue<Guid>("GAUid", out gaUid);

            if (!exists)
            {
                gaUid = Guid.NewGuid();
                settings.Add("GAUid", gaUid);
                try
                {
                    settings.Save();
                }
                catch (Exception)
                {
                }
            }

            return gaUid.ToString();
        }

        // Send information about the event to Google Analytics
        private static void TrackEvent(List<string> path)
        {
            // Path segments are joined into the cd value, for example "/arvopaperi/nokia_oyj".
            string url = String.Format(QUERY_TEMPLATE, 
                AppResources.GoogleAnalyticsTrackingId, 
                GetGAUid(),
                AppResources.AppVersion,
                "/" + String.Join("/", path));

            var request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
            
            request.BeginGetResponse(new AsyncCallback(StatsSentResponse), request);
        }

        // Receives Google Analytics response (ignored) 
        private static void StatsSentResponse(IAsyncResult callbackResult)
        {
            try
            {
                ((HttpWebRequest)callbackResult.AsyncState).EndGetResponse(callbackResult).Close();
            }
            catch (WebException)
            {
            }
        }
    }
}
