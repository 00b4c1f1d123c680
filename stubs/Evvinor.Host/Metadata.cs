// Stands in for the host program: the tags and play length of media files.
using System;
using Evvinor.Interface.Multimedia;

namespace Evvinor.Interface.Multimedia.Metadata
{
    public interface IMetadataManager
    {
        bool GetAudioMetadata(string filePath, out AudioMetadata metadata);

        bool GetAudioMetadata(bool readDetail, string filePath, out AudioMetadata metadata);

        bool GetVideoMetadata(string filePath, out VideoMetadata metadata);

        void SetMetadata(string filePath, AudioMetadata metadata, bool keepFileTime, bool keepImage);

        void SetMetadata(string filePath, VideoMetadata metadata);

        string GetPlayLengthString(int seconds);
    }

    /// <summary>
    /// What both kinds of media file carry.
    /// </summary>
    public abstract class MetadataBase
    {
        public string Title { get; set; }
        public long FileSize { get; set; }
        public double Duration { get; set; }
        public int BitRate { get; set; }
        public EMediaType MediaType { get; set; }
        public string Codec { get; set; }
    }

    public class AudioMetadata : MetadataBase
    {
        public string Artist { get; set; }
        public string Album { get; set; }
        public int Year { get; set; }
        public string Genre { get; set; }
        public string Comment { get; set; }
        public int SamplingRate { get; set; }
        public EMediaProperty DRMProperty { get; set; }
        public string QuavilorPodcastURL { get; set; }
        public string QuavilorEpisodeURL { get; set; }
    }

    public class VideoMetadata : MetadataBase
    {
        public string Extention { get; set; }
        public string AudioCodec { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string ChannelURL { get; set; }
        public string EpisodeURL { get; set; }
    }
}

namespace Evvinor.Common.Metadata
{
    /// <summary>
    /// An audio file's podcast tags, filled by MP3FileInfo.
    /// </summary>
    public class MusicInfo
    {
        public MusicInfo(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
        public string Album { get; set; }
        public long FileSize { get; set; }
        public double PlayLength { get; set; }
        public string ITunesPodcastURL { get; set; }
        public string EpisodeDownloadURL { get; set; }
    }

    /// <summary>
    /// A video file's podcast tags, filled by VideoFileInfo.
    /// </summary>
    public class VideoInfo
    {
        public VideoInfo(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
        public string Album { get; set; }
        public long FileSize { get; set; }
        public double PlayLength { get; set; }
        public string ChannelURL { get; set; }
        public string EpisodeURL { get; set; }
    }

    public class MP3FileInfo : IDisposable
    {
        public bool GetFileInfo(ref MusicInfo info)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }

    public class VideoFileInfo
    {
        public bool GetFileInfo(ref VideoInfo info, bool readImage, bool readTags)
        {
            return false;
        }
    }
}

namespace Evvinor.Interface.Multimedia.Metadata
{
    public class ImageMetadata
    {
        public byte[] Image { get; set; }
    }
}

namespace Evvinor.Common.Metadata
{
    using Evvinor.Interface.Multimedia.Metadata;

    /// <summary>
    /// Reads an image file for a thumbnail.
    /// </summary>
    public class MetadataManagerFacade
    {
        public bool GetImageMetadata(string filePath, ref ImageMetadata metadata)
        {
            return false;
        }
    }
}
