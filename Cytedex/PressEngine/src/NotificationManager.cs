using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;

namespace PressEngine
{
    public class Notification
    {
        public string Id { get; set; }
        /// <summary>
        /// The address of the notification's page.
        /// </summary>
        public string Uri { get; set; }
    }

    public class NotificationUpdate
    {
        public List<Notification> NewNotifications { get; set; }
    }

    /// <summary>
    /// The backend's notifications; those not yet marked read are new. Read ids are kept in the
    /// application settings.
    /// </summary>
    public class NotificationManager
    {
        private const string ReadKey = "PressEngine.ReadNotifications";

        /// <summary>
        /// Fetches the notifications and calls back on the UI thread with the unread ones, or with
        /// null when they could not be had.
        /// </summary>
        public void Update(Action<NotificationUpdate> callback)
        {
            EngineHttp.GetJson<List<Notification>>("notifications").ContinueWith(t =>
            {
                List<Notification> all = t.IsFaulted || t.Result.HasError ? null : t.Result.GetObject();
                EngineHttp.OnUiThread(() =>
                {
                    string[] read = ReadIds();
                    callback(all == null ? null : new NotificationUpdate { NewNotifications = all.Where(n => !read.Contains(n.Id)).ToList() });
                });
            });
        }

        public void SetNotificationRead(string id)
        {
            IsolatedStorageSettings.ApplicationSettings[ReadKey] = ReadIds().Concat(new[] { id }).Distinct().ToArray();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        private static string[] ReadIds()
        {
            object read;
            return IsolatedStorageSettings.ApplicationSettings.TryGetValue(ReadKey, out read) && read is string[] ? (string[])read : new string[0];
        }
    }
}
