/*
 * Formats an article publication time string for display. It always removes the year and turns "
 * klo " into two spaces. With the parameter "R", a time in "dd.MM.yyyy HH:mm" form becomes a
 * relative text: minutes ago, hours ago, yesterday, or a short date. An edit mark turns this into
 * an "updated" wording.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Cytedex.Utils
{
    public class TimeStampConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string publicationTime = (string)value;
            string timeStampFormat = parameter as string; 
            // Null or empty input is returned unchanged; input that is not a string throws on the
            // cast.
            if (publicationTime == null || publicationTime.Length == 0)
            {
                return publicationTime;
            }

            // A dot followed by four digits becomes a single dot, so "05.03.2014 klo 10:20" ends
            // up as "05.03.  10:20" at the final return.
            Regex yearPart = new Regex(@"\.\d{4}");
            publicationTime = yearPart.Replace(publicationTime, ".");

            if (publicationTime != null && timeStampFormat != null)
            {
                switch (timeStampFormat.ToUpper())
                {
                    case "R":
                        // "relative time"
                        string prefix = "";
                        // Parses the original value, which still has its year. The doubled space
                        // left by replacing " klo " is accepted because of AllowWhiteSpaces.
                        string realPublicationTime = ((string)value).Replace(" klo ", "  ");
                        // Text from "(P" onward is cut off as an edit mark. A mark at position 0
                        // is not treated as one.
                        int editMarkStart = realPublicationTime.IndexOf("(P");
                        bool editedArticle = editMarkStart > 0;
                        if (editedArticle)
                        {
                            realPublicationTime = realPublicationTime.Substring(0, editMarkStart);
                            prefix = AppResources.UpdatedTimePrefix + " ";
                        }
                        DateTime ts;
                        bool parsed = DateTime.TryParseExact(
                            realPublicationTime,
                            "dd.MM.yyyy HH:mm",
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.AllowWhiteSpaces,
                            out ts
                        );

                        if (parsed)
                        {
                            // The parsed time has no zone, so it is compared with the device's
                            // local clock.
                            var span = DateTime.Now.Subtract(ts);
                            // The calendar-day check comes first, so an article from 23:50
                            // yesterday reads as "yesterday" even if it is only minutes old.
                            bool messageIsFromYesterday = DateTime.Today - ts.Date == TimeSpan.FromDays(1);
                            if (messageIsFromYesterday)
                            {
                                if (editedArticle)
                                {
                                    return String.Format(AppResources.TimestampUpdatedYesterday, ts.ToString("HH:mm"));
                                }
                                else
                                {
                                    return String.Format(AppResources.TimestampYesterday, ts.ToString("HH:mm"));
                                }
                            }
                            // Example: a span of 0 days, 0 hours and 42 minutes gives the minutes
                            // text with 42.
                            if (span.Days == 0 && span.Hours == 0)
                            {
                                return prefix + String.Format(AppResources.TimestampMinsAgo, span.Minutes);
                            }
                            else if (span.Days == 0 && span.Hours > 0)
                            {
                                return prefix + String.Format(AppResources.TimestampHoursAgo, span.Hours);
                            }
                            else
                            {
                                // Spans of one day or more fall back to day, month and time
                                // without the year.
                                return prefix + ts.ToString("dd.MM HH:mm");
                            }
                        }
                        // If parsing fails, the code falls through to the year-stripped text.
                        break;
                }
            }
            return publicationTime.Replace(" klo ", "  ");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
