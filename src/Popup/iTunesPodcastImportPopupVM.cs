/*
 * Reads the iTunes library on a background thread, groups its podcast tracks by channel URL, and
 * fills ChannelList with one checkable row per channel. SetDispatcher must be called before
 * ListingiTunesPodcast, because the worker adds each row through that dispatcher. Confirm builds a
 * map from each checked channel URL to its episodes, or to null when downloaded episodes are not
 * imported, then closes the popup with DialogResult true. Cancel closes it with false, and
 * GetAllEpisodePaths returns the map afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Threading;

using Evvinor.Common.Metadata;
using Evvinor.Common.Util;
using Evvinor.MVVM;
using Evvinor.UI.Dialogs;
using Evvinor.Interface.Database;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Locale.Resources;
using Evvinor.Plugin.ContentsManagerLib;


namespace Evvinor.Plugin.Podcaster.Popup
{
    class iTunesPodcastImportPopupVM : ViewModelBase, INotifyPropertyChanged

    {
        private bool _IsListhaveItunesItem;

        /// <summary>
        /// Written by the worker thread: channel URL maps to the channel title and its episodes.
        /// The worker replaces it with a new dictionary on each listing run.
        /// </summary>
        private Dictionary<string, Episodes> channelEpisodes;

        private Thread ListingiTunesPodcastThread { get; set; }

        public Dispatcher uiDispatcher;

        private iTunesPodcastImportPopup _view;
        
        private IPlugin Plugin;
        private IPodcastDB PodcastDB;

        private bool _ImportDownloadEpisode;

        private bool _showLoadingAnimation;

        public static int nSuccessCount = 0;

        
        public bool IsListhaveItunesItem
        {
            get { return _IsListhaveItunesItem; }
            set
            {
                if (_IsListhaveItunesItem != value)
                {
                    _IsListhaveItunesItem = value;
                    OnPropertyChanged("IsListhaveItunesItem");
                }
            }
        }

        public void SetDispatcher(Dispatcher _uiDispatcher)
        {
            uiDispatcher = _uiDispatcher;
        }

        public ObservableCollection<EpisodeDummy> ChannelList { get; set; }

        public bool ImportDownloadEpisode
        {
            get { return _ImportDownloadEpisode; }
            set
            {
                if (_ImportDownloadEpisode != value)
                {
                    _ImportDownloadEpisode = value;
                    OnPropertyChanged("ImportDownloadEpisode");
                }
            }
        }

        public iTunesPodcastImportPopupVM(IPlugin plugin, IPodcastDB podcastDB)
        {
            Plugin = plugin;
            PodcastDB = podcastDB;
            ChannelList = new ObservableCollection<EpisodeDummy>();
        }

        /// <summary>
        /// Unlike the other properties, this one raises PropertyChanged on every set, even when the
        /// value is unchanged.
        /// </summary>
        public bool ShowLoadingAnimation
        {
            get { return _showLoadingAnimation; }
            set
            {
                _showLoadingAnimation = value;
                OnPropertyChanged("ShowLoadingAnimation");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        #endregion

        public void ListingiTunesPodcast()
        {
            ITunesHelper iTunesHelper = new ITunesHelper();
            
            ListingiTunesPodcastThread = new Thread(new ParameterizedThreadStart(ImportiTunesPodcastWorker));
            // A background thread does not keep the process running on exit. The STA apartment has
            // to be set before Start, as SetApartmentState requires.
            ListingiTunesPodcastThread.IsBackground = true;
            ListingiTunesPodcastThread.SetApartmentState(System.Threading.ApartmentState.STA);
            // Set before the worker starts, since a worker that ends at once clears it.
            ShowLoadingAnimation = true;
            ListingiTunesPodcastThread.Start(iTunesHelper);
        }

        private void ImportiTunesPodcastWorker(Object helper)
        {
            // When no library XML file exists, the map is only emptied, so no rows are added and
            // IsListhaveItunesItem ends false.
            if (File.Exists(((ITunesHelper)helper).GetLibraryXMLPath()))
            {
                List<ITunesHelper.Track> podcastList = ((ITunesHelper)helper).GetFile();

                Episode episode = null;
                Episodes episodeItem = null;
                List<Episode> episodes = null;
                channelEpisodes = new Dictionary<string, Episodes>();

                foreach (ITunesHelper.Track track in podcastList)
                {
                    // Only podcast tracks are read. Each one gets a new Episode, Episodes group
                    // and list, but the group is stored only when its channel URL is new.
                    if (track.IsPodcast)
                    {
                        EMediaType filetype = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(track.Location);

                        episode = new Episode();
                        episodeItem = new Episodes();
                        episodes = new List<Episode>();

                        // The video flag is tested first, so a file that carries both the video
                        // and the podcast flag is read as video. Video channels are keyed by the
                        // ChannelURL from the video metadata, audio channels by the iTunes podcast
                        // URL.
                        if ((filetype & EMediaType.ET_POSITIVELY_VIDEO) == EMediaType.ET_POSITIVELY_VIDEO)
                        {    
                            VideoInfo videoInfo = new VideoInfo(track.Location);
                            
                            Evvinor.Common.Metadata.VideoFileInfo videoFileInfo = new Evvinor.Common.Metadata.VideoFileInfo();
                            videoFileInfo.GetFileInfo(ref videoInfo, false, true);
                            
                            // Video tracks whose metadata has no channel URL are skipped.
                            if (!String.IsNullOrEmpty(videoInfo.ChannelURL))
                            {
                                episode.episodeDownURL = videoInfo.EpisodeURL; // Episode url 
                                episode.episodeFilepath = track.Location; // Episode file path
                                episode.fileSize = videoInfo.FileSize; // Episode file size
                                episode.playtime = videoInfo.PlayLength;
                                episode.mediaType = filetype;

                                episodes.Add(episode);
                                episodeItem.channelTitle = videoInfo.Album; //Channel title
                                episodeItem.episodes = episodes;


                                // The first episode of a channel stores its new group; later
                                // episodes are added to the group already stored, and their own
                                // new group is dropped. For example, three tracks sharing one URL
                                // give one entry holding three episodes.
                                if (!channelEpisodes.ContainsKey(videoInfo.ChannelURL))
                                {
                                    channelEpisodes.Add(videoInfo.ChannelURL, episodeItem);
                                }
                                else
                                {
                                    channelEpisodes[videoInfo.ChannelURL].episodes.Add(episode);
                                }
                            }
                        }
                        else if ((filetype & EMediaType.ET_POSITIVELY_PODCAST) == EMediaType.ET_POSITIVELY_PODCAST)
                        {
                            MusicInfo musicInfo = new MusicInfo(track.Location);

                            // The using block disposes the MP3 reader once the tags are read into
                            // musicInfo.
                            using (MP3FileInfo mp3FileInfo = new MP3FileInfo())
                            {
                                mp3FileInfo.GetFileInfo(ref musicInfo);
                            }

                            // Audio tracks without an iTunes podcast URL in their tags are
                            // skipped.
                            if(!String.IsNullOrEmpty(musicInfo.ITunesPodcastURL))
                            {
                                episodeItem.channelTitle = musicInfo.Album;

                                episode.episodeDownURL = musicInfo.EpisodeDownloadURL;
                                episode.episodeFilepath = track.Location;
                                episode.fileSize = musicInfo.FileSize;
                                episode.mediaType = filetype;
                                episode.playtime = musicInfo.PlayLength;

                                episodes.Add(episode);
                                episodeItem.episodes = episodes;

                                if (!channelEpisodes.ContainsKey(musicInfo.ITunesPodcastURL))
                                {
                                    channelEpisodes.Add(musicInfo.ITunesPodcastURL, episodeItem);
                                }
                                else
                                {
                                    channelEpisodes[musicInfo.ITunesPodcastURL].episodes.Add(episode);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                channelEpisodes = new Dictionary<string, Episodes>();
            }

            foreach (KeyValuePair<string, Episodes> item in channelEpisodes)
            {
                EpisodeDummy dummy = new EpisodeDummy();
                // The localized format string receives the channel's episode count.
                dummy.Count = string.Format(Res.MSG_ContentsInfoPodcast, item.Value.episodes.Count);
                dummy.Name = item.Value.channelTitle;
                dummy.Episodes = item.Value.episodes;

                double episodeTotalByteSize = 0;
                foreach (Episode eachEpisode in item.Value.episodes)
                {
                    episodeTotalByteSize += eachEpisode.fileSize;
                }

                // Sizes are summed in bytes, then divided by 1,048,576 to give megabytes:
                // 3,145,728 + 2,097,152 bytes give 5.0, shown as "5". The "##" format prints no
                // decimals.
                episodeTotalByteSize /= (1024 * 1024);
                dummy.Size = episodeTotalByteSize.ToString("##");

                dummy.ChannelURL = item.Key;
                           

                // Each row is added on the dispatcher's thread, where WPF views bound to
                // ChannelList expect collection changes to happen. Invoke waits until the add is
                // done.
                uiDispatcher.Invoke(new System.Action(() =>
                    {
                        this.ChannelList.Add(dummy);
                    }), null);
            }

            // Runs after every row has been added, so the animation stops and the empty flag is
            // set only once the list is final.
            ShowLoadingAnimation = false;

            if (this.ChannelList.Count < 1)
                IsListhaveItunesItem = false;
            else
                IsListhaveItunesItem = true;
        }



        private bool _isAddItemWorking;
        /// <summary>
        /// Plain property; setting it raises no change notification.
        /// </summary>
        public bool IsAddItemWorking
        {
            get { return _isAddItemWorking; }
            set { _isAddItemWorking = value; }
        }

        #region ConfirmCommand


        RelayCommand _ConfirmCommand;

        public ICommand ConfirmCommand
        {
            get
            {
                // The command is created on first access, and the same instance is returned to
                // every binding after that.
                if (_ConfirmCommand == null)
                {
                    _ConfirmCommand = new RelayCommand(ConfirmCommand_Execute, ConfirmCommand_CanExecute);
                }

                return _ConfirmCommand;
            }
        }

        /// <summary>
        /// Returns true at the first checked row. It returns false when the list is empty or no row
        /// is checked.
        /// </summary>
        public bool ConfirmCommand_CanExecute(object sender)
        {
            foreach (EpisodeDummy es in this.ChannelList)
                if (es.IsChecked)
                    return true;
            return false;
        }

        private Dictionary<string, List<Episode>> channelEpisodeDic;

        public void ConfirmCommand_Execute(object sender)
        {
            channelEpisodeDic = new Dictionary<string, List<Episode>>();
           
            // With ImportDownloadEpisode on, each checked channel URL maps to its episode list;
            // with it off, each maps to null. ContainsKey keeps the first entry if a URL occurs
            // twice, instead of letting Add throw.
            if (ImportDownloadEpisode)
            {
                foreach (EpisodeDummy each in ChannelList)
                {
                    if (each.IsChecked)
                    {
                        if (!channelEpisodeDic.ContainsKey(each.ChannelURL))
                        {
                            channelEpisodeDic.Add(each.ChannelURL, each.Episodes);
                        }
                    }
                }
            }
            else
            {
                foreach (EpisodeDummy each in ChannelList)
                {
                    if (each.IsChecked)
                    {
                        if (!channelEpisodeDic.ContainsKey(each.ChannelURL))
                        {
                            channelEpisodeDic.Add(each.ChannelURL, null);
                        }
                    }
                }

            }

            // The sender is the command parameter. If it is not the popup, the map is still built,
            // but nothing is closed.
            iTunesPodcastImportPopup iTunesPodcastImportPopup = sender as iTunesPodcastImportPopup;
            if (iTunesPodcastImportPopup != null)
            {
                iTunesPodcastImportPopup.DialogResult = true;
                iTunesPodcastImportPopup.Close();
            }
        }
        #endregion



        #region CancelCommand

        RelayCommand _CancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                if (_CancelCommand == null)
                {
                    _CancelCommand = new RelayCommand(CancelCommand_Execute,
                                                        canexecute => true);
                }

                return _CancelCommand;
            }
        }

        /// <summary>
        /// Leaves channelEpisodeDic untouched, so it stays null if Confirm never ran.
        /// </summary>
        public void CancelCommand_Execute(object sender)
        {
            iTunesPodcastImportPopup iTunesPodcastImportPopup = sender as iTunesPodcastImportPopup;
            if (iTunesPodcastImportPopup != null)
            {
                iTunesPodcastImportPopup.DialogResult = false;
                iTunesPodcastImportPopup.Close();
            }
        }

        #endregion

        /// <summary>
        /// Returns null until ConfirmCommand_Execute has run; after that it returns the dictionary
        /// built by the latest confirm.
        /// </summary>
        public Dictionary<string,List<Episode>> GetAllEpisodePaths()
        {
            return channelEpisodeDic;
        }
    }
}
