/*
 * Tracks the download of one podcast media file as a progress task, and keeps the status and
 * percentage columns of its episode and channel rows in step with it. The constructor finds the
 * episode and channel parent rows of the media row, picks an unused file path under the root
 * folder, and marks the rows as waiting. Callers then call Start, report progress through
 * SetProgressValue, and end with Success or Cancel. Both end by calling OnComplete with the
 * JobFrom value: Success passes a MediaInfo built from the downloaded file, and Cancel passes
 * null. Building that MediaInfo reads the file's metadata, writes podcast tags back into it, and
 * may rename an mp4 file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.IO;
using System.Globalization;
using Evvinor.Interface.MainUI;
using Evvinor.Locale.Resources;
using Evvinor.Interface.Database;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.UI.Dialogs;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.ViewModel;

namespace Evvinor.Plugin.Podcaster.Util
{
    internal class DownloadMediaJob : TaskProvider
    {
        /// <summary>
        /// Holds why a job stopped. Cancel turns the value into a title message and then sets
        /// isCanceled, after which both SetProgressValue overloads force the progress to 0.
        /// </summary>
        public enum CurrentJobStatus
        {
            None,
            isCanceled,
            isAuthFail,
            isTimeOut,
            isNotFound,
        }

        public CompleteMediaDownload OnComplete { get; private set; }
        public CurrentJobStatus Status { get; set; }
        public string DownloadURL { get; private set; }
        public string DownloadPath { get; private set; }
        /// <summary>
        /// Set by the caller; Success copies it into MediaInfo.Length.
        /// </summary>
        public long DownloadLength { get; set; }
        /// <summary>
        /// Not read here except to be handed back unchanged to OnComplete.
        /// </summary>
        public JobFrom JobFrom;

        /// <summary>
        /// SetDownloadPath throws when the full chosen path is longer than this.
        /// </summary>
        private const int MaxPathLength = 255;
        private const string URLColumnName = "Url";
        private const string EpisodeProgressColumnName = "DownloadPercentage";
        private const string EpisodeStatusColumnName = "Status";
        private const string EpisodeTitleColumnName = "Title";
        /// <summary>
        /// Same column name as the episode title, but it is only read from the channel row.
        /// </summary>
        private const string ChannelTitleColumnName = "Title";
        private const string MediaTypeColumnName = "Type";

        /// <summary>
        /// IsSame compares jobs against this row by reference.
        /// </summary>
        private DataRow _mediaRow = null;
        private DataRow _episodeRow = null;
        private DataRow _channelRow = null;
        private string _downloadTitle = null;

        /// <summary>
        /// The media row must have an episode parent, and that episode must have a channel parent,
        /// because the title read and the status writes below use both rows.
        /// </summary>
        public DownloadMediaJob(DataRow mediaRow, string downloadRootFolder, CompleteMediaDownload callBack, JobFrom from)
        {
            JobFrom = from;
            _mediaRow = mediaRow;
            OnComplete = callBack;
            DownloadURL = mediaRow[URLColumnName] as string;
            _episodeRow = mediaRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
            if (_episodeRow != null)
            {
                _channelRow = _episodeRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
            }
            _downloadTitle = _episodeRow[EpisodeTitleColumnName] as string;
            // This runs after DownloadURL and _episodeRow are set because SetDownloadPath reads
            // both. It can throw on too many duplicate names or a path that is too long, and it
            // creates the target folder.
            SetDownloadPath(downloadRootFolder, _downloadTitle);
            _episodeRow[EpisodeProgressColumnName] = 0;
            _episodeRow[EpisodeStatusColumnName] = PodcastPostItemStatus.WaitForDownloading.ToString();
            _channelRow[ChannelInfo.ChannelStatusColumnName] = ChannelStatus.Downloading.ToString();
            
            // Until Start is called, the task shows indeterminate progress with a standby title.
            UnitFormat = "%";
            IsIndeterminate = true;
            Title = string.Format("{0} : {1}", Res.MSG_PodcastStandby, _downloadTitle);
        }

        public void Start()
        {
            // Moves the job from waiting to downloading and switches to determinate percentage
            // progress.
            _channelRow[ChannelInfo.ChannelStatusColumnName] = ChannelStatus.Downloading.ToString();
            _episodeRow[EpisodeStatusColumnName] = PodcastPostItemStatus.Downloading.ToString();
            IsIndeterminate = false;
            Title = string.Format(Res.MSG_ProcessDownload, _downloadTitle);
        }

        public void Success()
        {
            _channelRow[ChannelInfo.ChannelStatusColumnName] = ChannelStatus.Normal.ToString();
            _episodeRow[EpisodeStatusColumnName] = PodcastPostItemStatus.New.ToString();
            Title = string.Format("{0} - {1}", _downloadTitle, Res.MSG_DownloaderCompletion);
            // ConvertRowToMediaInfo writes the episode status again depending on whether the file
            // exists. It returns null when the file is missing, so OnComplete can receive null
            // from Success as well as from Cancel.
            OnComplete(ConvertRowToMediaInfo(), JobFrom);
        }

        public void Cancel()
        {
            // Rows deleted or detached while the job ran are skipped, so Cancel still reaches
            // OnComplete.
            if (_channelRow != null && _channelRow.RowState != DataRowState.Deleted && _channelRow.RowState != DataRowState.Detached)
            {
                _channelRow[ChannelInfo.ChannelStatusColumnName] = ChannelStatus.DownloadFail.ToString();
            }
            

            if (_episodeRow != null && _episodeRow.RowState != DataRowState.Deleted && _episodeRow.RowState != DataRowState.Detached)
            {
                _episodeRow[EpisodeStatusColumnName] = PodcastPostItemStatus.DownloadFail.ToString();
            }

            // The title is chosen from the Status the caller set before calling Cancel. None, or
            // an earlier isCanceled, falls through to the generic cancel message.
            if (Status == CurrentJobStatus.isAuthFail)
            {
                Title = string.Format("{0} - {1}", _downloadTitle, Res.MSG_ToWebPasswordError1);
            }
            else if (Status == CurrentJobStatus.isTimeOut)
            {
                Title = string.Format("{0} - {1}", _downloadTitle, Res.MSG_ServerResponseError);
            }
            else if (Status == CurrentJobStatus.isNotFound)
            {
                Title = string.Format("{0} - {1}", _downloadTitle, Res.MSG_PodcastNotAvailableRSSUrl);
            }
            else
            {
                Title = string.Format("{0} - {1}", _downloadTitle, Res.MSG_CancelDownload);
            }

            // Status is overwritten only after the title has used the reason. The
            // SetProgressValue(0) that follows then writes 0 to the row.
            Status = CurrentJobStatus.isCanceled;
            SetProgressValue(0);
            OnComplete(null, JobFrom);
        }

        /// <summary>
        /// Uses integer arithmetic and multiplies first so fractions are not lost. For example, 30
        /// of 120 gives 100 * 30 / 120 = 25. A maxValue of 0 throws DivideByZeroException, and 100
        /// * currentValue has to fit in an int.
        /// </summary>
        public void SetProgressValue(int currentValue, int maxValue)
        {
            if (Status == CurrentJobStatus.isCanceled)
            {
                currentValue = 0;
            }
            _episodeRow[EpisodeProgressColumnName] = 100 * currentValue / maxValue;
            Current = 100 * currentValue / maxValue;
            Max = 100;
        }

        public void SetProgressValue(int percentage)
        {
            if (Status == CurrentJobStatus.isCanceled)
            {
                percentage = 0;
            }
            try
            {
                // If writing to the row fails, the exception is swallowed so that the task's own
                // Current and Max are still updated.
                _episodeRow[EpisodeProgressColumnName] = percentage;
            }
            catch { }
            Current = percentage;
            Max = 100;
        }

        public bool IsSame(DataRow mediaRow)
        {
            // Compares references only, so a different row with equal values does not match.
            if (_mediaRow == mediaRow)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses one of three branches (pdf, video, or everything else as audio), fills the
        /// MediaInfo from metadata, warns the user when metadata failed, and returns null only when
        /// the file no longer exists.
        /// </summary>
        private MediaInfo ConvertRowToMediaInfo()
        {
            MediaInfo tempMediaInfo = new MediaInfo();
            tempMediaInfo.ConvertFromDBRow(_mediaRow);
            tempMediaInfo.FilePath = DownloadPath;
            tempMediaInfo.Length = DownloadLength;

            string mediaType = _mediaRow[MediaTypeColumnName] as string;
            
            bool metadataSuccess = false;
            FileInfo dFileInfo = new FileInfo(tempMediaInfo.FilePath);
            // Because && binds tighter than ||, this branch is taken for a type containing "pdf"
            // or for a .pdf extension, even when the type is null. For example, a null type with
            // path "x.pdf" lands here.
            if (mediaType != null && mediaType.ToLower().Contains("pdf") || dFileInfo.Extension.ToLower().Equals(".pdf"))
            {
                //fail on copy metadata to pdf file because of isn't supporting.
                metadataSuccess = true;
            }
            else if (mediaType != null && mediaType.ToLowerInvariant().Contains("video"))
            {
                try
                {
                    VideoMetadata tempMetadata;
                    // When the read returns false, no fields are filled and metadataSuccess stays
                    // false, which later triggers the warning.
                    if (PodcasterMainVM.MetadataManager.GetVideoMetadata(tempMediaInfo.FilePath, out tempMetadata))
                    {
                        metadataSuccess = true;
                        if (tempMetadata.Extention.ToLower().Equals(".mp4"))
                        {
                            //Podcast metadata inserting to mp4 only
                            tempMetadata.ChannelURL = _episodeRow["ChannelURL"] as string;
                            tempMetadata.EpisodeURL = _mediaRow[URLColumnName] as string;

                            // Copy된 contents 파일과 metadata의 타이틀이 동일해야 하기 때문에
                            // 최종 다운로드 파일명에서 "_copy"를 제거함.
                            // 주의해야 할 것은, 파일명 뒷부분에 우연히도 "_copy"가 포함되어 있지 않아야 함.
                            try
                            {
                                // A failure here is logged and flagged, but the rename and field
                                // filling below still run.
                                PodcasterMainVM.MetadataManager.SetMetadata(tempMediaInfo.FilePath, tempMetadata);
                            }
                            catch (Exception e)
                            {
                                Evvinor.Common.Util.THNRLogger.Log(e.ToString());
                                metadataSuccess = false;
                            }
                            // If File.Move below throws, for example because a file with the
                            // stripped name already exists, the outer catch sets metadataSuccess
                            // to false and FilePath keeps the "_copy" name. For example, "Talk
                            // (D)_copy.mp4" becomes "Talk (D).mp4".
                            int idxOfCopy = tempMediaInfo.FilePath.LastIndexOf("_copy");
                            if (idxOfCopy > 0)
                            {
                                string reFileName = tempMediaInfo.FilePath.Remove(idxOfCopy, 5);
                                System.IO.File.Move(tempMediaInfo.FilePath, reFileName);
                                tempMediaInfo.FilePath = reFileName;
                            }
                        }
                        // Duration is given in seconds by the metadata.
                        tempMediaInfo.Duration = TimeSpan.FromSeconds(tempMetadata.Duration);

                        tempMediaInfo.DetailMediaType = tempMetadata.MediaType;
                        tempMediaInfo.DetailMediaTypeString = PodcasterMainVM.FormatManager.GetMediaTypeString(tempMediaInfo.FilePath);
                        // Video results are always recorded without a DRM property. The audio
                        // branch copies it from the metadata instead.
                        tempMediaInfo.DrmProperty = Interface.Multimedia.EMediaProperty.None;
                        tempMediaInfo.BitRate = tempMetadata.BitRate;
                        tempMediaInfo.AudioCodec = tempMetadata.AudioCodec;
                        tempMediaInfo.VideoCodec = tempMetadata.Codec;
                        tempMediaInfo.DownloadDate = DateTime.Now;
                    }

                }
                catch
                {
                    metadataSuccess = false;
                }
            }
            else
            {
                try
                {
                    AudioMetadata tempMetadata;
                    // Reached for every type that is not pdf or video, including a null type.
                    if (PodcasterMainVM.MetadataManager.GetAudioMetadata(true, tempMediaInfo.FilePath, out tempMetadata))
                    {
                        metadataSuccess = true;
                        tempMetadata.Title = _episodeRow[EpisodeTitleColumnName] as string;
                        tempMetadata.Artist = _episodeRow["Author"] as string;
                        tempMetadata.Album = _channelRow[ChannelTitleColumnName] as string;
                        DateTime tempPubdate = DateTime.Now;
                        // Expects the RFC1123 "r" pattern. A null or unparsable value makes
                        // TryParseExact fail, so the current time is used, and only its Year is
                        // kept.
                        if (!DateTime.TryParseExact(_episodeRow["PublishDate"] as string, "r", CultureInfo.CurrentUICulture, DateTimeStyles.None, out tempPubdate))
                        {
                            tempPubdate = DateTime.Now;
                        }
                        tempMetadata.Year = tempPubdate.Year;
                        tempMetadata.Genre = Res.MNU_Channel;
                        tempMetadata.Comment = _episodeRow["Description"] as string;
                        tempMetadata.QuavilorEpisodeURL = _mediaRow[URLColumnName] as string;
                        tempMetadata.QuavilorPodcastURL = _channelRow["ChannelURL"] as string;
                        try
                        {
                            // As in the video branch, a failed write is flagged while the
                            // remaining fields are still filled.
                            PodcasterMainVM.MetadataManager.SetMetadata(tempMediaInfo.FilePath, tempMetadata, false, false);
                        }
                        catch
                        {
                            metadataSuccess = false;
                        }
                        tempMediaInfo.Duration = TimeSpan.FromSeconds(tempMetadata.Duration);

                       
                        tempMediaInfo.DetailMediaType = tempMetadata.MediaType;
                        tempMediaInfo.DetailMediaTypeString = PodcasterMainVM.FormatManager.GetMediaTypeString(tempMediaInfo.FilePath);
                        tempMediaInfo.DrmProperty = tempMetadata.DRMProperty;
                        tempMediaInfo.BitRate = tempMetadata.BitRate;
                        tempMediaInfo.SamplingRate = tempMetadata.SamplingRate;
                        tempMediaInfo.AudioCodec = tempMetadata.Codec;
                        tempMediaInfo.DownloadDate = DateTime.Now;                       
                    }
                }
                catch
                {
                    metadataSuccess = false;
                }
            }

            // The warning does not stop the result. A file that exists is still returned with
            // whatever fields were filled.
            if (!metadataSuccess)
            {
                EvvinorMessageBox.Show(string.Format("{0}\n{1}", Res.MSG_FailGetAdditionalFileInfo, Res.MSG_NoticeSomeDataWorng));
            }


            // This final existence check decides what Success passes to OnComplete, after any mp4
            // rename.
            if (!File.Exists(tempMediaInfo.FilePath))
            {
                _episodeRow[EpisodeStatusColumnName] = PodcastPostItemStatus.DownloadFail;
                return null;
            }
            else
            {
                _episodeRow[EpisodeStatusColumnName] = PodcastPostItemStatus.New;
                return tempMediaInfo;
            }
        }

        /// <summary>
        /// Builds root\channel\name (date)[_NNN][_copy]ext, trying suffixes until no file with that
        /// name exists, and sets DownloadPath. It throws on too many duplicates or on a path longer
        /// than MaxPathLength.
        /// </summary>
        private void SetDownloadPath(string downloadRootFolder, string title)
        {
            string destFolder = Path.GetFullPath(downloadRootFolder);
            DataRow channelRow = _episodeRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
            string podcastFolderName = ConvertAvailableFileName(channelRow["Title"] as string);
            // The channel folder name is cut to 50 characters before trimming. Trailing spaces and
            // dots are then removed because Windows does not keep them in folder names.
            if (podcastFolderName.Length > 50) podcastFolderName = podcastFolderName.Substring(0, 50);
            if (!String.IsNullOrEmpty(podcastFolderName))
            {
                podcastFolderName = podcastFolderName.TrimStart();
                podcastFolderName = podcastFolderName.TrimEnd();
                podcastFolderName = podcastFolderName.TrimEnd(new char[] { '.' });
            }
            destFolder += @"\" + podcastFolderName + @"\";

            // If the title is empty, the URL's file name without its extension is used. Otherwise
            // the trimmed title is used. Either way it is cleaned of illegal characters and cut to
            // 50 characters.
            string filename = string.IsNullOrEmpty(title) ? ConvertAvailableFileName(Path.GetFileNameWithoutExtension(DownloadURL)).Length > 50 ? ConvertAvailableFileName(Path.GetFileNameWithoutExtension(DownloadURL)).Substring(0, 50) : ConvertAvailableFileName(Path.GetFileNameWithoutExtension(DownloadURL)) : ConvertAvailableFileName(title.Trim()).Length > 50 ? ConvertAvailableFileName(title.Trim()).Substring(0, 50) : ConvertAvailableFileName(title.Trim());

            // Uses the download day, not the episode's publish date.
            string pubDate = DateTime.Now.ToString("yyyy_MM_dd");
            string extention = Path.GetExtension(DownloadURL);
            // Strips a query string that follows the extension. For example, a URL ending in
            // "ep.mp3?x=1" gives ".mp3?x=1", which becomes ".mp3".
            if (extention.Contains("?"))
            {
                extention = extention.Substring(0, extention.IndexOf("?"));
            }
            extention = ConvertAvailableFileName(extention);
            // The five-character limit includes the leading dot.
            if (extention.Length > 5)
            {
                extention = extention.Substring(0, 5);
            }
            // First tries "Ep (D).mp3", then "Ep (D)_001.mp3" and so on. cnt reaches 1000 right
            // after the _999 candidate is built, so the last name checked for existence is _998.
            // Only mp4 names carry "_copy", which ConvertRowToMediaInfo later removes.
            int cnt = 0;
            string downloadFile;
            do
            {
                if (extention.ToLower().Equals(".mp4"))
                {
                    if (cnt == 0)
                        downloadFile = String.Format("{0}{1} ({2}){3}{4}", destFolder, filename, pubDate, "_copy", extention);
                    else
                        downloadFile = String.Format("{0}{1} ({2})_{3:000}{4}{5}", destFolder, filename, pubDate, cnt, "_copy", extention);
                }
                else
                {
                    if (cnt == 0)
                        downloadFile = String.Format("{0}{1} ({2}){3}", destFolder, filename, pubDate, extention);
                    else
                        downloadFile = String.Format("{0}{1} ({2})_{3:000}{4}", destFolder, filename, pubDate, cnt, extention);
                }

                cnt++;
                if (cnt >= 1000)
                {
                    throw new Exception("Duplicated filename is so many!");
                }
            }
            while (File.Exists(downloadFile));

            // Both checks run before the folder is created, so a throw leaves no new directory
            // behind.
            if (downloadFile.Length > MaxPathLength)
            {
                throw new Exception("Path length overflow!! -" + downloadFile);
            }

            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
            DownloadPath = downloadFile;



        }

        private string ConvertAvailableFileName(string orgFileName)
        {
            if (string.IsNullOrEmpty(orgFileName))
            {
                return string.Empty;
            }
            string availableFileName = orgFileName;
            availableFileName = availableFileName.Replace("http://", "");
            availableFileName = availableFileName.Replace('/', '_');
            availableFileName = availableFileName.Replace(':', '_');
            availableFileName = availableFileName.Replace('*', '_');
            availableFileName = availableFileName.Replace('?', '_');
            availableFileName = availableFileName.Replace('\"', '_');
            availableFileName = availableFileName.Replace('\\', '_');
            availableFileName = availableFileName.Replace('<', '_');
            availableFileName = availableFileName.Replace('>', '_');
            availableFileName = availableFileName.Replace('|', '_');
            availableFileName = availableFileName.Replace('\r', '_');
            availableFileName = availableFileName.Replace('\n', '_');

            // Also replaces the platform's invalid path characters, which covers control
            // characters not listed above.
            foreach (char invalidChar in Path.InvalidPathChars)
            {
                availableFileName = availableFileName.Replace(invalidChar, '_');
            }

            return availableFileName;
        }
    }
}
