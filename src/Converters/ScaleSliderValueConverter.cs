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
            double valu = 0.0;
            double paramter = 0.0;
            double checkMax = 0.0;
            if (values[0] != DependencyProperty.UnsetValue)
            {
                // values[0] is the maximum and values[1] the current slider value; both are cast
                // directly, so non-double values throw.
                max = (double)values[0];
            }
            if (values[1] != DependencyProperty.UnsetValue)
            {
                valu = (double)values[1] - min;
            }
            if (parameter != null)
            {
                if (parameter.GetType().Equals(typeof(double)))
                {
                    paramter = (double)parameter;
                }
                else
                {
                    // An unparsable parameter leaves it at 0.
                    double.TryParse(parameter.ToString(), out paramter);
                }
            }
            if (!double.IsNaN(max))
            {
                max = System.Math.Round(max, 2);
                checkMax = paramter * max;
            }
            // Both operands are truncated to int. A checkMax below 1 or a value below it gives a
            // zero count, and the value is then returned as it is.
            int count = ((int)checkMax > 0) ? (int)valu / (int)checkMax : 0;
            double checkvalu = (count > 0) ? valu / count : valu;
            return checkvalu;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    public class ScaleSliderValueToHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Value must be a boxed double and parameter non-null; other inputs throw.
            double valu = (double)value;
            double retute = 0.0;
            double msg = 0.0;
            if (parameter.GetType().Equals(typeof(double)))
            {
                retute = (double)parameter;
            }
            else
            {
                retute = double.Parse(parameter.ToString());
            }
            if (!double.IsNaN(valu))
            {
                valu = Math.Round(valu, 2);
                // Height is parameter times the value rounded to two places plus a fixed 42; e.g.
                // 100 and 1.234 give 165.
                msg = retute * valu + 42;
            }
            return msg;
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

    public class ScaleSliderValueToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            double valu = (double)value;
            double retute = 0.0;
            double msg = 0.0;
            if (parameter.GetType().Equals(typeof(double)))
            {
                retute = (double)parameter;
            }
            else
            {
                retute = double.Parse(parameter.ToString());
            }
            if (!double.IsNaN(valu))
            {
                valu = Math.Round(valu, 2);
                // Width has no fixed offset, unlike the height converter: 100 and 1.234 give 123.
                msg = retute * valu;
            }
            return msg;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double checkVal = 1.0;
            try
            {
                checkVal = (double)value / double.Parse(parameter.ToString());
            }
            catch
            {
            }
            return checkVal;
        }
    }

    public class CountToResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retVal = string.Empty;
            string par = (string)parameter;
            // Value must be text-convertible to an int, otherwise this throws.
            int val = int.Parse(value.ToString());
            // Counts above one swap the format to its plural resource; only the episode-count
            // resource is also pluralised for zero.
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
                if (val == 0 && par == Evvinor.Locale.Resources.Res.MNU_PodcastNumEpisod1)
                {
                    par = Evvinor.Locale.Resources.Res.MNU_PodcastNumEpisod1_Multi;
                }
            }
            // The format is expected to hold a {0} placeholder for the count.
            retVal = string.Format(par, val.ToString());
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class AutoCountIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int cha = 0;
            try
            {
                int count = (int)values[0];
                bool flag = (bool)values[1];
                // True maps to slider index 0; otherwise 10 maps to 4 and other counts to count /
                // 2 + 1, e.g. 1 gives 1, 3 gives 2, 5 gives 3.
                if (flag == true)
                {
                    cha = 0;
                }
                else
                {
                    if (count == 10)
                    {
                        cha = 4;
                    }
                    else
                    {
                        cha = (int)count / 2 + 1;
                    }
                }

            }
            catch
            {
            }
            return cha;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] strArray = null;
            try
            {
                int i = 0;
                bool flg = false;
                // Inverse mapping of Convert: 0 gives (0, true) and 1 to 4 give counts 1, 3, 5, 10
                // with false; other values give count 0.
                int vel = (int)value;
                if (vel == 0)
                {
                    flg = true;
                    i = 0;
                }
                else
                {
                    flg = false;
                    if (vel == 1)
                    {
                        i = 1;
                    }
                    else if (vel == 2)
                    {
                        i = 3;
                    }
                    else if (vel == 3)
                    {
                        i = 5;
                    }
                    else if (vel == 4)
                    {
                        i = 10;
                    }
                }

                strArray = new object[] { i, flg };
            }
            catch
            {
                // strArray is always null when this is reached, so an invalid cast value surfaces
                // as NullReferenceException.
                if (strArray == null)
                {
                    throw new System.NullReferenceException();
                }
            }
            return strArray;
        }
    }
}
