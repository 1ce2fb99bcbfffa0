// Stand-in for the Windows Phone 8 SDK: small System.Windows value and event types (Point, GridLength,
// ExceptionRoutedEventArgs).
using System.Globalization;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }

        /// <summary>"Auto", "*", "2*" or pixels.</summary>
        internal static GridLength Parse(string text)
        {
            if (text == "Auto")
                return new GridLength(1, GridUnitType.Auto);
            if (text.EndsWith("*"))
                return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Carries no ErrorException here, unlike the platform class, which holds the exception that
    /// failed.
    /// </summary>
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }
}
