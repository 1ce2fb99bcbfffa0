/*
 * Keeps a few user settings in the isolated application settings, read with a default and written
 * at once. Each property passes its own name to Get or Set, and Key turns that name into the
 * storage key. Set saves the store and then raises PropertyChanged with the plain property name,
 * so bound views update.
 */
using System.ComponentModel;
using System.IO.IsolatedStorage;

namespace PressEngine
{
    /// <summary>
    /// The user's settings, each kept in the application settings as soon as it is set, so they
    /// last across runs.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        private const string KeyPrefix = "PressEngine.Settings.";
        /// <summary>The key (and bool value) that RaltaZa.PushClient keeps the user's push permission in.</summary>
        private const string PushPermissionKey = "push_permission";

        public event PropertyChangedEventHandler PropertyChanged;

        public bool WelcomeMessageShown
        {
            get { return Get("WelcomeMessageShown", false); }
            set { Set("WelcomeMessageShown", value); }
        }

        public bool FirstUnreadNotificationHandled
        {
            get { return Get("FirstUnreadNotificationHandled", false); }
            set { Set("FirstUnreadNotificationHandled", value); }
        }

        public bool PushNotificationsEnabled
        {
            get { return Get("PushNotificationsEnabled", false); }
            set { Set("PushNotificationsEnabled", value); }
        }

        public double ArticleContentFontSize
        {
            // The defaults only apply while nothing has been stored. Setting a value, even one
            // equal to the default, stores it from then on.
            get { return Get("ArticleContentFontSize", 17.0); }
            set { Set("ArticleContentFontSize", value); }
        }

        public double ArticleHeadingFontSize
        {
            get { return Get("ArticleHeadingFontSize", 28.0); }
            set { Set("ArticleHeadingFontSize", value); }
        }

        public double ArticleSectionHeadingFontSize
        {
            get { return Get("ArticleSectionHeadingFontSize", 14.0); }
            set { Set("ArticleSectionHeadingFontSize", value); }
        }

        private static T Get<T>(string name, T defaultValue)
        {
            object value;
            // A stored value of another type fails the "is T" test and gives the default instead
            // of an invalid cast. For example, a boxed int 17 read as a double is such a value.
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(Key(name), out value) && value is T)
            {
                return (T)value;
            }
            return defaultValue;
        }

        private void Set(string name, object value)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            settings[Key(name)] = value;
            // The value is saved before listeners are told, so a handler that reads the setting
            // back sees the new value already persisted.
            settings.Save();
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>The application settings key of a setting.</summary>
        private static string Key(string name)
        {
            // Every other name gets the prefix. For example, "ArticleHeadingFontSize" becomes
            // "PressEngine.Settings.ArticleHeadingFontSize".
            return name == "PushNotificationsEnabled" ? PushPermissionKey : KeyPrefix + name;
        }
    }
}
