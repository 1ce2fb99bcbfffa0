using System.Globalization;

namespace PressEngine.ExtensionMethods
{
    public enum NumberSign
    {
        Positive,
        PositiveZero,
        NonSigned,
        Negative
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Tells how a number shown as text is signed, by its leading sign: "-1.25%" is Negative,
        /// "+1.25%" Positive, "+0.00%" PositiveZero, and "1.25" or anything that is not a signed
        /// number NonSigned.
        /// </summary>
        public static NumberSign ValidateSignedNumber(this string value)
        {
            string text = value.Trim();
            if (text.Length < 2 || (text[0] != '+' && text[0] != '-'))
            {
                return NumberSign.NonSigned;
            }
            double number;
            string digits = text.Substring(1).TrimEnd('%');
            if (!double.TryParse(digits, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
            {
                return NumberSign.NonSigned;
            }
            if (text[0] == '-')
            {
                return NumberSign.Negative;
            }
            return number == 0 ? NumberSign.PositiveZero : NumberSign.Positive;
        }
    }
}
