/*
 * Numbers the kinds of data to send as fixed int codes, starting at 100.
 */
using System.Windows;
using System.Security.Cryptography;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.Plugin.ContentsManagerLib;
using Evvinor.Common.Util;
using Evvinor.Locale;
using System.Web;
using System.Windows.Controls;
using System.Runtime.Serialization.Json;
using Evvinor.Plugin.Podcaster.Common;

namespace SimpleJson
{
    public enum SendDataKinds : int
    {
        // 앱에서 수집 요청
        ChannelSubscripte = 100,
        /// <summary>
        /// Each later member is one above the previous, so ChannelView is 101 and UserAccess is
        /// 108.
        /// </summary>
        ChannelView = 101,
        EpisodeDownload = 102,
        EpisodePlay = 103,
        Report = 104,
        Rate = 105,
        FaqReadCount = 106,
        CrawlService = 107,
        UserAccess = 108, //APP -> TimeStamp, Podcaster version 
    }
    
}
