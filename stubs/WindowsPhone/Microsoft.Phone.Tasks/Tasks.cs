// Stand-in for the Windows Phone 8 SDK: Microsoft.Phone.Tasks launchers. Show() hands the task to the host
// (PhoneScreen.Shown), which shows it.
using System;

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            PhoneScreen.Show(this);
        }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            PhoneScreen.Show(this);
        }
    }

    public class ShareLinkTask
    {
        public string Title { get; set; }
        public Uri LinkUri { get; set; }
        public string Message { get; set; }

        public void Show()
        {
            PhoneScreen.Show(this);
        }
    }

    public class MediaPlayerLauncher
    {
        public Uri Media { get; set; }
        public MediaPlaybackControls Controls { get; set; }
        public MediaPlayerOrientation Orientation { get; set; }

        public void Show()
        {
            PhoneScreen.Show(this);
        }
    }

    [Flags]
    public enum MediaPlaybackControls
    {
        None = 0,
        /// <summary>
        /// Only None and All exist here; the SDK also defines Pause, Stop, Rewind, FastForward and
        /// Skip, the flags that All combines.
        /// </summary>
        All = 31
    }

    public enum MediaPlayerOrientation
    {
        Landscape,
        Portrait
    }
}
