// Stands in for the host program: media kinds read from a file's extension, and tags, duration
// and images read and written through TagLibSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;

namespace Evvinor.Core
{
    public class FileFormatInfo : IFileFormatInfo
    {
        public FileFormatInfo(EMediaType mediaType, string description)
        {
            MediaType = mediaType;
            Description = description;
        }

        public EMediaType MediaType { get; private set; }

        public string Description { get; private set; }
    }

    /// <summary>
    /// Knows the media formats by extension: what the file holds and which player mode plays it.
    /// </summary>
    public class FileFormatManager : IFileFormatManager
    {
        private const EMediaType Audio = EMediaType.ET_POSITIVELY_PODCAST | EMediaType.MusicPlayer;
        private const EMediaType Video = EMediaType.ET_POSITIVELY_VIDEO | EMediaType.VideoPlayer;

        private static readonly Dictionary<string, FileFormatInfo> Formats = new Dictionary<string, FileFormatInfo>(StringComparer.OrdinalIgnoreCase)
        {
            { ".mp3", new FileFormatInfo(Audio, "MP3 audio") },
            { ".m4a", new FileFormatInfo(Audio, "MPEG-4 audio") },
            { ".aac", new FileFormatInfo(Audio, "AAC audio") },
            { ".wma", new FileFormatInfo(Audio, "Windows Media audio") },
            { ".wav", new FileFormatInfo(Audio, "WAVE audio") },
            { ".ogg", new FileFormatInfo(Audio, "Ogg audio") },
            { ".flac", new FileFormatInfo(Audio, "FLAC audio") },
            { ".mp4", new FileFormatInfo(Video, "MPEG-4 video") },
            { ".m4v", new FileFormatInfo(Video, "MPEG-4 video") },
            { ".mov", new FileFormatInfo(Video, "QuickTime video") },
            { ".wmv", new FileFormatInfo(Video, "Windows Media video") },
            { ".avi", new FileFormatInfo(Video, "AVI video") },
            { ".3gp", new FileFormatInfo(Video, "3GP video") },
        };

        public EMediaType RetrieveFileMediaType(string filePath)
        {
            IFileFormatInfo info = GetFileFormatInfo(filePath);
            return info == null ? EMediaType.ET_INVALID_TYPE : info.MediaType;
        }

        public string GetMediaTypeString(string filePath)
        {
            FileFormatInfo info = (FileFormatInfo)GetFileFormatInfo(filePath);
            return info == null ? string.Empty : info.Description;
        }

        /// <summary>
        /// A file path or a URL; a URL's query is left out. Null for an unknown extension.
        /// </summary>
        public IFileFormatInfo GetFileFormatInfo(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            string path = filePath;
            Uri uri;
            if (Uri.TryCreate(filePath, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                path = uri.AbsolutePath;
            }

            FileFormatInfo info;
            return Formats.TryGetValue(Path.GetExtension(path), out info) ? info : null;
        }
    }

    /// <summary>
    /// Reads and writes media tags. A podcast's feed URL and episode URL are kept where iTunes
    /// keeps them: the ID3v2 frames WFED and TGID, or the MPEG-4 atoms purl and egid.
    /// </summary>
    public class MetadataManager : IMetadataManager
    {
        private readonly FileFormatManager _formats = new FileFormatManager();

        public bool GetAudioMetadata(string filePath, out AudioMetadata metadata)
        {
            return GetAudioMetadata(true, filePath, out metadata);
        }

        public bool GetAudioMetadata(bool readDetail, string filePath, out AudioMetadata metadata)
        {
            metadata = null;
            TagLib.File file = Open(filePath);
            if (file == null)
            {
                return false;
            }

            using (file)
            {
                metadata = new AudioMetadata();
                ReadCommon(file, filePath, metadata);
                metadata.Artist = file.Tag.FirstPerformer;
                metadata.Album = file.Tag.Album;
                metadata.Year = (int)file.Tag.Year;
                metadata.Genre = file.Tag.FirstGenre;
                metadata.Comment = file.Tag.Comment;
                metadata.SamplingRate = file.Properties.AudioSampleRate;
                metadata.DRMProperty = EMediaProperty.None;
                metadata.QuavilorPodcastURL = PodcastTags.GetFeedUrl(file);
                metadata.QuavilorEpisodeURL = PodcastTags.GetEpisodeUrl(file);
            }

            return true;
        }

        public bool GetVideoMetadata(string filePath, out VideoMetadata metadata)
        {
            metadata = null;
            TagLib.File file = Open(filePath);
            if (file == null)
            {
                return false;
            }

            using (file)
            {
                metadata = new VideoMetadata();
                ReadCommon(file, filePath, metadata);
                metadata.Extention = Path.GetExtension(filePath);
                metadata.Width = file.Properties.VideoWidth;
                metadata.Height = file.Properties.VideoHeight;
                metadata.Codec = CodecOf(file, TagLib.MediaTypes.Video);
                metadata.AudioCodec = CodecOf(file, TagLib.MediaTypes.Audio);
                metadata.ChannelURL = PodcastTags.GetFeedUrl(file);
                metadata.EpisodeURL = PodcastTags.GetEpisodeUrl(file);
            }

            return true;
        }

