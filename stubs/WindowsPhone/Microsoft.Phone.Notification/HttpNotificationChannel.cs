// Stand-in for the Windows Phone 8 SDK: Microsoft.Phone.Notification push channels. Open gives the channel its URI
// through ChannelUriUpdated (raised on another thread, not during Open); open channels are found by name until
// closed. Toasts are delivered by the host (RaiseShellToast).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Phone.Notification
{
    public class HttpNotificationChannel : IDisposable
    {
        private static readonly Dictionary<string, HttpNotificationChannel> Channels = new Dictionary<string, HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName)
        {
            ChannelName = channelName;
        }

        public string ChannelName { get; private set; }
        public Uri ChannelUri { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;
        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;

        public static HttpNotificationChannel Find(string channelName)
        {
            lock (Channels)
            {
                HttpNotificationChannel channel;
                return Channels.TryGetValue(channelName, out channel) ? channel : null;
            }
        }

        public void Open()
        {
            lock (Channels)
            {
                Channels[ChannelName] = this;
            }
            Task.Run(() =>
            {
                ChannelUri = new Uri("http://push.phone.example/channel/" + Uri.EscapeDataString(ChannelName));
                ChannelUriUpdated?.Invoke(this, new NotificationChannelUriEventArgs(ChannelUri));
            });
        }

        public void BindToShellToast()
        {
        }

        public void Close()
        {
            lock (Channels)
            {
                Channels.Remove(ChannelName);
            }
            ChannelUri = null;
        }

        public void Dispose()
        {
        }

        /// <summary>For the host: a toast pushed to this channel while the app runs ("wp:Text1", "wp:Text2", "wp:Param").</summary>
        public void RaiseShellToast(IDictionary<string, string> collection)
        {
            ShellToastNotificationReceived?.Invoke(this, new NotificationEventArgs(collection));
        }
    }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        public NotificationChannelUriEventArgs(Uri channelUri)
        {
            ChannelUri = channelUri;
        }

        public Uri ChannelUri { get; private set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(IDictionary<string, string> collection)
        {
            Collection = collection;
        }

        public IDictionary<string, string> Collection { get; private set; }
    }
}
