/*
 * Value converters for slider-driven sizes, count-dependent labels and an auto-count selector.
 * ScaleSliderValueConverter divides a slider value by the number of whole scaled maxima it
 * contains. The height and width converters multiply a rounded slider value by a scale parameter,
 * the height one adding a fixed 42, and their ConvertBack methods invert that.
 * CountToResourceConverter picks a plural resource for larger counts. AutoCountIndexConverter maps
 * a count and a default flag to a list index and back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Evvinor.Plugin.Podcaster.Converters
{
    public class ScaleSliderValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double min = 0.00;
            double max = 1.0;
            double sliderValue = 0.0;
            double scale = 0.0;
            double checkMax = 0.0;
            // values[0] is the maximum and values[1] the current value. Each keeps its default
            // while the binding has no value, and a value that is not a double throws
            // InvalidCastException.
            if (values[0] != DependencyProperty.UnsetValue)
            {
                max = (double)values[0];
            }
            if (values[1] != DependencyProperty.UnsetValue)
            {
                sliderValue = (double)values[1] - min;
            }
            if (parameter != null)
            {
                // The parameter may arrive as a double or as text from markup. Text that does not
                // parse leaves the scale at 0, which makes the value pass through unscaled.
                if (parameter.GetType().Equals(typeof(double)))
                {
                    scale = (double)parameter;
                }
                else
                {
                    double.TryParse(parameter.ToString(), out scale);
                }
            }
            // A NaN maximum leaves checkMax at 0, so the value is returned unchanged.
            if (!double.IsNaN(max))
            {
                max = System.Math.Round(max, 2);
                checkMax = scale * max;
            }
            // Both operands are truncated to int. A checkMax below 1 or a value below it gives a
            // zero count, and the value is then returned as it is.
            int count = ((int)checkMax > 0) ? (int)sliderValue / (int)checkMax : 0;
            // Example: max 10, scale 0.5 and value 12 give checkMax 5 and count 12 / 5 = 2, so 6
            // is returned. A value of 4 gives count 0 and stays 4.
            double scaledValue = (count > 0) ? sliderValue / count : sliderValue;
            return scaledValue;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Maps a slider value to a height: the value rounded to two places, times the scale, plus 42.
    /// A NaN value gives 0.
    /// </summary>
    public class ScaleSliderValueToHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double sliderValue = (double)value;
            double scale = 0.0;
            double size = 0.0;
            // Unlike the multi-value converter, this one requires the parameter. Null throws
            // NullReferenceException, and unparsable text throws FormatException.
            if (parameter.GetType().Equals(typeof(double)))
            {
                scale = (double)parameter;
            }
            else
            {
                scale = double.Parse(parameter.ToString());
            }
            if (!double.IsNaN(sliderValue))
            {
                sliderValue = Math.Round(sliderValue, 2);
                // Example: value 1.234 and scale 100 give 1.23 * 100 + 42 = 165.
                size = scale * sliderValue + 42;
            }
            return size;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double checkVal = 1.0;
            try
            {
                // The inverse of Convert: the fixed 42 is taken off and the parameter, a double or
                // its text, divides the rest; anything else leaves the default 1.0.
                checkVal = ((double)value - 42) / double.Parse(parameter.ToString());
            }
            catch
            {
            }
            return checkVal;
        }
    }

    /// <summary>
    /// Works like the height converter without the 42 offset. ConvertBack divides by the parameter
    /// and returns 1.0 when the value or parameter cannot be used.
    /// </summary>
    public class ScaleSliderValueToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            double sliderValue = (double)value;
            double scale = 0.0;
            double size = 0.0;
            if (parameter.GetType().Equals(typeof(double)))
            {
                scale = (double)parameter;
            }
            else
            {
                scale = double.Parse(parameter.ToString());
            }
            if (!double.IsNaN(sliderValue))
            {
                sliderValue = Math.Round(sliderValue, 2);
                // Example: value 0.5 and scale 300 give 150.
                size = scale * sliderValue;
            }
            return size;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double checkVal = 1.0;
            try
            {
                // A parameter of "0" does not throw: the result is infinity, or NaN for a value of
                // 0.
                checkVal = (double)value / double.Parse(parameter.ToString());
            }
            catch
            {
            }
            return checkVal;
        }
    }

    /// <summary>
    /// Formats a count into a label chosen by the parameter, switching to the plural resource for
    /// counts above 1. The parameter must equal one of the singular resource strings, compared by
    /// value.
    /// </summary>
    public class CountToResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retVal = string.Empty;
            string par = (string)parameter;
            // The value must print as an integer: other text throws FormatException, and null
            // throws NullReferenceException.
            int val = int.Parse(value.ToString());
            if (val > 1)
            {
                if (par == Evvinor.Locale.Resources.Res.MNU_PodcastNumEpisod1)
                {
                    par = Evvinor.Locale.Resources.Res.MNU_PodcastNumEpisod1_Multi;
                }
                else if (par == Evvinor.Locale.Resources.Res.MNU_NewEpisodNum)
                {
                    par = Evvinor.Locale.Resources.Res.MNU_NewEpisodNum_Multi;
                }
                else if (par == Evvinor.Locale.Resources.Res.MNU_WaitingEpisodNum)
                {
                    par = Evvinor.Locale.Resources.Res.MNU_WaitingEpisodNum_Multi;
                }
                else if (par == Evvinor.Locale.Resources.Res.MNU_PodcastNum)
                {
                    par = Evvinor.Locale.Resources.Res.MNU_PodcastNum_Multi;
                }
            }
            else
            {
                // Zero takes the plural form only for MNU_PodcastNumEpisod1; for the other labels,
                // 0 and negative counts keep the singular text.
                if (val == 0 && par == Evvinor.Locale.Resources.Res.MNU_PodcastNumEpisod1)
                {
                    par = Evvinor.Locale.Resources.Res.MNU_PodcastNumEpisod1_Multi;
                }
            }
            // The chosen text is used as a composite format string, with the count filling any {0}
            // placeholder. A parameter matching none of the listed resources is formatted as
            // given.
            retVal = string.Format(par, val.ToString());
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// values[0] is the count and values[1] the use-default flag. The flag gives index 0, a count
    /// of 10 gives 4, and other counts use count / 2 + 1, so 1, 3 and 5 give 1, 2 and 3, matching
    /// ConvertBack.
    /// </summary>
    public class AutoCountIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int index = 0;
            try
            {
                // A null or non-int count, or a flag that is not a bool, fails here and leaves
                // index 0.
                int count = (int)values[0];
                bool useDefaultSetting = (bool)values[1];
                if (useDefaultSetting == true)
                {
                    index = 0;
                }
                else
                {
                    if (count == 10)
                    {
                        index = 4;
                    }
                    else
                    {
                        index = count / 2 + 1;
                    }
                }

            }
            catch
            {
            }
            return index;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] result = null;
            try
            {
                int count = 0;
                bool useDefaultSetting = false;
                // Indexes outside 0 to 4 give count 0 with the default flag off.
                int index = (int)value;
                if (index == 0)
                {
                    useDefaultSetting = true;
                    count = 0;
                }
                else
                {
                    useDefaultSetting = false;
                    if (index == 1)
                    {
                        count = 1;
                    }
                    else if (index == 2)
                    {
                        count = 3;
                    }
                    else if (index == 3)
                    {
                        count = 5;
                    }
                    else if (index == 4)
                    {
                        count = 10;
                    }
                }

                result = new object[] { count, useDefaultSetting };
            }
            catch
            {
                // result is always null when this is reached, so an invalid cast value surfaces
                // as NullReferenceException.
                if (result == null)
                {
                    throw new System.NullReferenceException();
                }
            }
            return result;
        }
    }
}
