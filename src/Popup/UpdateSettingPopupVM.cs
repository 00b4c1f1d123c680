/*
 * Holds one channel's update choice for the settings list and converts between that choice and a
 * combo box index. ChannelUpdateDataVM reads UseDefaultSetting and AutoDownloadPostCount from the
 * channel row into SelectedUpdateType when it is built. It writes them back only in ApplyChange,
 * so edits stay in memory until then. UpdateTypeToIndexConverter maps each UpdateType to its
 * position in TypeList and back, so the list order and both converter switches must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

using Evvinor.MVVM;
using Evvinor.Interface.Multimedia.Podcast;
using System.Data;
using Evvinor.Locale.Resources;
using Evvinor.Plugin.ContentsManagerLib;

namespace Evvinor.Plugin.Podcaster.Popup
{
    public class ChannelUpdateDataVM : ViewModelBase
    {
        DataRow _channelRow = null;
        public List<string> TypeList { get; set; }

        public UpdateType SelectedUpdateType { get; set; }

        public bool IsEnable { get; set; }

        /// <summary>
        /// The title is read from the row on each access, not copied.
        /// </summary>
        public string Title
        {
            get
            {
                return _channelRow.Field<string>("Title");
            }
        }

        public ChannelUpdateDataVM(DataRow channelRow)
        {
            _channelRow = channelRow;
            // The entry order is the index order used by UpdateTypeToIndexConverter: 0 is the
            // default setting, then 1, 3, 5 and 10 episodes.
            TypeList = new List<string>();
            TypeList.Add(string.Format(Res.MNU_UseDefaultSetting));
            TypeList.Add(string.Format(Res.MSG_NewesEpisode));
            TypeList.Add(string.Format(Res.MSG_NewesEpisode_Multi, 3));
            TypeList.Add(string.Format(Res.MSG_NewesEpisode_Multi, 5));
            TypeList.Add(string.Format(Res.MSG_NewesEpisode_Multi, 10));

            if (_channelRow.Field<bool>("UseDefaultSetting"))
                SelectedUpdateType = UpdateType.UseDefaultSetting;
            else
            {
                // The stored long count is narrowed to int. A count of 0 or any unlisted count
                // maps to one episode, so a row holding 7 shows as the one-episode entry.
                int autoDownloadPostCount = (int)_channelRow.Field<long>("AutoDownloadPostCount");
                switch (autoDownloadPostCount)
                {
                    case 0:
                    case 1:
                        SelectedUpdateType = UpdateType.LatestItemCount1;
                        break;
                    case 3:
                        SelectedUpdateType = UpdateType.LatestItemCount3;
                        break;
                    case 5:
                        SelectedUpdateType = UpdateType.LatestItemCount5;
                        break;
                    case 10:
                        SelectedUpdateType = UpdateType.LatestItemCount10;
                        break;
                    default:
                        SelectedUpdateType = UpdateType.LatestItemCount1;
                        break;
                }
            }

            // Status is compared as enum text, and only a Deleted channel is disabled.
            if (_channelRow.Field<string>("Status") == ChannelStatus.Deleted.ToString())
                IsEnable = false;
            else
                IsEnable = true;

        }

        public void ApplyChange()
        {
            switch (SelectedUpdateType)
            {
                // Choosing the default sets only the flag and leaves AutoDownloadPostCount as it
                // was, so a row holding 5 keeps 5 underneath.
                case UpdateType.UseDefaultSetting:
                    _channelRow.SetField<bool>("UseDefaultSetting", true);
                    break;
                // Each fixed choice clears the flag and overwrites the count. A row that held 7
                // and was left unchanged in the list is written back as 1 when ApplyChange runs.
                case UpdateType.LatestItemCount1:
                    _channelRow.SetField<bool>("UseDefaultSetting", false);
                    _channelRow.SetField<long>("AutoDownloadPostCount", 1);
                    break;
                case UpdateType.LatestItemCount3:
                    _channelRow.SetField<bool>("UseDefaultSetting", false);
                    _channelRow.SetField<long>("AutoDownloadPostCount", 3);
                    break;
                case UpdateType.LatestItemCount5:
                    _channelRow.SetField<bool>("UseDefaultSetting", false);
                    _channelRow.SetField<long>("AutoDownloadPostCount", 5);
                    break;
                case UpdateType.LatestItemCount10:
                    _channelRow.SetField<bool>("UseDefaultSetting", false);
                    _channelRow.SetField<long>("AutoDownloadPostCount", 10);
                    break;
                default:
                    _channelRow.SetField<bool>("UseDefaultSetting", true);
                    break;
            }
        }
    }

    class UpdateTypeToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-UpdateType value selects index 0, the default-setting entry.
            if (!(value is UpdateType))
                return 0;

            switch ((UpdateType)value)
            {
                case UpdateType.UseDefaultSetting:
                    return 0;
                case UpdateType.LatestItemCount1:
                    return 1;
                case UpdateType.LatestItemCount3:
                    return 2;
                case UpdateType.LatestItemCount5:
                    return 3;
                case UpdateType.LatestItemCount10:
                    return 4;
                default:
                    // An unknown enum value points to the one-episode entry.
                    return 1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-int input becomes LatestItemCount1, and so does any index outside 0 to 4, such
            // as -1 for no selection.
            if (!(value is int))
                return UpdateType.LatestItemCount1;

            switch ((int)value)
            {
                case 0:
                    return UpdateType.UseDefaultSetting;
                case 1:
                    return UpdateType.LatestItemCount1;
                case 2:
                    return UpdateType.LatestItemCount3;
                case 3:
                    return UpdateType.LatestItemCount5;
                case 4:
                    return UpdateType.LatestItemCount10;
                default:
                    return UpdateType.LatestItemCount1;
            }

        }
    }
}
