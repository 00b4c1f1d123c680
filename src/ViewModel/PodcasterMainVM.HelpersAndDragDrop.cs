/*
 * Helper part of the podcaster main view model: routed command definitions, episode deletion and
 * duplicate pruning, file-name cleanup, teardown, and drag-and-drop. As a drag source, it turns
 * the current page's selected channel and episode rows into a PodcastDataObject. It also adds a
 * file drop list of media files that exist and a thumbnail bitmap. As a drop target, it rejects
 * its own drags and accepts only external files that FormatManager flags as podcast media and
 * MP3FileInfo can read; Drop adds each accepted path to the podcast database. Deletion routines
 * cancel active downloads, remove the episode through _podcastDB, notify the player, and collapse
 * channels left with no episodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Evvinor.Common.Metadata;
using Evvinor.Common.Util;
using Evvinor.Interface;
using Evvinor.Interface.Database;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.Sync;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.View;
using Evvinor.MVVM;
using Evvinor.UI.Dialogs;

using GongSolutions.Wpf.DragDrop;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public partial class PodcasterMainVM : ViewModelBase, IDisposable, IDragSource, IDropTarget, IDragInfoObject
    {
        /// <summary>
        /// Static routed commands owned by PodcasterMainView; each uses the same string for its
        /// name and its text.
        /// </summary>
        public static RoutedUICommand ImportiTunesPodcastClickCommand = new RoutedUICommand("ImportPodcast", "ImportPodcast", typeof(PodcasterMainView));

        public static RoutedUICommand AddPodcastClickCommand = new RoutedUICommand("AddPodcast", "AddPodcast", typeof(PodcasterMainView));
        public static RoutedUICommand RemovePodcastClickCommand = new RoutedUICommand(  "RemovePodcast", "RemovePodcast", typeof(PodcasterMainView));
        public static RoutedUICommand UpdateSettingClickCommand = new RoutedUICommand( "UpdateSetting", "UpdateSetting", typeof(PodcasterMainView));
        public static RoutedUICommand SendToDeviceClickCommand = new RoutedUICommand("SendToDevice", "SendToDevice", typeof(PodcasterMainView));
        public static RoutedUICommand DefaultViewPreKeyDownCommand = new RoutedUICommand("DefaultViewPreKeyDown", "DefaultViewPreKeyDown", typeof(PodcasterMainView));
        public static RoutedUICommand DefaultViewGoServiceCommand = new RoutedUICommand("DefaultViewGoService", "DefaultViewGoService", typeof(PodcasterMainView));

        public static RoutedUICommand ContextMenuCopyCommand = new RoutedUICommand("CopyPodcast", "CopyPodcast", typeof(PodcasterMainView));

        public static RoutedUICommand ContextMenuPasteCommand = new RoutedUICommand("PastePodcast", "PastePodcast", typeof(PodcasterMainView));
        public static RoutedUICommand SelectAllCommand = new RoutedUICommand("SelectAll", "SelectAll", typeof(PodcasterMainView));
        public static RoutedUICommand UnSelectAllCommand = new RoutedUICommand("UnSelectAll", "UnSelectAll", typeof(PodcasterMainView));

        /// <summary>
        /// Pairs a device connection with a map from string keys to the post items to send.
        /// </summary>
        public class XmlItemToSend
        {
            public IDeviceConnectionInfo conInfo;
            public Dictionary<string, List<PostItemInfo>> channelInfo;
        }

        /// <summary>
        /// Returns false without doing anything for deleted or detached rows; otherwise it returns
        /// the result of _podcastDB.RemoveEpisode.
        /// </summary>
        private bool DeleteEpisode(DataRow selectedEpisode)
        {
            if (selectedEpisode.RowState == DataRowState.Deleted || selectedEpisode.RowState == DataRowState.Detached)
            {
                return false;
            }

            // Status is stored as the enum member's name, so it is compared against ToString() of
            // the Downloading and CONVERTING values.
            if (selectedEpisode[PodcastPostItemColumnName.Status] as string == PodcastPostItemStatus.Downloading.ToString()
                || selectedEpisode[PodcastPostItemColumnName.Status] as string == PodcastPostItemStatus.CONVERTING.ToString())
            {
                EpisodeDownloadCancel(selectedEpisode);
            }

            // The media path and parent channel are read before RemoveEpisode, so they come from
            // the row as it was before removal.
            DataRow[] childRows = selectedEpisode.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
            string filePath = string.Empty;

            if (childRows != null && childRows.Length > 0)
            {
                // Only the first media child's path is used; filePath stays empty when the episode
                // has no media row.
                filePath = childRows[0][MediaFilePathColumnName].ToString();
            }

            DataRow channelRow =
               selectedEpisode.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

            // The key passed to the database is this row's value in the POST_MEDIA relation's
            // parent column.
            bool result = _podcastDB.RemoveEpisode(
                selectedEpisode[
                    PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].ParentColummn] as string);

            // The player is notified even when filePath is empty and whatever RemoveEpisode
            // returned.
            _podcastPlayer.OnDelMedia(filePath);
            _podcastPlayer.RefreshPlaylistProvider();

            UpdateChannelPostItemCount(channelRow);

            // After the recount, MaintainedPostCount must hold an integer string whenever it is
            // not empty, because int.Parse is used; a count of 0 collapses the channel.
            string maintainedPostCount = channelRow[ChannelColumnName.MaintainedPostCount].ToString();
            if (!string.IsNullOrEmpty(maintainedPostCount))
            {
                int postCount = int.Parse(maintainedPostCount);

                if (postCount == 0)
                {
                    // Casting to bool requires IsExpanded to hold a non-null boolean.
                    if ((bool)channelRow[ChannelColumnName.IsExpanded])
                    {
                        channelRow[ChannelColumnName.IsExpanded] = false;
                    }
                }
            }

            return result;
        }

        private void GoToPodcastServicePlugIn()
        {
            // Finds the service plugin by its fully qualified type name; a message box is shown if
            // the item is missing or its DataContext is not an IPlugin.
            IPluginTreeItem item = _pluginHost.PluginTree.FindPluginTreeItem(PluginCategoryEnum.Service,
                                                                            "Evvinor.Plugin.PodcastService.PodcastService");

            if (item != null && item.DataContext is IPlugin)
            {
                _pluginHost.PluginTree.GotoPlugin(item.DataContext as IPlugin);
            }
            else
            {
                EvvinorMessageBox.Show(Res.MSG_CannotPluginLoad );
            }

        }

        public void SetPage(PageType page)
        {
            CurrentPageType = page;

        }

        /// <summary>
        /// Static event backed by a static delegate, so subscriptions are shared by every instance
        /// of the view model.
        /// </summary>
        public static event CallDevicePodcast CallDevicePodcastCompleted
        {
            add { _callDevicePodcast += value; }
            remove { _callDevicePodcast -= value; }
        }

        private void RefreshItem(DataRowView drv)
        {
            try
            {
                // Refreshing the default collection view of the row's DataView makes bound lists
                // re-evaluate sort and filter; any exception is swallowed.
                ICollectionView view = CollectionViewSource.GetDefaultView(drv.DataView);
                if (view != null)
                {
                    view.Refresh();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes every live child episode of the channel whose status is TITLE_DUPLICATED; null,
        /// deleted or detached channels and channels with no children return early.
        /// </summary>
        private void FilterUnsubcriptEpisode(DataRow channelRow)
        {
            if (channelRow == null || channelRow.RowState == DataRowState.Deleted || channelRow.RowState == DataRowState.Detached)
            {
                return;
            }
            DataRow[] childRows = channelRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
            if (childRows == null || childRows.Length == 0)
            {
                return;
            }
            List<DataRow> duplicatedRow = new List<DataRow>();
            foreach (DataRow row in childRows)
            {

                if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
                {
                    continue;
                }

                if (row[PodcastPostItemColumnName.Status] as string == PodcastPostItemStatus.TITLE_DUPLICATED.ToString())
                {
                    duplicatedRow.Add(row);
                }
            }

            // Called even when no duplicates were found, so DeleteEpisodes receives an empty list
            // in that case.
            DeleteEpisodes(duplicatedRow);
        }

        private void Log(string log)
        {
            // Logging is skipped silently when the host or its logger is missing; messages go out
            // at DEBUG with a fixed prefix.
            if (_pluginHost != null &&
                _pluginHost.EvvinorLogger != null)
            {
                _pluginHost.EvvinorLogger.Log(string.Format("[NEW Podcaster] : {0}", log),
                                           LogLevel.DEBUG);
            }
        }

        private DataRow[] GetChannelURLDuplicated(string path)
        {
            // The path goes through MakeArgumentForEqualStatement before being placed inside
            // quotes in the DataTable.Select expression; the result is every channel row with that
            // URL, or an empty array.
            DataRow[] getSameURL = _channelTable.Select(
                string.Format("{0} = '{1}'", ChannelURLColumn, _pluginHost.CoreDBManager.MakeArgumentForEqualStatement(path)));

            return getSameURL;
        }

        /// <summary>
        /// A stored episode counts as a duplicate when its title, subtitle and author match a feed
        /// episode, its stored publish date equals that feed date in UTC "r" format, and its GUID
        /// differs.
        /// </summary>
        private void RemoveDuplicatedEpisode(DataRow targetChannel, List<PodcastEpisode> checkEpiList)
        {
            if (targetChannel == null)
            {
                return;
            }

            DataRow[] childRows = targetChannel.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

            if (childRows == null || childRows.Length == 0)
            {
                return;
            }

            List<DataRow> duplicatedEpisodeRow = new List<DataRow>();

            foreach (var row in childRows)
            {
                if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
                {
                    continue;
                }

                // Rows missing any of the four compared fields are never treated as duplicates.
                if (string.IsNullOrEmpty(row[PodcastPostItemColumnName.Title] as string)
                    || string.IsNullOrEmpty(row[PodcastPostItemColumnName.SubTitle] as string)
                    || string.IsNullOrEmpty(row[PodcastPostItemColumnName.Author] as string)
                    || string.IsNullOrEmpty(row[PodcastPostItemColumnName.PublishDate] as string))
                {
                    continue;
                }

                foreach (var checkEpi in checkEpiList)
                {

                    if (checkEpi.Title == row[PodcastPostItemColumnName.Title] as string
                        && checkEpi.SubTitle == row[PodcastPostItemColumnName.SubTitle] as string
                        && checkEpi.Author == row[PodcastPostItemColumnName.Author] as string)
                    {
                        DateTime rssTime = checkEpi.PublishDate;
                        // The "r" pattern is RFC 1123, for example "ddd, dd MMM yyyy HH:mm:ss
                        // GMT", so the stored PublishDate must be kept in the same form to match.
                        string rssTimeString = rssTime.ToUniversalTime().ToString("r");

                        if ((rssTimeString == row[PodcastPostItemColumnName.PublishDate] as string) 
                            && checkEpi.PostGuid != row[PodcastPostItemColumnName.PostGuid] as string)
                        {
                            Log("Duplicate episode exist in DataRow : " + row[PodcastPostItemColumnName.Title] + "/" + row[PodcastPostItemColumnName.PostGuid])  ;
                            Log("Duplicate episode exist in RSS : " + checkEpi.Title + "/" + checkEpi.PostGuid);

                            duplicatedEpisodeRow.Add(row);
                            // Stops at the first matching feed episode, so each row is added at
                            // most once.
                            break;
                        }
                    }
                }


            }

            // On the thumbnail page, the channel URL is also passed to DeleteEpisodes.
            if (CurrentPageType.Equals(PageType.Thumbnail))
            {
                DeleteEpisodes(duplicatedEpisodeRow, targetChannel[ChannelURLColumn].ToString());
            }
            else
            {
                DeleteEpisodes(duplicatedEpisodeRow);
            }
        }

        private string ConvertAvailableFileName(string orgFileName)
        {
            if (string.IsNullOrEmpty(orgFileName))
            {
                return string.Empty;
            }
            string convertString = orgFileName;
            convertString = convertString.Replace("http://", "");
            convertString = convertString.Replace('/', '_');
            convertString = convertString.Replace(':', '_');
            convertString = convertString.Replace('*', '_');
            convertString = convertString.Replace('?', '_');
            convertString = convertString.Replace('"', '_');
            convertString = convertString.Replace('\\', '_');
            convertString = convertString.Replace('<', '_');
            convertString = convertString.Replace('>', '_');
            convertString = convertString.Replace('|', '_');
            convertString = convertString.Replace('\r', '_');
            convertString = convertString.Replace('\n', '_');
            
            foreach (var c in Path.GetInvalidPathChars())
            {
                convertString = convertString.Replace(c, '_');
            }

            return convertString;
        }

        /// <summary>
        /// Teardown order: pending sends cleared, device handlers detached, player disposed,
        /// counters and managers reset. Feed and download managers then have their callbacks
        /// removed before being disposed and nulled, the row-deleted handler is unhooked, and base
        /// disposal runs last.
        /// </summary>
        public void Dispose()
        {
            if (_sendAfterAdded.Count > 0)
            {
                _sendAfterAdded.Clear();
            }

            // _pluginHost, its DeviceCenter and _podcastPlayer are dereferenced unconditionally,
            // so they must be set before Dispose runs.
            _pluginHost.DeviceCenter.OnDeviceConnected -= ResetDeviceList_OnDeviceChanged;
            _pluginHost.DeviceCenter.OnDeviceDisconnected -= ResetDeviceList_OnDeviceChanged;
            
            _podcastPlayer.Dispose();
            _xmlItemToSendCount = 0;

            FormatManager = null;
            MetadataManager = null;
            
            if (_feedManager != null)
            {
                _feedManager.StartCallback -= _feedManager_StartCallback;
                _feedManager.EndAllCallback -= _feedManager_EndAllCallback;

                _feedManager.Dispose();
                _feedManager = null;
            }

            if (_downloadManager != null)
            {
                _downloadManager.StartCallback -= _downloadManager_StartCallback;
                _downloadManager.EndAllCallback -= _downloadManager_EndAllCallback;

                _downloadManager.Dispose();
                _downloadManager = null;
            }

            if (_channelTable != null)
            {
                _channelTable.RowDeleted -= _channelTable_RowDeleted;
            }

            base.Dispose();
        }

        public bool IsListDraging
        {
            get
            {
                return _isListDraging;
            }
            set
            {
                _isListDraging = value;
            }
        }

        /// <summary>
        /// Returns the bytes of the channel image file when it exists; a null item, a missing file
        /// or any read error falls through to the default image.
        /// </summary>
        private byte[] GetThumbnail(PodcastDataObjectItem item)
        {

            if (item != null && !string.IsNullOrEmpty(item.ChannelImageFilePath))
            {
                try
                {
                    FileInfo imageInfo = new FileInfo(item.ChannelImageFilePath);
                    if (imageInfo.Exists)
                    {
                        byte[] photo = System.IO.File.ReadAllBytes(imageInfo.FullName);
                        return photo;
                    }

                }
                catch
                {

                }
            }

            byte[] DefaultImageStreamData = null;

            Uri imageUri = new Uri("pack://application:,,,/Evvinor.Theme;Component/Images/Podcast/podcast_thumbnail_default.png");

            // The packaged default image is re-encoded as BMP, so the fallback bytes are a bitmap
            // rather than the original PNG.
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(imageUri));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                DefaultImageStreamData = ms.ToArray();
            }

            return DefaultImageStreamData;
        }

        /// <summary>
        /// Builds the drag payload only while IsListDraging is true; otherwise dragInfo is left
        /// untouched and no drag data is produced.
        /// </summary>
        public void StartDrag(DragInfo dragInfo)
        {


            if (!IsListDraging)
            {
                return;
            }

            PodcastDataObject dataObject = new PodcastDataObject();
            StringCollection filePathCollection = new StringCollection();

            // Returns early when nothing is selected or the page has no selection source.
            if (!GetCurrentSelectedItemsAsPodcastDataObject(out dataObject, out filePathCollection))
            {
                return;
            }

            DataObject dragObject = new DataObject();
            // This check guards the [0] thumbnail lookup; when no item converted, an empty
            // DataObject is still assigned with Copy and Scroll effects.
            if (dataObject.PodcastDataObjectList.Count > 0)
            {
                if (filePathCollection != null && filePathCollection.Count > 0)
                {
                    dragObject.SetFileDropList(filePathCollection);
                }
                // The custom key and the IDragInfoObject entry let a drop target recognise a drag
                // from this view model; GetAvailableDragDropList uses that key to refuse
                // self-drops.
                dragObject.SetData(PodcastDataObject.DataObjectKey, dataObject);
                dragObject.SetData(typeof(IDragInfoObject), this);
                dragObject.SetData(DataFormats.Bitmap, GetThumbnail(dataObject.PodcastDataObjectList[0]));
            }

            dragInfo.Data = dragObject;

            dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Scroll;    
            
        }

        /// <summary>
        /// 에피소드의 정보를 파라미터로 받아서 PodcastDataObjectItem 으로 변환시켜주는 메서드
        /// </summary>
        /// <param name="episodeRow">파라미터로 사용될 에피소드 DataRow</param>
        /// <returns>변환되어 나온 Item</returns>
        private PodcastDataObjectItem ConvertEpisodeToDataObject(DataRow episodeRow)
        {
            // Null is also returned when the episode has no parent channel, no media child, or an
            // empty media path, so callers must skip null items.
            if (episodeRow == null)
            {
                return null;
            }

            PodcastDataObjectItem newDataObject = new PodcastDataObjectItem();

            newDataObject.EpisodeGUID = episodeRow[PodcastPostItemColumnName.PostGuid] as string;

            DataRow channelRow =
               episodeRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
            if (channelRow == null)
            {
                return null;
            }

            newDataObject.ChannelImageFilePath = channelRow[ChannelColumnName.LocalImagePath] as String;

            if (newDataObject.ChannelImageFilePath == null)
            {
                // The image path is normalized to an empty string so GetThumbnail's empty check
                // sends it to the default image.
                newDataObject.ChannelImageFilePath = string.Empty;
            }
            newDataObject.ChannelTitle = channelRow[ChannelColumnName.Title] as String;

            DataRow[] childRows = episodeRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
            if (childRows == null || childRows.Length == 0)
            {
                return null;
            }

            if (string.IsNullOrEmpty(childRows[0][MediaFilePathColumnName] as string))
            {
                return null;
            }

            newDataObject.MediaFilePath = childRows[0][MediaFilePathColumnName] as string;
            // The media URL is read from a column named "Url" on the first media child.
            newDataObject.MediaURLPath = childRows[0]["Url"] as string;

            return newDataObject;
        }

        /// <summary>
        /// 채널의 정보를 파라미터로 받아서 PodcastDataObjectItem 들의 List으로 변환시켜주는 메서드
        /// </summary>
        /// <param name="channelRow">파라미터로 사용될 채널 DataRow</param>
        /// <returns>변환되어 나온 List</returns>
        private List<PodcastDataObjectItem> ConvertChannelToDataObject(DataRow channelRow)
        {
            // Converts each child episode and skips those that yield null; a channel with no
            // children gives an empty list.
            List<PodcastDataObjectItem> resultList = new List<PodcastDataObjectItem>();

            DataRow[] childRows = channelRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
            //channel 자체가 drag 되었을때 

            if (childRows != null && childRows.Length > 0)
            {
                foreach (DataRow episodeRow in childRows)
                {

                    PodcastDataObjectItem newItem = ConvertEpisodeToDataObject(episodeRow);
                    if (newItem != null)
                    {
                        resultList.Add(newItem);
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// 현재 선택된 에피소드/채널 정보를 DataList로 변환시켜주는 메서드
        /// Drag or Transfer에 오로지 사용된다.
        /// </summary>
        /// <param name="dataObject">변환되어지는 Item List의 파라미터</param>
        /// <returns>변환 성공 여부</returns>
        private bool GetCurrentSelectedItemsAsPodcastDataObject(out PodcastDataObject dataObject, out StringCollection pathCollection)
        {
            // Returns false with both outputs null when there is no main view; for the Empty page,
            // false is returned after the outputs were already allocated.
            if (_mainView == null)
            {
                dataObject = null;
                pathCollection = null;
                return false;
            }

            dataObject = new PodcastDataObject();
            pathCollection = new StringCollection();

            IList<object> selectedItems = new List<object>();

            // List and Search pages use the SelectedItems property as is; Thumbnail and Detail
            // pages read their list view selections and unwrap each DataRowView to its DataRow.
            if (CurrentPageType.Equals(PageType.List))
            {
                selectedItems = SelectedItems;
            }
            else if (CurrentPageType.Equals(PageType.Thumbnail))
            {
                foreach (DataRowView drView in _mainView.ThumbnailView.ui_lsvChannels.SelectedItems)
                {
                    selectedItems.Add(drView.Row);
                }
            }
            else if (CurrentPageType.Equals(PageType.Detail))
            {
                foreach (DataRowView drView in _mainView.DetailView.ui_lsvPost.SelectedItems)
                {
                    selectedItems.Add(drView.Row);
                }
            }
            else if (CurrentPageType.Equals(PageType.Search))
            {
                selectedItems = SelectedItems;
            }
            else if (CurrentPageType.Equals(PageType.Empty))
            {
                selectedItems = null;
                return false;
            }

            if (selectedItems == null || selectedItems.Count == 0)
            {
                return false;
            }

            dataObject.DropSource = DragFromType.PODCASTER;

            foreach (object item in selectedItems)
            {
                DataRow rowItem = item as DataRow;

                if (rowItem != null)
                {
                    // A row's kind is decided by the table it belongs to: channel rows expand to
                    // all their episodes, and episode rows convert alone.
                    if (rowItem.RowState != DataRowState.Deleted && rowItem.RowState != DataRowState.Detached
                        && rowItem.Table == _channelTable)
                    {
                        List<PodcastDataObjectItem> newItemList = ConvertChannelToDataObject(rowItem);
                        foreach (PodcastDataObjectItem newItem in newItemList)
                        {
                            // Only paths of files that exist enter pathCollection, so this
                            // duplicate check only filters repeats of such paths.
                            if (!pathCollection.Contains(newItem.MediaFilePath))
                            {
                                dataObject.PodcastDataObjectList.Add(newItem);

                                if (File.Exists(newItem.MediaFilePath))
                                {
                                    pathCollection.Add(newItem.MediaFilePath);
                                }
                            }
                        }
                        
                    }

                    if (rowItem.RowState != DataRowState.Deleted && rowItem.RowState != DataRowState.Detached
                        && rowItem.Table == _episodeTable)
                    {
                        PodcastDataObjectItem newItem = ConvertEpisodeToDataObject(rowItem);

                        if (newItem != null && !pathCollection.Contains(newItem.MediaFilePath))
                        {
                            dataObject.PodcastDataObjectList.Add(newItem);

                            if (System.IO.File.Exists(newItem.MediaFilePath))
                            {
                                pathCollection.Add(newItem.MediaFilePath);
                            }
                        }

                    }
                }
            }

            // True is returned even if no item converted; StartDrag checks the list count itself.
            return true;

        }

        public void DragOver(DropInfo dropInfo)
        {

            List<String> availFileList = new List<string>();

            // Only the drop effect is computed here; the collected list is discarded.
            GetAvailableDragDropList(dropInfo, ref availFileList);
        }

        public void Drop(DropInfo dropInfo)
        {

            List<String> availFileList = new List<string>();

            // For the view model's own drags, the helper returns before filling the list, so
            // nothing is added to the database.
            GetAvailableDragDropList(dropInfo, ref availFileList);

            foreach(String item in availFileList)
            {
                _podcastDB.AddItem(item);
            }
        }

        private void GetAvailableDragDropList(DropInfo dropInfo, ref List<string> availFileList)
        {
            // Data that is not a DataObject gets no effect; the view model's own PodcastDataObject
            // gets Scroll only, which blocks dropping it back.
            DataObject drop = dropInfo.Data as DataObject;

            if (drop == null)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            if (drop.GetData(PodcastDataObject.DataObjectKey) != null)
            {
                dropInfo.Effects = DragDropEffects.Scroll;
                return;
            }

            StringCollection pathCollection = drop.GetFileDropList();

            EMediaType type = EMediaType.ET_INVALID_TYPE;

            bool isCapableDBFile = false;

            foreach (string path in pathCollection)
            {
                type = FormatManager.RetrieveFileMediaType(path);

                // All bits of ET_POSITIVELY_PODCAST must be set in the detected type for a file to
                // be considered.
                if ((type & EMediaType.ET_POSITIVELY_PODCAST) == EMediaType.ET_POSITIVELY_PODCAST)
                {
                    MusicInfo newMusicInfo = new MusicInfo(path);

                    MP3FileInfo mp3Info = new MP3FileInfo();
                    try
                    {
                        // A file is accepted only if MP3FileInfo reads its info; the reader is
                        // disposed in finally even if reading throws.
                        isCapableDBFile = mp3Info.GetFileInfo(ref newMusicInfo);
                    }
                    finally
                    {
                        if (mp3Info != null) { mp3Info.Dispose(); }
                    }
                    if (isCapableDBFile)
                    {
                        availFileList.Add(path);
                    }
                }
            }

            // Copy is allowed when at least one file was accepted, otherwise None.
            if (availFileList.Count > 0)
            {
                dropInfo.Effects = DragDropEffects.Copy;
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Drag contents are reported as RECORDING and the source as PODCASTER for consumers of
        /// IDragInfoObject.
        /// </summary>
        public EContentsType DragContentsType
        {
            get { return EContentsType.RECORDING; }

        }

        public DragFromType DragFrom
        {
            get { return DragFromType.PODCASTER; }
        }

        /// <summary>
        /// Data contract for the countries response; the DataMember names map the JSON's camelCase
        /// keys onto these properties.
        /// </summary>
        [DataContract(Name = "CountriesModel")]
        public class CountriesModel
        {
            [DataMember(Name = "resultCode")]
            public string ResultCode { get; set; }
            
            [DataMember(Name = "resultMessage")]
            public string ResultMessage { get; set; }
            
            [DataMember(Name = "countries")]
            public ObservableCollection<CountryModel> Countries { get; set; }
        }

        /// <summary>
        /// Only the DataMember properties are serialized; IsSelected, CanLoadThumbnail,
        /// HasThumbnail and ThumbnailSource are UI state that raise PropertyChanged when set.
        /// </summary>
        [DataContract(Name = "CountryModel")]
        public class CountryModel : ViewModelBase 
        {
            private bool _IsSelected;
            [DataMember(Name = "id")]
            public string Id { get; set; }
            [DataMember(Name = "continentId")]
            public string ContinentId { get; set; }

            [DataMember(Name = "continentName")]
            public string ContinentName { get; set; }

            [DataMember(Name = "basicCountryName")]
            public string BasicCountryName { get; set; }

            [DataMember(Name = "countryName")]
            public string CountryName { get; set; }

            [DataMember(Name = "basicLanguageId")]
            public string BasicLanguageId { get; set; }

            [Bindable(true, BindingDirection.TwoWay)]
            public bool IsSelected 
            {
                get
                {
                    return _IsSelected;
                }
                set
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            private bool _CanLoadThumbnail;

            public bool CanLoadThumbnail
            {
                get { return _CanLoadThumbnail; }
                set 
                { 
                    _CanLoadThumbnail = value;
                    OnPropertyChanged("CanLoadThumbnail");
                }
            }

            private bool _HasThumbnail;

            public bool HasThumbnail
            {
                get { return _HasThumbnail; }
                set
                {
                    _HasThumbnail = value;
                    OnPropertyChanged("HasThumbnail");
                }
            }
            
	        /// <summary>
	        /// ImageUri is neither serialized nor change-notified, so bindings do not see later
	        /// assignments.
	        /// </summary>
	        public string ImageUri {get;set;}

            private BitmapSource _ThumbnailSource;

            public BitmapSource ThumbnailSource
            {
                get { return _ThumbnailSource; }
                set 
                {
                    _ThumbnailSource = value;
                    OnPropertyChanged("ThumbnailSource");
                }
            }
	        
        }
    }
}
