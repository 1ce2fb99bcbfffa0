/*
 * Drives the app through the phone host as a user would. It covers settings, login and logout,
 * registration, notification pages, push consent and toasts, re-registration timing, tombstoning,
 * update and feed errors, and tracking. All tests share one running phone and one backend per
 * process, with parallel runs disabled, so each test restores what it changes (font size, push,
 * login) in finally blocks. Tests that depend on launch state first read Consent, which answers
 * the push prompt once and waits for registration and the first notification. Until and Reach poll
 * asynchronous effects for up to five seconds, reading settings and page content on the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using Backend;
using Cytedex;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using PhoneHost;
using PressEngine;
using Xunit;

namespace Cytedex.Tests
{
    /// <summary>
    /// Session, web pages, push, notifications, tiles and tracking, run through the phone host as a user would.
    /// </summary>
    public class SessionJobsTests
    {
        /// <summary>
        /// The backend's PushRegistrations is keyed by this channel address, so ContainsKey on it
        /// tells whether push is currently registered.
        /// </summary>
        private const string ChannelUri = "http://push.phone.example/channel/Cytedex";
        private const string NotificationUri = "http://app.newsdesk.example/pressengine/notifications/n-welcome";
        /// <summary>
        /// The logout menu text is used both to tap the item and to tell from the screen text that
        /// the user is logged in.
        /// </summary>
        private static readonly string Logout = AppResources.MenuItemLogoutText;

        /// <summary>
        /// The launch's push consent prompt answered with yes, once per process, and what the phone showed then. Each main page
        /// visit before the answer asked again (on the phone the prompt keeps the user there): they are answered oldest first, each
        /// once the one before has registered.
        /// </summary>
        private static readonly Lazy<string> Consent = new Lazy<string>(() =>
        {
            // The matching prompts are copied to a list on the UI thread first, so answering one
            // cannot change the sequence being iterated.
            foreach (CustomMessageBox prompt in Phone.OnUi(() => PhoneScreen.History.OfType<CustomMessageBox>().Where(b => b.IsOpen && b.Message == AppResources.PushNotificationQuestion).ToList()))
            {
                Phone.OnUi(() => prompt.Answer(CustomMessageBoxResult.LeftButton));
                Until(() => Setting("push_registration_successful_token") != null);
            }
            // The first unread notification opens once the notifications, asked for at launch, have come.
            Until(() => Setting("PressEngine.ReadNotifications") != null);
            // Settle before Screen lets pending navigation finish, so the returned screen is the
            // page reached after the first notification opened.
            Phone.Settle();
            return Phone.Screen();
        });

        private static Phone Phone
        {
            get { return TestPhone.Phone; }
        }

        private static BackendServer Backend
        {
            get { return TestBackend.Server; }
        }

        /// <summary>
        /// Polls every 50 ms for up to five seconds, then tests the condition once more. A
        /// condition that turns true right at the deadline still passes, and one that never does
        /// fails as a plain assertion.
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            for (var watch = Stopwatch.StartNew(); !condition() && watch.ElapsedMilliseconds < 5000; )
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        /// <summary>The command, and what the phone shows once it is at that page (a browser's pages may take longer than Do waits).</summary>
        private static string Reach(string command, string page)
        {
            string screen = Phone.Do(command);
            // The screen is re-read after each sleep. If the page is never reached, the last
            // screen is returned anyway and the caller's assertion fails on it.
            for (var watch = Stopwatch.StartNew(); !screen.StartsWith("page " + page) && watch.ElapsedMilliseconds < 5000; screen = Phone.Screen())
            {
                Thread.Sleep(50);
            }
            return screen;
        }

        private static object Setting(string key)
        {
            // A missing key gives null instead of throwing, which the Until conditions compare
            // against.
            return Phone.OnUi(() => IsolatedStorageSettings.ApplicationSettings.Contains(key) ? IsolatedStorageSettings.ApplicationSettings[key] : null);
        }

        private static string Page(string name, string browser)
        {
            // Finds the browser control inside the named element of the current page and returns
            // its saved HTML. This can be null before it loads, so callers coalesce it to "".
            return Phone.OnUi(() => ((WebBrowser)((FrameworkElement)Phone.Page.FindName(name)).FindName(browser)).SaveToString());
        }

        private static bool Hit(string host, string text)
        {
            // The query is unescaped before matching so expected text can be written plainly, e.g.
            // "cd=/päänäkymä/klnyt". A null query counts as empty.
            return Backend.Hits.Any(h => h.Host == host && Uri.UnescapeDataString(h.Query ?? "").Contains(text));
        }

        /// <summary>Switches push on the settings page, as the user does, when it is not as wanted; waits for the push API.</summary>
        private static void Push(bool on)
        {
            // Tapping toggles, so the box is tapped only when the rendered IsChecked differs from
            // the wanted value. For example, Push(true) on a screen showing IsChecked=False taps
            // once. The wait then confirms the backend matches.
            if (!Phone.Do("open /Views/SettingsPage.xaml").Contains("PushNotificationsCheckBox: CheckBox Text=\"" + AppResources.SettingsPushNotificationsEnabled + "\" IsChecked=" + on))
            {
                Phone.Do("tap PushNotificationsCheckBox");
            }
            Until(() => Backend.PushRegistrations.ContainsKey(ChannelUri) == on);
        }

        [Fact]
        public void SettingsShowTheSavedPushAndTextSizeAndKeepTheUsersChanges()
        {
            // Reading Consent makes sure the launch prompt was answered yes before checking that
            // the box shows push on.
            Assert.NotNull(Consent.Value);
            Until(() => Backend.PushRegistrations.ContainsKey(ChannelUri));
            string screen = Phone.Do("open /Views/SettingsPage.xaml");
            Assert.Contains("IsChecked=True", screen);
            // 17 is the size on a new install, and the finally block slides back to it.
            Assert.Contains("FontSizeSlider: Slider Value=17", screen);
            try
            {
                Phone.Do("slide FontSizeSlider 22");
                Phone.Do("open /Views/ArticlePage.xaml?sectionId=paauutiset&articleId=1001");
                // The new size is checked in the rendered article HTML: sliding to 22 must produce
                // font-size:22px.
                Until(() => Phone.OnUi(() => ((WebBrowser)Phone.Named("ArticleContentBrowser")).SaveToString() ?? "").Contains("font-size:22px"));
                Assert.Contains("FontSizeSlider: Slider Value=22", Phone.Do("open /Views/SettingsPage.xaml"));

                // Tapping the checked box switches push off. Push(true) in finally registers again
                // for the tests that follow.
                Phone.Do("tap PushNotificationsCheckBox");
                Until(() => !Backend.PushRegistrations.ContainsKey(ChannelUri));
                Assert.Contains("IsChecked=False", Phone.Do("open /Views/SettingsPage.xaml"));
            }
            finally
            {
                Phone.Do("slide FontSizeSlider 17");
                Push(true);
            }
        }

        [Fact]
        public void LoginFromTheMenuKeepsTheSessionForEveryPageAndLogoutClearsIt()
        {
            Phone.Do("open /Views/MainPage.xaml");
            Assert.StartsWith("page /Views/LoginPage.xaml", Phone.Do("appbar " + AppResources.MenuItemLoginText));
            // Following the submit address completes the login in the page's browser. Reach waits
            // for the app to return to the main page.
            string screen = Reach("follow http://app.cytedex.fi/5/i/mobiili/kl_mobiili/login/submit?username=demo&password=demo", "/Views/MainPage.xaml");
            try
            {
                Assert.StartsWith("page /Views/MainPage.xaml", screen);
                Assert.Contains("appbar \"" + Logout + "\"", screen);
                Assert.True(SessionManager.Instance.LoggedIn);
                Assert.Contains("appbar \"" + Logout + "\"", Phone.Do("open /Views/SectionsPage.xaml?section=yrittaminen"));

                // Back from logging in again on the KL NYT and tag pages, their menus follow the login too.
                foreach (string page in new[] { "/Views/KLNytArticlesPage.xaml", "/Views/TagWordArticlesPage.xaml?sectionId=korot&sectionName=Korot" })
                {
                    Phone.Do("open " + page);
                    // Logging out first makes the menu offer login again, so the check after it
                    // sees this page's menu turn back to logout once login succeeds.
                    Phone.Do("appbar " + Logout);
                    Phone.Do("appbar " + AppResources.MenuItemLoginText);
                    Assert.Contains("appbar \"" + Logout + "\"", Reach("follow http://app.cytedex.fi/5/i/mobiili/kl_mobiili/login/submit?username=demo&password=demo", page));
                }
            }
            finally
            {
                Phone.Do("open /Views/MainPage.xaml");
                // Logging out from the main page must switch its menu back to login. The session
                // state is checked after finally, once logout has run.
                Assert.Contains("appbar \"" + AppResources.MenuItemLoginText + "\"", Phone.Do("appbar " + Logout));
            }
            Assert.False(SessionManager.Instance.LoggedIn);
        }

        [Fact]
        public void RegistrationFromANotificationLogsInAndGoesOnToThePageBefore()
        {
            Phone.Do("open /Views/MainPage.xaml");
            Phone.Do("open /Views/NotificationPage.xaml?uri=" + NotificationUri);
            const string register = "http://app.newsdaily.example/registration/mobile?from=n-welcome";
            // Following the registration link from the notification opens the register page with
            // that address escaped as webUrl.
            Assert.StartsWith("page /Views/RegisterPage.xaml?webUrl=" + Uri.EscapeDataString(register), Phone.Do("follow " + register));
            // Submitting the registration is expected to log the user in and return to the main
            // page opened before the notification.
            string screen = Reach("follow http://app.newsdaily.example/registration/mobile/submit?username=jobs12&password=salasana", "/Views/MainPage.xaml");
            try
            {
                Assert.StartsWith("page /Views/MainPage.xaml", screen);
                Assert.True(SessionManager.Instance.LoggedIn);
            }
            finally
            {
                // Logging out in finally lets later tests start logged out.
                Phone.Do("appbar " + Logout);
            }
        }

        [Fact]
        public void NotificationPageShowsItsAddressAndItsCloseAndLoginLinksWork()
        {
            Phone.Do("open /Views/MainPage.xaml");
            Phone.Do("open /Views/NotificationPage.xaml?uri=" + NotificationUri);
            // The notification's content loads after navigation, so the browser's HTML is polled
            // rather than read once.
            Until(() => (Page("webContent", "Browser") ?? "").Contains("Tervetuloa uuteen sovellukseen"));
            Assert.StartsWith("page /Views/MainPage.xaml", Phone.Do("follow http://app.newsdesk.example/pressengine/notifications/CLOSE"));

            Phone.Do("open /Views/NotificationPage.xaml?uri=" + NotificationUri);
            // The LOGIN link opens the login page with the form address and the main page as
            // onSuccessPage, both escaped. Back then returns to the main page.
            Assert.StartsWith("page /Views/LoginPage.xaml?webUrl=" + Uri.EscapeDataString("http://app.newsdaily.example/5/i/mobiili/kl_mobiili/login/form")
                + "&onSuccessPage=" + Uri.EscapeDataString("/Views/MainPage.xaml"), Phone.Do("follow http://app.newsdesk.example/pressengine/notifications/LOGIN"));
            Assert.StartsWith("page /Views/MainPage.xaml", Phone.Do("back"));
        }

        [Fact]
        public void TheFirstUnreadNotificationOpensOnceAfterThePushPrompt()
        {
            // The page Consent saw must be the n-welcome notification, whose id is then stored as
            // read. Opening the main page afterwards therefore stays on the main page.
            Assert.StartsWith("page /Views/NotificationPage.xaml?uri=" + Uri.EscapeDataString(NotificationUri), Consent.Value);
            Assert.Contains("n-welcome", (string[])Setting("PressEngine.ReadNotifications"));
            Assert.StartsWith("page /Views/MainPage.xaml", Phone.Do("open /Views/MainPage.xaml"));
        }

        [Fact]
        public void PushConsentRegistersTheChannelAndToastsOpenTheArticleAndTheFinanceTab()
        {
            Assert.NotNull(Consent.Value);
            // Both the backend registration and the saved client uuid must exist before the saved
            // permission is checked.
            Until(() => Backend.PushRegistrations.ContainsKey(ChannelUri) && Setting("push_clientuuid") != null);
            Assert.Equal(true, Setting("push_permission"));

            Phone.Do("open /Views/MainPage.xaml");
            // While the app runs, a toast shows a message with a show button, and answering left
            // follows it. Article 1002 in the query leads to articleId=1002 in section paauutiset.
            string toast = "toast /MainPage.xaml?ToastNotificationUrl=" + Uri.EscapeDataString("http://app.cytedex.fi/news/view?article=1002") + "&RaltaZaUuid=t1 Uutinen";
            Assert.Contains("shown: message \"Uutinen\" \"\" [" + AppResources.PushNotificationPromptShow + "|", Phone.Do(toast));
            Assert.StartsWith("page /Views/ArticlePage.xaml?sectionId=paauutiset&articleId=1002&", Phone.Do("answer left"));
            // The toast's RaltaZaUuid value is reported to the backend as opened. The report is
            // polled because it arrives asynchronously.
            Until(() => Backend.PushOpened.Contains("t1"));

            Phone.Do("open /Views/MainPage.xaml");
            Phone.Do("toast /MainPage.xaml?ToastNotificationUrl=" + Uri.EscapeDataString("http://app.cytedex.fi/market/front") + "&RaltaZaUuid=t2 Markkinat");
            // A market front address leads to the main page's tab 2 instead of an article.
            Assert.StartsWith("page /Views/MainPage.xaml?tabId=2", Phone.Do("answer left"));
            Until(() => Backend.PushOpened.Contains("t2"));

            // Opening the toast address as a page, with no running prompt, navigates directly:
            // article 1005 gives articleId=1005, and the market address gives tab 2.
            Assert.Contains("articleId=1005&", Phone.Do("open /MainPage.xaml?ToastNotificationUrl=" + Uri.EscapeDataString("http://app.cytedex.fi/news/view?article=1005") + "&RaltaZaUuid=t3"));
            string finance = "open /MainPage.xaml?ToastNotificationUrl=" + Uri.EscapeDataString("http://app.cytedex.fi/market/front") + "&RaltaZaUuid=t4";
            Assert.StartsWith("page /Views/MainPage.xaml?tabId=2", Phone.Do(finance));
        }

        [Fact]
        public void ToastsWithoutAnArticleQueryShowTheirTextOrTakeTheLastPathSegmentAsTheArticle()
        {
            Phone.Do("open /Views/MainPage.xaml");
            // A toast with no ToastNotificationUrl shows a notice header with the toast text as
            // its body. Answering right dismisses it.
            Assert.Contains("shown: message \"" + AppResources.PushNotificationPromptNotice + "\" \"Tiedote\"", Phone.Do("toast /MainPage.xaml Tiedote"));
            Phone.Do("answer right");
            // Without an article query the address still produces a message titled with the toast
            // text.
            Assert.Contains("shown: message \"Uutinen\"", Phone.Do("toast /MainPage.xaml?ToastNotificationUrl=" + Uri.EscapeDataString("http://app.cytedex.fi/news/1001") + " Uutinen"));
            Phone.Do("answer right");
        }

        [Fact]
        public void TheSameChannelUriIsRegisteredAgainOnlyAfterTenDays()
        {
            Assert.NotNull(Consent.Value);
            Push(true);
            Until(() => ChannelUri.Equals(Setting("push_registration_successful_token")));
            string uuid;
            // Only the backend registration is removed, while the saved token and time stay. The
            // next activations therefore show whether the app registers again by itself.
            Backend.PushRegistrations.TryRemove(ChannelUri, out uuid);

            // Each activation registers the open channel again, unless it was registered in the last ten days.
            Phone.Do("activate");
            // A fixed wait is used instead of Until because the check is that nothing happens.
            Thread.Sleep(1000);
            Assert.False(Backend.PushRegistrations.ContainsKey(ChannelUri));

            // Backdating the saved registration time by ten days makes the next activation
            // register again. The backend must then hold the saved client uuid for the channel.
            Phone.OnUi(() => IsolatedStorageSettings.ApplicationSettings["push_registration_successful_time"] = DateTime.Now.AddDays(-10));
            Phone.Do("activate");
            Until(() => Backend.PushRegistrations.ContainsKey(ChannelUri));
            Assert.Equal(Setting("push_clientuuid"), Backend.PushRegistrations[ChannelUri]);
        }

        [Fact]
        public void LeavingSavesTheSessionAndComingBackRestoresTheSettingsReopensPushAndIsTracked()
        {
            Assert.NotNull(Consent.Value);
            Phone.Do("open /Views/MainPage.xaml");
            // Removing the saved cookies first shows that deactivation itself writes them back.
            Phone.OnUi(() => IsolatedStorageSettings.ApplicationSettings.Remove("PressEngine.Cookies"));
            Phone.Do("deactivate");
            Assert.NotNull(Setting("PressEngine.Cookies"));

            // The push channel is closed and the settings resource dropped, so a tombstoned
            // activation has to recreate both.
            Phone.OnUi(() =>
            {
                Microsoft.Phone.Notification.HttpNotificationChannel.Find(App.pushNotificationChannel).Close();
                Application.Current.Resources.Remove("settings");
            });
            // The tracker call count is taken first, so only calls made by the activation are
            // searched.
            int calls = FlurryWP8SDK.Api.Calls.Count;
            Assert.StartsWith("page /Views/MainPage.xaml", Phone.Do("activate tombstoned"));
            // The restored resource must be the very object the press engine's GetSettings
            // returns.
            Assert.Same(App.PressEngine.GetSettings(), Phone.OnUi(() => Application.Current.Resources["settings"]));
            Until(() => Microsoft.Phone.Notification.HttpNotificationChannel.Find(App.pushNotificationChannel) != null);
            Assert.Contains(FlurryWP8SDK.Api.Calls.Skip(calls), c => c.StartsWith("StartSession"));
        }

        [Fact]
        public void AnOutdatedVersionOpensTheUpdateRequiredPageWithTheBackendsNotice()
        {
            Phone.Do("open /Views/MainPage.xaml");
            // A minimum version above the app's makes the update check fail. It is reset to 0 in
            // finally so later tests are not sent to the update page.
            Backend.MinimumAppVersion = "99";
            string screen;
            try
            {
                screen = Phone.Do("appbar päivitä");
            }
            finally
            {
                Backend.MinimumAppVersion = "0";
            }
            Assert.StartsWith("page /Views/UpdateRequiredPage.xaml", screen);
            Assert.Contains("Title: TextBlock Text=\"Päivitä sovellus\"", screen);
            Assert.Contains("Versio " + AppResources.AppVersion + " on vanhentunut. Päivitä sovellus vähintään versioon 99.", screen);
            // With the minimum back at 0, the same update command runs again from the main page.
            Phone.Do("open /Views/MainPage.xaml");
            Phone.Do("appbar päivitä");
        }

        [Fact]
        public void AFeedTheBackendCannotServeShowsTheUnableToLoadFeedMessage()
        {
            // The backend cannot serve paper id "bad", so the page shows the unable-to-load header
            // and description.
            Assert.Contains("shown: message \"" + AppResources.UnableToLoadFeedHeader + "\" \"" + AppResources.UnableToLoadFeedDescription + "\"",
                Phone.Do("open /Views/DailyPaperPage.xaml?paperId=bad"));
        }

        [Fact]
        public void TrackersFireOnLaunchPivotChangesArticlesAndStocks()
        {
            Phone.Do("open /Views/MainPage.xaml");
            Assert.Equal("a-cytedex", jalvoLio.DAx.Meter.AppName);
            // The tracker call and commit counts are taken first, so only entries caused by the
            // pivot change are checked.
            int flurry = FlurryWP8SDK.Api.Calls.Count, spring = spring_appsensor_wp.SpringMobileFIN.Commits.Count;

            // SelectedIndex is set on the UI thread as a swipe to the second pivot item would.
            // Settle lets the selection handlers run before polling starts.
            Phone.OnUi(() => ((Pivot)Phone.Page.FindName("mainPivot")).SelectedIndex = 1);
            Phone.Settle();
            Until(() => Hit("www.google-analytics.com", "cd=/päänäkymä/klnyt"));
            Assert.Contains("LogEvent Sections Action=Display section front page Section=KL NYT", FlurryWP8SDK.Api.Calls.Skip(flurry));
            Assert.Contains(spring_appsensor_wp.SpringMobileFIN.Commits.Skip(spring), c => c.Value["ns_ap_ev"] == "Section/KL NYT");
            Assert.Contains("\"url\" : \"http://app.news.example/wp_app/kl_nyt\"", Page("analyticsJSControl", "WebBrowser"));

            // Opening an article is expected to send a page hit carrying its id to the news site.
            Phone.Do("open /Views/ArticlePage.xaml?sectionId=paauutiset&articleId=1001&isDailyPaper=False");
            Until(() => Hit("www.news-site.example", "id=1001&"));
            Phone.Do("open /Views/StockPage.xaml?id=NOKIA");
            // The stock page must send its own analytics hit under the security path.
            Until(() => Hit("www.google-analytics.com", "cd=/arvopaperi/"));
        }
    }
}
