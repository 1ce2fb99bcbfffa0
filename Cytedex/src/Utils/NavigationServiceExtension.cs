/*
 * Extension methods on NavigationService that build relative page URIs with query strings and
 * navigate to them, returning the result of Navigate. Only the notification URI and the extra
 * section name are encoded. Other ids are inserted as given, so callers must pass values without
 * characters such as &, = or #.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Cytedex.Utils
{
    public static class NavigationServiceExtension
    {
        public static bool NavigateToNotificationPage(this NavigationService service, string notificationUri)
        {
            // The whole notification URI is escaped, so its own ? and = stay inside the uri
            // parameter; for example, "a?b=1" becomes "a%3Fb%3D1".
            Uri uri = new Uri(string.Format("/Views/NotificationPage.xaml?uri={0}", Uri.EscapeDataString(notificationUri)), UriKind.Relative);
            return service.Navigate(uri);
        }
        public static bool NavigateToArticlePage(this NavigationService service, string sectionId, string articleId, bool isDailyPaper = false, bool disableTagWordClick = false)
        {
            // string.Format writes bools as "True" or "False", so the default flags give
            // "isDailyPaper=False&disableTagWordClick=False".
            Uri uri = new Uri(string.Format("/Views/ArticlePage.xaml?sectionId={0}&articleId={1}&isDailyPaper={2}&disableTagWordClick={3}", sectionId, articleId, isDailyPaper, disableTagWordClick), UriKind.Relative);
            return service.Navigate(uri);
            
        }

        /// <summary>
        /// Query key names used when building the extra section page URI.
        /// </summary>
        public static class SectionParameters
        {
            public static string ID = "sectionId";
            public static string NAME = "sectionName";
        }

        public static bool NavigateToSectionPage(this NavigationService service, string sectionId)
        {
            // This page uses the literal key "section", not SectionParameters.ID.
            Uri uri = new Uri(string.Format("/Views/SectionsPage.xaml?{0}={1}",
                "section", sectionId), UriKind.Relative);
            return service.Navigate(uri);
        }
        public static bool NavigateToAllLatestArticlesPage(this NavigationService service) {
            Uri uri = new Uri(string.Format("/Views/KLNytArticlesPage.xaml"), UriKind.Relative);
            return service.Navigate(uri);
        }

        public static bool NavigateToExtraSectionPage(this NavigationService service,
            string extraSectionId, string extraSectionName)
        {
            // UrlEncode turns spaces into +, so "Top news" is sent as "Top+news".
            string encodedName = HttpUtility.UrlEncode(extraSectionName);

            Uri uri = new Uri(
                string.Format("/Views/TagWordArticlesPage.xaml?{0}={1}&{2}={3}",
                SectionParameters.ID, extraSectionId,
                SectionParameters.NAME, encodedName),
                UriKind.Relative);

            return service.Navigate(uri);
        }

        public static bool NavigateToDailyPaperPage(this NavigationService service, string paperId)
        {
            Uri uri = new Uri(string.Format("/Views/DailyPaperPage.xaml?paperId={0}", paperId), UriKind.Relative);
            return service.Navigate(uri);
        }
    }
}
