/*
 * Reports an article view by sending a GET request for a stats image whose query string carries
 * the article ID, URL, title and a millisecond timestamp. The fixed query keys and values are
 * written into QUERY_TEMPLATE. The request is started asynchronously, and its callback closes the
 * response and discards network errors.
 */
using System;
using System.Net;
using System.Windows;

namespace Cytedex
{
    class NuuhTracker
    {
        private const String NUUH_TRACKER_URL = "https://www.news-site.example/i/stats.gif";

        private const String NUUH_ARTICLE_ID_KEY = "id";
        private const String NUUH_URL_KEY = "url";
        private const String NUUH_TITLE_KEY = "title";
        private const String NUUH_TIMESTAMP_KEY = "t";

        private const String NUUH_REF_KEY_AND_VALUE = "ref=";
        private const String NUUH_GRP_KEY_AND_VALUE = "grp=frontpage";
        private const String NUUH_TYPE_KEY_AND_VALUE = "type=news";
        private const String NUUH_PLATFORM_KEY_AND_VALUE = "p=wp";

        private const String QUERY_TEMPLATE = "https://www.news-site.example/i/stats.gif?id={0}&p=wp&grp=frontpage&type=news&url={1}&ref=&title={2}&t={3}";
        private static readonly DateTime StartOfEpoch = new DateTime(1970, 1, 1);

        public static void ShowArticleEvent(String articleId, String articleTitle, String articleUrl)
        {
            // Subtracting 1970-01-01 from the current UTC time gives the Unix epoch offset, which
            // is truncated to whole milliseconds.
            TimeSpan now = DateTime.UtcNow - StartOfEpoch;
            Int64 currentTimeMillis = (Int64) now.TotalMilliseconds;

            // URL and title are percent-escaped so that their '&', '=' or spaces cannot split the
            // query into extra parameters.
            String query = String.Format(QUERY_TEMPLATE, articleId, Uri.EscapeDataString(articleUrl), Uri.EscapeDataString(articleTitle), currentTimeMillis.ToString());
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(query));
            // Asynchronous and not awaited. The callback only ends the request, so no outcome
            // reaches the caller.
            request.BeginGetResponse(StatsSentResponse, request);
        }

        /// <summary>
        /// Only WebException is caught; a failed request ends silently.
        /// </summary>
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
