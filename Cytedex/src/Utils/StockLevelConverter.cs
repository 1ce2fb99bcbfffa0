/*
 * Value converters for the stock page. StockLevelConverter labels a level number as real-time or
 * delayed by comparing it with SessionManager.RealTimeStockLevels. StockTimeConverter uses it with
 * level 1 to decide whether a timestamp needs a delay notice. It also strips " klo " and adds an
 * update prefix unless the binding parameter asks to leave it out.
 */
using PressEngine;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Cytedex.Utils
{
    // Converter to display stock level in human readable form
    public class StockLevelConverter : IValueConverter
    { 
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int; the unboxing cast throws for anything else. A level
            // at or below RealTimeStockLevels counts as real-time, so with RealTimeStockLevels 1,
            // level 1 is real-time and level 2 is delayed.
            int val = (int)value;
            SessionManager sessionMngr = SessionManager.Instance;

            if (val <= sessionMngr.RealTimeStockLevels)
            {
                return AppResources.StockLevelRealtime;
            }
            else
            {
                return AppResources.StockLevelDelayed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    // Converter to parse time to display properly in stock page.
    public class StockTimeConverter : IValueConverter
    {
        /// <summary>
        /// The parameter is matched without regard to case: "D" adds the delay notice, "R" removes
        /// the prefix, "DR" does both, and anything else, or null, only adds the prefix.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            string timeString = (string)value;
            string paramString = parameter as string;

            // Add "delay notice" if necessary
            if (timeString != null && paramString != null)
            {
                switch (paramString.ToUpper())
                {
                    case "D":
                    case "DR":
                        var guiLevel = new StockLevelConverter();
                        // Level 1 stands for the order-book level shown here. The notice is
                        // appended only when that level is not real-time for the current session.
                        var levelStr = (string) guiLevel.Convert(1, targetType, null, culture);
                        
                        if (!levelStr.Equals(AppResources.StockLevelRealtime))
                        {
                            timeString = timeString + " / " + AppResources.FinanceOrderBookDelayTitle + " " + levelStr; 
                        }

                        break;
                }
            }

            if (timeString != null)
            {
                // For example, "12.3. klo 14:05" with "D" and a delayed level becomes "12.3. 14:05
                // / " followed by the delay title and the delayed label, and then the update
                // prefix.
                timeString = timeString.Replace(" klo ", " ");
            }

            // With a null time and no "R" or "DR", the result is the prefix followed by a space,
            // because null concatenates as an empty string.
            if (paramString == null || (!paramString.ToUpper().Equals("R") && !paramString.ToUpper().Equals("DR")))
            {
                timeString = AppResources.UpdatedTimePrefix + " " + timeString; // Time stamp
            }

            return timeString;        
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
