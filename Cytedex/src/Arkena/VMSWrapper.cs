/*
 * Fetches a video's media description over HTTP and reads its prestart thumbnail and first
 * substream from the XML into a Media record. It also reports a view with a body-less POST.
 * GetMedia turns a failing status or any read or parse error into null.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cytedex.EmbeddedVideo;

namespace Cytedex.Arkena
{
    public class VMSWrapper
    {

        private readonly static string PLATFORM = "android";

        /**
         * Finds the arkena media and starting image from their mediaId
         */

        public static async Task<Media> GetMedia(string videoId)
        {
            using HttpClient httpClient = new HttpClient();
            string url = Settings.GetMediaApiUrl(videoId, PLATFORM);

            using HttpResponseMessage response = await httpClient.GetAsync(url);

            // Non-2xx status returns null without reading the body.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }


            // A missing element makes First() throw inside ParseXml and ends up here as null;
            // exceptions from GetAsync above reach the caller.
            try
            {
                String content = await response.Content.ReadAsStringAsync();


                return ParseXml(videoId, XDocument.Parse(content));
            }
            catch (Exception)
            {
                return null;
            }


        }

        /**
            Adds a view of the embedded video
        */

        public static async Task<Boolean> AddView(string videoId)
        {
            using HttpClient httpClient = new HttpClient();

            string url = Settings.GetAddViewApiUrl(videoId);

            using var response = await httpClient.PostAsync(url, null);

            return response.IsSuccessStatusCode;
        }


        private static Media ParseXml(String videoId, XDocument document)
        {
            Media returnedMedia = new Media();

            // Takes the first media element at any depth; later ones are ignored.
            XElement mediaNode = document.Root.Descendants("media").First();

            returnedMedia.Type = "arkena";
            returnedMedia.MediaId = videoId;

            returnedMedia.Thumbnail = GetThumbnail(mediaNode.Descendants("images").First());
            returnedMedia.Substream = GetSubstream(mediaNode.Descendants("playlist").First());


            return returnedMedia;
        }

        private static string GetThumbnail(XElement node)
        {
            // Images without a type attribute cast to null and never match prestart.
            return node.Descendants("image").Where(s => (string)s.Attribute("type") == "prestart").Select(s => s.Value).First();
        }

        /// <summary>
        /// Takes the first stream, then its first format, then its first substream.
        /// </summary>
        private static string GetSubstream(XElement node)
        {
            XElement stream = node.Descendants("stream").First();

            stream = stream.Descendants("format").First();


            return stream.Descendants("substream").Select(s => s.Value).First();
        }

    }
}
