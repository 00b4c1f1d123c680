/*
 * Shows a details popup for one downloaded podcast media row, and on confirm saves the channel's
 * resume-playback flag to the database and, for audio files, writes the edited tags back into the
 * file. The constructor resolves the row's parent rows, then SetDisplayString reads the file's
 * metadata and fills the labels and the Title…Comment properties. It also decides which fields are
 * editable. The confirm handler reads those same properties and _mediaMetaData back, so it depends
 * on SetDisplayString having run first. If the file is missing or has no metadata, confirm skips
 * the tag write.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Data;

using Evvinor.UI.Dialogs;
using Evvinor.Interface.Database;
using Evvinor.UI.Controls;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Device;

namespace Evvinor.Plugin.Podcaster.Popup
{
    /// <summary>
    /// Interaction logic for DetailInfoPopup.xaml
    /// </summary>
    public partial class DetailInfoPopup : UserControl, IPopupFrame
    {
        /// <summary>
        /// Set only by SetDisplayString, to audio metadata, video metadata or nothing. The confirm
        /// handler writes tags only when this is AudioMetadata.
        /// </summary>
        private MetadataBase _mediaMetaData;
        private DataRow _mediaInfo;
        /// <summary>
        /// Parent row of the POST_MEDIA parent, reached through the EPISODE_CHANNEL relation. Null
        /// when either link is missing.
        /// </summary>
        private DataRow _channelInfo;
        private IPodcastDB _podcastDB;
        /// <summary>
        /// Assigned only after the file is confirmed to exist on disk. It is the target path for
        /// SetMetadata.
        /// </summary>
        private string _filePath;

        #region IPopupFrame ¸â¹ö
        public event Close Closed;
        /// <summary>
        /// Only raises Closed. Any actual hiding of the popup is left to the subscribers.
        /// </summary>
        public void Close()
        {
            if (Closed != null)
            {
                Closed();
            }
        }

        public event SetTitle TitleChange;
        public void SetTitle(string title)
        {
            if (TitleChange != null)
            {
                TitleChange(title);
            }
        }

        private bool _dialogResult;
        /// <summary>
        /// The button handlers set this before calling Close, so Closed subscribers can already
        /// read the outcome.
        /// </summary>
        public bool DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
            }
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// SetDisplayString fills these, and the confirm handler reads them back into the audio
        /// tags. As plain auto-properties they raise no change notification.
        /// </summary>
        public string Title { get; set; }
        public string Publisher { get; set; }
        public string PodcastName { get; set; }
        public string Category { get; set; }
        public string DateReleased { get; set; }
        public string Comment { get; set; }
        public Boolean IsEnableEdit { get; set; }

        #endregion

        /// <summary>
        /// If either argument is null, the constructor returns before InitializeComponent. No UI is
        /// built and no button handlers are attached.
        /// </summary>
        public DetailInfoPopup(DataRow mediaInfo, IPodcastDB podcastDB)
        {
            this._mediaInfo = mediaInfo;
            if (this._mediaInfo == null)
            {
                return;
            }

            this._podcastDB = podcastDB;
            if (this._podcastDB == null)
            {
                return;
            }

            // get episode, channel OriginData
            DataRow channelRow = mediaInfo.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
            if (channelRow != null)
            {
                this._channelInfo = channelRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
            }
       
            InitializeComponent();

            SetDisplayString(mediaInfo);

            this.ui_btnConfirm.Click += new RoutedEventHandler(ui_btnConfirm_Click);
            this.ui_btnCancel.Click += new RoutedEventHandler(ui_btnCancel_Click);
        }

        private void ui_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ui_btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // update the database
            this.DialogResult = true;
            if (this._mediaInfo != null)
            {
                DataRow channelRow = this._mediaInfo.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                if (channelRow != null)
                {
                    // Writes to the database only when the checkbox differs from the stored flag,
                    // so an unchanged box causes no UpdateTable call.
                    if (this.ui_chkLastPlayedContinue.IsChecked != (bool)channelRow["IsLastPlayedContinue"])
                    {
                        channelRow["IsLastPlayedContinue"] = this.ui_chkLastPlayedContinue.IsChecked;

                        // Turning resume off also resets the stored resume position to zero, so an
                        // old position is not reused later.
                        if (this.ui_chkLastPlayedContinue.IsChecked == false)       // ISSUE FIX : LastPlayedContinueTime °øÁý¿¡¼­ ¹®Á¦ ¹ß»ý ¼öÁ¤ÇÔ. 20120104.
                        {           // ISSUE FIX : ¿¹¸¦µé¾î ¿¬¼Ó Àç»ý »óÅÂ¸¦ ²ö´ÂÀÌ À¯Áö°¡ ¸ÂÀ½. 20120418.
                            channelRow["LastPlayedContinueTime"] = TimeSpan.Zero;
                        }

                        this._podcastDB.UpdateTable(channelRow);
                    }
                }
            }
                        
            // Video files and files without metadata skip the tag write entirely. Only the
            // database flag above can change for them.
            if (_mediaMetaData is AudioMetadata)
            {
                _mediaMetaData.Title = this.Title;
                (_mediaMetaData as AudioMetadata).Artist = this.Publisher;
                (_mediaMetaData as AudioMetadata).Album = this.PodcastName;
                int year = (_mediaMetaData as AudioMetadata).Year;
                // Year changes only when DateReleased parses as an integer. For example, "2011"
                // becomes 2011, while "" or "2011-05" leaves the existing year in place.
                if (Int32.TryParse(DateReleased, out year))
                {
                    (_mediaMetaData as AudioMetadata).Year = year;
                }
                (_mediaMetaData as AudioMetadata).Comment = this.Comment;

                // Any failure while writing tags is swallowed, and the popup still closes with
                // DialogResult true.
                try
                {
                    ViewModel.PodcasterMainVM.MetadataManager.SetMetadata(_filePath, _mediaMetaData as AudioMetadata, false, false);
                }
                catch { }
            }

            this.Close();
        }

        private void SetDisplayString(DataRow mediaInfo)
        {
            if (mediaInfo == null)
            {
                return;
            }

            string filePath = mediaInfo["FilePath"] as string;
            // With no path, or no file at that path, nothing is filled and _filePath and
            // _mediaMetaData stay unset.
            if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return;
            }

            _filePath = filePath;

            string mediaType = mediaInfo["Type"] as string;
            string drmProperty = mediaInfo["DRMProperty"] as string;
            long duration = (long)mediaInfo["Duration"];
            
            string downloaded = mediaInfo["DownloadDate"] as string;
            DateTime dtDownloaded = DateTime.MinValue;
            // A null cell, an unparsable value or DateTime.MinValue all show as an empty label. A
            // valid date is re-rendered in the current culture's format.
            if (!DateTime.TryParse(downloaded, out dtDownloaded) || dtDownloaded == DateTime.MinValue)
            {
                downloaded = String.Empty;
            }
            else
            {
                downloaded = dtDownloaded.ToString();
            }
            string lastPlayed = mediaInfo["LastPlayDate"] as string;
            DateTime dtLastPlayed = DateTime.MinValue;
            if (!DateTime.TryParse(lastPlayed, out dtLastPlayed) || dtLastPlayed == DateTime.MinValue)
            {
                lastPlayed = String.Empty;
            }
            else
            {
                lastPlayed = dtLastPlayed.ToString();
            }

            EMediaType eMediaType = EMediaType.ET_INVALID_TYPE;
            string detailMediaType = mediaInfo["DetailMediaType"] as string;
            if (!String.IsNullOrEmpty(detailMediaType))
            {
                // Enum.Parse accepts a member name or comma-separated names for a flags value. An
                // empty cell leaves ET_INVALID_TYPE.
                eMediaType = (EMediaType)Enum.Parse(typeof(EMediaType), detailMediaType);
            }

            // These are flag tests; a nonzero AND means the bit is set. The audio test runs first,
            // so a value with both bits set is treated as audio.
            if ((eMediaType & EMediaType.ET_POSITIVELY_PODCAST) > 0)
            {
                AudioMetadata metaData;
                ViewModel.PodcasterMainVM.MetadataManager.GetAudioMetadata(filePath, out metaData);
                _mediaMetaData = metaData;
            }
            else if ((eMediaType & EMediaType.ET_POSITIVELY_VIDEO) > 0)
            {
                VideoMetadata metaData;
                ViewModel.PodcasterMainVM.MetadataManager.GetVideoMetadata(filePath, out metaData);
                _mediaMetaData = metaData;
            }

            this.ui_tbkFileName.Text = !String.IsNullOrEmpty(filePath) ? System.IO.Path.GetFileName(filePath) : String.Empty;
            this.ui_tbkLocation.Text = !String.IsNullOrEmpty(filePath) ? filePath : String.Empty;
            this.ui_tbkFileFormat.Text = !String.IsNullOrEmpty(mediaType) ? mediaType : String.Empty;
            // An ALLOW value shows the MNU_NotUse resource text. Any other value, including null,
            // is shown as stored.
            this.ui_tbkDRM.Text = (drmProperty == EMediaProperty.ALLOW.ToString()) ? Locale.Resources.Res.MNU_NotUse : drmProperty;

            DataRow channelRow = mediaInfo.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
            // A missing episode row or an empty cell, which the indexer returns as DBNull, shows
            // resume off.
            if (channelRow != null && !(channelRow["IsLastPlayedContinue"] is DBNull))
            {
                this.ui_chkLastPlayedContinue.IsChecked = Convert.ToBoolean(channelRow["IsLastPlayedContinue"]);
            }
            else
            {
                this.ui_chkLastPlayedContinue.IsChecked = false;
            }

            if (_mediaMetaData is VideoMetadata)
            {
                this.ui_grdAudio.Visibility = System.Windows.Visibility.Collapsed;
                this.ui_grdVideo.Visibility = System.Windows.Visibility.Visible;

                this.ui_tbkFileSizeVideo.Text = Converters.LengthStringToDoubleConverter.ConvertToFileSize(_mediaMetaData.FileSize);
                // Duration is taken as seconds. For example, 3725 is displayed as 01:02:05.
                this.ui_tbkPlayingTimeVideo.Text = TimeSpan.FromSeconds(duration).ToString();
                this.ui_tbkCapacityVideo.Text = (_mediaMetaData as VideoMetadata).Width + " X " + (_mediaMetaData as VideoMetadata).Height;
            }
            else if (_mediaMetaData is AudioMetadata)
            {
                this.ui_grdAudio.Visibility = System.Windows.Visibility.Visible;
                this.ui_grdVideo.Visibility = System.Windows.Visibility.Collapsed;

                this.ui_tbkFileSizeAudio.Text = Converters.LengthStringToDoubleConverter.ConvertToFileSize(_mediaMetaData.FileSize);
                this.ui_tbkPlayingTimeAudio.Text = TimeSpan.FromSeconds(duration).ToString();
            }
            else
            {
                // With no metadata, the audio grid is still shown, but its size and playing time
                // are blanked.
                this.ui_grdAudio.Visibility = System.Windows.Visibility.Visible;
                this.ui_grdVideo.Visibility = System.Windows.Visibility.Collapsed;

                this.ui_tbkFileSizeAudio.Text = String.Empty;
                this.ui_tbkPlayingTimeAudio.Text = String.Empty;
            }

            // This is a second type switch for the rate section. When there is no metadata,
            // neither rate grid is changed.
            if (_mediaMetaData is VideoMetadata)
            {
                this.ui_grdRateAudio.Visibility = System.Windows.Visibility.Collapsed;
                this.ui_grdRateVideo.Visibility = System.Windows.Visibility.Visible;

                this.ui_tbkCodecVideo.Text = (_mediaMetaData as VideoMetadata).Codec;
                this.ui_tbkSoundCodec.Text = (_mediaMetaData as VideoMetadata).AudioCodec;
            }
            else if (_mediaMetaData is AudioMetadata)
            {
                // The bit rate is divided by 1000 for display. For example, 128000 shows as 128
                // followed by the MNU_Kbps text.
                this.ui_tbkRateAudio.Text = ((_mediaMetaData as AudioMetadata).BitRate / 1000).ToString() + Locale.Resources.Res.MNU_Kbps;
                this.ui_tbkSamplingRateAudio.Text = ((_mediaMetaData as AudioMetadata).SamplingRate / 1000).ToString() + "kHz";
            }

            this.ui_tbkLastPlayDate.Text = lastPlayed;
            this.ui_tbkAddDate.Text = downloaded;


            // Audio fields are editable only when the file exists and is not read-only. Video is
            // never editable. With no metadata, the database text is shown locked.
            if (_mediaMetaData is AudioMetadata)
            {
                Title = _mediaMetaData.Title;
                Publisher = (_mediaMetaData as AudioMetadata).Artist;
                PodcastName = (_mediaMetaData as AudioMetadata).Album;
                // _channelInfo is null when the episode had no channel parent.
                Category = (_channelInfo != null) ? _channelInfo["Category"] as string : null;
                // Category comes from the channel row rather than the file tags, and the confirm
                // handler never writes it, so it is always locked here.
                this.ui_tbCategory.IsReadOnly = true;
                DateReleased = (_mediaMetaData as AudioMetadata).Year.ToString();
                Comment = (_mediaMetaData as AudioMetadata).Comment;

                string filepath = mediaInfo["FilePath"].ToString();

                if (System.IO.File.Exists(filepath))
                {
                    var file = new FileInfo(filepath);

                    if (file.IsReadOnly)
                    {
                        IsEnableEdit = false;
                        return;
                    }
                    IsEnableEdit = true;
                    return;
                }

                IsEnableEdit = false;

            }
            else if (_mediaMetaData is VideoMetadata)
            {
                IsEnableEdit = false;
                return;
            }
            else
            {
                // Falls back to the POST_MEDIA parent row and its EPISODE_CHANNEL parent for
                // display text, because there are no file tags to read.
                DataRow episodeRow = mediaInfo.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                if (episodeRow != null)
                {
                    Title = episodeRow["Title"].ToString();
                    Publisher = episodeRow["Author"].ToString();
                    DataRow podcastRootRow = episodeRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                    PodcastName = (podcastRootRow != null) ? podcastRootRow["Title"].ToString() : string.Empty;
                    Category = (podcastRootRow != null) ? podcastRootRow["Category"].ToString() : string.Empty;
                    DateTime publishDate = DateTime.Now;
                    // TryParse resets publishDate to MinValue on failure, so an unparsable date
                    // falls back to the current year.
                    if (!DateTime.TryParse(episodeRow["PublishDate"] as string, out publishDate))
                        publishDate = DateTime.Now;
                    DateReleased = publishDate.Year.ToString();
                    Comment = episodeRow["Description"].ToString();
             
                    // The resume option is forced off and disabled in this branch. This overrides
                    // the value set from the database earlier in the method.
                    this.ui_chkLastPlayedContinue.IsChecked = false;
                    this.ui_chkLastPlayedContinue.IsEnabled = false;

                    this.ui_tbTitle.IsReadOnly = true;
                    this.ui_tbPublisher.IsReadOnly = true;
                    this.ui_tbPublisher.IsReadOnly = true;
                    this.ui_tbPodcastName.IsReadOnly = true;
                    this.ui_tbCategory.IsReadOnly = true;
                    this.ui_tbDateReleased.IsReadOnly = true;
                    this.ui_tbComment.IsReadOnly = true;
                }
                    
            }
        }
    }
}
