using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Modules.Helpers
{
    [ComVisible(true)]
    public static class DateTimeHelper
    {
        private const string StringDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// This code retrieves the system's local time zone ID.
        /// </summary>
        private static string GetSystemTimezoneId()
        {
            return TimeZoneInfo.Local.Id;
        }

        /// <summary>
        /// Returns the default culture info used for formatting date and time values.
        /// </summary>
        private static CultureInfo GetDefaultCultureInfo()
        {
            // A fixed en-US culture keeps UtcNow text the same on every machine locale.
            return new CultureInfo("en-US");
        }

        /// <summary>
        /// Gets the current date and time in UTC.
        /// </summary>
        public static string UtcNow()
        {
            return DateTime.UtcNow.ToString(StringDateTimeFormat, GetDefaultCultureInfo());
        }

        /// <summary>
        /// Formats a DateTime object from one timezone to another.
        /// </summary>
        /// <param name="dateTime">The DateTime object to be formatted.</param>
        /// <param name="fromTimezone">The timezone of the input DateTime object.</param>
        /// <param name="toTimezone">The timezone to which the DateTime object should be converted.</param>
        private static DateTime FormatDateWithTimezone(DateTime dateTime, string fromTimezone, string toTimezone)
        {
            return TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById(fromTimezone), TimeZoneInfo.FindSystemTimeZoneById(toTimezone));
        }

        /// <summary>
        /// Formats a DateTime object from a given string representation.
        /// </summary>
        /// <param name="dateTime">The string representation of the DateTime object.</param>
        public static string FormatDefaultDateTimeFromString(string dateTime, bool isUse24HourFormat = true, bool isUseHumanReadable = true)
        {
            try
            {
                // The parsed value is taken as UTC and converted to the local zone; any parse or
                // zone failure falls through to "N/A".
                return string.IsNullOrEmpty(dateTime) ? "N/A" : FormatDefaultDateTime(FormatDateWithTimezone(DateTime.Parse(dateTime), "UTC", GetSystemTimezoneId()), isUse24HourFormat, isUseHumanReadable);
            }
            catch (Exception)
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Formats the specified DateTime according to the default format: Date HH:mm:ss.
        /// If the DateTime is less than 1 day ago, it returns the elapsed time in hours, minutes or seconds.
        /// </summary>
        /// <param name="dateTime">The DateTime to be formatted.</param>
        private static string FormatDefaultDateTime(DateTime dateTime, bool isUse24HourFormat, bool isUseHumanReadable)
        {
            if (!isUseHumanReadable)
            {
                // The 12-hour form swaps HH for hh only and adds no AM/PM marker.
                return dateTime.ToString(isUse24HourFormat ? StringDateTimeFormat : StringDateTimeFormat.Replace("HH", "hh"));
            }

            // Compared with local now, so the input must already be in local time.
            var ts = DateTime.Now - dateTime;

            // Over one day ago shows the full date; a future time gives a negative span and drops
            // to the seconds text.
            if (ts.TotalDays > 1)
            {
                return dateTime.ToString(isUse24HourFormat ? StringDateTimeFormat : StringDateTimeFormat.Replace("HH", "hh"));
            }

            if (ts.TotalHours > 1)
            {
                // Whole hours only, e.g. 1.5 hours shows "1 hours ago".
                return $"{ts.Hours} hours ago";
            }

            return ts.TotalMinutes > 1 ? $"{ts.Minutes} minutes ago" : $"{ts.Seconds} seconds ago";
        }
    }
}
