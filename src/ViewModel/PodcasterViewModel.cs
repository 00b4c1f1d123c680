/*
 * Defines result codes for adding and for downloading media, each with None at zero as the default
 * value.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Evvinor.Common.Util;
using Evvinor.MVVM;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.View;
using Evvinor.Locale;
using Evvinor.UI;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public enum AddResult
    {
        None = 0,
        Duplicated = 1,
        Unknown = 2,
        InUpdating = 3, // Updating은 업데이트가 진행중이다.
        InDownloading = 4,
    }

    public enum MediaDownloadResult
    {
        None = 0,
        /// <summary>
        /// Separate codes let a finished download be told apart from one in progress.
        /// </summary>
        AlreadyDownloaded = 1,
        AlreadyDownloading = 2,
        NetworkError = 3,
        WrongUrl = 4,
        NoMedia = 5,
        Unknown = 6
    }

}
