// Stands in for the host program: its shared media player. It plays nothing aloud; it keeps the
// playlist, the item, the state and the position it is given, and raises the player's events for
// what it is asked to do.
using System;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.MediaPlay;
using Evvinor.Interface.Multimedia.Metadata;

namespace Evvinor.Core
{
    public class Player : IPlayerControl, IMediaPlayControl, IPlayListControl
    {
        private readonly IFileFormatManager _formats;
        private readonly IMetadataManager _metadata;

        public Player(IFileFormatManager formats, IMetadataManager metadata)
        {
            _formats = formats;
            _metadata = metadata;
        }

        public event Action<IMediaPlayControl> Played;
        public event Action<IMediaPlayControl> Ended;
        public event Action<IMediaPlayControl> Stopped;
        public event Action<IMediaPlayControl> Paused;
        public event Action<IMediaPlayControl> PlayStopped;
        public event Action<IMediaPlayControl> PlayStarted;
        public event Action<IPlayListControl, string> NextItemPlayed;
        public event Action<IPlayListControl, string> PrevItemPlayed;
        public event Action PlayButtonClicked;
        public event Action<IPlayerControl, RepeatTypeEnum> RepeatTypeChanged;

        private string _source;

        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                AudioMetadata audio;
                Total = TimeSpan.Zero;
                MediaType = _formats.RetrieveFileMediaType(value) & (EMediaType.MusicPlayer | EMediaType.VideoPlayer);
                if (!string.IsNullOrEmpty(value) && _metadata.GetAudioMetadata(false, value, out audio))
                {
                    Total = TimeSpan.FromSeconds(audio.Duration);
                }
            }
        }

        public TimeSpan Current { get; private set; }
        public TimeSpan Total { get; private set; }
        public IMediaPlayControl CurrentPlayControl { get { return this; } }
        public PlayStates CurrentPlayState { get; private set; }
        public EMediaType MediaType { get; private set; }
        public IPlugin OwnerPlugin { get; set; }
        public PlaylistProviderBase PlayListProvider { get; set; }
        public string DisplayMessageMain { get; set; }
        public string DisplayMessageSub { get; set; }
        public bool IsEnableNextButton { get; set; }
        public bool IsEnablePrevButton { get; set; }

        public bool IsPlaying
        {
            get { return CurrentPlayState != PlayStates.STOP; }
        }

        public void Play()
        {
            bool starting = CurrentPlayState == PlayStates.STOP;
            CurrentPlayState = PlayStates.Playing;
            if (starting)
            {
                if (PlayStarted != null)
                {
                    PlayStarted(this);
                }
            }

            if (Played != null)
            {
                Played(this);
            }
        }

        public bool PlayAt(int index, IPlugin owner)
        {
            if (PlayListProvider == null || index < PlayListProvider.FirstIndex || index > PlayListProvider.LastIndex)
            {
                return false;
            }

            PlayListProvider.CurrentIndex = index;
            OwnerPlugin = owner;
            Source = PlayListProvider.Current;
            Current = TimeSpan.Zero;
            CurrentPlayState = PlayStates.STOP;
            Play();
            return true;
        }

        public void PlayNext()
        {
            if (PlayListProvider == null || PlayListProvider.CurrentIndex >= PlayListProvider.LastIndex)
            {
                return;
            }

            PlayListProvider.CurrentIndex++;
            Source = PlayListProvider.Current;
            Current = TimeSpan.Zero;
            CurrentPlayState = PlayStates.Playing;
            if (NextItemPlayed != null)
            {
                NextItemPlayed(this, Source);
            }
        }

        public void Pause()
        {
            CurrentPlayState = PlayStates.PAUSE;
            if (Paused != null)
            {
                Paused(this);
            }
        }

        public void Stop()
        {
            if (CurrentPlayState == PlayStates.STOP)
            {
                return;
            }

            if (PlayStopped != null)
            {
                PlayStopped(this);
            }
            CurrentPlayState = PlayStates.STOP;
            Current = TimeSpan.Zero;
            if (Stopped != null)
            {
                Stopped(this);
            }
        }

        public void Seek(TimeSpan position)
        {
            Current = position;
        }

        public void Close()
        {
            CurrentPlayState = PlayStates.STOP;
            Current = TimeSpan.Zero;
        }

        public void CloseHandle()
        {
        }

        public void ResetMediaPlayControl()
        {
            Current = TimeSpan.Zero;
        }
    }
}
