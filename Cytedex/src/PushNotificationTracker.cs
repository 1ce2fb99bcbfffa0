/*
 * Reports to the push service's API that a notification was opened, as a form-encoded POST whose
 * result is never returned to the caller. NotificationOpened stops early when PushClient has no
 * channel URI. Otherwise the body is written in the request-stream callback, and the response is
 * requested from inside that callback, so the write always comes before the response read.
 */
using System;
using System.Linq;
using System.Net;
using RaltaZa;

namespace Cytedex
{
    class PushNotificationTracker
    {
        public static void NotificationOpened(string uuid)
        {
            string channelUri = PushClient.GetChannelUri();
            string data = "&uuid=" + uuid;

            if (channelUri == null)
            {
                return;
            }

            // Exceptions thrown while creating or starting the request are swallowed here, so a
            // failed report never reaches the caller.
            try
            {
                HttpWebRequest request = HttpWebRequest.Create(PushClient.GetApiUrl()) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                request.BeginGetRequestStream(delegate(IAsyncResult result)
                {
                    // PushClient receives the async result, the event name, the channel URI, the
                    // "&uuid=" body and an empty extra list.
                    PushClient.GetRequestStream(result, "message_opened", channelUri, data, Enumerable.Empty<string>());

                    request.BeginGetResponse(asyncResult =>
                    {
                        // The response is only disposed; its content is never read, and a failed
                        // report is dropped.
                        try
                        {
                            using (HttpWebResponse response = request.EndGetResponse(asyncResult) as HttpWebResponse) { };
                        }
                        catch (WebException)
                        {
                        }
                    }, null);
                }, request);
            }
            catch (Exception)
            {
            }
        }
    }
}
