using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using SydeVex.Networking;

namespace PressEngine
{
    public enum SpecialAdZones
    {
        DOUBLE_ARTICLE = -1
    }

    public class AdItem
    {
        public string ZoneId { get; private set; }

        public AdItem(string zoneId)
        {
            ZoneId = zoneId;
        }
    }

    /// <summary>
    /// The ad zones of each place in the app, by slot, from the engine's "ads" feed, and the ad
    /// page of every zone, fetched before AdsChanged tells the views.
    /// </summary>
    public class AdModel
    {
        public enum Target
        {
            Finance,
            SECTION_ARTICLE
        }

        private const string PageDirectory = "AdContent";
        private static readonly Dictionary<string, string> _pages = new Dictionary<string, string>();
        private Dictionary<Target, Dictionary<int, string>> _zones = new Dictionary<Target, Dictionary<int, string>>();

        public event Action AdsChanged;

        /// <summary>
        /// Slot number to zone id; empty until the zones have loaded.
        /// </summary>
        public Dictionary<int, string> GetAdDictionary(Target target)
        {
            Dictionary<int, string> zones;
            return _zones.TryGetValue(target, out zones) ? zones : new Dictionary<int, string>();
        }

        /// <summary>
        /// Writes the zone's ad page to isolated storage and gives its relative address, or null
        /// when that zone has no page.
        /// </summary>
        public static Uri GetTemporaryAdPageUri(string zoneId)
        {
            string html;
            lock (_pages)
            {
                if (zoneId == null || !_pages.TryGetValue(zoneId, out html))
                {
                    return null;
                }
            }
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.DirectoryExists(PageDirectory))
            {
                store.CreateDirectory(PageDirectory);
            }
            string path = PageDirectory + "/" + Uri.EscapeDataString(zoneId) + ".html";
            using (var writer = new StreamWriter(store.OpenFile(path, FileMode.Create)))
            {
                writer.Write(html);
            }
            return new Uri(path, UriKind.Relative);
        }

        /// <summary>
        /// Takes the feed's zones (targets the app does not know still get their pages) and
        /// fetches the pages of all of them.
        /// </summary>
        internal void SetZones(Dictionary<string, Dictionary<int, string>> feed)
        {
            var zones = new Dictionary<Target, Dictionary<int, string>>();
            foreach (var pair in feed)
            {
                Target target;
                if (Enum.TryParse(pair.Key, out target))
                {
                    zones[target] = pair.Value;
                }
            }
            string[] ids = feed.Values.SelectMany(d => d.Values).Distinct().ToArray();
            Task.WhenAll(ids.Select(id => EngineHttp.Get("adpage?zone=" + Uri.EscapeDataString(id)))).ContinueWith(t =>
            {
                lock (_pages)
                {
                    for (int i = 0; i < ids.Length; i++)
                    {
                        NetworkResponse page = t.Result[i];
                        if (!page.HasError)
                        {
                            _pages[ids[i]] = page.DataString;
                        }
                    }
                }
                EngineHttp.OnUiThread(() =>
                {
                    _zones = zones;
                    if (AdsChanged != null)
                    {
                        AdsChanged();
                    }
                });
            });
        }
    }
}
