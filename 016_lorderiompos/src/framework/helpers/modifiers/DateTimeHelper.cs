using System;
using lorderio.mpos.framework.helpers.modifiers;
using System.Globalization;
using lorderio.mpos.framework.modifiers.helpers;

namespace lorderio.mpos.framework.helpers.modifiers
{
    internal static class DateTimeHelper
    {
        /// <summary>
        /// Invariant culture keeps the digits and separators fixed whatever the machine locale.
        /// </summary>
        public static string UNIVERSAL_JSON_DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffZ";
        public static string JSON_DATETIME_WITH_UTC_OFFSET_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffzzz";

        /// <summary>
        /// Convert DateTime to Json String with Universal Date Time
        /// </summary>
        public static string getUniversalJsonDateTime(DateTime date)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            // Converts to UTC first, so the literal Z suffix is correct.
            return date.ToUniversalTime().ToString(UNIVERSAL_JSON_DATETIME_FORMAT, culture);
        }

        /// <summary>
        /// Convert DateTime to Json String with UTC Offset
        /// </summary>
        public static string getJsonDateTimeWithUTCOffset(DateTime date)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            // zzz writes the local offset, for example +02:00. The value is not converted.
            return date.ToString(JSON_DATETIME_WITH_UTC_OFFSET_FORMAT, culture);
        }
    }
}
