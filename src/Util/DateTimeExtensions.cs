/*
 * Converts between DateTime values and millisecond counts since the Unix epoch, measuring
 * Local-kind values against a local epoch and all other kinds against the UTC epoch.
 */
using System;

namespace PosTranslatorCommon.Util
{
    public static class DateTimeExtensions
    {
        public static readonly DateTime UtcEpoch = new DateTime(1970, 1, 1, 0, 0, 0,DateTimeKind.Utc);
        public static readonly DateTime LocalEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

        public static long ToEpochMilliseconds(this DateTime dateTime)
        {
            // Unspecified kind falls through to the UTC branch, so its wall time is read as UTC.
            if (dateTime.Kind == DateTimeKind.Local)
            { 
                // DateTime subtraction ignores Kind and offset, so this counts wall-clock
                // milliseconds, not a true UTC instant; Convert.ToInt64 rounds half to even, so
                // 1.5 ms becomes 2.
                return Convert.ToInt64(dateTime.Subtract(DateTimeExtensions.LocalEpoch).TotalMilliseconds);
            }
           
            return Convert.ToInt64(dateTime.Subtract(DateTimeExtensions.UtcEpoch).TotalMilliseconds);
        }

        public static DateTime EpochMillisecondsToDateTimeUtc(long milliseconds)
        {
            var timeSpan = TimeSpan.FromMilliseconds(milliseconds);
            return DateTimeExtensions.UtcEpoch.Add(timeSpan);
        }

        public static DateTime EpochMillisecondsToDateTimeLocal(long milliseconds)
        {
            var timeSpan = TimeSpan.FromMilliseconds(milliseconds);
            // Adds the span to the local epoch's wall time with no time-zone conversion, returning
            // a Local-kind value.
            return DateTimeExtensions.LocalEpoch.Add(timeSpan);
        }      
    }
}
