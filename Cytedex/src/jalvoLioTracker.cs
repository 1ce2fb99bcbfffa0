/*
 * Sends start and view notifications to the DAx meter from the jalvoLio library. Launch and
 * activation both send a start event, and each screen method sends a view event with a type label
 * and a single id: the section name, the article id or the stock id. Meter settings are applied
 * only on the start path, so view events use whatever settings the last start applied. All
 * exceptions from the meter are swallowed.
 */
using jalvoLio;
using static jalvoLio.Events.Applications;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Cytedex
{
    /// <summary>
    /// Sends jalvoLio start and view events. Each start event first applies the meter settings
    /// through Initialize.
    /// </summary>
    public class jalvoLioTracker
    {
        public static void ApplicationLaunchEvent()
        {
            SendStartEvent();
        }

        public static void ApplicationActivatedEvent()
        {
            SendStartEvent();
        }

        public static void ShowMainSectionEvent(string sectionName)
        {
            SendViewEvent("Section", sectionName);
        }

        public static void ShowSubSectionsEvent(string sectionName)
        {
            SendViewEvent("Section", sectionName);
        }

        public static void ShowDailyPaperSectionEvent(string sectionName)
        {
            SendViewEvent("DailyPaper", sectionName);
        }

        public static void ShowArticleEvent(string articleId, string articleTitle, string sectionName)
        {
            SendViewEvent("Article", articleId);
        }

        internal static void ShowStockEvent(string stockId, string stockName)
        {
            SendViewEvent("Stock", stockId);
        }

        /// <summary>
        /// Sets the customer value and app name on the shared DAx.Meter before each start
        /// notification. The view path does not call this method.
        /// </summary>
        private static void Initialize()
        {
            // Microsoft Digital Advertising Solutions
            // http://www.microsoft.com/da/Services/DAx.aspx

            // Generic Customer Values
            DAx.Meter.CustomerC2 = "YOUR_JALVOLIO_CUSTOMER_C2";
            DAx.Meter.AppName = "a-cytedex";
        }

        private static void SendStartEvent()
        {
            try
            {
                Initialize();
                // A start event carries an empty parameter dictionary. If Initialize throws, no
                // notification is sent.
                DAx.Meter.notify(EventType.Start, new Dictionary<string, string>());
            }
            catch (Exception)
            {
                // Catchup-all, don't crash the app due to failed events (tracking is not crucial).
            }
        }

        private static void SendViewEvent(string type, string id)
        {
            try
            {
                // Each view carries exactly two entries, "type" and "id"; a null id is passed
                // through as the value.
                DAx.Meter.notify(EventType.View, new Dictionary<string, string>() { { "type", type }, { "id", id } });
            }
            catch (Exception)
            {
            }
        }
    }
}
