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

    /// <summary>
    /// Reads an audio file's size, length, album and podcast URLs; false when the file cannot be
    /// read as audio.
    /// </summary>
    public class MP3FileInfo : IDisposable
    {
        public bool GetFileInfo(ref MusicInfo info)
        {
            TagLib.File file = Evvinor.Core.MetadataManager.Open(info.FilePath);
            if (file == null)
            {
                return false;
            }

            using (file)
            {
                if ((file.Properties.MediaTypes & TagLib.MediaTypes.Audio) != TagLib.MediaTypes.Audio)
                {
                    return false;
                }

                info.FileSize = new System.IO.FileInfo(info.FilePath).Length;
                info.PlayLength = file.Properties.Duration.TotalSeconds;
                info.Album = file.Tag.Album;
                info.ITunesPodcastURL = Evvinor.Core.PodcastTags.GetFeedUrl(file);
                info.EpisodeDownloadURL = Evvinor.Core.PodcastTags.GetEpisodeUrl(file);
            }

            return true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads a video file's size, length, album and podcast URLs.
    /// </summary>
    public class VideoFileInfo
    {
        public bool GetFileInfo(ref VideoInfo info, bool readImage, bool readTags)
        {
            TagLib.File file = Evvinor.Core.MetadataManager.Open(info.FilePath);
            if (file == null)
            {
                return false;
            }

            using (file)
            {
                info.FileSize = new System.IO.FileInfo(info.FilePath).Length;
                info.PlayLength = file.Properties.Duration.TotalSeconds;
                if (readTags)
                {
                    info.Album = file.Tag.Album;
                    info.ChannelURL = Evvinor.Core.PodcastTags.GetFeedUrl(file);
                    info.EpisodeURL = Evvinor.Core.PodcastTags.GetEpisodeUrl(file);
                }
            }

            return true;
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
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            {
                return false;
            }

            metadata.Image = System.IO.File.ReadAllBytes(filePath);
            return true;
        }
    }
}
