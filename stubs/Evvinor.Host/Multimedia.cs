// Stands in for the host program: media kinds, the host's player and its format and tag services.
using System;
using System.Collections;
using System.Windows.Media.Imaging;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia.MediaPlay;

namespace Evvinor.Interface.Multimedia
{
    /// <summary>
    /// What a file holds, and which of the host player's modes plays it.
    /// </summary>
    [Flags]
    public enum EMediaType
    {
        ET_INVALID_TYPE = 0,
        ET_POSITIVELY_PODCAST = 1,
        ET_POSITIVELY_VIDEO = 2,
        ET_PODCAST_CHANNEL = 4,
        MusicPlayer = 8,
        VideoPlayer = 16
    }

    public enum EMediaProperty
    {
        None,
        ALLOW
    }

    public interface IFileFormatInfo
    {
        EMediaType MediaType { get; }
    }

    public interface IFileFormatManager
    {
        EMediaType RetrieveFileMediaType(string filePath);

        string GetMediaTypeString(string filePath);

        IFileFormatInfo GetFileFormatInfo(string filePath);
    }

    /// <summary>
    /// The host's shared player.
    /// </summary>
    public interface IPlayerControl
    {
        string Source { get; set; }
        event Action<IMediaPlayControl> Played;
        event Action<IMediaPlayControl> Ended;
        event Action<IMediaPlayControl> Stopped;
        event Action<IMediaPlayControl> Paused;
        event Action<IMediaPlayControl> PlayStopped;
        event Action<IMediaPlayControl> PlayStarted;
        event Action<IPlayListControl, string> NextItemPlayed;
        event Action<IPlayListControl, string> PrevItemPlayed;
        event Action PlayButtonClicked;
        event Action<IPlayerControl, RepeatTypeEnum> RepeatTypeChanged;

        IMediaPlayControl CurrentPlayControl { get; }
        PlayStates CurrentPlayState { get; }
        EMediaType MediaType { get; }
        IPlugin OwnerPlugin { get; set; }
        PlaylistProviderBase PlayListProvider { get; set; }
        bool IsPlaying { get; }
        TimeSpan Total { get; }
        string DisplayMessageMain { get; set; }
        string DisplayMessageSub { get; set; }
        bool IsEnableNextButton { get; set; }
        bool IsEnablePrevButton { get; set; }

        void Play();
        bool PlayAt(int index, IPlugin owner);
        void PlayNext();
        void Pause();
        void Stop();
        void Seek(TimeSpan position);
        void Close();
        void CloseHandle();
        void ResetMediaPlayControl();
    }
}

namespace Evvinor.Interface.Multimedia.MediaPlay
{
    public enum PlayStates
    {
        STOP,
        Playing,
        PAUSE
    }

    public enum RepeatTypeEnum
    {
        RepeatNoneOnce,
        RepeatSingle,
        RepeatAll
    }

    public interface IMediaPlayControl
    {
        string Source { get; }

        TimeSpan Current { get; }
    }

    public interface IPlayListControl
    {
    }

    /// <summary>
    /// A playlist that the host player walks through: its items, the current position, and the
    /// current item's file and image.
    /// </summary>
    public abstract class PlaylistProviderBase
    {
        public IEnumerable Source { get; set; }

        public int CurrentIndex { get; set; }

        public int Total
        {
            get
            {
                int count = 0;
                if (Source != null)
                {
                    foreach (object item in Source)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        public int FirstIndex
        {
            get { return 0; }
        }

        public int LastIndex
        {
            get { return Total - 1; }
        }

        public abstract string Current { get; }

        public abstract BitmapImage Image { get; }
    }
}
