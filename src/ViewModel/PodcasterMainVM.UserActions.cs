/*
 * Handles user-triggered channel refreshes, episode downloads, cancellations, sends to a device
 * and deletions, all working on DataRows of the channel, episode and media tables linked by the
 * EPISODE_CHANNEL and POST_MEDIA relations. UpdateChannel marks a channel Connecting and queues a
 * feed request, and OnReponseUpdateChannel receives the result, reports failures, merges episodes
 * into the database and then, through the UI dispatcher, starts auto-downloads and any downloads
 * queued for that channel. EpisodeDownload passes each media child row to the download manager,
 * and OnMediaDownloadComplete stores the finished media, refreshes counts and the player, and then
 * retries pending device sends. Two dictionaries are shared between these steps:
 * _downloadAfterAdded holds media URLs per channel URL until its refresh completes, and
 * _sendAfterAdded holds sends until the media is on disk; the callbacks consume and remove their
 * entries.
 */
#region

using GongSolutions.Wpf.DragDrop;
using Evvinor.Interface.Database;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Properties;
using SimpleJson;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.View;
using Evvinor.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

#endregion

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public partial class PodcasterMainVM : ViewModelBase, IDisposable, IDragSource, IDropTarget, IDragInfoObject
    {
        #region  User Action

        /// <summary>
        /// Starts a feed refresh for one channel row and returns None once the request is queued;
        /// the feed result arrives later in OnReponseUpdateChannel, not in this return value.
        /// </summary>
        private AddResult UpdateChannel(DataRow channelRow, bool isSubscript, bool isAllUpdate)
        {
            if (channelRow == null)
            {
                return AddResult.Unknown;
            }

            // Only channels at rest, whose last update or download failed, or that are still
            // downloading, may be refreshed. A channel already in Connecting is
            // reported as InUpdating, and any other status returns Unknown without touching the
            // row.
            if (channelRow["Status"].ToString() != ChannelStatus.UpdateFail.ToString() &&
                channelRow["Status"].ToString() != ChannelStatus.Normal.ToString() &&
                channelRow["Status"].ToString() != ChannelStatus.ConnectionFail.ToString() &&
                channelRow["Status"].ToString() != ChannelStatus.DownloadFail.ToString() &&
                channelRow["Status"].ToString() != ChannelStatus.Downloading.ToString())
            {
                if (channelRow["Status"].ToString() == ChannelStatus.Connecting.ToString())
                {
                    return AddResult.InUpdating;
                }
                else
                {
                    return AddResult.Unknown;
                }
            }

            // The subscription flag is written before the table update so that it is stored, and
            // the response handler reads it back from this row.
            channelRow["SubscriptChannel"] = isSubscript;

            // Resetting LastUpdateDate to DateTime.MinValue in RFC 1123 ("r") form makes every
            // feed episode newer than the stored date, so the response handler considers all of
            // them rather than only recent ones. This happens on a full update or when the channel
            // keeps zero posts.
            if (isAllUpdate)
            {
                channelRow["LastUpdateDate"] = DateTime.MinValue.ToUniversalTime().ToString("r");
            }
            else if (channelRow["MaintainedPostCount"].ToString() == "0")
            {
                channelRow["LastUpdateDate"] = DateTime.MinValue.ToUniversalTime().ToString("r");
            }

            _podcastDB.UpdateChannelsTable();

            string channelURL = channelRow[ChannelURLColumn] as string;
            // While the row stays Connecting, a repeated call for the same channel returns
            // InUpdating instead of queuing a second request.
            channelRow["Status"] = ChannelStatus.Connecting.ToString();

            channelURL = channelURL.Trim();
            // Files go under the host's default folder plus DefaultFolderName, and the job is
            // tagged JobFrom.PC.
            _feedManager.Request(channelURL, _pluginHost.EnvironVar.DefaultFolder + DefaultFolderName,
                FeedJobType.UpdateChannel, OnReponseUpdateChannel, JobFrom.PC);

            return AddResult.None;
        }

        /// <summary>
        /// Looks up the channel by URL and refreshes the first matching row. Returns Unknown for an
        /// empty URL or when no channel row matches.
        /// </summary>
        public AddResult UpdateChannel(string channelURL, bool isSubscript)
        {
            DataRow[] result = GetChannelURLDuplicated(channelURL);

            if (channelURL == null || channelURL.Length == 0)
            {
                return AddResult.Unknown;
            }

            if (result == null || result.Length == 0)
            {
                return AddResult.Unknown;
            }

            return UpdateChannel(result[0], isSubscript);
        }

        /// <summary>
        /// Also remembers which media URLs to download once the refresh finishes, but only when the
        /// request was actually queued. If the channel URL already has a queued list, that list is
        /// kept and the new one is dropped.
        /// </summary>
        public AddResult UpdateChannel(string channelURL, bool isSubscript, List<string> downloadAfterUpdated)
        {
            AddResult addRet = AddResult.None;
            if ((addRet = UpdateChannel(channelURL, isSubscript)) == AddResult.None)
            {
                if (!_downloadAfterAdded.ContainsKey(channelURL))
                {
                    _downloadAfterAdded.Add(channelURL, downloadAfterUpdated);
                }
            }

            return addRet;
        }

        /// <summary>
        /// Runs for both failed and successful feed jobs. On failure it shows a message and marks
        /// the channel state, then still merges whatever episodes the result carries into the
        /// database.
        /// </summary>
        void OnReponseUpdateChannel(FeedJob result)
        {
            ChannelInfo newChannel = result.ResultParam as ChannelInfo;
            if (result.JobResult != FeedFailReason.None)
            {
                string channelName = string.IsNullOrEmpty(newChannel.Title) ? newChannel.ChannelURL : newChannel.Title;
                // Names longer than MaxPathNameLength are cut to their first 47 characters plus
                // "..." for the message box.
                if (channelName.Length > MaxPathNameLength)
                {
                    channelName = channelName.Substring(0, 47) + "...";
                }

                string errMsg = string.Empty;
                // TimeOut, InValid and AuthFail set ConnectionFail; NetworkFail and Unknown set
                // DownloadFail. Any other reason leaves the message empty and the state unchanged.
                switch (result.JobResult)
                {
                    case FeedFailReason.TimeOut:

                        errMsg = string.Format("{0}\n{1}", Res.MSG_UnstableConnection, Res.MSG_TryAgain);
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.ConnectionFail;

                        break;
                    case FeedFailReason.NetworkFail:

                        errMsg = string.Format("{0}\n{1}", Res.MSG_UnstableConnection, Res.MSG_TryAgain);
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.DownloadFail;

                        break;
                    case FeedFailReason.InValid:

                        errMsg = string.Format("{0}\n{1}", Res.MSG_InvalidRssError, Res.MSG_InputRightURL);
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.ConnectionFail;

                        break;
                    case FeedFailReason.Unknown:

                        errMsg = Res.MSG_Unknown;
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.DownloadFail;

                        break;
                    case FeedFailReason.AuthFail:

                        errMsg = Res.MSG_ToWebPasswordError1;
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.ConnectionFail;

                        break;
                }

                // Literal "\n" sequences in the resource text become real line breaks. A blank
                // line follows, then the channel name in brackets.
                EvvinorMessageBox.Show(string.Format("{0}{1}[{2}]",
                                    errMsg.Replace("\\n", Environment.NewLine), Environment.NewLine + Environment.NewLine, channelName), Res.MNU_Error);
            }

            // The stored post count is kept so that the channel can be collapsed at the end if the
            // number of posts changed.
            int oldMaxPostCount = 0;
            bool isSubscriptChannel = false;
            DataRow[] channelInfo = GetChannelURLDuplicated(newChannel.ChannelURL);
            // Stays at the current time only when no stored row exists, so only episodes published
            // from now on are added. If the stored date fails to parse, TryParseExact sets it to
            // DateTime.MinValue, so every episode passes the date check.
            DateTime lastUpdatedTime = DateTime.Now;
            if (channelInfo != null && channelInfo.Length > 0)
            {
                isSubscriptChannel = (bool)channelInfo[0]["SubscriptChannel"];
                newChannel.SubscriptChannel = isSubscriptChannel;

                DateTime.TryParseExact(channelInfo[0]["LastUpdateDate"].ToString(),
                                      "r", CultureInfo.CurrentUICulture,
                                      DateTimeStyles.None, out lastUpdatedTime);

                // A failed job may carry no usable title, so the stored title is kept.
                if (result.JobResult != FeedFailReason.None)
                {
                    newChannel.Title = channelInfo[0]["Title"] as string;
                }

                DataRow[] postRow = channelInfo[0].GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                oldMaxPostCount = postRow.Length;
                // A stored episode is deleted only when the new feed no longer lists its PostGuid
                // and its status is DownloadFail. For example, a failed post whose GUID has left
                // the feed is removed, while a downloaded post in the same position stays.
                foreach (DataRow post in postRow)
                {
                    bool isExist = false;
                    foreach (PodcastEpisode episode in newChannel.ChannelItemCollection)
                    {
                        if ((post["PostGuid"] as string) == episode.PostGuid)
                        {
                            isExist = true;
                            break;
                        }
                    }

                    if (!isExist)
                    {
                        if ((post["Status"] as string) == PodcastPostItemStatus.DownloadFail.ToString())
                        {
                            DeleteEpisode(post);
                        }
                    }
                }
            }

            // 업데이트 후 다운로드 대상
            List<string> toAddMedias = null;
            // The queued list is taken and removed here so it runs at most once per refresh. If a
            // database write below fails, the list is already gone and is not retried.
            if (_downloadAfterAdded.ContainsKey(newChannel.ChannelURL))
            {
                toAddMedias = _downloadAfterAdded[newChannel.ChannelURL];
                _downloadAfterAdded.Remove(newChannel.ChannelURL);
            }

            // If the channel write fails, nothing below runs: no episodes are added, no downloads
            // start and the view is not refreshed.
            if (!_podcastDB.UpdateChannelData(newChannel))
            {
                Log("UpdateChannel FAIL!!!");
                return;
            }

            if (channelInfo != null && channelInfo.Length > 0 && newChannel.ChannelItemCollection != null)
            {
                // The item collection is copied into a new list before it is passed, so
                // RemoveDuplicatedEpisode works on its own list.
                RemoveDuplicatedEpisode(channelInfo[0], (from item in newChannel.ChannelItemCollection select item).ToList<PodcastEpisode>());
            }

            foreach (PodcastEpisode episode in newChannel.ChannelItemCollection)
            {
                // For an unsubscribed channel with queued media, only episodes whose media URL was
                // queued are stored. All other episodes are skipped, even new ones, and the date
                // check below does not apply to them.
                if (!newChannel.SubscriptChannel && toAddMedias != null && toAddMedias.Count > 0) //먼저 다운 받는 애들
                {
                    foreach(string mediaToAdd in toAddMedias)
                    {
                        if(mediaToAdd == episode.Media.URL)
                        {
                            if (_podcastDB.IsExistPost(episode.PostGuid))
                            {
                                // This continue only moves on to the next queued URL. It skips
                                // storing a post that already exists.
                                continue;
                            }

                            if (!_podcastDB.UpdateEpisodeData(episode as EpisodeInfo))
                            {
                                Log("UpdateEpisode FAIL!!!");
                                return;
                            }
                        }
                    }

                    continue;
                }

                //날짜가 지난 아이템은 할 필요가 없다
                if (DateTime.Compare(episode.PublishDate, lastUpdatedTime) < 0)
                {
                    continue;
                }

                // Posts already stored under the same PostGuid are not written again, so
                // refreshing a channel does not duplicate its episodes.
                if (_podcastDB.IsExistPost(episode.PostGuid))
                {
                    continue;
                }

                // A single failed episode write ends the handler. Later episodes, the count
                // update, the downloads and the view refresh are all skipped.
                if (!_podcastDB.UpdateEpisodeData(episode as EpisodeInfo))
                {
                    Log("UpdateEpisode FAIL!!!");
                    return;
                }
            }

            if (channelInfo != null && channelInfo.Length > 0)
            {
                UpdateChannelPostItemCount(channelInfo[0]);
            }

            // Auto-download applies only to subscribed channels after a successful fetch. It is
            // posted to the application dispatcher, so it runs on the UI thread after this handler
            // returns.
            if (isSubscriptChannel &&
                result.JobResult == FeedFailReason.None)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // 신규 item이고 자동 다운로드 이면 다운로드 요청
                    List<PodcastEpisode> sortedList = (from item in newChannel.ChannelItemCollection
                                                          orderby item.PublishDate descending
                                                          select item).ToList<PodcastEpisode>();

                    // The feed's own AutoDownloadPostCount is only the fallback. The stored row
                    // overrides it, and its column holds a long, so it is cast twice.
                    int updateCount = newChannel.AutoDownloadPostCount;
                    bool useDefaultCount = false;

                    DataRow channelRow = _podcastDB.GetChannelRow(newChannel.ChannelURL);
                    if (channelRow != null)
                    {
                        updateCount = (int)((long)channelRow["AutoDownloadPostCount"]);
                        useDefaultCount = (bool)channelRow["UseDefaultSetting"];
                    }

                    // For example, with UseDefaultSetting true, a default count of 3 and 10
                    // episodes, the newest 3 are requested. With a stored count of 5 and only 2
                    // episodes, 2 are requested.
                    int count = Math.Min(useDefaultCount ? Settings.Default.DefaultUpdateSettingCount : updateCount, sortedList.Count);

                    for (int autodown = 0; autodown < count; autodown++)
                    {
                        // Episodes already downloaded or in progress return early inside
                        // EpisodeDownload. A GUID with no post row returns WrongUrl.
                        EpisodeDownload(_podcastDB.GetPostRow(sortedList[autodown].PostGuid));    
                    }
                }));
            }

            // PC download가 성공적이었을 경우 download after add 된 파일들을 다운로드 시도
            if (toAddMedias != null && result.JobResult == FeedFailReason.None)
            {
                // Queued URLs are downloaded only after the episodes above are in the tables,
                // because EpisodeDownloadFromMediaURL finds them through the media table. If
                // auto-download already started one of them, it reports AlreadyDownloading.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    EpisodeDownloadFromMediaURL(toAddMedias);
                }));
            }

            if (channelInfo != null && channelInfo.Length > 0)
            {
                DataRow[] postRow = channelInfo[0].GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                if (oldMaxPostCount != postRow.Length)
                {
                    // A change in the number of child posts collapses the channel in the view.
                    channelInfo[0]["IsExpanded"] = false;
                }
            }

            if (_mainView == null)
            {
                return;
            }

            _mainView.ListTypeView.UpdateDisplayStatusInfo();
        }

        /// <summary>
        /// Returns one result per live episode row of the channel. A null row yields a single
        /// WrongUrl.
        /// </summary>
        private List<MediaDownloadResult> ChannelDownload(DataRow channelRow)
        {
            if (channelRow == null)
            {
                return new List<MediaDownloadResult>() { MediaDownloadResult.WrongUrl };
            }

            // Child episodes come through the EPISODE_CHANNEL relation, so only this channel's
            // posts are downloaded.
            DataRow[] episodeRows = channelRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

            List<MediaDownloadResult> result = new List<MediaDownloadResult>();

            foreach (DataRow eachEpisode in episodeRows)
            {
                // Deleted or detached rows cannot be read.
                if (eachEpisode.RowState != DataRowState.Deleted &&
                    eachEpisode.RowState != DataRowState.Detached)
                {
                    result.Add(EpisodeDownload(eachEpisode));
                }
            }

            return result;
        }

        /// <summary>
        /// This function registered Url of media to request downloading after channel update.
        /// </summary>
        public bool EpisodeDownloadFromMediaURL(List<string> episodeMediaURL, string channelURL)
        {
            // Returns false and queues nothing when no channel row matches the URL.
            DataRow[] result = GetChannelURLDuplicated(channelURL);

            if (result == null || result.Length == 0)
            {
                return false;
            }

            if (_downloadAfterAdded.ContainsKey(channelURL))
            {
                foreach (string media in episodeMediaURL)
                {
                    // New URLs are appended to the list already queued for the channel. When none
                    // exists, the caller's list object itself is stored, so later appends also
                    // change the caller's list.
                    _downloadAfterAdded[channelURL].Add(media);
                }
            }
            else
            {
                _downloadAfterAdded.Add(channelURL, episodeMediaURL);
            }

            return true;
        }

        /// <summary>
        /// This function's requserted from channel service.
        /// </summary>
        public List<MediaDownloadResult> EpisodeDownloadFromMediaURL(List<string> episodeMediaURLList)
        {
            // Gives at least one result per URL, and one result per matching media row. For
            // example, a URL held by two live media rows adds two results, and a URL held by none
            // adds one WrongUrl.
            List<MediaDownloadResult> returnList = new List<MediaDownloadResult>();
            foreach (string eachURL in episodeMediaURLList)
            {
                // A URL that no media row holds gives one WrongUrl.
                int resultCount = returnList.Count;
                foreach (DataRow mediaInfo in _mediaTable.Rows)
                {
                    if (mediaInfo.RowState != DataRowState.Detached && mediaInfo.RowState != DataRowState.Deleted &&
                        eachURL == mediaInfo["Url"] as string)
                    {
                        DataRow podcastInfo = mediaInfo.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                        if (podcastInfo != null)
                        {
                            // ChannelService as the source means the completion handler does not
                            // send the PC download log for this job.
                            returnList.Add(EpisodeDownload(podcastInfo, JobFrom.ChannelService));
                        }
                        else
                        {
                            returnList.Add(MediaDownloadResult.WrongUrl);
                        }
                    }
                }
                if (returnList.Count == resultCount)
                {
                    returnList.Add(MediaDownloadResult.WrongUrl);
                }
            }

            return returnList;
        }

        /// <summary>
        /// this function register media to send after registered
        /// </summary>
        public void EpisodeSendFromMediaURL(List<string> episodeMediaURL, IDeviceConnectionInfo devInfo)
        {
            // Nothing is sent or queued when the device or the URL list is missing, or when the
            // plugin host or its device center is absent.
            if (devInfo == null || episodeMediaURL == null)
            {
                return;
            }

            if (_pluginHost != null)
            {
                if (_pluginHost.DeviceCenter != null)
                {
                    IDeviceHelper deviceHelper = _pluginHost.DeviceCenter.GetDeviceHelper(devInfo.Parent);
                    // The device's support for podcast audio and video players decides below
                    // whether a media type can be sent.
                    bool enableAudio = deviceHelper.CheckSupportApp(DeviceServiceEnum.PodcastPlayer);
                    bool enableVideo = deviceHelper.CheckSupportApp(DeviceServiceEnum.VideoPlayer);

                    List<EpisodeInfo> sendPodcasts = new List<EpisodeInfo>();

                    foreach (string eachURL in episodeMediaURL)
                    {
                        if (string.IsNullOrEmpty(eachURL))
                        {
                            continue;
                        }

                        ItemToSend toSend = new ItemToSend();
                        toSend.mediaURL = eachURL;
                        toSend.DevInfo = devInfo;

                        bool bFound = false;
                        foreach (DataRow mediaInfo in _mediaTable.Rows)
                        {
                            if (mediaInfo.RowState != DataRowState.Detached && mediaInfo.RowState != DataRowState.Deleted &&
                                eachURL == mediaInfo["Url"] as string)
                            {
                                DataRow podcastInfo = mediaInfo.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                                if (podcastInfo == null)
                                {
                                    // The first live media row with this URL decides the outcome.
                                    // If it has no parent post, or its file is not on disk, the
                                    // search stops and the URL is queued for a later send.
                                    break;
                                }

                                EpisodeInfo episode = new EpisodeInfo();
                                episode.ConvertFromDBRow(podcastInfo);
                                if (episode.Media == null || !File.Exists(episode.Media.FilePath))
                                {
                                    break;
                                }

                                // One episode of an unsupported type ends the whole call after a
                                // message naming the missing kinds. Episodes already collected are
                                // not sent, and later URLs are not queued.
                                if (((episode.Media.MediaType == MediaType.Audio && !enableAudio) || (episode.Media.MediaType == MediaType.Video && !enableVideo)))
                                {
                                    EvvinorMessageBox.Show(Res.MSG_TransferFail2 + " - " + (!enableAudio ? Res.MNU_Audio : string.Empty) + (!enableVideo ? Res.MNU_Video : string.Empty));
                                    return;
                                }

                                sendPodcasts.Add(episode);
                                bFound = true;
                                break;
                            }
                        }

                        // URLs that are not yet ready are kept with their device, so that
                        // SendToDeviceReadyItems can send them when a download completes.
                        if (!bFound && !_sendAfterAdded.ContainsKey(toSend))
                        {
                            _sendAfterAdded.Add(toSend, devInfo);
                        }
                    }

                    if (sendPodcasts.Count > 0)
                    {
                        // All ready episodes go to the device in one call.
                        SendPostToDevice(sendPodcasts, devInfo, false);
                    }
                }
            }
        }

        /// <summary>
        /// this function sends media which is downloaded and added to tables later
        /// </summary>
        private void SendToDeviceReadyItems()
        {
            // Sent items are collected and removed after the loop, because the dictionary cannot
            // be changed while its keys are being enumerated.
            List<ItemToSend> removeList = new List<ItemToSend>();
            foreach (ItemToSend sendItem in _sendAfterAdded.Keys)
            {
                foreach (DataRow mediaInfo in _mediaTable.Rows)
                {
                    if (mediaInfo.RowState != DataRowState.Detached && mediaInfo.RowState != DataRowState.Deleted &&
                        sendItem.mediaURL == mediaInfo["Url"] as string)
                    {
                        DataRow podcastInfo = mediaInfo.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                        if (podcastInfo == null)
                        {
                            continue;
                        }

                        // Only posts whose status is New or Default have finished downloading.
                        // Posts in other states stay queued for a later completion.
                        if (podcastInfo["Status"] as string == PodcastPostItemStatus.New.ToString() ||
                            podcastInfo["Status"] as string == PodcastPostItemStatus.Default.ToString())
                        {
                            // send to device
                            EpisodeInfo episode = new EpisodeInfo();
                            episode.ConvertFromDBRow(podcastInfo);
                            if (episode.Media == null || !File.Exists(episode.Media.FilePath))
                            {
                                continue;
                            }

                            List<EpisodeInfo> sendPodcasts = new List<EpisodeInfo>();
                            sendPodcasts.Add(episode);
                            // Each ready episode is sent on its own, to the device stored with its
                            // queued item.
                            SendPostToDevice(sendPodcasts, _sendAfterAdded[sendItem], false);

                            removeList.Add(sendItem);
                        }
                    }
                }
            }

            foreach (ItemToSend removeItem in removeList)
            {
                _sendAfterAdded.Remove(removeItem);
            }
        }

        /// <summary>
        /// Downloads started from the PC user interface.
        /// </summary>
        private MediaDownloadResult EpisodeDownload(DataRow episodeRow)
        {
            return EpisodeDownload(episodeRow, JobFrom.PC);
        }

        /// <summary>
        /// Returns None when every media request was accepted. Otherwise it returns a status
        /// explaining why no new download was started.
        /// </summary>
        private MediaDownloadResult EpisodeDownload(DataRow episodeRow, JobFrom from)
        {
            if (episodeRow == null)
            {
                return MediaDownloadResult.WrongUrl;
            }

            // 이미 OK 또는 Play인 상태
            if (episodeRow["Status"] as string == PodcastPostItemStatus.New.ToString() ||
                episodeRow["Status"] as string == PodcastPostItemStatus.Default.ToString())
            {
                return MediaDownloadResult.AlreadyDownloaded;
            }

            // 이미 진행중인 상태
            if ((episodeRow["Status"] as string == PodcastPostItemStatus.Downloading.ToString()) ||
                (episodeRow["Status"] as string == PodcastPostItemStatus.WaitForDownloading.ToString()))
            {
                return MediaDownloadResult.AlreadyDownloading;
            }

            // Every media child row is requested before any result is checked, so earlier media
            // may already be queued when a later one fails.
            DataRow[] childRows = episodeRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

            List<MediaDownloadResult> downloadResults = new List<MediaDownloadResult>();
            if (childRows != null && childRows.Length > 0)
            {
                foreach (DataRow eachChild in childRows)
                {
                    downloadResults.Add(_downloadManager.RequestDownloadMedia(eachChild, _pluginHost.EnvironVar.DefaultFolder + DefaultFolderName,
                        OnMediaDownloadComplete, from));
                }
            }
            else
            {
                // FAIL RETURN
                episodeRow["Status"] = PodcastPostItemStatus.DownloadFail.ToString();
                // A post without media rows is marked DownloadFail and reports NoMedia.
                return MediaDownloadResult.NoMedia;
            }

            foreach (MediaDownloadResult eachResult in downloadResults)
            {
                // The first non-None result marks the post DownloadFail and is returned. Any later
                // failures are not reported.
                if (eachResult != MediaDownloadResult.None)
                {
                    episodeRow["Status"] = PodcastPostItemStatus.DownloadFail.ToString();
                    return eachResult;
                }
            }

            return MediaDownloadResult.None;
        }

        /// <summary>
        /// Download-manager callback for each finished media item. After updating the database, it
        /// always retries pending device sends, even when the media is null.
        /// </summary>
        void OnMediaDownloadComplete(MediaInfo completeMedia, JobFrom from)
        {
            if (completeMedia != null)
            {
                // The GUID is passed through MakeArgumentForEqualStatement before it is placed
                // inside the quoted Select filter.
                string query = string.Format("{0} = '{1}'", "PostGuid", _pluginHost.CoreDBManager.MakeArgumentForEqualStatement(completeMedia.PostGuid));

                DataRow[] postRow = _episodeTable.Select(query);

                _podcastDB.UpdateMediaData(completeMedia);

                if (postRow != null && postRow.Length > 0)
                {
                    DataRow channelRow = postRow[0].GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                    // The parent channel's post counts are recounted now that this media has
                    // finished.
                    UpdateChannelPostItemCount(channelRow);
                }

                ((IMediaDB)_podcastDB).UpdateTable();
                _podcastPlayer.RefreshPlaylistProvider();

                // Only PC-started downloads are reported to the server. Any exception is logged
                // and does not stop the rest of the handler.
                if (from == JobFrom.PC)
                {
                    try
                    {
                        SimpleJsonLogData<EpisodeRecord> episodeRecords = new SimpleJsonLogData<EpisodeRecord>();
                        // Only the URL-encoded media URL is sent; the episode ID is left null.
                        episodeRecords.Add(new EpisodeRecord() { EpisodeID = null, EpisodeUrl = SimpleJsonLogHelper.UrlEncode(completeMedia.URL) });
                        string json = SimpleJsonLogHelper.ParseToJson(episodeRecords);
                        string url = SimpleJsonLogHelper.GetUri(SendDataKinds.EpisodeDownload);

                        SimpleJsonLogHelper.SendDataToServer(url, json);
                    }
                    catch (Exception e)
                    {
                        Log(e.ToString());
                    }
                }                
            }

            // Completed media may be what a queued device send was waiting for.
            SendToDeviceReadyItems();

            if (_mainView == null)
            {
                return;
            }

            _mainView.ListTypeView.UpdateDisplayStatusInfo();
        }

        /// <summary>
        /// 해당 채널의 모든 미디어 취소 처리
        /// </summary>
        private void ChannelDownloadCancel(DataRow channelRow)
        {
            // Gathers the media rows of every post that is downloading or waiting to download, and
            // cancels them all in one request.
            DataRow[] postRows = channelRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
            if(postRows != null && postRows.Length > 0)
            {
                List<DataRow> mediaList = new List<DataRow>();

                foreach (DataRow eachRow in postRows)
                {
                    if(eachRow["Status"] as string == PodcastPostItemStatus.Downloading.ToString() ||
                        eachRow["Status"] as string == PodcastPostItemStatus.WaitForDownloading.ToString())
                    {
                        DataRow[] mediaRow = eachRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                        foreach (DataRow evMedia in mediaRow)
                        {
                            mediaList.Add(evMedia);
                        }
                    }
                }

                _downloadManager.RequestCancelMedia(mediaList.ToArray());
            }
            
        }

        /// <summary>
        /// 해당 포스트의 미디어 취소 처리
        /// </summary>
        private void EpisodeDownloadCancel(DataRow episodeRow)
        {
            // Posts that are neither downloading nor waiting have nothing to cancel.
            if (episodeRow["Status"] as string != PodcastPostItemStatus.Downloading.ToString() &&
                episodeRow["Status"] as string != PodcastPostItemStatus.WaitForDownloading.ToString())
            {
                return;
            }

            DataRow[] mediaRow = episodeRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

            if (mediaRow != null && mediaRow.Length > 0)
            {
                foreach (DataRow eachMedia in mediaRow)
                {
                    _downloadManager.RequestCancelMedia(eachMedia);
                }
            }
        }

        #endregion

        #region User Action from Command

        /// <summary>
        /// Returns false and leaves the channel in place while its feed request is pending.
        /// </summary>
        private bool DeleteChannel(DataRow selectedChannel)
        {
            if (selectedChannel["Status"] as string == ChannelStatus.Connecting.ToString())
            {
                return false;
            }

            if (selectedChannel["Status"] as string == ChannelStatus.Downloading.ToString())
            {
                // Active downloads are cancelled before the channel's rows are removed.
                ChannelDownloadCancel(selectedChannel);
            }

            string channelURL = selectedChannel[ChannelURLColumn] as string;
            if (!string.IsNullOrEmpty(channelURL))
            {
                // Stored credentials for the channel URL are removed along with the channel.
                CredManager.Instance.RemoveCred(channelURL);
            }

            // The channel is removed by the value of the EPISODE_CHANNEL parent key column.
            bool ret = _podcastDB.RemoveChannel(selectedChannel[PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].ParentColummn] as string);

            SetSideTreeNewCount();

            // Without channels the default page shows again.
            if (_channelTable.Rows.Count == 0)
                SetPage(PageType.Empty);

            return ret;
        }

        /// <summary>
        /// 외부에서 요청 시 전달
        /// </summary>
        private bool DeleteEpisodes(List<DataRow> selectedEpisodes)
        {
            // An empty channel URL makes the overload refresh the whole playlist provider. This
            // wrapper returns true whatever the removal result.
            string channelURL = string.Empty;

            DeleteEpisodes(selectedEpisodes, channelURL);

            return true;
        }

        /// <summary>
        /// 포스트 리스트뷰 삭제 관련 
        /// </summary>
        private bool DeleteEpisodes(List<DataRow> selectedEpisodes , string channelURL)
        {
            // Deletes the selected posts in one database call, then recounts each affected channel
            // once and refreshes the player.
            List<string> removeids = new List<string>();
            List<DataRow> updateChannelRows = new List<DataRow>();

            foreach (DataRow selectedEpisode in selectedEpisodes)
            {
                // db에서 삭제할 타겟 생성
                if (selectedEpisode.RowState != DataRowState.Deleted &&
                    selectedEpisode.RowState != DataRowState.Detached)
                {
                    if (selectedEpisode["Status"] as string == PodcastPostItemStatus.Downloading.ToString() ||
                        selectedEpisode["Status"] as string == PodcastPostItemStatus.WaitForDownloading.ToString())
                    {
                        // Active downloads are cancelled before their rows are removed.
                        EpisodeDownloadCancel(selectedEpisode);
                    }

                    DataRow[] mediaRow = selectedEpisode.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                    string oldFile = string.Empty;

                    if (mediaRow != null && mediaRow.Length > 0)
                    {
                        // Only the first media row's file path is passed to the player. A post
                        // without media passes an empty string.
                        oldFile = mediaRow[0][MediaFilePathColumnName].ToString();
                    }

                    _podcastPlayer.OnDelMedia(oldFile);

                    DataRow parent = selectedEpisode.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                    // Each parent channel is recorded once, however many of its posts are deleted.
                    if (parent != null && !updateChannelRows.Contains(parent))
                    {
                        updateChannelRows.Add(parent);
                    }

                    string oldRemoveID = (selectedEpisode as DataRow)[PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].ParentColummn] as string;
                    // IDs come from the POST_MEDIA parent column, with empty values and duplicates
                    // dropped, so each post is removed once.
                    if (!string.IsNullOrEmpty(oldRemoveID))
                    {
                        if (!removeids.Contains(oldRemoveID))
                        {
                            removeids.Add(oldRemoveID);
                        }
                    }
                }
            }

            bool ret = _podcastDB.RemoveEpisodes(removeids);

            foreach (DataRow updateChannel in updateChannelRows)
            {
                UpdateChannelPostItemCount(updateChannel);

                string maintainedPostCount = updateChannel["MaintainedPostCount"].ToString();
                if (!string.IsNullOrEmpty(maintainedPostCount))
                {
                    // MaintainedPostCount must hold an integer string here, because int.Parse is
                    // used on it.
                    int maintainedCount = int.Parse(maintainedPostCount);
                    // A channel left with no maintained posts is collapsed in the view.
                    if (maintainedCount == 0)
                    {
                        if (updateChannel["IsExpanded"] != null && Convert.ToBoolean(updateChannel["IsExpanded"]))
                        {
                            updateChannel["IsExpanded"] = false;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(channelURL))
            {
                // Only a channel matching the URL whose PlayStatus is Play gets its thumbnail
                // provider refreshed.
                DataRow[] result = _channelTable.Select(string.Format("{0} = '{1}' AND PlayStatus = 'Play'",
                                ChannelURLColumn,
                                _pluginHost.CoreDBManager.MakeArgumentForEqualStatement(channelURL)));

                if (result != null && result.Length > 0)
                {
                    _podcastPlayer.RefreshThumbnailProvider(result[0]);
                }

                Log(string.Format("Update Channel Playlist : {0}", channelURL));
            }
            else
            {
                // Without a channel URL, the whole playlist provider is refreshed instead.
                _podcastPlayer.RefreshPlaylistProvider();
            }

            return ret;
        }
        #endregion            
    }
}
