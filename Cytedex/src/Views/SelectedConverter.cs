/*
 * Binding converter from bool to Visibility: true gives Visible, while false, null or any non-bool
 * value gives Collapsed. It works one way only, as ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace Cytedex.Views
{
    public class SelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Null fails this test too, so a null source value hides the target.
            if (!(value is bool))
            {
                return System.Windows.Visibility.Collapsed;
            }
            bool val = (bool)value;
            if (val)
            {
                return System.Windows.Visibility.Visible;
            }
            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
