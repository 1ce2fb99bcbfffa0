// Stand-in for the Windows Phone 8 SDK: System.Windows.Data. Bindings are inert: they are kept and never evaluated.
using System.Globalization;

namespace System.Windows.Data
{
    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
