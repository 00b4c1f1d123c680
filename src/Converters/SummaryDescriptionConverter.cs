/*
 * Builds the text shown for an item from its summary and description strings.
 * SummaryDescriptionConverter strips carriage returns, tabs and line feeds from each and joins
 * them with nothing between. SumSummaryDescriptionConverter keeps both as they are, treats unset
 * bindings as empty, and puts a line break between them when both are present. Both swallow
 * exceptions and return whatever text was built before the failure.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace Evvinor.Plugin.Podcaster.Converters
{
    class SummaryDescriptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string returnString = string.Empty;
            try
            {
                // A non-string in either slot throws on the cast and yields empty text; null
                // strings are simply skipped.
                string summaryString = (string)values[0];
                string descriptionString = (string)values[1];
                if (!string.IsNullOrEmpty(summaryString))
                {
                   // Example: "A\r\nB" becomes "AB", so words split only by a line break run
                   // together.
                   summaryString= summaryString.Replace("\r", "");
                        summaryString= summaryString.Replace("\t", "");
                        summaryString= summaryString.Replace("\n", "");
                        returnString += summaryString;
                }
                if (!string.IsNullOrEmpty(descriptionString))
                {
                    descriptionString = descriptionString.Replace("\r", "");
                             descriptionString =  descriptionString.Replace("\t", "");
                           descriptionString =  descriptionString.Replace("\n", "");
                     returnString+= descriptionString;
                }
            }
            catch
            {
            }
            return returnString;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class SumSummaryDescriptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            StringBuilder retStr = new StringBuilder();
            try
            {
                // A null in either slot throws here before anything is appended, so the result is
                // empty.
                if (values[0].Equals(System.Windows.DependencyProperty.UnsetValue))
                {
                    values[0] = string.Empty;
                }
                if (values[1].Equals(System.Windows.DependencyProperty.UnsetValue))
                {
                    values[1] = string.Empty;
                }
                // Any other non-string value, such as a number, gives empty text rather than its
                // ToString.
                if (values[0] is string && values[1] is string)
                {
                    string summaryString = (string)values[0];
                    string descriptionString = (string)values[1];
                    if (!string.IsNullOrEmpty(summaryString))
                    {
                        retStr.Append(summaryString);
                    }
                    if (!string.IsNullOrEmpty(descriptionString))
                    {
                        // Example: "Intro" and "Details" give "Intro", a line break, then
                        // "Details"; an empty summary gives "Details" alone.
                        if (summaryString.Length > 0)
                        {
                            retStr.AppendLine();
                        }
                        retStr.Append(descriptionString);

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
            return retStr.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
