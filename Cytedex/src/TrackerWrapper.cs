/*
 * Fans each app event out to the analytics trackers that handle it, so callers make one call per
 * event. Launch and activation go to FlurryTracker, SpringTracker and jalvoLioTracker.
 * Deactivation and close go to SpringTracker alone. Section, daily paper, article and stock views
 * also reach GATracker, and article views reach NuuhTracker as well. Ad and settings events go
 * only to FlurryTracker, and push opens go to PushNotificationTracker. The calls run in sequence
 * and nothing here catches exceptions, so any exception that escapes one tracker skips the
 * trackers after it. A new destination has to be added to each method separately.
 */
namespace Cytedex
{
    public class TrackerWrapper
    {
        public static void ApplicationLaunchEvent()
        {
            FlurryTracker.ApplicationLaunchEvent();
            SpringTracker.ApplicationLaunchEvent();
            jalvoLioTracker.ApplicationLaunchEvent();
        }

        public static void ApplicationActivatedEvent()
        {
            FlurryTracker.ApplicationActivatedEvent();
            SpringTracker.ApplicationActivatedEvent();
            jalvoLioTracker.ApplicationActivatedEvent();
        }

        public static void ApplicationDeactivatedEvent()
        {
            // Only SpringTracker has deactivation and close events, so these two methods each make
            // a single call.
            SpringTracker.ApplicationDeactivatedEvent();
        }

        public static void ApplicationCloseEvent()
        {
            SpringTracker.ApplicationCloseEvent();
        }

        public static void ShowMainSectionEvent(string sectionName)
        {
            FlurryTracker.ShowMainSectionEvent(sectionName);
            GATracker.ShowMainSectionEvent(sectionName);
            SpringTracker.ShowMainSectionEvent(sectionName);
            jalvoLioTracker.ShowMainSectionEvent(sectionName);
        }

        public static void ShowSubSectionsEvent(string sectionName)
        {
            FlurryTracker.ShowSubSectionsEvent(sectionName);
            GATracker.ShowSubSectionsEvent(sectionName);
            SpringTracker.ShowSubSectionsEvent(sectionName);
            jalvoLioTracker.ShowSubSectionsEvent(sectionName);
        }

        public static void ShowDailyPaperSectionEvent(string sectionName)
        {
            FlurryTracker.ShowDailyPaperSectionEvent(sectionName);
            GATracker.ShowDailyPaperSectionEvent(sectionName);
            SpringTracker.ShowDailyPaperSectionEvent(sectionName);
            jalvoLioTracker.ShowDailyPaperSectionEvent(sectionName);
        }

        /// <summary>
        /// articleUrl is used only by NuuhTracker, which receives it in the place where the other
        /// trackers receive the section name.
        /// </summary>
        public static void ShowArticleEvent(string articleId, string articleTitle, string sectionName, string articleUrl)
        {
            FlurryTracker.ShowArticleEvent(articleId, articleTitle, sectionName);
            GATracker.ShowArticleEvent(articleId, articleTitle, sectionName);
            SpringTracker.ShowArticleEvent(articleId, articleTitle, sectionName);
            jalvoLioTracker.ShowArticleEvent(articleId, articleTitle, sectionName);
            NuuhTracker.ShowArticleEvent(articleId, articleTitle, articleUrl);
        }

        /**
         * Public stock events to be invoked from outside the ui model.
         */

        public static void ShowStockEvent(string stockId, string stockName)
        {
            // The stock event goes to the same four trackers as the section events.
            FlurryTracker.ShowStockEvent(stockId, stockName);
            GATracker.ShowStockEvent(stockId, stockName);
            SpringTracker.ShowStockEvent(stockId, stockName);
            jalvoLioTracker.ShowStockEvent(stockId, stockName);
        }


        /**
         * Public ad events
         * @param path Ad path
         */
        public static void ShowAdEvent(string path)
        {
            // Ad and settings page events reach FlurryTracker only.
            FlurryTracker.ShowAdEvent(path);
        }

        public static void ShowSettingsPageEvent()
        {
            FlurryTracker.ShowSettingsPageEvent();
        }

        public static void ShowPushNotificationEvent(string uuid)
        {
            // Push opens take a separate path: the uuid is posted to the push API, not passed to
            // the analytics trackers.
            PushNotificationTracker.NotificationOpened(uuid);
        }


    }
}
