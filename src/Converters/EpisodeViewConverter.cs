using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;
using Evvinor.Plugin.Podcaster.ViewModel;

namespace Evvinor.Plugin.Podcaster.Converters
{
    /// <summary>
    /// A channel row's episodes as the view that EpisodeDataRowViewFactory keeps for it, so the
    /// search filter and the date sort reach the list.
    /// </summary>
    public class EpisodeViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EpisodeDataRowViewFactory.GetEpisodeView(value as DataRowView);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
