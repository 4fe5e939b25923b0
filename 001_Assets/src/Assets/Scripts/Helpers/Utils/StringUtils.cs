/*
 * Formats numbers with dots between groups of thousands and no decimals.
 */
using System.Globalization;

namespace Assets.Scripts.Helpers.Utils
{
    public static class StringUtils
    {
        private static readonly NumberFormatInfo DottedFormat = new NumberFormatInfo { NumberGroupSeparator = "." };

        // 1234567 -> "1.234.567"
        public static string ConvertToDottedNumber(this int number)
        {
            return number.ToString("#,0", DottedFormat);
        }

        public static string ConvertToDottedNumber(this float number)
        {
            // The format rounds floats to whole numbers, so 1234.6f gives "1.235".
            return number.ToString("#,0", DottedFormat);
        }
    }
}
