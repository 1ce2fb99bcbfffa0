using System;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LiveTileAgent
{
    public partial class UpdateUtil
    {
        /// <summary>
        /// Downloads the live tile XML; the task faults when the request or the parse fails.
        /// </summary>
        private static Task<XElement> DownloadXml(String url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            return Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null)
                .ContinueWith(t =>
                {
                    using (WebResponse response = t.Result)
                    {
                        return ReadStreamFromResponse(response);
                    }
                });
        }
    }
}
