/*
 * Sends app lifecycle and screen-view actions to an analytics sensor from the spring_appsensor_wp
 * library. Each public method turns its event into one action string and passes it to SendAction.
 * Lifecycle events use a library constant, and view events use a prefix plus a name or id.
 * SendAction commits the action through one shared static sensor instance and catches any
 * exception, so tracking never throws into the caller.
 */
using spring_appsensor_wp;
using System;
using System.Collections.Generic;

namespace Cytedex
{
    public class SpringTracker
    {

        /// <summary>
        /// Created once with two fixed strings and shared by every call.
        /// </summary>
        private static readonly SpringMobileFIN spring = new SpringMobileFIN("app", "cytedex/windows");

        public static void ApplicationLaunchEvent()
        {
            SendAction(SpringMobileFIN.APP_STARTED);
        }

        public static void ApplicationActivatedEvent()
        {
            SendAction(SpringMobileFIN.APP_FOREGROUND);
        }

        public static void ApplicationDeactivatedEvent()
        {
            SendAction(SpringMobileFIN.APP_BACKGROUND);
        }

        public static void ApplicationCloseEvent()
        {
            SendAction(SpringMobileFIN.APP_CLOSED);
        }

        public static void ShowMainSectionEvent(string sectionName)
        {
            SendAction("Section/" + sectionName);
        }

        /// <summary>
        /// Sub-sections use the same "Section/" prefix as main sections, so a main section and a
        /// sub-section with the same name give identical actions.
        /// </summary>
        public static void ShowSubSectionsEvent(string sectionName)
        {
            SendAction("Section/" + sectionName);
        }

        public static void ShowDailyPaperSectionEvent(string sectionName)
        {
            SendAction("DailyPaper/" + sectionName);
        }

        public static void ShowArticleEvent(string articleId, string articleTitle, string sectionName)
        {
            // Example: articleId "123" gives the action "Article/123".
            SendAction("Article/" + articleId);
        }

        internal static void ShowStockEvent(string stockId, string stockName)
        {
            SendAction("Stock/" + stockId);
        }


        /**
         * Helper methods for creating and sending the action objects to Spring
         * 
         * @param action The action to track
         */
        private static void SendAction(string action)
        {
            try
            {
                // Each commit carries a new dictionary holding one entry, the action under the
                // library's action key.
                Dictionary<string, string> variables = new Dictionary<string, string>();
                variables.Add(SpringMobileFIN.VAR_ACTION, action);
                spring.commit(variables);
            }
            catch (Exception)
            {
                // just to catch exceptions ...
            }
        }
    }
}
