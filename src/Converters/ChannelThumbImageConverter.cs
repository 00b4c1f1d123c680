/*
 * Turns a thumbnail path or URI string into the string an image binding receives, or null when
 * there is nothing to show. A well-formed URI passes through unchanged. A malformed absolute file
 * URI is kept only if the file exists, and a malformed relative one is tried as a path on drive C.
 * Any exception, such as a non-string value or unparsable URI text, is swallowed and the value
 * reached so far is returned.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace Evvinor.Plugin.Podcaster.Converters
{
    class ChannelThumbImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string thumbanailValue = string.Empty;
            try
            {
                thumbanailValue = (string)value;

                if (string.IsNullOrEmpty(thumbanailValue))
                {
                    thumbanailValue = null;
                }
                else
                {
                    var thumbanilUri = new Uri(thumbanailValue, UriKind.RelativeOrAbsolute);
                    if (!thumbanilUri.IsWellFormedOriginalString())
                    {
                        if (thumbanilUri.IsAbsoluteUri)
                        {
                            if (thumbanilUri.IsFile)
                            {
                                if (System.IO.File.Exists(thumbanailValue))
                                {
                                    return thumbanailValue;
                                }
                                thumbanailValue = null;
                            }
                        }
                        else
                        {
                            // Only "C:" is prefixed, so the text must itself start with a
                            // separator to form a rooted path; otherwise Windows resolves it
                            // against drive C's current directory.
                            thumbanailValue = string.Format("C:{0}",thumbanailValue);
                            if (!System.IO.File.Exists(thumbanailValue))
                            {
                                thumbanailValue = null;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return thumbanailValue;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
