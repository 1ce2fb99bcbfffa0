// Stand-in for the Windows Phone 8 SDK: Microsoft.Phone.Shell tiles. The Start screen is a list in memory,
// the app's primary tile first.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class ShellTile
    {
        private static readonly List<ShellTile> _tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative), null) };

        private ShellTile(Uri navigationUri, ShellTileData data)
        {
            NavigationUri = navigationUri;
            Data = data;
        }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (_tiles) { return _tiles.ToArray(); } }
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>What the tile shows now.</summary>
        public ShellTileData Data { get; private set; }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            lock (_tiles)
            {
                // A second tile with the same navigation URI is added too; the phone throws
                // InvalidOperationException for a tile that already exists.
                _tiles.Add(new ShellTile(navigationUri, initialData));
            }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            // supportsWideTile is ignored in this stub.
            Create(navigationUri, initialData);
        }

        /// <summary>As on the phone, what data leaves null keeps the tile's value.</summary>
        public void Update(ShellTileData data)
        {
            foreach (var property in data.GetType().GetProperties())
            {
                if (property.GetValue(data) == null && property.DeclaringType.IsInstanceOfType(Data))
                    property.SetValue(data, property.GetValue(Data));
            }
            Data = data;
        }

        public void Delete()
        {
            lock (_tiles)
            {
                if (_tiles.IndexOf(this) > 0)
                {
                    _tiles.Remove(this);
                }
            }
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackgroundImage { get; set; }
        /// <summary>
        /// This is an int here, not int? as on the phone, so Update never keeps the old count.
        /// </summary>
        public int Count { get; set; }
    }

    public class FlipTileData : ShellTileData
    {
        public string WideBackContent { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
    }
}
