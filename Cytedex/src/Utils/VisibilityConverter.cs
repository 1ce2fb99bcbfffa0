/*
 * A binding converter that maps true to Visible and false to Collapsed; converting back gives true
 * only for Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Cytedex.Utils
{
    public class VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if value is null or not a bool, so the bound source must be
            // a non-null bool.
            bool isVisible = (bool)value;
            return (isVisible ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = (Visibility)value;
            return (visibility == Visibility.Visible);
        }

        #endregion
    }
}
