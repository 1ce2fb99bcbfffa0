/*
 * Maps the sign of a number string to an index for IndexConverter. Positive, zero and unsigned
 * values give 0, and negative values give 1. Non-strings and any other sign result give null.
 */
using PressEngine.ExtensionMethods;

namespace Cytedex.Utils
{
	public class PosNegConverter : IndexConverter
	{
		protected override int? valueToIndex(object value)
		{
            string valueAsString = (value as string);

            if (valueAsString == null)
                return null;

            switch (valueAsString.ValidateSignedNumber()) {
                case NumberSign.PositiveZero:
                case NumberSign.NonSigned:
                    return 0;

                case NumberSign.Negative:
                    return 1;
            }
            return null;
		}
	
	}
}
