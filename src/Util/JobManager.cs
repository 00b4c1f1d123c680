/*
 * Defines where jobs come from, why feeds fail and which feed job runs, plus callbacks for
 * finished feed jobs and media downloads.
 */
using System.Linq;
using System.Windows;
using Evvinor.Common.Util;
using Evvinor.Plugin.Podcaster.Common;

namespace Evvinor.Plugin.Podcaster.Util
{
    public enum JobFrom
    {
        PC = 0,
        ChannelService = 1,
        itunes = 2,
    }

    public enum FeedFailReason
    {
        /// <summary>
        /// As the zero member, None is what an unset FeedFailReason reads as.
        /// </summary>
        None = 0,
        NetworkFail = 1,
        Unknown = 2,
        InValid = 3,
        AuthFail = 4,
        TimeOut = 5
    }

    public enum FeedJobType
    {
        None = 0,
        AddChannel = 1,
        UpdateChannel = 2
    }

    public delegate void FeedingComplete(FeedJob result);

    public delegate void CompleteMediaDownload(MediaInfo completeMedia, JobFrom from);

    
}
