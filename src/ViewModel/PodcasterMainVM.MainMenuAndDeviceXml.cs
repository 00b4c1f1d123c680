using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Interface.Database;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Sync;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.Plugin.ContentsManagerLib;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.View;
using Evvinor.UI.Dialogs;
using Evvinor.Plugin.Podcaster.PodcastJsonObject;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public partial class PodcasterMainVM : Evvinor.MVVM.ViewModelBase, IDisposable, IDragSource, IDropTarget, IDragInfoObject
    {
        #region [ common event ]

        public void PluginLoaded()
        {
            if(_podcastPlayer != null)
            {
                _podcastPlayer.PluginLoaded(); 
            }

            if (_isLoaded == false)
            {
                _isLoaded = true;
                CurrentSortingDirection = ListSortDirection.Ascending;
                // Selecting all rows, sorting and then deselecting applies the initial ascending
                // sort to every row without leaving a selection behind.
                SelectAllCommand.Execute(null, null);
                SortingTreeListViewCommand_Execute(null);
                UnSelectAllCommand.Execute(null, null);

                // The feed refresh is queued at Background priority, so it runs after the view has
                // finished loading.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {

                    foreach (DataRow sourceRow in ChannelTable.Rows)
                    {
                        // Channels already updating are skipped so a refresh is not started twice.
                        if ((bool)sourceRow[PodcastChannel.COLUMN_NAME_SUBSCRIPTCHANNEL]
                            && sourceRow[PodcastChannel.COLUMN_NAME_STATUS].ToString() != ChannelStatus.Connecting.ToString())
                        {
                            UpdateChannel(sourceRow, true);
                        }
                    }

                    // Runs after the refresh calls have been issued, so the badge shows the counts
                    // held in the table at that point.
                    SetSideTreeNewCount();
                }));
            }
        }



        public void SetMainMenuCommand()
        {
            _plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_View, Res.MNU_ListView, ShowListViewCommand);
            _plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_View, Res.MNU_ThumbnailView, ShowThumbnailViewCommand);
            _plugin.PluginHost.MainMenu.HideMenuCommand(Res.MNU_View, Res.MNU_ThumbnailSort);

            _plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_Edit, Res.MNU_SelectAll, SelectAllCommand_forEditMenu);
            _plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_Edit, Res.MNU_DeselectAll, UnSelectAllCommand_forEditMenu);
            _plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_File, Res.MNU_FileInfo, ContextMenuViewDetailInfoCommand);

            _plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_NewMusicPlaylist);
            _plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_NewPhotoAlbum);
            _plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_NewSmartMusicPlaylist);
            _plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_NewVideoPlaylist);

            _plugin.PluginHost.MainMenu.HideMenuCommand(Res.MNU_File, Res.MNU_DeviceCreateMusicPlayList);
        }

        #region [ Cover Flow Thumbnail Property ]

        public virtual bool IsThumbnailViewSelected
        {
            get {
                return this._isThumbnailViewSelected;
            }
            set {
                this._isThumbnailViewSelected = value;
            }
        }

        #endregion



        #region [ Main menu command ]
        #region [ ShowThumbnailViewmenu ]

        public ICommand ShowThumbnailViewCommand
        {
            get
            {
                if (_showThumbnailViewCommand == null)
                {
                    _showThumbnailViewCommand = new RelayCommand(ShowThumbnailViewCommand_Execute, ShowThumbnailViewCommand_CanExecute);

                }
                return this._showThumbnailViewCommand;
            }
        }

        public bool ShowThumbnailViewCommand_CanExecute(object sender)
        {
            // Both view commands are disabled while there are no channels.
            if (_channelTable == null || _channelTable.Rows.Count <= 0)
                return false;

            _plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ListView);
            _plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailView);

            return true;
        }
        public void ShowThumbnailViewCommand_Execute(object sender)
        {

            CurrentListViewType = ListViewKind.Thumbnail;
            SetPage(PageType.Thumbnail);


            // Resetting to None first makes sure the assignment of Podcast below is a real change
            // even when Podcast is already set.
            if ((CurrentGroupingType.Equals(GroupingKind.Podcast)))
            {
                CurrentGroupingType = GroupingKind.None;

            }

            CurrentGroupingType = GroupingKind.Podcast;

            IsThumbnailViewSelected = true;
            


        }
        #endregion
        #region [ ShowListViewmenu ]

        public ICommand ShowListViewCommand
        {
            get
            {
                if (_showListViewCommand == null)
                {
                    _showListViewCommand = new RelayCommand(ShowListViewCommand_Execute, ShowListViewCommand_CanExecute);
                }
                return this._showListViewCommand;
            }
        }

        public bool ShowListViewCommand_CanExecute(object sender)
        {
            if (_channelTable == null || _channelTable.Rows.Count <= 0)
                return false;

            return true;
        }
        public void ShowListViewCommand_Execute(object sender)
        {
            CurrentListViewType = ListViewKind.List;
            SetPage(PageType.List);
            CurrentGroupingType = GroupingKind.None;

            IsThumbnailViewSelected = false;

        }
        #endregion

        public ICommand SelectAllCommand_forEditMenu
        {
            get
            {
                if (_SelectAllCommand_forEditMenu == null)
                {
                    _SelectAllCommand_forEditMenu = new RelayCommand(SelectAllCommand_forEditMenu_Execute, SelectAllCommand_forEditMenu_CanExecute);
                }

                return this._SelectAllCommand_forEditMenu;
            }
        }

        public bool SelectAllCommand_forEditMenu_CanExecute(object sender)
        {
            if (_mainView == null || _mainView.ListTypeView == null)
                return false;

            // The edit-menu Select All and Deselect All commands check only the list view's
            // selection state, even when the thumbnail or detail page is showing.
            if (_mainView.ListTypeView.IsAllSelected) // 전체 선택상태이면 활성화하지 않는다.
                return false;

            return true;
        }

        public void SelectAllCommand_forEditMenu_Execute(object sender)
        {
            if (_mainView == null)
                return;

            if (CurrentPageType.Equals(PageType.List)) // 리스트뷰
            {
                _mainView.ListTypeView.SelectAll();

            }
            else if (CurrentPageType.Equals(PageType.Thumbnail)) // 썸네일
            {
                ((ListBox)_mainView.ThumbnailView.ui_lsvChannels).SelectAll();

            }
            else if (CurrentPageType.Equals(PageType.Detail)) // 디테일뷰
            {
                ((ListBox)_mainView.DetailView.ui_lsvPost).SelectAll();
            }

        }

        public ICommand UnSelectAllCommand_forEditMenu
        {
            get
            {
                if (_UnSelectAllCommand_forEditMenu == null)
                {
                    _UnSelectAllCommand_forEditMenu = new RelayCommand(UnSelectAllCommand_forEditMenu_Execute, UnSelectAllCommand_forEditMenu_CanExecute);
                }

                return this._UnSelectAllCommand_forEditMenu;
            }
        }

        public bool UnSelectAllCommand_forEditMenu_CanExecute(object sender)
        {
            if (_mainView == null || _mainView.ListTypeView == null || _mainView.ListTypeView.IsAllSelected == false)
                return false;
            return true;
        }

        public void UnSelectAllCommand_forEditMenu_Execute(object sender)
        {
            if (_mainView == null)
                return;

            if (CurrentPageType.Equals(PageType.List)) // 리스트뷰
            {
                // Checkbox events are turned off before UnselectAll, so clearing the selection
                // does not go through the checkbox event handling.
                _mainView.ListTypeView.isUseCheckBoxEvent = false;
                _mainView.ListTypeView.UnselectAll();
            }
            else if (CurrentPageType.Equals(PageType.Thumbnail)) // 썸네일
            {
                ((ListBox)_mainView.ThumbnailView.ui_lsvChannels).SelectedItems.Clear();
            }
            else if (CurrentPageType.Equals(PageType.Detail)) // 디테일뷰
            {
                ((ListBox)_mainView.DetailView.ui_lsvPost).SelectedItems.Clear();
            }

        }

        #endregion

        public void PluginUnLoaded()
        {
            if (_podcastPlayer != null)
            {
                _podcastPlayer.PluginUnLoaded();
            }

            // Clearing SearchText on unload means the next load starts unfiltered.
            SearchText = string.Empty;
        }

        public bool UpdatePodcastDB()
        {
            if (_podcastDB != null)
            {
                return _podcastDB.UpdateTable();
            }
            return false;
        }

        private void _feedManager_EndAllCallback()
        {
            // The loading animation stops only when both the feed manager and the download manager
            // are idle. The same check runs in the other end callback.
            if (_downloadManager.IsUsing == false)
                SetSideTreeLoadingAnimation(false);
        }

        private void _feedManager_StartCallback()
        {
            SetSideTreeLoadingAnimation(true);
        }

        private void _downloadManager_StartCallback()
        {
            SetSideTreeLoadingAnimation(true);
        }

        private void _downloadManager_EndAllCallback()
        {
            if (_feedManager.IsUsing == false)
                SetSideTreeLoadingAnimation(false);
        }

        private void SetSideTreeLoadingAnimation(bool isVisible)
        {
            if ((_plugin as Podcaster).SidebarItem != null)
            {
                // The property is assigned only when its value changes.
                if ((_plugin as Podcaster).SidebarItem.IsUsedUpdateAnimation != isVisible)
                {
                    (_plugin as Podcaster).SidebarItem.IsUsedUpdateAnimation = isVisible;
                }

            }
        }

        #endregion

        public void OnPostStatusChanged(DataRow episodeRow)
        {
            // The channel is the parent row through the user-episode relation. An episode without
            // a parent changes no counts.
            DataRow parentRow = episodeRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

            if (parentRow != null)
            {
                UpdateChannelPostItemCount(parentRow);
            }
        }

        private void SetSideTreeNewCount()
        {
            int newCount = 0;

            foreach (DataRow sourceRow in ChannelTable.Rows)
            {
                int count = 0;
                // Deleted or detached rows cannot be read, so they add 0 to the badge.
                if (sourceRow.RowState != DataRowState.Deleted && sourceRow.RowState != DataRowState.Detached)
                {
                    // The unread column may hold either long or int. Any other value, including
                    // DBNull, counts as 0.
                    if (sourceRow[PodcastChannel.COLUMN_NAME_UNREADCOUNT] is long)
                    {
                        count = (int)(long)sourceRow[PodcastChannel.COLUMN_NAME_UNREADCOUNT];
                    }
                    else if (sourceRow[PodcastChannel.COLUMN_NAME_UNREADCOUNT] is int)
                    {
                        count = (int)sourceRow[PodcastChannel.COLUMN_NAME_UNREADCOUNT];
                    }
                }

                newCount += count;
            }

            if ((_plugin as Podcaster).SidebarItem != null)
            {
                (_plugin as Podcaster).SidebarItem.UpdateItemCount = newCount;
            }
        }

        private void UpdateChannelPostItemCount(DataRow channelRow)
        {

            if (channelRow == null || channelRow.RowState == DataRowState.Deleted || channelRow.RowState == DataRowState.Detached)
                return;

            // Values are reset first so a channel whose episodes are all gone shows zero. The early
            // return below saves them and recomputes the sidebar total too.
            channelRow["IsExistNotUpdatedPostItem"] = false;
            channelRow[PodcastUserChannel.COLUMN_NAME_ISPLAYENABLED] = false;
            channelRow[PodcastUserChannel.COLUMN_NAME_MAINTAINEDPOSTCOUNT] = 0;
            channelRow[PodcastUserChannel.COLUMN_NAME_UNREADCOUNT] = 0;

            DataRow[] postRows = channelRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

            if (postRows == null || postRows.Length == 0)
            {
                _podcastDB.UpdateTable(channelRow);
                SetSideTreeNewCount();
                return;
            }

            long maintainedPostCount = 0;
            long totalUnreadCount = 0;
            bool isPlayEnabled = false;
            bool IsExistNotUpdatedPostItem = false;

            foreach (DataRow postRow in postRows)
            {

                if (postRow.RowState != DataRowState.Detached && postRow.RowState != DataRowState.Deleted)
                {
                    // NotDownloaded, DownloadFail and Downloading episodes mark the channel as having
                    // items not yet downloaded. Default and New episodes make it
                    // playable, and only New ones count as unread.
                    if (postRow[PodcastUserEpisode.COLUMN_NAME_STATUS] as string == PodcastPostItemStatus.NotDownloaded.ToString()
                        || postRow[PodcastUserEpisode.COLUMN_NAME_STATUS] as string == PodcastPostItemStatus.DownloadFail.ToString()
                        || postRow[PodcastUserEpisode.COLUMN_NAME_STATUS] as string == PodcastPostItemStatus.Downloading.ToString())
                    {
                        IsExistNotUpdatedPostItem = true;
                    }
                    else if (postRow[PodcastUserEpisode.COLUMN_NAME_STATUS] as string == PodcastPostItemStatus.Default.ToString()
                            || postRow[PodcastUserEpisode.COLUMN_NAME_STATUS] as string == PodcastPostItemStatus.New.ToString())
                    {
                        isPlayEnabled = true;

                        if (postRow[PodcastUserEpisode.COLUMN_NAME_STATUS] as string == PodcastPostItemStatus.New.ToString())
                        {
                            totalUnreadCount++;
                        }
                    }

                    // Every live episode counts as maintained, whatever its status.
                    maintainedPostCount++;
                }

            }

            channelRow["IsExistNotUpdatedPostItem"] = IsExistNotUpdatedPostItem;
            channelRow[PodcastUserChannel.COLUMN_NAME_ISPLAYENABLED] = isPlayEnabled;
            channelRow[PodcastUserChannel.COLUMN_NAME_MAINTAINEDPOSTCOUNT] = maintainedPostCount;
            channelRow[PodcastUserChannel.COLUMN_NAME_UNREADCOUNT] = totalUnreadCount;

            // The channel row is saved before the sidebar total is recomputed from the whole
            // table.
            _podcastDB.UpdateTable(channelRow);

            SetSideTreeNewCount();

        }
        #region [ XML ]
        private void SendXmlToDevice(XmlItemToSend xmlItem, bool fromMDG)
        {
            if (xmlItem == null || xmlItem.channelInfo.Count <= 0)
                return;

            // A counter left below zero by extra callbacks is reset first, so the new batch counts
            // from a valid base.
            if (_xmlItemToSendCount < 0)
                _xmlItemToSendCount = 0;

            // One pending unit per channel, until the XML files are known; ExecCallbackForXml
            // subtracts one for each DONE callback and clears the busy indicator when the count
            // reaches zero.
            _xmlItemToSendCount += xmlItem.channelInfo.Count;

            IDeviceConnectionInfo deviceConInfo = xmlItem.conInfo;
            Dictionary<string, List<PostItemInfo>> channelMergeInfo = xmlItem.channelInfo;

            IDeviceHelper deviceHelper = _pluginHost.DeviceCenter.GetDeviceHelper(deviceConInfo.Parent);
            if (deviceHelper == null)
            {
                _xmlItemToSendCount -= xmlItem.channelInfo.Count;
                return;
            }

            // May return a different number of files than there are channels, so the counter is
            // set to the files; with none to send, the busy indicator is cleared here.
            List<string> outputPath = deviceHelper.GetPodcastXmlFileList(deviceConInfo, channelMergeInfo, fromMDG);
            _xmlItemToSendCount += outputPath.Count - xmlItem.channelInfo.Count;
            if (_xmlItemToSendCount <= 0 && _callDevicePodcast != null)
            {
                _xmlItemToSendCount = 0;
                _callDevicePodcast(false, deviceHelper.DeviceName);
            }

            foreach (string opath in outputPath)
            {
                Log(string.Format("XML filepath is {0}", opath));


                List<string> copyFilepaths = new List<string>();
                copyFilepaths.Add(opath);

                // The image lookup below runs only for non-MDG sends, so an MDG send transfers
                // only the XML file.
                if (fromMDG == false) // MDG로 전송은 이미지를 보저할 필요가 없음
                {
                    // Image Copy
                    foreach (DataRow tmpRow in _channelTable.Rows)
                    {
                        string convertedTitle = ConvertAvailableFileName(tmpRow[PodcastChannel.COLUMN_NAME_TITLE] as string);
                        string localPathSource = tmpRow[PodcastChannel.COLUMN_NAME_LOCALIMAGEPATH] as string;

                        if (convertedTitle != null)
                        {
                            // A channel is matched by comparing the XML file name with the channel
                            // title after conversion and truncation to MaxPathNameLength. The
                            // first match wins, and its cover image is sent only if the local file
                            // exists.
                            if (System.IO.Path.GetFileNameWithoutExtension(opath).Equals(convertedTitle.Length > MaxPathNameLength ? convertedTitle.Substring(0, MaxPathNameLength) : convertedTitle))
                            {
                                if (localPathSource != null && File.Exists(localPathSource) == true)
                                    copyFilepaths.Add(localPathSource);

                                break;
                            }
                        }
                    }
                }


                // The device folder name is truncated to MaxPathNameLength, then trimmed, and any
                // trailing dots are removed. Example: "My Show..." becomes "My Show".
                string fullDeviceFilePath = deviceHelper.GetDefaultFolderFromMediaType(deviceConInfo, EMediaType.ET_PODCAST_CHANNEL, VolumeInfo.PRIMARY) + "\\" + (System.IO.Path.GetFileNameWithoutExtension(opath).Length > MaxPathNameLength ? System.IO.Path.GetFileNameWithoutExtension(opath).Substring(0, MaxPathNameLength) : System.IO.Path.GetFileNameWithoutExtension(opath)).Trim().TrimEnd('.');


                // Only USB connections delete an existing file of the same name before the copy.
                // Other connection modes go straight to TransferToDevice.
                if (deviceConInfo.ConnectionMode == ConnectionMode.USB)
                {
                    foreach (string fpath in copyFilepaths)
                    {
                        if (!string.IsNullOrEmpty(deviceHelper.IsExistFileInDevice(deviceConInfo, fullDeviceFilePath, Path.GetFileName(fpath), false, false)))
                        {
                            string existFilePath = fullDeviceFilePath + "\\" + Path.GetFileName(fpath);
                            AutoResetEvent deleteExistFileEvent = new AutoResetEvent(false);

                            // The delete is dispatched to the UI thread, and this thread waits for
                            // its DONE callback. The event is set on DONE even when the delete
                            // reports an error.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (deviceHelper != null && !string.IsNullOrEmpty(existFilePath))
                                {
                                    deviceHelper.Delete(deviceConInfo, existFilePath, null, (info) =>
                                    {
                                        if (info != null && info.Status == CallStatus.DONE)
                                        {
                                            deleteExistFileEvent.Set();
                                            if (info.Error != CallError.NONE)
                                            {
                                                Log(string.Format("Delete exist file({0}) failure {1} : {2}",
                                                                        Path.GetFileName(existFilePath),
                                                                        info.Error.ToString(),
                                                                        info.ErrorMessage));
                                            }
                                        }
                                        return true;
                                    });
                                }
                            }));

                            // The wait is capped at 1000 ms. On timeout the transfer still goes
                            // ahead, and only a log line records it.
                            if (deleteExistFileEvent.WaitOne(1000) == false)
                            {
                                Log("Delete Exist file timeout!");
                            }
                        }

                    }
                }

                // TransferToDevice runs once per XML file; each call is expected to end in a DONE
                // callback to ExecCallbackForXml.
                deviceHelper.TransferToDevice(deviceConInfo, copyFilepaths.ToArray(), fullDeviceFilePath, String.Empty, ExecCallbackForXml, TransferDeviceSyncFlag.PODCAST_XML
                    );


            }
        }

        #endregion

        public void SendPostToDevice(IList<EpisodeInfo> requestItems, IDeviceConnectionInfo deviceConInfo, bool fromMDG)
        {
            if (deviceConInfo == null)
            {
                Log("deviceConInfo Null!!");
                return;
            }

            IDeviceHelper deviceHelper = _pluginHost.DeviceCenter.GetDeviceHelper(deviceConInfo.Parent);
            if (deviceHelper == null)
            {

                Log("deviceHelper Null!!");
                return;
            }
            long totalMultimediaSize = 0;
            long phoneMemorySize = 0;
            // Both values are filled in by the helper. Only totalMultimediaSize is used below as
            // the space budget.
            deviceHelper.GetMemorySize(deviceConInfo, ref totalMultimediaSize, ref phoneMemorySize);

            // Zero or negative free space stops the send here, before _callDevicePodcast(true), so the device is
            // never shown as busy.
            if (totalMultimediaSize <= 0)
            {
                Log("Device memory is full!!");
                return;
            }

            // Marks the device as busy. In the Syncml branch, the error path, the final callback
            // chain or the no-transfer path clears it again; otherwise ExecCallback does.
            if (_callDevicePodcast != null)
            {
                _callDevicePodcast(true, deviceHelper.DeviceName);
            }

            bool bSupportedVideo = deviceHelper.CheckSupportApp(DeviceServiceEnum.VideoPlayer);
            bool bSupportPodcast = deviceHelper.CheckSupportApp(DeviceServiceEnum.PodcastPlayer);
            bool bSupportSyncml = deviceHelper.CheckSupportApp(DeviceServiceEnum.Syncml);

            // The Syncml path groups episodes by channel so that each channel gets its own folder
            // and XML. Devices without Syncml just get loose media files.
            if (bSupportSyncml == true)
            {
                Dictionary<string, List<PostItemInfo>> channelMergeInfo = new Dictionary<string, List<PostItemInfo>>();
                List<string> channelTitleList = new List<string>();

                foreach (EpisodeInfo tmpItem in requestItems)
                {
                    // Items with no channel title or no media are left out of the merge info. They
                    // still appear in requestItems for the size pass below.
                    if (!String.IsNullOrEmpty(tmpItem.ChannelTitle))
                    {
                        if (tmpItem.Media == null)
                            continue;

                        if (channelMergeInfo.ContainsKey(tmpItem.ChannelTitle) == false)
                        {
                            channelMergeInfo.Add(tmpItem.ChannelTitle, new List<PostItemInfo>());
                            channelTitleList.Add(tmpItem.ChannelTitle);
                        }

                        // For an MDG send each item also carries a PostObject with the full
                        // episode metadata. A normal send carries only GUID, title and URL.
                        if (fromMDG == false)
                        {
                            channelMergeInfo[tmpItem.ChannelTitle].Add(new PostItemInfo()
                            {
                                Flag = MergeFlag.ADD,
                                PostGuid = tmpItem.PostGuid,
                                PodcastTitle = (tmpItem.ChannelTitle.Length > MaxPathNameLength ? tmpItem.ChannelTitle.Substring(0, MaxPathNameLength) : tmpItem.ChannelTitle).Trim(),
                                MediaURL = tmpItem.Media.URL,
                            });
                        }
                        else
                        {
                            // to post object
                            PostObject postObject = new PostObject();
                            postObject.ChannelTitle = tmpItem.ChannelTitle;
                            postObject.ChannelURL = tmpItem.ChannelURL;
                            postObject.Author = tmpItem.Author;
                            postObject.Url = tmpItem.Media.URL;
                            postObject.Length = tmpItem.Media.Length.ToString();
                            postObject.Title = tmpItem.Title;
                            postObject.Type = tmpItem.Media.Type;
                            postObject.Guid = tmpItem.Guid;
                            postObject.PostGuid = tmpItem.PostGuid;
                            postObject.FilePath = tmpItem.Media.FilePath;

                            channelMergeInfo[tmpItem.ChannelTitle].Add(new PostItemInfo()
                            {
                                Flag = MergeFlag.ADD,
                                PostGuid = tmpItem.PostGuid,
                                PodcastTitle = (tmpItem.ChannelTitle.Length > MaxPathNameLength ? tmpItem.ChannelTitle.Substring(0, MaxPathNameLength) : tmpItem.ChannelTitle).Trim(),
                                MediaURL = tmpItem.Media.URL,
                                postObject = postObject
                            });
                        }
                    }
                }

                #region [ 기본 보낼 아이템 추가 ]

                Dictionary<string, List<string>> transferInfo = new Dictionary<string, List<string>>();

                bool bShowNotEnoughPopup = false;
                for (int i = 0; i < channelTitleList.Count; i++)
                {
                    string channeltitle = channelTitleList[i];

                    List<string> copyFilepaths = new List<string>();


                    long fileTotalSize = 0;

                    foreach (EpisodeInfo tmpItem in requestItems)
                    {
                        if (channeltitle.Equals(tmpItem.ChannelTitle))
                        {
                            bool bAddflag = false;

                            // Audio needs podcast-player support and video needs video-player
                            // support. NEUTRAL media is classified from the file itself by
                            // FormatManager.
                            if (tmpItem.Media.MediaType == Evvinor.Interface.Multimedia.Podcast.MediaType.Audio && bSupportPodcast == true)
                                bAddflag = true;
                            else if (tmpItem.Media.MediaType == Evvinor.Interface.Multimedia.Podcast.MediaType.Video && bSupportedVideo == true)
                                bAddflag = true;
                            else if (tmpItem.Media.MediaType == Evvinor.Interface.Multimedia.Podcast.MediaType.NEUTRAL)
                            {
                                // 미디어 구분을 통해서 보낸다.
                                EMediaType mediaType = FormatManager.RetrieveFileMediaType(tmpItem.Media.FilePath);

                                if ((mediaType & EMediaType.ET_POSITIVELY_VIDEO) == EMediaType.ET_POSITIVELY_VIDEO && bSupportedVideo == true)
                                    bAddflag = true;
                                else if ((mediaType & EMediaType.ET_POSITIVELY_PODCAST) == EMediaType.ET_POSITIVELY_PODCAST && bSupportPodcast == true)
                                    bAddflag = true;
                            }


                            // Files missing on disk are skipped silently. A FileInfo failure is
                            // only logged, and that file is neither counted nor sent.
                            if (bAddflag == true && File.Exists(tmpItem.Media.FilePath))
                            {
                                try
                                {
                                    FileInfo fi = new FileInfo(tmpItem.Media.FilePath);
                                    fileTotalSize += fi.Length;

                                    copyFilepaths.Add(tmpItem.Media.FilePath);
                                }
                                catch (Exception e)
                                {
                                    Log(e.Message);
                                }

                            }
                        }
                    }


                    // A channel with no eligible files is charged nothing and is not added to
                    // transferInfo.
                    if (copyFilepaths.Count > 0)
                    {

                        // Adds a 1 MiB margin per channel before checking free space, probably for
                        // the channel's XML and cover image. Example: 30 MiB of episodes is
                        // checked as 31 MiB against the remaining budget, and only a channel that
                        // fits is charged against it.
                        fileTotalSize += (1 * 1024 * 1024);
                        // The budget shrinks channel by channel in title order, so an earlier
                        // channel can use up the space and a later one is skipped. A skipped
                        // channel only sets the popup flag; the others are still sent.
                        if (fileTotalSize < totalMultimediaSize)
                        {
                            totalMultimediaSize -= fileTotalSize;

                            if (transferInfo.ContainsKey(channeltitle))
                            {
                                transferInfo[channeltitle] = (copyFilepaths.Union(transferInfo[channeltitle])).ToList();
                            }
                            else
                            {
                                transferInfo.Add(channeltitle, copyFilepaths);
                            }
                        }
                        else
                        {
                            bShowNotEnoughPopup = true;
                        }
                    }

                }
                #endregion


                // itemCount can be zero when every channel was skipped for type or space. That
                // case goes on to the popup and busy reset below.
                int itemCount = transferInfo.Keys.Count;
                if (itemCount > 0)
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        string originalTitle = transferInfo.Keys.ElementAt(i);
                        List<string> requestPostPath = transferInfo[originalTitle];

                        // Unlike SendXmlToDevice, the title here is converted to a valid file name
                        // before truncation, trimming and removal of trailing dots.
                        string fullDeviceFilePath = deviceHelper.GetDefaultFolderFromMediaType(deviceConInfo, EMediaType.ET_PODCAST_CHANNEL, VolumeInfo.PRIMARY) + "\\" + ConvertAvailableFileName(originalTitle.Length > MaxPathNameLength ? originalTitle.Substring(0, MaxPathNameLength) : originalTitle).Trim().TrimEnd('.');
                        // ENABLE_RENAME is passed for every episode transfer.
                        TransferDeviceASyncFlag transferFlag = TransferDeviceASyncFlag.ENABLE_RENAME;

                        // Only the last folder transfer gets a callback. That callback shows the
                        // not-enough-space popup and starts the XML send, so those happen once per
                        // request, not once per channel.
                        if (i == itemCount - 1) //마지막하나만 콜백부름..
                        {
                            IDeviceConnectionInfo connectionInfo = deviceConInfo;
                            string[] transferforderObj = requestPostPath.ToArray();
                            ExecCallback cb = delegate(CallbackInfo info)
                            {
                                // Progress callbacks arrive with statuses other than DONE.
                                // Returning true for them lets the transfer continue without
                                // acting yet.
                                if (info.Status != CallStatus.DONE)
                                {
                                    // sending...
                                    return true;
                                }

                                // The flag is final by now because the loop that sets it has
                                // finished before any transfer starts.
                                if (bShowNotEnoughPopup == true)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        EvvinorMessageBox.Show(Res.MSG_MDGFileSizeInteralNoty1, deviceConInfo.Parent.DisplayName);
                                    }));
                                }

                                // On error the busy indicator is cleared here. On success it stays
                                // on until ExecCallbackForXml has counted down all XML transfers.
                                if (info.Error != CallError.NONE)
                                {
                                    if (_callDevicePodcast != null)
                                    {
                                        _callDevicePodcast(false, deviceHelper.DeviceName);
                                    }
                                    Log("Transfer Post Error : " + info.Error.ToString());
                                }
                                else
                                {
                                    XmlItemToSend xmlItem = new XmlItemToSend();
                                    xmlItem.conInfo = deviceConInfo;
                                    // channelMergeInfo also holds channels whose files were all
                                    // skipped for space or type, so their XML entries are still
                                    // sent.
                                    xmlItem.channelInfo = channelMergeInfo;
                                    SendXmlToDevice(xmlItem, fromMDG);
                                }

                                return true;
                            };

                            TransferDeviceASyncParam transferParam = new TransferDeviceASyncParam(connectionInfo, transferforderObj, cb);
                            transferParam.SetTargetFolderPath(fullDeviceFilePath);

                            deviceHelper.TransferToDevice(transferParam, transferFlag);
                        }
                        else
                        {
                            TransferDeviceASyncParam transferParam = new TransferDeviceASyncParam(deviceConInfo, requestPostPath.ToArray(), null);
                            transferParam.SetTargetFolderPath(fullDeviceFilePath);

                            deviceHelper.TransferToDevice(transferParam, transferFlag);
                        }
                    }

                    // Returns here so the popup and the busy reset below run only when nothing was
                    // transferred.
                    return;
                }


                if (bShowNotEnoughPopup == true)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EvvinorMessageBox.Show(Res.MSG_MDGFileSizeInteralNoty1, deviceConInfo.Parent.DisplayName);
                    }));
                }

                if (_callDevicePodcast != null)
                {
                    _callDevicePodcast(false, deviceHelper.DeviceName);
                }

            }


            #region [ SYNCML 파일 전송하지 않음.]
            else
            {
                // Non-Syncml devices get plain media files with no XML and no space check.
                // ExecCallback clears _callDevicePodcast when the transfer is done.
                Log("The device does not support the Podcast!!");
                List<string> transferList = new List<string>();

                EMediaType mediaType = EMediaType.ET_INVALID_TYPE;
                foreach (EpisodeInfo tmpItem in requestItems)
                {
                    if (tmpItem.Media.MediaType == Evvinor.Interface.Multimedia.Podcast.MediaType.Audio && bSupportPodcast == true)
                        transferList.Add(tmpItem.Media.FilePath);
                    else if (tmpItem.Media.MediaType == Evvinor.Interface.Multimedia.Podcast.MediaType.Video && bSupportedVideo == true)
                        transferList.Add(tmpItem.Media.FilePath);
                    else if (tmpItem.Media.MediaType == Evvinor.Interface.Multimedia.Podcast.MediaType.NEUTRAL)
                    {
                        //미디어 구분을 통해서 보낸다.
                        mediaType = FormatManager.RetrieveFileMediaType(tmpItem.Media.FilePath);
                        // A NEUTRAL file can carry both the video and the podcast flags, and then
                        // it is added once for each supported flag.
                        if ((mediaType & EMediaType.ET_POSITIVELY_VIDEO) == EMediaType.ET_POSITIVELY_VIDEO)
                        {
                            if (bSupportedVideo == true)
                                transferList.Add(tmpItem.Media.FilePath);
                        }

                        if ((mediaType & EMediaType.ET_POSITIVELY_PODCAST) == EMediaType.ET_POSITIVELY_PODCAST)
                        {
                            if (bSupportPodcast == true)
                                transferList.Add(tmpItem.Media.FilePath);
                        }

                    }
                }

                if (transferList.Count > 0)
                {
                    deviceHelper.TransferToDevice(new TransferDeviceASyncParam(deviceConInfo, transferList.ToArray(), this.ExecCallback), TransferDeviceASyncFlag.ENABLE_RENAME);
                }
                else if (_callDevicePodcast != null)
                {
                    // Nothing to send, so no callback clears the busy indicator.
                    _callDevicePodcast(false, deviceHelper.DeviceName);
                }
            }
            #endregion

        }

        /// <summary>
        /// Clears the busy indicator when the transfer of plain media files is done.
        /// </summary>
        private bool ExecCallback(CallbackInfo info)
        {
            if (info.Status == CallStatus.DONE && _callDevicePodcast != null)
            {
                IDeviceHelper deviceHelper = _pluginHost.DeviceCenter.GetDeviceHelper(info.FileInfo.ConInfo.Parent);
                if (deviceHelper != null)
                {
                    _callDevicePodcast(false, deviceHelper.DeviceName);
                }
            }

            return true;
        }

        private bool ExecCallbackForXml(CallbackInfo info)
        {
            if (info.Status == CallStatus.DONE)
            {
                // Each DONE callback counts one XML transfer as done, whether or not it succeeded.
                _xmlItemToSendCount--;

                // Clears the busy indicator once all pending XML transfers are counted down. The
                // counter is forced back to zero so leftover callbacks cannot take it further
                // below.
                if (_xmlItemToSendCount <= 0)
                {
                    IDeviceHelper deviceHelper = _pluginHost.DeviceCenter.GetDeviceHelper(info.FileInfo.ConInfo.Parent);
                    if (deviceHelper != null)
                    {
                        if (_callDevicePodcast != null)
                        {
                            _callDevicePodcast(false, deviceHelper.DeviceName);
                        }
                    }
                    _xmlItemToSendCount = 0;
                }

                Log(string.Format("ExecCallbackForXml : {0} / {1}", info.Status.ToString(), info.Error.ToString()));
            }

            return true;
        }

        private void CheckDeviceExist()
        {
            if (_pluginHost == null || _pluginHost.DeviceCenter == null)
            {
                _isDeviceExist = false;
                return;
            }

            ObservableCollection<MenuItem> items = _pluginHost.DeviceCenter.GetConnectedDeviceMenuItems(DeviceServiceEnum.Syncml, null);

            // Only devices connected with Syncml support count as present.
            _isDeviceExist = (items.Count > 0) ? true : false;
        }

        private void ResetDeviceList_OnDeviceChanged(IDeviceHelper deviceHelper)
        {
            CheckDeviceExist();
        }
        #region [ send to device menu command ]

        public ICommand SendToDeviceMenuSelectCommand
        {
            get
            {
                if (_sendToDeviceMenuSelectCommand == null)
                {
                    _sendToDeviceMenuSelectCommand = new RelayCommand(SendToDeviceMenuSelectCommand_Execute, SendToDeviceMenuSelectCommand_CanExecute);
                }

                return this._sendToDeviceMenuSelectCommand;
            }
        }
        #endregion
    }
}
