using System;
using System.Collections.Generic;
using System.Globalization;

namespace PressEngine
{
    /// <summary>
    /// One issue of the daily paper. Id is its date as "yyyyMMdd" and Date the same date as the
    /// views show it, "dd.MM.yyyy".
    /// </summary>
    public class DailyPaper
    {
        private static readonly string[] Weekdays = { "sunnuntai", "maanantai", "tiistai", "keskiviikko", "torstai", "perjantai", "lauantai" };

        public string Id { get; private set; }
        public string Date { get; private set; }
        public string Weekday { get; private set; }

        public DailyPaper(DateTime date)
        {
            Id = date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            Date = date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            Weekday = Weekdays[(int)date.DayOfWeek];
        }

        internal static DailyPaper Today()
        {
            return new DailyPaper(DateTime.Today);
        }

        /// <summary>
        /// The paper of an id, or null when the id is not a date.
        /// </summary>
        internal static DailyPaper FromId(string id)
        {
            DateTime date;
            return DateTime.TryParseExact(id, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? new DailyPaper(date) : null;
        }

        /// <summary>
        /// The id of the paper of a date given as "dd.MM.yyyy"; null when the text is not such a
        /// date.
        /// </summary>
        public static string createId(string date)
        {
            DateTime parsed;
            return DateTime.TryParseExact(date, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed)
                ? new DailyPaper(parsed).Id : null;
        }
    }

    internal class PaperFeed
    {
        public string Id { get; set; }
        public List<SectionFeed> Sections { get; set; }
    }

    internal class FrontImageFeed
    {
        public string Id { get; set; }
        public string Image { get; set; }
    }
}
