// Replacement for BestHTTP's string extensions: ToDateTime parses a date string (the server's ISO dates, or a
// DateTime's own ToString) as UTC; an unreadable string gives default(DateTime).
using System;
using System.Globalization;

namespace BestHTTP.Extensions
{
    public static class Extensions
    {
        public static DateTime ToDateTime(this string str)
        {
            DateTime.TryParse(str, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime result);
            return result;
        }
    }
}
