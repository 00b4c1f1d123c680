using System;
using System.Globalization;
using System.Windows.Data;
using Evvinor.Interface.Multimedia.Podcast;

namespace Evvinor.Plugin.Podcaster.Converters
{
    /// <summary>
    /// Maps a play state name to a checkbox: only NEW shows as checked, and every other state shows
    /// as unchecked.
    /// </summary>
    public class ChannelPlayStateFromBooleanConverter : IValueConverter
    {
        #region IValueConverter 멤버

        //
        // Summary:
        //     Converts the source data before passing it to the target.The data can be modified
        //     in some user-defined manner (for example, a numerical value converted to a string).
        //
        // Parameters:
        //   value:
        //     The source data being passed to the target. The type of this parameter is defined
        //     by the binding. Certain conversions are done for you by the binding engine if
        //     the run-time type of this value and the type of the property to which the value
        //     is bound are different. For example, if this method is used to set an integer
        //     property to a string, ToString() is called to set the integer value. The debugging
        //     level of the binding determines exceptions thrown by this method.
        //
        //   targetType:
        //     Specifies the type of the binding target property. The System.Windows.Data.Binding.Path
        //     is considered first to determine the type to convert to. If the conversion can
        //     be made, the type of the binding target is returned. Otherwise, the Binding.TargetNullValue
        //     is returned to the target of the binding. If the path is empty and thus points
        //     to the current source item, or is not set, the Binding.TargetNullValue is not
        //     considered, and the binding engine tries to match the type of the source item
        //     with the type supported by the binding target.
        //
        //   parameter:
        //     The converter parameter to use.
        //
        //   culture:
        //     The culture to use in the converter.
        //
        // Returns:
        //     A converted value. If the method returns null, the valid null value is used.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any parse failure, such as a name that is not a PostPlayStatus member, falls through
            // to false and never reaches the binding.
            try
            {
                // Null, non-string and empty values skip parsing and come out unchecked.
                if (value is string && !string.IsNullOrEmpty(value as string))
                {
                    // Enum.Parse is case sensitive here, so "new" throws and yields false. A
                    // numeric string parses to that underlying value.
                    PostPlayStatus pos = (PostPlayStatus)System.Enum.Parse(typeof(PostPlayStatus), value as string);
                    if (pos.Equals(PostPlayStatus.NEW))
                        return true;
                }
            }
            catch
            {
            }

            // Reached for every input that is not exactly the NEW state.
            return false;
        }
        //
        // Summary:
        //     Converts the target data back to the source data if the binding is two-way.
        //
        // Parameters:
        //   value:
        //     The target data being passed to the source.
        //
        //   targetType:
        //     The type of the target property, as a type reference (System.Type for Microsoft 
        //     .NET, System.GetType in Microsoft Visual Basic).
        //
        //   parameter:
        //     The converter parameter to use.
        //
        //   culture:
        //     The culture to use in the converter.
        //
        // Returns:
        //     The name of the play state that matches the checkbox value.
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Starts as PLAYED, so a null or non-bool value maps to PLAYED rather than failing.
            PostPlayStatus pos = PostPlayStatus.PLAYED;
            try
            {
                // An unboxing cast, so a null or non-bool value throws and is swallowed below.
                bool bCheck = (bool)value;
                if (bCheck)
                    pos = PostPlayStatus.NEW;
            }
            catch
            {
            }

            // Returns the name rather than the enum, matching the string form that Convert
            // expects.
            return pos.ToString();
        }

        #endregion
    }
}
