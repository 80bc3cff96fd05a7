using System;
using System.Globalization;

namespace FatturaElettronicaCommon
{
    /// <summary>
    /// Dates are stored in the databases as "yyyy-MM-dd HH:mm:ss" text.
    /// </summary>
    public static class Util
    {
        private const string FormatoData = "yyyy-MM-dd HH:mm:ss";

        public static string systemDateToString(DateTime date)
        {
            return date.ToString(FormatoData, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null or empty text reads as DateTime.MinValue.
        /// </summary>
        public static DateTime stringToSystemDate(string date)
        {
            if (string.IsNullOrEmpty(date)) return DateTime.MinValue;
            return DateTime.ParseExact(date, FormatoData, CultureInfo.InvariantCulture);
        }
    }
}
