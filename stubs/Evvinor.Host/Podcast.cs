// Stands in for the host program: the podcast data objects and states shared by the host's
// podcast database and the plug-ins.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;

namespace Evvinor.Interface.Multimedia.Podcast
{
    /// <summary>
    /// An episode's state, stored by name in the episode row's Status column.
    /// </summary>
    public enum PodcastPostItemStatus
    {
        NotDownloaded,
        WaitForDownloading,
        Downloading,
        DownloadFail,
        New,
        Default,
        CONVERTING,
        TITLE_DUPLICATED
    }

    /// <summary>
    /// A channel's state, stored by name in the channel row's Status column.
    /// </summary>
    public enum ChannelStatus
    {
        Connecting,
        Normal,
        ConnectionFail,
        DownloadFail,
        Downloading,
        UpdateFail,
        Deleted
    }

    /// <summary>
    /// Whether a channel or an episode is the one playing, stored by name in the PlayStatus column.
    /// </summary>
    public enum PostPlayStatus
    {
        Default,
        Play,
        PausePlay,
        NEW,
        PLAYED
    }

    public enum MediaType
    {
        NEUTRAL,
        Audio,
        Video
    }

    /// <summary>
    /// Raised with true while a send to the named device runs, and with false when it ends.
    /// </summary>
    public delegate void CallDevicePodcast(bool isBusy, string deviceName);

    public class PodcastChannel
    {
        public const string COLUMN_NAME_TITLE = "Title";
        public const string COLUMN_NAME_STATUS = "Status";
        public const string COLUMN_NAME_SUBSCRIPTCHANNEL = "SubscriptChannel";
        public const string COLUMN_NAME_LOCALIMAGEPATH = "LocalImagePath";
        public const string COLUMN_NAME_UNREADCOUNT = "UnreadCount";

        public string ChannelURL { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public string Description { get; set; }
        public string Language { get; set; }
        public string Category { get; set; }
        public string ImageUrl { get; set; }
        public string LocalImagePath { get; set; }
        public byte[] ThumbnailImage { get; set; }
        public DateTime LastBuildDate { get; set; }
        public bool UseDefaultSetting { get; set; }
        public int AutoDownloadPostCount { get; set; }
        public bool SubscriptChannel { get; set; }
        public ChannelStatus ChannelState { get; set; }
        public ObservableCollection<PodcastEpisode> ChannelItemCollection { get; set; }
    }

    public class PodcastEpisode
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string KeyWords { get; set; }
        public string Link { get; set; }
        public string Author { get; set; }
        public int Rating { get; set; }
        public DateTime PublishDate { get; set; }
        public string Guid { get; set; }
        public string PostGuid { get; set; }
        public string ChannelURL { get; set; }
        public string ChannelTitle { get; set; }
        public string Category { get; set; }
        public PodcastPostItemStatus Status { get; set; }
        public PodcastMedia Media { get; set; }
    }

    public class PodcastMedia
    {
        public string URL { get; set; }
        public string Type { get; set; }
        public long Length { get; set; }
        public string PostGuid { get; set; }
        public int PostNID { get; set; }
        public int BitRate { get; set; }
        public int SamplingRate { get; set; }
        public TimeSpan Duration { get; set; }
        public EMediaType DetailMediaType { get; set; }
        public EMediaProperty DrmProperty { get; set; }
        public string DetailMediaTypeString { get; set; }
        public string FilePath { get; set; }
        public string AudioCodec { get; set; }
        public string VideoCodec { get; set; }
        public DateTime DownloadDate { get; set; }
        public DateTime LastPlayDate { get; set; }

        /// <summary>
        /// Audio or video, read from the MIME type.
        /// </summary>
        public MediaType MediaType
        {
            get
            {
                if (Type != null && Type.StartsWith("audio", StringComparison.OrdinalIgnoreCase))
                    return MediaType.Audio;
                if (Type != null && Type.StartsWith("video", StringComparison.OrdinalIgnoreCase))
                    return MediaType.Video;
                return MediaType.NEUTRAL;
            }
        }
    }

    /// <summary>
    /// A channel that another plug-in asks this one to subscribe to or to download from.
    /// </summary>
    public class SendPodcastChannel
    {
        public string FeedUri { get; set; }
        public bool IsSubscription { get; set; }
        public bool IsEpisodeDownload { get; set; }
        public List<SendPodcastEpisode> Episodes { get; set; }
        public string DeviceName { get; set; }
        public IDeviceConnectionInfo DeviceConnectionInfo { get; set; }
    }

    public class SendPodcastEpisode
    {
        public string EnclosureUrl { get; set; }
    }

    /// <summary>
    /// Podcast episodes dragged out of a plug-in.
    /// </summary>
    public class PodcastDataObject
    {
        public const string DataObjectKey = "Evvinor.Podcast";

        public PodcastDataObject()
        {
            PodcastDataObjectList = new List<PodcastDataObjectItem>();
        }

        public DragFromType DropSource { get; set; }
        public List<PodcastDataObjectItem> PodcastDataObjectList { get; private set; }
    }

    public class PodcastDataObjectItem
    {
        public string EpisodeGUID { get; set; }
        public string ChannelTitle { get; set; }
        public string ChannelImageFilePath { get; set; }
        public string MediaFilePath { get; set; }
        public string MediaURLPath { get; set; }
    }
}