        public void SetMetadata(string filePath, AudioMetadata metadata, bool keepFileTime, bool keepImage)
        {
            DateTime lastWrite = File.GetLastWriteTime(filePath);
            using (TagLib.File file = TagLib.File.Create(filePath))
            {
                file.Tag.Title = metadata.Title;
                file.Tag.Performers = string.IsNullOrEmpty(metadata.Artist) ? new string[0] : new[] { metadata.Artist };
                file.Tag.Album = metadata.Album;
                file.Tag.Year = (uint)Math.Max(0, metadata.Year);
                file.Tag.Genres = string.IsNullOrEmpty(metadata.Genre) ? new string[0] : new[] { metadata.Genre };
                file.Tag.Comment = metadata.Comment;

                PodcastTags.Set(file, metadata.QuavilorPodcastURL, metadata.QuavilorEpisodeURL);
                file.Save();
            }

            if (keepFileTime)
            {
                File.SetLastWriteTime(filePath, lastWrite);
            }
        }

        public void SetMetadata(string filePath, VideoMetadata metadata)
        {
            using (TagLib.File file = TagLib.File.Create(filePath))
            {
                file.Tag.Title = metadata.Title;
                PodcastTags.Set(file, metadata.ChannelURL, metadata.EpisodeURL);
                file.Save();
            }
        }

        /// <summary>
        /// "m:ss", or "h:mm:ss" from one hour on.
        /// </summary>
        public string GetPlayLengthString(int seconds)
        {
            TimeSpan length = TimeSpan.FromSeconds(Math.Max(0, seconds));
            return length.TotalHours >= 1
                ? string.Format("{0}:{1:mm\\:ss}", (int)length.TotalHours, length)
                : string.Format("{0}:{1:ss}", length.Minutes, length);
        }

        internal static TagLib.File Open(string filePath)
        {
            try
            {
                return File.Exists(filePath) ? TagLib.File.Create(filePath) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void ReadCommon(TagLib.File file, string filePath, MetadataBase metadata)
        {
            metadata.Title = file.Tag.Title;
            metadata.FileSize = new FileInfo(filePath).Length;
            metadata.Duration = file.Properties.Duration.TotalSeconds;
            metadata.BitRate = file.Properties.AudioBitrate * 1000;
            metadata.MediaType = _formats.RetrieveFileMediaType(filePath);
            metadata.Codec = CodecOf(file, TagLib.MediaTypes.Audio);
        }

        private static string CodecOf(TagLib.File file, TagLib.MediaTypes type)
        {
            TagLib.ICodec codec = file.Properties.Codecs.FirstOrDefault(c => c != null && (c.MediaTypes & type) == type);
            return codec == null ? string.Empty : codec.Description;
        }
    }

    internal static class PodcastTags
    {
        private static readonly TagLib.ByteVector FeedFrame = TagLib.ByteVector.FromString("WFED", TagLib.StringType.Latin1);
        private static readonly TagLib.ByteVector EpisodeFrame = TagLib.ByteVector.FromString("TGID", TagLib.StringType.Latin1);
        private static readonly TagLib.ByteVector FeedAtom = TagLib.ByteVector.FromString("purl", TagLib.StringType.Latin1);
        private static readonly TagLib.ByteVector EpisodeAtom = TagLib.ByteVector.FromString("egid", TagLib.StringType.Latin1);

        public static string GetFeedUrl(TagLib.File file)
        {
            TagLib.Id3v2.Tag id3 = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, false);
            if (id3 != null)
            {
                TagLib.Id3v2.UrlLinkFrame frame = TagLib.Id3v2.UrlLinkFrame.Get(id3, FeedFrame, false);
                return frame == null ? null : frame.Text.FirstOrDefault(text => !string.IsNullOrEmpty(text));
            }

            TagLib.Mpeg4.AppleTag apple = (TagLib.Mpeg4.AppleTag)file.GetTag(TagLib.TagTypes.Apple, false);
            return apple == null ? null : apple.GetText(FeedAtom).FirstOrDefault();
        }

        public static string GetEpisodeUrl(TagLib.File file)
        {
            TagLib.Id3v2.Tag id3 = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, false);
            if (id3 != null)
            {
                TagLib.Id3v2.TextInformationFrame frame = TagLib.Id3v2.TextInformationFrame.Get(id3, EpisodeFrame, false);
                return frame == null ? null : frame.Text.FirstOrDefault();
            }

            TagLib.Mpeg4.AppleTag apple = (TagLib.Mpeg4.AppleTag)file.GetTag(TagLib.TagTypes.Apple, false);
            return apple == null ? null : apple.GetText(EpisodeAtom).FirstOrDefault();
        }

        public static void Set(TagLib.File file, string feedUrl, string episodeUrl)
        {
            TagLib.Mpeg4.AppleTag apple = file.GetTag(TagLib.TagTypes.Apple, false) as TagLib.Mpeg4.AppleTag;
            if (apple != null)
            {
                apple.SetText(FeedAtom, feedUrl);
                apple.SetText(EpisodeAtom, episodeUrl);
                return;
            }

            TagLib.Id3v2.Tag id3 = file.GetTag(TagLib.TagTypes.Id3v2, true) as TagLib.Id3v2.Tag;
            if (id3 != null)
            {
                TagLib.Id3v2.UrlLinkFrame.Get(id3, FeedFrame, true).Text = new[] { feedUrl ?? string.Empty };
                TagLib.Id3v2.TextInformationFrame.Get(id3, EpisodeFrame, true).Text = new[] { episodeUrl ?? string.Empty };
            }
        }
    }
}
