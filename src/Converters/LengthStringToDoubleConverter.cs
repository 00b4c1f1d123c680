/*
 * Formats byte counts as short size text and maps episode status text to a flag. ConvertToFileSize
 * divides by 1024 until the value drops below 1024 or the last unit is reached, then rounds it to
 * a whole number. Convert shows an empty string wherever that result is "0Byte".
 * DownStatusToBoolConverter yields true for the New, Downloading and DownloadFail states, and
 * false for other states or unparsable text, which is logged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Evvinor.Interface.Multimedia.Podcast;

namespace Evvinor.Plugin.Podcaster.Converters
{
    class LengthStringToDoubleConverter : IValueConverter
    {
        private static readonly string[] EXT = { "Byte", "KB", "MB", "GB", "T" };

        internal static string ConvertToFileSize(object value)
        {
            double doubleValue;
            string ret;
            if (value != null
                && (value is string || value is int || value is double || value is long || value is long))
            {
                // A non-numeric string maps to zero, shown as empty text.
                try
                {
                    doubleValue = System.Convert.ToDouble(value);
                }
                catch (FormatException)
                {
                    return "0" + EXT[0];
                }
                foreach (string ext in EXT)
                {
                    // Example: 1,572,864 becomes 1536 in KB, then 1.5 in MB, which rounds to
                    // "2MB". Beyond GB everything stays in the last unit, so 2^50 shows as
                    // "1024T". Math.Round rounds halves to even, so 2.5 gives 2.
                    if (doubleValue < 1024
                        || EXT[EXT.Length - 1].Equals(ext))
                    {
                        ret = Math.Round(doubleValue, 0) + ext;
                        return ret;
                    }
                    doubleValue = doubleValue / 1024;
                }
            }
            return "0" + EXT[0];
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string format = ConvertToFileSize(value);
            // Values under 0.5 bytes also round to "0Byte", so they show as empty too.
            if (format == ("0" + EXT[0]))
            {
                return string.Empty;
            }
            else
            {
                return format;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class DownStatusToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool bVal = false;
            try
            {
                // Enum.Parse is case-sensitive and throws for null or unknown names; that lands in
                // the catch and leaves false.
                PodcastPostItemStatus status = (PodcastPostItemStatus)Enum.Parse(typeof(PodcastPostItemStatus), value as string);
                if (status == PodcastPostItemStatus.New ||
                   status == PodcastPostItemStatus.Downloading ||
                    status == PodcastPostItemStatus.DownloadFail)
                {
                    bVal = true;
                   
                }
            }
            catch (Exception ex)
            {
                Evvinor.Common.Util.THNRLogger.Log(ex.Message);
            }
            return bVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
