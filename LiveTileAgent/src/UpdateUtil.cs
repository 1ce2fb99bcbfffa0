/*
 * Refreshes every pinned tile from a per-section XML feed. Each tile's navigation query picks the
 * feed id, the XML is fetched through DownloadXml, and the headline and image sources are read out
 * of it before the flip tile is updated. Any exception that reaches the outer catch ends the pass
 * quietly, so the tiles after the failing one keep their old content.
 */
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.IO;

namespace LiveTileAgent
{
    public partial class UpdateUtil
    {
        public const string SECTION_ID_PARAMETER = "section";
        public const string BASE_HOSTNAME = "app.newsdesk.example";

        private const string LIVETILE_BASEURL = "http://app.newsdesk.example/pressengine/livetile?device=wp8&id=";
        private const string LIVETILE_MAINTILE_FEED = "paauutiset";
        private const string LIVETILE_DEFAULT_TITLE = "Newsdesk";


        public static void UpdateLiveTiles()
        {
            try
            {
                foreach (ShellTile tile in ShellTile.ActiveTiles)
                {
                    IEnumerable<KeyValuePair<string, string>> queryPairs = tile.NavigationUri.ParseQueryString();
                    // If the query has pairs but none is named "section", FirstOrDefault yields a
                    // default pair with a null Value, and the URL ends in "id=". For example,
                    // "?section=sport" gives "...&id=sport".
                    if (queryPairs.Count() > 0)
                    {
                        String sectionid = queryPairs
                          .FirstOrDefault(p => p.Key == SECTION_ID_PARAMETER).Value;
                        UpdateTileFromXml(tile, LIVETILE_BASEURL + sectionid);
                    }
                    else
                        UpdateTileFromXml(tile, LIVETILE_BASEURL + LIVETILE_MAINTILE_FEED);

                }
            }
            catch (Exception)
            {

            }

        }

        private static void UpdateTileFromXml(ShellTile tile, String url)
        {

            Task<XElement> task = DownloadXml(url);
            // Result blocks until the download finishes, and it sits outside the try below. A
            // failed download therefore propagates to UpdateLiveTiles and stops the remaining
            // tiles.
            XElement xml = task.Result;
            try
            {
                // A null xml or a missing element throws here and is swallowed, so this tile is
                // left unchanged.
                XElement bindingElem = xml.Element("visual").Element("binding");
                String imageSmall = null;
                String imageBig = null;


                XElement images = bindingElem.Element("images");
                if (images != null)
                {
                    // A later image of the same type overwrites an earlier one, and a missing type
                    // or src attribute skips the whole tile.
                    foreach (XElement image in images.Descendants("image"))
                    {
                        String type = image.Attribute("type").Value;
                        if (type == "small")
                            imageSmall = image.Attribute("src").Value;
                        else if (type == "big")
                            imageBig = image.Attribute("src").Value;
                    }
                }
                UpdateTile(tile, bindingElem.Element("text").Value,
                    imageSmall, imageBig);
            }
            catch (Exception)
            {

            }
        }

        private static void UpdateTile(ShellTile tile, String headline, String mediumImage, String wideImage)
        {

            // Prepare the new content for the flip tile
            FlipTileData newTileData = new FlipTileData
            {
                BackTitle = LIVETILE_DEFAULT_TITLE,
                BackContent = headline,
                WideBackContent = headline,
            };

            // Update our Tile with new content
            tile.Update(newTileData);

        }

        /// <summary>
        /// Returns null when there is no response or no stream. Malformed XML makes Load throw.
        /// </summary>
        private static XElement ReadStreamFromResponse(WebResponse response)
        {
            if (response != null)
            {
                Stream responseStream = response.GetResponseStream();
                if (responseStream != null) // sanity check, shouldn't happen, but you can never be too careful in coding
                {
                    return XElement.Load(responseStream);
                }
            }

            return null;
        }
    }
}
