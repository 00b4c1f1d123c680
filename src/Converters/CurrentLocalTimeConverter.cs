/*
 * Formats a date string from feed or service data as a local short date. It returns empty text
 * when the value is null or unparsable, or when it is the default date. Text that
 * DateTime.TryParse accepts is handled first, and the RFC 1123 "r" pattern is tried next.
 * Exceptions are swallowed and also give empty text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Evvinor.Plugin.Podcaster.Converters
{
    class CurrentLocalTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            string ret = string.Empty;
            DateTime date;
            TimeSpan timeSpan;
            try
            {
                if (DateTime.TryParse(value as string, out date)) // from json xml
                {
                    // Year 1, January 1 is the default DateTime value and is shown as no date.
                    if (date.Year == 1 && date.Month == 1 && date.Day == 1)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        // A value without a zone is taken as UTC and the offset added; for UTC+9 a
                        // time of 20:00 moves to the next day. One with a zone is already local.
                        timeSpan = System.TimeZone.CurrentTimeZone.GetUtcOffset(date);
                        DateTime pcLocalTime = (date.Kind == DateTimeKind.Local) ? date : date + timeSpan;
                        return pcLocalTime.ToShortDateString();
                    }

                }
                else if (DateTime.TryParseExact(value as string, "r", CultureInfo.CurrentUICulture, DateTimeStyles.None, out date))
                { //Thu, 17 Apr 2014 16:29:00 +0000
                    if (date.Year == 1 && date.Month == 1 && date.Day == 1)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        // The offset is taken for the parsed date itself, so daylight saving in
                        // force on that day is applied.
                        timeSpan = System.TimeZone.CurrentTimeZone.GetUtcOffset(date);
                        // This branch adds the offset without checking Kind, so the parsed time is
                        // treated as UTC, as the pattern's GMT suffix states, and shifted to local
                        // time.
                        DateTime pcLocalTime = date + timeSpan;
                        return pcLocalTime.ToShortDateString();
                    }
                }
                else
                {
                    return string.Empty;
                }

            }
            catch
            {
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
