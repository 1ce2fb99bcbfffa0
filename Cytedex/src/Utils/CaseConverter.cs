/*
 * Value converter for one-way bindings that upper- or lowercases a string, chosen by the binding
 * parameter. ConvertBack throws, so two-way bindings cannot use it.
 */
using System;
using System.Windows.Data;

namespace Cytedex.Utils
{
    public class CaseConverter : IValueConverter
    {
        /// <summary>
        /// The parameter is matched without regard to case: "u" or "U" uppercases and "l" or "L"
        /// lowercases, so "Uutiset" with "u" gives "UUTISET". Any other parameter returns the
        /// string unchanged, and a non-string value returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var stringValue = value as string;
            var parameterString = parameter as string;
            if (stringValue != null && parameterString != null)
            {
                switch (parameterString.ToUpper())
                {
                    case "U":
                        stringValue = stringValue.ToUpper();
                        break;
                    case "L":
                        stringValue = stringValue.ToLower();
                        break;
                }
            }
            return stringValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
