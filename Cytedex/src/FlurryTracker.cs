/*
 * Sends app usage events to the Flurry SDK. Launch and activation both open a Flurry session with
 * the API key from AppResources and log a "Start Session" event. Each screen method builds a
 * string dictionary with an "Action" entry and a few details, and hands it with a category name to
 * LogEvent, which turns it into SDK Parameter objects. Every SDK call is wrapped so that an
 * exception thrown by the SDK is swallowed and never reaches the caller.
 */
using FlurryWP8SDK;
using FlurryWP8SDK.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Cytedex
{
    public class FlurryTracker
    {
        public static void ApplicationLaunchEvent()
        {
            StartSession();
        }

        public static void ApplicationActivatedEvent()
        {
            StartSession();
        }

        public static void ShowMainSectionEvent(string sectionName)
        {
            var parameters = new Dictionary<string, string>
            { 
                { "Action", "Display section front page" }, 
                { "Section", sectionName }
            };
            LogEvent("Sections", parameters);
        }

        public static void ShowSubSectionsEvent(string sectionName)
        {
            var parameters = new Dictionary<string, string>
            { 
                { "Action", "Display section front page" }, 
                { "Section", sectionName }
            };
            // Logs the same category and the same parameter set as ShowMainSectionEvent.
            LogEvent("Sections", parameters);
        }

        public static void ShowDailyPaperSectionEvent(string sectionName)
        {
            var parameters = new Dictionary<string, string>
            { 
                { "Action", "Display daily paper section" }, 
                { "Section", sectionName }
            };
            LogEvent("DailyPaper", parameters);
        }

        public static void ShowArticleEvent(string articleId, string articleTitle, string sectionName)
        {
            var parameters = new Dictionary<string, string>
            { 
                { "Action", "Display article page" }, 
                { "Title", articleTitle }, 
                { "ID", articleId}
            };
            LogEvent("Article", parameters);
        }

        internal static void ShowStockEvent(string stockId, string stockName)
        {
            var parameters = new Dictionary<string, string>
            { 
                { "Action", "Display stock page" }, 
                { "Title", stockName },
                { "ID", stockId }
            };
            LogEvent("Stock", parameters);
        }

        public static void ShowAdEvent(string path)
        {
            var parameters = new Dictionary<string, string>
            { 
                { "Action", "Ad clicked" }, 
                { "Ad URL", path }
            };
            LogEvent("Ads", parameters);
        }

        public static void ShowSettingsPageEvent()
        {
            var parameters = new Dictionary<string, string>
            { 
                { "Action", "Settings opened" }
            };
            LogEvent("Settings", parameters);
        }

        /// <summary>
        /// The session is opened first and the "Start Session" event is logged after it, so each
        /// launch or activation also shows up as an event. If Api.StartSession throws, the event is
        /// not logged.
        /// </summary>
        private static void StartSession()
        {         
            try
            {
                Api.StartSession(AppResources.FlurryApiKey);
                Api.LogEvent("Start Session");
            }
            catch (Exception)
            {
                // Catchup-all, don't crash the app due to failed events (tracking is not crucial).
            }
        }

        /// <summary>
        /// Copies each key and value into an SDK Parameter in the dictionary's enumeration order.
        /// An empty dictionary falls back to the overload without parameters. A null dictionary
        /// throws on Count, and that exception is swallowed by the catch like any SDK failure.
        /// </summary>
        private static void LogEvent(string category, Dictionary<string, string> parameters)
        {
            try
            {
                if (parameters.Count > 0)
                {
                    List<Parameter> eventParameters = new List<Parameter>();
                    foreach (string key in parameters.Keys)
                    {
                        eventParameters.Add(new Parameter(key, parameters[key]));
                    }
                    Api.LogEvent(category, eventParameters);
                }
                else
                {
                    Api.LogEvent(category);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
