using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;
using PressEngine;
using System.Security.Principal;
using Cytedex.Utils;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Cytedex.Views;

namespace Cytedex
{
    public partial class App : Application
    {
        #region Member variables

        public const string BASE_HOSTNAME = "app.cytedex.fi";
        public const string pushNotificationChannel = "Cytedex";
        private static readonly string PUSH_FINANCE_URL = "http://app.cytedex.fi/market/front";

        private static PressEngineModel _pressEngine = null;
        private static NotificationManager _notificationManager = null;
        /// <summary>
        /// Created lazily on first access and shared by the whole app; this is not thread-safe, so
        /// it is meant to be first touched on the UI thread.
        /// </summary>
        public static PressEngineModel PressEngine
        {
            get 
            {
                if (_pressEngine == null)
                {
                    _pressEngine = new PressEngineModel();
                }
                return _pressEngine; 
            }
        }

        public static NotificationManager NotificationManager
        {
            get
            {
                if (_notificationManager == null)
                {
                    _notificationManager = new NotificationManager();
                }
                return _notificationManager;
            }
        }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        #endregion

        #region Member methods

        public static String GetAppAssemblyName()
        {
            return AppResources.AssemblyName;
        }

        public static void ShowFeedloadingError()
        {
            // Loading main feed threw exception. This should only happen if something is wrong with the url so let's notify user..
            try
            {
                MessageBox.Show(AppResources.UnableToLoadFeedDescription, AppResources.UnableToLoadFeedHeader, MessageBoxButton.OK); 
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// An empty title or body is replaced with the placeholder texts from the resources.
        /// </summary>
        public static void ShowUpdateRequired(string messageTitle, string messageBody)
        {
            if (string.IsNullOrEmpty(messageBody))
            {
                messageBody = AppResources.UpdateMessagePlaceholder;
            }
            if (string.IsNullOrEmpty(messageTitle))
            {
                messageTitle = AppResources.UpdateMessageTitlePlaceholder;
            }

            // The title and message are escaped into the query string, so a '&' or '#' in either of
            // them reaches the page as it is.
            PhoneApplicationFrame rootFrame = (Application.Current.RootVisual as PhoneApplicationFrame);            
            rootFrame.Navigate(new Uri("/Views/UpdateRequiredPage.xaml?title=" + Uri.EscapeDataString(messageTitle) + "&message=" + Uri.EscapeDataString(messageBody), UriKind.Relative));
        }

        #endregion
        
        #region Constructor

        /// <summary>
        /// Constructor of Application.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Idle detection is turned off only while debugging, so the screen does not lock
                // during a session.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            global::PressEngine.SessionManager.AppVersion = AppResources.AppVersion;

            // Every navigation passes through onNavigating, including the app's first one.
            this.RootFrame.Navigating += new NavigatingCancelEventHandler(onNavigating);  
        }

        #endregion

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            PressEngine.ShowFeedLoadingErrorEvent += new ShowFeedLoadingError(ShowFeedloadingError);
            PressEngine.UpdateRequiredEvent += new UpdateRequired(ShowUpdateRequired);
            // The feed load is started before "settings" is added to Resources, so settings are
            // read after LoadFeed has begun.
            PressEngine.LoadFeed("paauutiset", false);
            Application.Current.Resources.Add("settings", PressEngine.GetSettings());
            // Every new launch resets this flag, so the first unread notification is handled
            // again.
            PressEngine.GetSettings().FirstUnreadNotificationHandled = false;
            
            TrackerWrapper.ApplicationLaunchEvent();

            //update live tiles
            if (LiveTileCreator.StartLiveTileAgent())
            {
                // This only runs when the agent started; 30u is passed through unchanged.
                LiveTileCreator.UpdateLiveTilesAsync(30u);
            }

       }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Try to restore the page state.
            if (!e.IsApplicationInstancePreserved)
            {
                PressEngine.LoadOfflineData();
                if (Application.Current.Resources.Contains("settings"))
                {
                    Application.Current.Resources.Remove("settings");
                }
                Application.Current.Resources.Add("settings", PressEngine.GetSettings());
            }
            else
            {
                PressEngine.ResumeDownloads();
            }
            // The push channel is reopened on every activation, but only when push is enabled.
            if (RaltaZa.PushClient.IsEnabled())
            {
                RaltaZa.PushClient.EnsureChannelOpen(pushNotificationChannel, null);
            }
            TrackerWrapper.ApplicationActivatedEvent();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Ensure that required application state is persisted here.
            SessionManager.Instance.SaveToIsolatedStorage();
            TrackerWrapper.ApplicationDeactivatedEvent();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Only the feed-error handler is detached here; the update-required handler stays
            // attached.
            PressEngine.ShowFeedLoadingErrorEvent -= new ShowFeedLoadingError(ShowFeedloadingError);
            // Session state is saved both here and on deactivation, because either of these events
            // can be the last one the app gets.
            SessionManager.Instance.SaveToIsolatedStorage();
            TrackerWrapper.ApplicationCloseEvent();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        /// <summary>
        /// A flag indicating whether or not the app has been initialized.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        // Avoid double-initialization
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            RootFrame.Background = new SolidColorBrush(Colors.White);
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
         
            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;            
            //navigate ui to article using push notification data
            PressEngine.pushNotificationArticleFoundEvent += pushNotificationArticleFound;
        }
        
