/*
 * Sends selected podcast channels and episodes to a connected device, registers the main view's
 * WPF command bindings and shortcuts, and adds channels by feed URL. AddChannel inserts a
 * placeholder channel row and starts a feed request. OnReponseAddChannel receives the finished job
 * and shows any error. It then stores channel and episode data and may submit the feed to a
 * directory service. It also handles the iTunes import path, logs subscriptions and queues
 * downloads. The list overload of AddChannel and the callback share _downloadAfterAdded, a map
 * from trimmed feed URL to media URLs that are downloaded once the feed arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;

using System.Data;
using Evvinor.Interface.Framework;
using Evvinor.Interface;
using Evvinor.Interface.Util;
using Evvinor.UI.Controls;
using Evvinor.MVVM;
using Evvinor.UI.Dialogs;
using Evvinor.Interface.Device;
using Evvinor.Interface.Database;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Plugin.Podcaster.Controls;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Popup;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Locale;
using Evvinor.Plugin.Podcaster.View;
using Convert = System.Convert;
using Evvinor.Locale.Resources;
using Microsoft.Win32;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Plugin.Podcaster.Properties;
using Enumerable = System.Linq.Enumerable;
using Evvinor.Plugin.ContentsManagerLib;
using SimpleJson;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public partial class PodcasterMainVM : ViewModelBase, IDisposable, IDragSource, IDropTarget, IDragInfoObject
    {
        /// <summary>
        /// Collects downloadable episodes from the current selection and sends them to the chosen
        /// device. A channel row adds all of its child episode rows, and an episode row adds
        /// itself. An episode is kept only when its media file exists on disk, and repeats are
        /// dropped by PostGuid. If a channel and one of its episodes are both selected, that
        /// episode is sent once. Any kept episode whose media type the device can't play stops the
        /// whole transfer. A sender that is not an IDeviceConnectionInfo returns at once.
        /// </summary>
        public virtual void SendToDeviceMenuSelectCommand_Execute(object sender)
        {
            if (!(sender is IDeviceConnectionInfo))
                return;
            IDeviceConnectionInfo selectDevice = sender as IDeviceConnectionInfo;

            if (selectDevice != null &&
                _pluginHost != null &&
                _pluginHost.DeviceCenter != null)
            {
                // The helper for the device's parent answers which player apps the device offers,
                // and audio and video support are taken from it separately.
                IDeviceHelper deviceHelper = _pluginHost.DeviceCenter.GetDeviceHelper(selectDevice.Parent);

                bool isSupportAudio = deviceHelper.CheckSupportApp(DeviceServiceEnum.PodcastPlayer);
                bool isSupportVideo = deviceHelper.CheckSupportApp(DeviceServiceEnum.VideoPlayer);

                // An operator code of "skt" on a device that reports phone info turns off audio
                // transfer even when the device reports PodcastPlayer support. The operator check
                // ignores case.
                if (selectDevice.Parent != null &&
                    selectDevice.Parent.Operator != null &&
                    selectDevice.Parent.Operator.ToLower() == "skt"
                    && selectDevice.Parent.IsUsedPhoneinfo())
                {
                    isSupportAudio = false;
                }

                // Stays empty when nothing qualifies, and then SendPostToDevice is not called at
                // all.
                List<EpisodeInfo> selectEpisodeInfos = new List<EpisodeInfo>();

                // The Detail page's selection is its post list's, as in CanExecute.
                IList<object> selection = SelectedItems;
                if (CurrentPageType.Equals(PageType.Detail) && _mainView != null)
                {
                    // The post list holds DataRowView items, so they are unwrapped to their
                    // DataRow to match the DataRow items that SelectedItems yields on other pages.
                    selection = _mainView.DetailView.ui_lsvPost.SelectedItems.Cast<DataRowView>().Select(rowView => (object)rowView.Row).ToList();
                }

                if (selection != null)
                {
                    foreach (object item in selection)
                    {
                        DataRow row = item as DataRow;

                        if (row != null)
                        {
                            // Deleted and Detached rows are never read; comparing the row's table
                            // against _channelTable or _episodeTable decides which branch handles
                            // it, so one row can match at most one branch.
                            if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached &&
                                row.Table == _channelTable)
                            {
                                // A channel reaches its episodes through the EPISODE_CHANNEL
                                // relation, and each child row is turned into an EpisodeInfo by
                                // ConvertFromDBRow.
                                DataRow[] childRows =
                                    row.GetChildRows(
                                        PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].
                                            RelationName);

                                if (childRows != null)
                                {
                                    foreach (DataRow childRow in childRows)
                                    {
                                        EpisodeInfo ei = new EpisodeInfo();
                                        ei.ConvertFromDBRow(childRow);

                                        // Episodes without a media record or whose file is not on
                                        // disk are skipped silently rather than reported.
                                        if (ei.Media != null &&
                                           File.Exists(ei.Media.FilePath))
                                        {
                                            // The first unsupported episode aborts everything,
                                            // including episodes already collected. The message
                                            // suffix reflects the device flags, not the episode.
                                            // For example, with audio off and video on it reads
                                            // MSG_TransferFail2 + " - " + MNU_Audio, and with both
                                            // off both labels follow.
                                            if ((ei.Media.MediaType == Interface.Multimedia.Podcast.MediaType.Audio && !isSupportAudio) ||
                                                (ei.Media.MediaType == Interface.Multimedia.Podcast.MediaType.Video && !isSupportVideo))
                                            {
                                                EvvinorMessageBox.Show(Res.MSG_TransferFail2 + " - "
                                                    + ((!isSupportAudio) ? Res.MNU_Audio : string.Empty)
                                                    + ((!isSupportVideo) ? Res.MNU_Video : string.Empty));

                                                return;
                                            }

                                            // Duplicates are found by a linear scan of the
                                            // episodes already collected, comparing PostGuid.
                                            bool isDuplicated = false;
                                            foreach (EpisodeInfo episodeInfo in selectEpisodeInfos)
                                            {
                                                if (episodeInfo.PostGuid == ei.PostGuid)
                                                {
                                                    isDuplicated = true;
                                                }
                                            }

                                            if (!isDuplicated)
                                            {
                                                selectEpisodeInfos.Add(ei);
                                            }
                                        }
                                    }
                                }
                            }

                            // A directly selected episode row goes through the same file, media
                            // type and PostGuid checks as a channel's children above.
                            if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached &&
                                row.Table == _episodeTable)
                            {
                                EpisodeInfo podcastInfo = new EpisodeInfo();
                                podcastInfo.ConvertFromDBRow(row);

                                if (podcastInfo.Media != null &&
                                   File.Exists(podcastInfo.Media.FilePath))
                                {
                                    if ((podcastInfo.Media.MediaType == Interface.Multimedia.Podcast.MediaType.Audio && !isSupportAudio) ||
                                        (podcastInfo.Media.MediaType == Interface.Multimedia.Podcast.MediaType.Video && !isSupportVideo))
                                    {
                                        EvvinorMessageBox.Show(Res.MSG_TransferFail2 + " - "
                                            + ((!isSupportAudio) ? Res.MNU_Audio : string.Empty)
                                            + ((!isSupportVideo) ? Res.MNU_Video : string.Empty));

                                        return;
                                    }

                                    bool isDuplicated = false;

                                    foreach (EpisodeInfo episodeInfo in selectEpisodeInfos)
                                    {
                                        if (episodeInfo.PostGuid == podcastInfo.PostGuid)
                                        {
                                            isDuplicated = true;
                                        }
                                    }

                                    if (!isDuplicated)
                                    {
                                        selectEpisodeInfos.Add(podcastInfo);
                                    }
                                }
                            }
                        }
                    }
                }

                // The third argument, false, is passed to SendPostToDevice as it stands.
                if (selectEpisodeInfos.Count > 0)
                {
                    SendPostToDevice(selectEpisodeInfos, selectDevice, false);
                }
            }
        }

        /// <summary>
        /// Returns true when _isDeviceExist is set and the selection holds at least one live
        /// channel row with IsPlayEnabled true, or a live episode row whose Status is New or
        /// Default. On the Detail page the post list's selection is read, and on other pages
        /// SelectedItems. File existence is not checked here, so Execute may still find nothing to
        /// send and then does nothing.
        /// </summary>
        public virtual bool SendToDeviceMenuSelectCommand_CanExecute(object sender)
        {
            // Without the main view there is no selection to inspect, so the command stays
            // disabled.
            if (_mainView == null)
            {
                return false;
            }

            if (CurrentPageType.Equals(PageType.Detail))
            {
                bool isCanExecute = false;

                if (_isDeviceExist && _mainView.DetailView.ui_lsvPost.SelectedItems != null)
                {
                    foreach (object item in _mainView.DetailView.ui_lsvPost.SelectedItems)
                    {
                        DataRowView rowView = item as DataRowView;   
                        DataRow row = null;

                        if (rowView != null)
                            row = rowView.Row;

                        if (row != null)
                        {
                            // The value is tested with "is bool" before the cast, so DBNull or any
                            // non-bool value counts as not playable instead of throwing.
                            if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached &&
                                row.Table == _channelTable &&
                                row["IsPlayEnabled"] is bool &&
                                (bool)row["IsPlayEnabled"])
                            {
                                isCanExecute = true;
                                break;
                            }

                            // Status is compared as text against the enum names; a non-string
                            // value such as DBNull becomes null through the as-cast and never
                            // matches.
                            if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached &&
                                row.Table == _episodeTable)
                            {
                                // When pod file is not downloaded yet, 'Sent to Device' action migth be happened ignoring it
                                if (row["Status"] as string == PodcastPostItemStatus.New.ToString() ||
                                    row["Status"] as string == PodcastPostItemStatus.Default.ToString())
                                {
                                    isCanExecute = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                return isCanExecute;
            }
            else
            {
                // On pages other than Detail, SelectedItems already holds DataRow items, so no
                // DataRowView unwrapping is needed.
                bool isCanExecute = false;

                if (_isDeviceExist && SelectedItems != null)
                {
                    foreach (object item in SelectedItems)
                    {
                        DataRow row = item as DataRow;
                        if (row != null)
                        {
                            if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached &&
                                row.Table == _channelTable &&
                                row["IsPlayEnabled"] is bool &&
                                (bool)row["IsPlayEnabled"])
                            {
                                isCanExecute = true;
                                break;
                            }

                            if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached &&
                                row.Table == _episodeTable)
                            {
                                // When pod file is not downloaded yet, 'Sent to Device' action migth be happened ignoring it
                                if (row["Status"] as string == PodcastPostItemStatus.New.ToString() ||
                                    row["Status"] as string == PodcastPostItemStatus.Default.ToString())
                                {
                                    isCanExecute = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                return isCanExecute;
            }
        }

        /// <summary>
        /// Adds a CommandBinding to the main view for each command and attaches keyboard gestures
        /// to some of them. It does nothing when _mainView is null.
        /// </summary>
        private void CommandBindingFunc()
        {
            if (_mainView == null)
                return;

            // The position of each gesture matters: index 0 is Add, 1 is Remove, 2 is Select All,
            // 3 is Unselect All, 4 is Copy and 5 is Paste.
            InputGestureCollection shortcuts = new InputGestureCollection();
            // The third argument is only the display text of the gesture; the key and modifiers
            // alone decide what is matched.
            shortcuts.Add(new KeyGesture(Key.L, ModifierKeys.Control, "Ctrl+ L"));
            shortcuts.Add(new KeyGesture(Key.Delete, ModifierKeys.None, "Delete"));
            shortcuts.Add(new KeyGesture(Key.A, ModifierKeys.Control, "Ctrl+A"));
            shortcuts.Add(new KeyGesture(Key.A, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+A"));
            shortcuts.Add(new KeyGesture(Key.C, ModifierKeys.Control, "Ctrl+C"));
            shortcuts.Add(new KeyGesture(Key.V, ModifierKeys.Control, "Ctrl+V"));

            //ImportiTunesPodcast
            _mainView.CommandBindings.Add(new CommandBinding(
                                                ImportiTunesPodcastClickCommand,
                                                ImportiTunesPodcastClickCommand_Execute,
                                                ImportiTunesPodcastClickCommandCanExecute));

            //AddPodcast
            _mainView.CommandBindings.Add(new CommandBinding(
                                                AddPodcastClickCommand,
                                                AddPodcastClickCommand_Execute,
                                                AddPodcastClickCommandCanExecute));
            // Ctrl+L triggers adding a podcast wherever the binding on the main view can be
            // reached.
            AddPodcastClickCommand.InputGestures.Add(shortcuts[0]);
            // When the command's CanExecute may have changed, CommandsHelper re-queries the
            // add-channel button so its enabled state follows. The null check covers events raised
            // after the view is gone.
            AddPodcastClickCommand.CanExecuteChanged += (sender, e) =>
            {
                if (_mainView != null)
                {
                    CommandsHelper.CanExecuteCommandSource(_mainView.ui_btnAddChannel);
                }
            };

            //RemovePodcast
            _mainView.CommandBindings.Add(new CommandBinding(
                                                RemovePodcastClickCommand,
                                                RemovePodcastClickCommand_Execute,
                                                RemovePodcastClickCommandCanExecute));
            // Delete removes the selected podcast, with no modifier keys.
            RemovePodcastClickCommand.InputGestures.Add(shortcuts[1]);
            RemovePodcastClickCommand.CanExecuteChanged += (sender, e) =>
            {
                if (_mainView != null)
                {
                    CommandsHelper.CanExecuteCommandSource(_mainView.ui_btnDelChannel);
                }
            };

            //UpdateSetting
            _mainView.CommandBindings.Add(new CommandBinding(
                                                UpdateSettingClickCommand,
                                                UpdateSettingClickCommand_Execute,
                                                UpdateSettingClickCommandCanExecute));
            // The update-setting command gets no shortcut; only its button is kept in step with
            // CanExecute.
            UpdateSettingClickCommand.CanExecuteChanged += (sender, e) =>
            {
                if (_mainView != null)
                {
                    CommandsHelper.CanExecuteCommandSource(_mainView.ui_btnUpdateSetting);
                }
            };

            //SendToDevice
            _mainView.CommandBindings.Add(new CommandBinding(
                                                SendToDeviceClickCommand,
                                                SendToDeviceClickCommand_Execute,
                                                SendToDeviceClickCommandCanExecute));
            // The transfer button is refreshed on CanExecuteChanged in the same way as the add and
            // remove buttons.
            SendToDeviceClickCommand.CanExecuteChanged += (sender, e) =>
            {
                if (_mainView != null)
                {
                    CommandsHelper.CanExecuteCommandSource(_mainView.ui_btnTransferDevice);
                }
            };

            // Select all, unselect all, copy and paste receive gestures but have no button
            // refreshed here.
            _mainView.CommandBindings.Add(new CommandBinding(
                                            SelectAllCommand,
                                            SelectAllCommand_Execute,
                                            SelectAllCommandCanExecute));
            SelectAllCommand.InputGestures.Add(shortcuts[2]);

            _mainView.CommandBindings.Add(new CommandBinding(
                                            UnSelectAllCommand,
                                            UnSelectAllCommand_Execute,
                                            UnSelectAllCommandCanExecute));
            UnSelectAllCommand.InputGestures.Add(shortcuts[3]);

            _mainView.CommandBindings.Add(new CommandBinding(
                ContextMenuCopyCommand,
                ContextMenuCopyCommand_Execute,
                ContextMenuCopyCommandCanExecute));
            ContextMenuCopyCommand.InputGestures.Add(shortcuts[4]);

            _mainView.CommandBindings.Add(new CommandBinding(
                ContextMenuPasteCommand,
                ContextMenuPasteCommand_Execute,
                ContextMenuPasteCommandCanExecute));
            ContextMenuPasteCommand.InputGestures.Add(shortcuts[5]);

            // The two default-view commands are bound with handlers only and get no gesture.
            _mainView.CommandBindings.Add(new CommandBinding(
                                            DefaultViewPreKeyDownCommand,
                                            DefaultViewPreKeyDownCommand_Execute,
                                            DefaultViewPreKeyDownCommandCanExecute));

            _mainView.CommandBindings.Add(new CommandBinding(
                                            DefaultViewGoServiceCommand,
                                            DefaultViewGoServiceCommand_Execute,
                                            DefaultViewGoServiceCommandCanExecute));
        }


        /// <summary>
        /// Treats the request as coming from the PC, which later enables subscription logging in
        /// OnReponseAddChannel.
        /// </summary>
        public AddResult AddChannel(string channelURL, bool isSubscript)
        {
            return AddChannel(channelURL, isSubscript, JobFrom.PC);
        }

        public AddResult AddChannel(string channelURL, bool isSubscript, JobFrom from)
        {
            if (string.IsNullOrEmpty(channelURL))
            {
                return AddResult.Unknown;
            }

            // Trimming before the duplicate check makes URLs that differ only in surrounding
            // spaces count as one channel.
            channelURL = channelURL.Trim();

            DataRow[] rows = GetChannelURLDuplicated(channelURL);

            if (rows != null && rows.Length > 0)
            {
                return AddResult.Duplicated;
            }

            ChannelInfo ci = new ChannelInfo();
            ci.ChannelURL = channelURL;
            ci.Title = channelURL;
            ci.ChannelState = ChannelStatus.Connecting;
            ci.SubscriptChannel = isSubscript;
            // The placeholder row must exist before the callback runs, because OnReponseAddChannel
            // finds it by URL to read its SubscriptChannel flag.
            _podcastDB.AddChannel(ci);

            // The first channel leaves the default page for the page the view radios name.
            if (CurrentPageType == PageType.Empty)
                ListViewTypeChangeCommand_Execute(CurrentListViewType);

            // Feed data goes under the host's default folder plus DefaultFolderName, and the
            // FeedingComplete delegate passes the finished job to OnReponseAddChannel.
            _feedManager.Request(
                channelURL,
                _pluginHost.EnvironVar.DefaultFolder + DefaultFolderName,
                FeedJobType.AddChannel,
                new FeedingComplete(OnReponseAddChannel),
                from);

            return AddResult.None;
        }

        /// <summary>
        /// Adds through the channel-service path and, on success, records which media URLs to
        /// download once the feed arrives. Trim is reached only after AddChannel returned None,
        /// which rules out a null URL. If the URL already has a pending list, the earlier list is
        /// kept. A Duplicated or Unknown result records nothing.
        /// </summary>
        public AddResult AddChannel(string channelURL, bool isSubscript, List<string> downloadAfterAdd)
        {
            AddResult result = AddResult.None;
            if ((result = AddChannel(channelURL, isSubscript, JobFrom.ChannelService)) == AddResult.None)
            {
                // The key is the trimmed URL, as the callback looks it up by the trimmed
                // ChannelURL.
                if(downloadAfterAdd != null && ! _downloadAfterAdded.ContainsKey(channelURL.Trim()))
                    _downloadAfterAdded.Add(channelURL.Trim(), downloadAfterAdd);
            }

            return result;
        }

        /// <summary>
        /// A failed fetch shows an error, sets a failure state and resets the title to the URL, but
        /// still goes on to store the channel. The channel then takes the subscription flag of its
        /// existing row and collects any pending download list. If the channel update fails, the
        /// method stops there. On success it may submit the feed to the directory. iTunes imports
        /// return early. Other paths log subscriptions, write episodes, queue downloads and refresh
        /// the status display.
        /// </summary>
        private void OnReponseAddChannel(FeedJob result)
        {
            ChannelInfo newChannel = result.ResultParam as ChannelInfo;

            if (result.JobResult != FeedFailReason.None)
            {
                #region error handling

                // Titles longer than MaxPathNameLength are cut to MaxPathNameLength − 3 characters
                // plus "...", so the result equals the limit. For example, with a limit of 10,
                // "abcdefghijkl" becomes "abcdefg...".
                string displayTitle = String.IsNullOrEmpty(newChannel.Title) ? newChannel.ChannelURL : newChannel.Title;
                if (displayTitle.Length > MaxPathNameLength)
                {
                    displayTitle = displayTitle.Substring(0, MaxPathNameLength - 3) + "...";
                }

                string buf = string.Empty;
                // TimeOut, InValid and AuthFail set ConnectionFail, while NetworkFail and Unknown
                // set DownloadFail. Any other reason leaves the text empty and the state
                // unchanged, and the box shows only the bracketed title.
                switch (result.JobResult)
                {
                    case FeedFailReason.TimeOut:
                        buf = string.Format("{0}\n{1}", Res.MSG_UnstableConnection, Res.MSG_TryAgain);
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.ConnectionFail;
                        break;
                    case FeedFailReason.NetworkFail:
                        buf = string.Format("{0}\n{1}", Res.MSG_UnstableConnection, Res.MSG_TryAgain);
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.DownloadFail;
                        break;
                    case FeedFailReason.InValid:
                        buf = string.Format("{0}\n{1}", Res.MSG_InvalidRssError, Res.MSG_InputRightURL);
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.ConnectionFail;
                        break;
                    case FeedFailReason.Unknown:
                        buf = Res.MSG_Unknown;
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.DownloadFail;
                        break;
                    case FeedFailReason.AuthFail:
                        buf = Res.MSG_ToWebPasswordError1;
                        (result.ResultParam as ChannelInfo).ChannelState = ChannelStatus.ConnectionFail;
                        break;
                }

                // Backslash-n sequences written literally in resource text become real line
                // breaks; the bracketed title follows after a blank line.
                EvvinorMessageBox.Show(string.Format("{0}{1}{2}",
                     buf.Replace("\\n", Environment.NewLine),
                     Environment.NewLine + Environment.NewLine,
                     "[" + displayTitle + "]"),
                     Res.MNU_Error);

                (result.ResultParam as ChannelInfo).Title = (result.ResultParam as ChannelInfo).ChannelURL;
                #endregion
            }
            
            // The row created by AddChannel is found again by URL. Its SubscriptChannel value
            // overrides the parsed feed's, and subChannel later decides auto-download and
            // subscription logging.
            bool subChannel = false;
            DataRow[] duplicatedChannelRows = GetChannelURLDuplicated(newChannel.ChannelURL);
            if (duplicatedChannelRows != null && duplicatedChannelRows.Length > 0)
            {
                subChannel = (bool)duplicatedChannelRows[0]["SubscriptChannel"];
                newChannel.SubscriptChannel = subChannel;
            }

            // The pending list is removed as it is read, so one add request triggers its downloads
            // at most once.
            List<string> toAddMedias = null;
            if (_downloadAfterAdded.ContainsKey(newChannel.ChannelURL))
            {
                toAddMedias = _downloadAfterAdded[newChannel.ChannelURL];
                _downloadAfterAdded.Remove(newChannel.ChannelURL);
            }

            // Channel data is written even after a failed fetch. If the write fails, no episodes
            // are stored, no downloads start and the display is not refreshed.
            if (!_podcastDB.UpdateChannelData(newChannel))
            {
                Log("UpdateChannel FAIL!!!");
                return;
            }
            
            // When IsUserRegisrerChecked is set, the feed's Link is posted to the directory's
            // Channel Submit endpoint with the region from SetVCountyId and fixed categoryId and
            // checkOnly values. A badly formed URL raises ArgumentException, which the empty catch
            // swallows along with network errors, so submission never stops the add.
            try
            {
                if (IsUserRegisrerChecked)
                {
                    string reqBodyUrl = DirectoryService + "/Channel/" + SetVCountyId() + "/Submit?feedUrl=" + SimpleJsonLogHelper.UrlEncode(newChannel.Link) + "&categoryId=01000000&checkOnly=0";
                    if (!Uri.IsWellFormedUriString(reqBodyUrl, UriKind.RelativeOrAbsolute))
                        throw new ArgumentException();
                    using (WebClient reqClient = GetWebFormClient())
                    {
                        reqClient.UploadString(new Uri(reqBodyUrl), "POST", "");
                    }
                }
            }
            catch { }

            // Only a successful iTunes import takes this branch. It merges files already in the
            // local library into the fetched episodes and returns, skipping the logging, episode
            // writes and downloads below. A failed iTunes fetch falls through to the general path.
            if (result.JobFrom == JobFrom.itunes && result.JobResult == FeedFailReason.None)
            {
                #region itunes
                if (importEpisode)
                {
                    // channelEpisodes maps a feed URL (URLPath) to the episodes found in the
                    // library. A fetched episode matches a library one when its media URL or its
                    // Guid equals the library episode's download URL.
                    if (channelEpisodes.ContainsKey(result.URLPath))
                    {
                        List<Episode> sp = channelEpisodes[result.URLPath];

                        foreach (EpisodeInfo data in newChannel.ChannelItemCollection)
                        {
                            foreach (Episode e in sp)
                            {
                                if (e.episodeDownURL == data.Media.URL || e.episodeDownURL == data.Guid) 
                                {
                                    if (!_podcastDB.UpdateEpisodeData(data))
                                    {
                                        Log("UpdateEpisode FAIL!!!");
                                        return;
                                    }

                                    // The matched post is marked New, and its first media child
                                    // row gets the local file path, duration, size, media type and
                                    // a DownloadDate of now, so the episode shows as downloaded
                                    // without fetching it.
                                    DataRow[] dr = { _podcastDB.GetPostRow(data.PostGuid) };
                                    dr[0]["Status"] = PodcastPostItemStatus.New.ToString();
                                    dr[0]["Duration"] = e.playtime;
                                    dr[0]["Length"] = e.fileSize;
                                    dr[0]["DetailMediaType"] = e.mediaType;

                                    DataRow[] mediaRows = dr[0].GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName); ;
                                    mediaRows[0]["FilePath"] = e.episodeFilepath;
                                    mediaRows[0]["Duration"] = e.playtime;
                                    mediaRows[0]["DownloadDate"] = DateTime.Now;
                                    mediaRows[0]["Length"] = e.fileSize;
                                    mediaRows[0]["DetailMediaType"] = e.mediaType;
                                }
                            }
                        }

                        // The post count is recounted and the channel row is expanded to show the
                        // merged episodes before the table is committed.
                        if (duplicatedChannelRows != null && duplicatedChannelRows.Length > 0)
                        {
                            UpdateChannelPostItemCount(duplicatedChannelRows[0]);
                            duplicatedChannelRows[0]["IsExpanded"] = true;
                        }
                        _podcastDB.UpdateTable();
                    }

                    // The library entry for this URL is removed whether or not any episode
                    // matched, so it is processed once; when importEpisode is false the entry
                    // stays.
                    channelEpisodes.Remove(result.URLPath);
                }
                
                // The player's playlist provider is refreshed after every successful iTunes add,
                // whether or not episodes were merged.
                _podcastPlayer.RefreshPlaylistProvider();

                #endregion
                return;
            }

            try
            {
                // 채널 구독기능 로그
                if (result.JobFrom == JobFrom.PC)
                {
                    // Only a subscribed channel added from the PC with a successful fetch sends a
                    // one-record JSON log holding the feed URL and a null ChannelID. Errors are
                    // logged and swallowed.
                    if (subChannel && result.JobResult == FeedFailReason.None)
                    {
                        SimpleJsonLogData<ChannelRecord> channelRecords = new SimpleJsonLogData<ChannelRecord>();
                        channelRecords.Add(new ChannelRecord()
                        {
                            ChannelID = null,
                            FeedUrl = newChannel.ChannelURL,
                        });
                        string json = SimpleJsonLogHelper.ParseToJson(channelRecords);
                        string sendData_Url = SimpleJsonLogHelper.GetUri(SendDataKinds.ChannelSubscripte);
                        SimpleJsonLogHelper.SendDataToServer(sendData_Url, json);
                    }
                }
            }
            catch (Exception e) { Log(e.ToString()); }

            // For an unsubscribed channel with a pending media list, only episodes whose media URL
            // is in the list are stored; otherwise every fetched episode is stored. For example,
            // with the list {u2} and episodes u1, u2 and u3, only u2 is written. Any failed write
            // ends the callback before UpdateTable.
            foreach (EpisodeInfo item in newChannel.ChannelItemCollection)
            {
                if (newChannel.SubscriptChannel == false && toAddMedias != null && toAddMedias.Count > 0)
                {
                    foreach (string mediaURL in toAddMedias)
                    {
                        if (mediaURL == item.Media.URL)
                        {
                            if (!_podcastDB.UpdateEpisodeData(item))
                            {
                                Log("UpdateEpisode FAIL!!!");
                                return;
                            }
                        }
                    }
                }
                else
                {
                    if (!_podcastDB.UpdateEpisodeData(item))
                    {
                        Log("UpdateEpisode FAIL!!!");
                        return;
                    }
                }
            }

            // The channel's post count is recounted after the episodes are stored, and UpdateTable
            // commits the changes.
            if (duplicatedChannelRows != null && duplicatedChannelRows.Length > 0)
            {
                UpdateChannelPostItemCount(duplicatedChannelRows[0]);
            }
            _podcastDB.UpdateTable();
            
            // A subscribed channel downloads its newest episodes, sorted by PublishDate
            // descending. The count is the smaller of the setting and the number of episodes. With
            // the default setting of 3 and 10 episodes, the newest 3 are fetched. With a custom
            // AutoDownloadPostCount of 5 and 2 episodes, both are fetched. The work is queued on
            // the application dispatcher rather than run inline.
            if (subChannel && result.JobResult == FeedFailReason.None)
            {
                #region subscription channel

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    List<PodcastEpisode> ei = (from e in newChannel.ChannelItemCollection
                                            orderby e.PublishDate descending
                                            select e).ToList();
                    int downloadEpisodeCount =
                        Math.Min(
                                (newChannel.UseDefaultSetting) ? Settings.Default.DefaultUpdateSettingCount : newChannel.AutoDownloadPostCount,
                                ei.Count);

                    for (int i = 0; i < downloadEpisodeCount; i++)
                    {
                        EpisodeDownload(_podcastDB.GetPostRow(ei[i].PostGuid));
                    }
                }));

                #endregion
            }
            
            // Media URLs from the channel-service overload are downloaded only after a successful
            // fetch. On failure the list was already removed above, so it is dropped.
            if (toAddMedias != null)
            {
                if (result.JobResult == FeedFailReason.None)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        EpisodeDownloadFromMediaURL(toAddMedias);
                    }));
                }
            }

            // After a successful add the channel row is set back to collapsed.
            if (duplicatedChannelRows != null && duplicatedChannelRows.Length > 0 && result.JobResult == FeedFailReason.None)
            {
                duplicatedChannelRows[0]["IsExpanded"] = false;
            }

            // Only the display refresh needs the view; the storing and download queuing above
            // happen without it.
            if (_mainView == null) return;

            _mainView.ListTypeView.UpdateDisplayStatusInfo();
        }

        /// <summary>
        /// The podcast directory, named by the host program's "PodcastDirectory" setting; by
        /// default this machine.
        /// </summary>
        private static string DirectoryService
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["PodcastDirectory"] ?? "http://localhost/directory"; }
        }

        /// <summary>
        /// Returns the region code for directory requests. It reads the Region value under the
        /// current user's registry subkey, with "GB" as the default. It then downloads the country
        /// list from DirectoryService/Country/Countries into CountryList and marks the matching
        /// country IsSelected. "GB" is returned when no list is available or nothing matches. If
        /// the key is missing, key is null, GetValue throws and the exception is swallowed;
        /// vendorCode stays empty and the final check turns it into "GB".
        /// </summary>
        private string SetVCountyId()
        {
            string vendorCode = string.Empty;
            string subkey = "Software\\Quavilor\\Evvinor2.0";
            RegistryKey key = Registry.CurrentUser.OpenSubKey(subkey);
            try
            {
                // 지역 코드 구하기
                string region = key.GetValue("Region", "GB") as string;
                if (region.ToUpperInvariant().Equals("CN"))
                {
                    vendorCode = region;
                }
                else
                {
                    vendorCode = region;
                }
                try
                {// 국가 리스트 구하기
                    string baseUrl = DirectoryService;
                    // client and httpClient are the same object, so the using block disposes the
                    // client configured just above. A failed download leaves CountryList
                    // unchanged.
                    HttpClientHeler client = new HttpClientHeler(10);
                    client.Encoding = UTF8Encoding.UTF8;
                    client.Headers["User-Agent"] = "QUAVILOR_EVVINOR";
                    using (HttpClientHeler httpClient = client)
                    {
                        client.Headers["Content-Type"] = "application/json";
                        string url = string.Format("{0}/Country/Countries", baseUrl);
                        string json = client.DownloadString(url);
                        if (!string.IsNullOrEmpty(json))
                        {
                            var result = DeserializeFromJson<CountriesModel>(json);
                            CountryList = result as CountriesModel;
                        }
                    }
                }
                catch (Exception) { }

                // vcs값과 매칭되는 국가코드 찾기
                bool ischeck = false;
                if (CountryList != null && CountryList.Countries != null)
                {
                    foreach (CountryModel c in CountryList.Countries)
                    {
                        // The comparison is case-sensitive, so a region stored in a different case
                        // than the country Id doesn't match and falls back to "GB".
                        if (c.Id == vendorCode)
                        {
                            ischeck = true;
                            c.IsSelected = true;
                            break;
                        }
                    }
                }

                // 없을 경우 gb 디폴트 값
                if (!ischeck)
                {
                    vendorCode = "GB";
                }
            }
            catch
            {
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
            if (string.IsNullOrEmpty(vendorCode))
            {
                vendorCode = "GB";
            }
            return vendorCode;
        }
        /// <summary>
        /// Deserializes JSON with SimpleJson into the given type.
        /// </summary>
        private T DeserializeFromJson<T>(string jsonString)
        {
            return SimpleJson.SimpleJson.DeserializeObject<T>(jsonString);
        }
        /// <summary>
        /// Builds a client that sends a form-encoded Accept header and bypasses the request cache;
        /// the caller owns it and disposes it, as the using block in OnReponseAddChannel does.
        /// </summary>
        private WebClient GetWebFormClient()
        {
            HttpClientHeler webClient = new HttpClientHeler(10);
            webClient.Headers["Accept"] = "application/x-www-form-urlencoded";
            webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            return webClient;
        }

        /// <summary>
        /// Passes false as the third argument of the three-parameter UpdateChannel.
        /// </summary>
        private AddResult UpdateChannel(DataRow channelRow, bool isSubscript)
        {
            return UpdateChannel(channelRow, isSubscript, false);
        }
    }
}
