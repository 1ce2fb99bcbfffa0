/*
 * Opens the phone's media player in landscape with every playback control for the given URL; a
 * relative or malformed URL makes the Uri constructor throw first.
 */
using System;
using Microsoft.Phone.Tasks;

namespace Cytedex.Arkena
{
    public class PlayerLauncher
    {

        /**
            Launch video player from a given URL
        */

        public static void Launch(string mediaUrl)
        {
            
            MediaPlayerLauncher player = new MediaPlayerLauncher();
            player.Media = new Uri(mediaUrl, UriKind.Absolute);
            player.Controls = MediaPlaybackControls.All;
            player.Orientation = MediaPlayerOrientation.Landscape;

            player.Show();
            
        }

    }
}