        #endregion

        #region Application URI mapping events
        
        internal void NavigateToInfo()
        {
            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            rootFrame.Navigate(new Uri("/Views/InfoPage.xaml", UriKind.Relative));
        }

        internal void NavigateToSettings()
        {
            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            rootFrame.Navigate(new Uri("/Views/SettingsPage.xaml", UriKind.Relative));
        }

        internal void NavigateToFinanceList()
        {
            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            // This can run before CompleteInitializePhoneApplication has set RootVisual, so the
            // frame that is not yet shown is used instead.
            if (rootFrame == null)
            {
                rootFrame = RootFrame;
            }
            rootFrame.Navigate(new Uri("/Views/MainPage.xaml?tabId=2", UriKind.Relative));
        }

        internal void ShowLoginPage()
        {
            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            rootFrame.Navigate(Cytedex.Views.LoginPage.NavigationUri("http://app.cytedex.fi/5/i/mobiili/kl_mobiili/login/form", null, false));
        }
        #endregion

        //dirty fix to prevent multiple overlapping ArticlePage from showing up
        private void onNavigating(object sender, NavigatingCancelEventArgs e)
        {
            string pattern = "/MainPage.xaml";
            string uri = e.Uri.ToString();
            // Treats any navigation whose URI begins with "/MainPage.xaml" as a push-notification
            // launch: the URI is parsed for toast parameters, the navigation is cancelled, and
            // MainPage is opened again under "/Views/" on the dispatcher. A URI shorter than the
            // pattern makes Substring throw, so this check assumes every navigated URI is at least
            // that long.
            if (uri.Substring(0, pattern.Length).Equals(pattern))
            {
                e.Cancel = true;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        RootFrame.Navigate(new Uri("/Views/MainPage.xaml", UriKind.Relative));
                    });
                (Application.Current as App).pushNotificationReceived(uri, null, true);
            }
        }

        public void PushChannel_ShellToastNotificationReceived(object sender, Microsoft.Phone.Notification.NotificationEventArgs e)
        {
            // A toast that is missing either field gets an empty string, so the code below never
            // works with null.
            String toastTitle;
            if (e.Collection.TryGetValue("wp:Text2", out toastTitle))
            {
            }
            else { toastTitle = ""; }

            String toastUri;
            if (e.Collection.TryGetValue("wp:Param", out toastUri))
            {
            }
            else { toastUri = ""; }

            pushNotificationReceived(toastUri, toastTitle, false);

        }

        public void pushNotificationReceived(string uri, String title, bool isInterruptive)
        {
            string toastUri = "";
            string uuid = "";
            // Splitting on '?' and '&' gives "key=value" pieces, e.g.
            // "/MainPage.xaml?ToastNotificationUrl=a%2Fb&RaltaZaUuid=7" yields
            // "ToastNotificationUrl=a%2Fb", which decodes to "a/b". Each value is taken as the
            // text between the first and second '=', so a value that itself holds '=' is cut
            // short; a key without '=' throws and the whole notification is dropped.
            string[] s = uri.Split(new char[] { '?', '&' });

            try
            {
                int toastIndex = Array.FindIndex(s, str => str.Contains("ToastNotificationUrl"));

                if (toastIndex != -1)
                {
                    toastUri = HttpUtility.UrlDecode(s[toastIndex].Split('=')[1]);
                }

                int uuidIndex = Array.FindIndex(s, str => str.Contains("RaltaZaUuid"));

                if (uuidIndex != -1)
                {
                    uuid = HttpUtility.UrlDecode(s[uuidIndex].Split('=')[1]);
                }
            }
            catch (Exception)
            {
                return;
            }

            // Handling is posted to the UI thread because this is reached from the toast event and
            // from onNavigating, which is cancelling the current navigation.
            Deployment.Current.Dispatcher.BeginInvoke
            (() =>
                 {
                     handlePushNotification(uuid, toastUri, title, isInterruptive);
                 }
            );
        }

        private void handlePushNotification(string uuid, string toastUri, String title, bool isInterruptive)
        {
            // An exact match on this URL sends the notification to the market list; any other
            // non-empty URL is treated as an article link.
            if (toastUri == PUSH_FINANCE_URL)
            {
                handlePushNotificationFinance(uuid, title, isInterruptive);
            }
            else if (!toastUri.Equals(""))
            {
                // The article id is what follows the last "/" and then the last "article="; with
                // no "article=" the whole last segment is used, e.g. ".../view?article=123" gives
                // "123".
                string[] split = toastUri.Split(new string[] { "/" }, StringSplitOptions.None);
                string[] seq = split[split.Length - 1].Split(new string[] { "article=" }, StringSplitOptions.None);
                string articleId = seq[seq.Length - 1];

                ArticlePage page = RootFrame.Content as ArticlePage;
                // No new notification is raised when the article page is already showing that same
                // article.
                if (page == null || page.getCurrentArticleId() != articleId)
                {
                    // This uses the field, not the PressEngine property, so it relies on
                    // PressEngine having been created already, which Application_Launching and
                    // Application_Activated both do.
                    _pressEngine.notificationReceived(uuid, articleId, title, isInterruptive);
                }
            }
            else if (!string.IsNullOrEmpty(title))
            {
                CustomMessageBox messageBox = new CustomMessageBox()
                {
                    Caption = AppResources.PushNotificationPromptNotice,
                    Message = title,
                    RightButtonContent = AppResources.PushNotificationPromptOK
                };

                showMessageBox(messageBox);
            }
        }

        private void handlePushNotificationFinance(string uuid, string message, bool isInterruptive)
        {
            // An interruptive notification, the one that launched the app, goes straight to the
            // market list; otherwise the user is asked first.
            if (isInterruptive)
            {
                pushNotificationFinanceChoice(uuid);
            }
            else
            {
                CustomMessageBox messageBox = new CustomMessageBox()
                {
                    LeftButtonContent = AppResources.PushNotificationPromptShow,
                    RightButtonContent = AppResources.PushNotificationPromptDismiss,
                    Caption = message
                };
                messageBox.Dismissed += (s1, args) =>
                {
                    (s1 as CustomMessageBox).Tag = null; 

                    if (args.Result == CustomMessageBoxResult.LeftButton)
                    {
                        pushNotificationFinanceChoice(uuid);
                    }
                };
                showMessageBox(messageBox);
            }
        }

        private void pushNotificationFinanceChoice(string uuid)
        {
            NavigateToFinanceList();
            TrackerWrapper.ShowPushNotificationEvent(uuid);
        }

        private void pushNotificationArticleFound(string uuid, string sectionId, string articleId, string message, bool isInterruptive)
        {
            // An interruptive notification opens the article directly without asking the user.
            if (isInterruptive)
            {
                Uri pageUri = new Uri(string.Format("/Views/ArticlePage.xaml?sectionId={0}&articleId={1}&isDailyPaper={2}", sectionId, articleId, false), UriKind.RelativeOrAbsolute);
                PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
                frame.Navigate(pageUri);
                TrackerWrapper.ShowPushNotificationEvent(uuid);
            }
            else
            {
                CustomMessageBox messageBox = new CustomMessageBox()
                {
                    LeftButtonContent = AppResources.PushNotificationPromptShow,
                    RightButtonContent = AppResources.PushNotificationPromptDismiss
                };
                // An empty message falls back to the generic prompt texts; message must not be
                // null here.
                if (message.Equals(""))
                {
                    messageBox.Caption = AppResources.PushNotificationPromptTitle;
                    messageBox.Message = AppResources.PushNotificationPromptMessage;
                }
                else
                {
                    messageBox.Caption = message;
                    messageBox.Message = "";
                }
                messageBox.Dismissed += (s1, e1) => ArticleChoiceEvent(s1, e1, uuid, sectionId, articleId);
                showMessageBox(messageBox);
            }
        }

        private void showMessageBox(CustomMessageBox messageBox)
        {
            messageBox.Tag = string.Empty;
            messageBox.Dismissing += (s1, e1) =>
            {
                // A dismiss is cancelled while Tag is null, and the Dismissed handlers are the
                // ones that set Tag to null, so a box dismissed by a button press keeps showing
                // only when its handler has already cleared Tag before this check runs.
                e1.Cancel = ((CustomMessageBox)s1).Tag == null;
            };
            messageBox.Show();
        }

        private void ArticleChoiceEvent(object sender, DismissedEventArgs args, string uuid, string sectionId, string articleId)
        {
            CustomMessageBox customMessageBox = (CustomMessageBox)sender;
            customMessageBox.Tag = null;
            switch (args.Result)
            {
                case CustomMessageBoxResult.None:
                    /* nop */
                    break;
                case CustomMessageBoxResult.LeftButton:
                    // try to navigate to the article page and catch possible exception that occurs if article page
                    // for the same article is already shown
                    try
                    {
                        Uri pageUri = new Uri(string.Format("/Views/ArticlePage.xaml?sectionId={0}&articleId={1}&isDailyPaper={2}", sectionId, articleId, false), UriKind.RelativeOrAbsolute);
                        PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
                        frame.Navigate(pageUri);
                        TrackerWrapper.ShowPushNotificationEvent(uuid);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case CustomMessageBoxResult.RightButton:
                default:
                    /* nop */
                    break;
            }
        }

        /// <summary>
        /// After setting the flag, the follow-up message is shown for every result, None included.
        /// </summary>
        private void PushNotificationSettingsEvent(object sender, DismissedEventArgs args)
        {
            CustomMessageBox customMessageBox = (CustomMessageBox)sender;
            customMessageBox.Tag = null;
            switch (args.Result)
            {
                case CustomMessageBoxResult.None:
                    /* nop */
                    break;
                case CustomMessageBoxResult.LeftButton:
                    PressEngine.GetSettings().PushNotificationsEnabled = true;
                    break;
                case CustomMessageBoxResult.RightButton:
                    PressEngine.GetSettings().PushNotificationsEnabled = false;
                    break;
            }
            // message to the user about how to change the settings later
            MessageBox.Show(AppResources.PushNotificationSettingsMessage, AppResources.PushNotifications, MessageBoxButton.OK);
        }
    }
}
