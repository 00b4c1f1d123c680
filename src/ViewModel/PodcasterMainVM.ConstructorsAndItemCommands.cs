/*
 * Builds and wires the podcast plugin's main view model, then serves the item commands its list,
 * thumbnail and detail pages bind to. Both constructors take the podcast database tables from the
 * plugin host, start a feed manager and a download manager with the host's logger and progress
 * manager, create the player, and subscribe to channel deletions and device changes. The
 * constructor without a view leaves command binding and the library-file check to MainViewInit,
 * which must run once the view exists; RemoveMainView detaches the view again. The commands read
 * SelectedItem, SelectedItems or their parameter, accept only live (not deleted or detached)
 * channel or episode rows, and then show info popups, open Explorer, copy URLs, start or cancel
 * downloads, move data through the clipboard, sort, filter by search text or change the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Interface.Database;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.Plugin.ContentsManagerLib;
using Evvinor.Plugin.Podcaster.Popup;
using Evvinor.Plugin.Podcaster.Properties;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.View;
using Evvinor.UI.Dialogs;
using Settings = Evvinor.Plugin.Podcaster.Properties.Settings;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public partial class PodcasterMainVM : ViewModelBase, IDisposable, IDragSource, IDropTarget, IDragInfoObject
    {
        private string _PluginName = string.Empty;

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        private IList<object> _SelectedItems = new List<object>();

        /// <summary>
        /// Default menu text for the transfer target, taken from the localized resources.
        /// </summary>
        private string _TransferDevice = Res.MNU_TransferDevice;

        /// <summary>
        /// Shown only while a non-empty search is active in the thumbnail list kind;
        /// SearchCommand_Execute sets it.
        /// </summary>
        private Visibility _searchElementVisibility = Visibility.Collapsed;

        private double _ScaleValue = 1;

        /// <summary>
        /// Initial sort direction; each run of SortingTreeListViewCommand_Execute flips
        /// CurrentSortingDirection to the other value.
        /// </summary>
        private ListSortDirection _currentSortingDirection = ListSortDirection.Descending;
        /// <summary>
        /// Set by CheckItunesUsed from whether the library XML file exists on disk.
        /// </summary>
        private Visibility _ITunesUsedVisbility = Visibility.Collapsed;

        /// <summary>
        /// Builds the view model before any view exists. Unlike the overload that takes a view, it
        /// runs the one-time settings upgrade and CheckServiceAvailable. It does not bind commands
        /// or run CheckItunesUsed, so MainViewInit must be called once the view is created.
        /// </summary>
        public PodcasterMainVM(IPlugin plugin)
        {
            // The upgrade runs once: the flag is cleared and saved right after, so later starts
            // skip this block.
            if (Settings.Default.UpgradeRequired)
            {
                Evvinor.Common.Util.THNRLogger.Log("Podcaster Update User information");

                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            // The plugin host must be stored before CheckServiceAvailable runs, because that
            // method reads _pluginHost.EnvironVar.
            _plugin = plugin;
            _pluginHost = _plugin.PluginHost;
            _podcastDB = _pluginHost.PodcastDB;

            CheckServiceAvailable();

            FormatManager = _pluginHost.FileFormatManager;
            MetadataManager = _pluginHost.MetadataManager;

            _channelTable = _podcastDB.ChannelsTable;
            _episodeTable = _podcastDB.PostsTable;
            _mediaTable = _podcastDB.MediasTable;

            // Deleting a channel row must also drop its episodes from the episode view factory;
            // see _channelTable_RowDeleted.
            _channelTable.RowDeleted += _channelTable_RowDeleted;

            // Wrapping the main window can throw when there is no usable main window; the catch
            // leaves the handle at IntPtr.Zero. WindowInteropHelper.Handle is also IntPtr.Zero
            // while the window has no native handle yet.
            WindowInteropHelper _source = null;
            try
            {
                _source = new WindowInteropHelper(Application.Current.MainWindow);
            }
            catch
            {
                _source = null;
            }
            WindowHandler = _source == null ? IntPtr.Zero : _source.Handle;

            // The feed and download managers share the host's logger and progress manager; their
            // start and end-all callbacks let this view model react when work begins and when all
            // queued work finishes.
            _feedManager = new PodcastFeedManager(_pluginHost.EvvinorLogger, _pluginHost.ProgressManager);
            _feedManager.StartCallback += _feedManager_StartCallback;
            _feedManager.EndAllCallback += _feedManager_EndAllCallback;

            _downloadManager = new PobcastDownloadManager(_pluginHost.EvvinorLogger, _pluginHost.ProgressManager);
            _downloadManager.StartCallback += _downloadManager_StartCallback;
            _downloadManager.EndAllCallback += _downloadManager_EndAllCallback;

            // The player gets OnPostStatusChanged so that status changes made during playback flow
            // back into this view model.
            _podcastPlayer = new PodcastPlayer(_plugin, _podcastDB, OnPostStatusChanged);

            // Connect and disconnect both go to one handler, so the device list is rebuilt on
            // either event.
            _pluginHost.DeviceCenter.OnDeviceConnected += new DeviceEventHandler(ResetDeviceList_OnDeviceChanged);
            _pluginHost.DeviceCenter.OnDeviceDisconnected +=
                new DeviceEventHandler(ResetDeviceList_OnDeviceChanged);

            // Both pending-work dictionaries are created before CheckDeviceExist, which runs last
            // in the constructor.
            _downloadAfterAdded = new Dictionary<string, List<string>>();
            _sendAfterAdded = new Dictionary<ItemToSend, IDeviceConnectionInfo>();
            CheckDeviceExist();
        }


        /// <summary>
        /// Detaches the view: the selection properties are cleared along with _mainView, so no view
        /// item stays referenced. Select-all and unselect-all return early while _mainView is null.
        /// </summary>
        internal void RemoveMainView()
        {
            _mainView = null;

            SelectedItem = null;
            DetailVIewSelectedItem = null;
            SelectedChannelChildView = null;
        }

        /// <summary>
        /// Builds the view model with its view already known, so commands are bound and the
        /// library-file check runs at once. This overload skips the settings upgrade and
        /// CheckServiceAvailable that the view-less constructor performs.
        /// </summary>
        public PodcasterMainVM(IPlugin plugin, PodcasterMainView view)
        {
            _mainView = view;

            _plugin = plugin;
            _pluginHost = _plugin.PluginHost;
            _podcastDB = _pluginHost.PodcastDB;

            FormatManager = _pluginHost.FileFormatManager;
            MetadataManager = _pluginHost.MetadataManager;

            _channelTable = _podcastDB.ChannelsTable;
            _episodeTable = _podcastDB.PostsTable;
            _mediaTable = _podcastDB.MediasTable;

            _channelTable.RowDeleted += _channelTable_RowDeleted;

            WindowInteropHelper _source = null;
            try
            {
                _source = new WindowInteropHelper(Application.Current.MainWindow);
            }
            catch
            {
                _source = null;
            }
            WindowHandler = _source == null ? IntPtr.Zero : _source.Handle;

            _feedManager = new PodcastFeedManager(_pluginHost.EvvinorLogger, _pluginHost.ProgressManager);
            _feedManager.StartCallback += _feedManager_StartCallback;
            _feedManager.EndAllCallback += _feedManager_EndAllCallback;

            _downloadManager = new PobcastDownloadManager(_pluginHost.EvvinorLogger, _pluginHost.ProgressManager);
            _downloadManager.StartCallback += _downloadManager_StartCallback;
            _downloadManager.EndAllCallback += _downloadManager_EndAllCallback;

            _podcastPlayer = new PodcastPlayer(_plugin, _podcastDB, OnPostStatusChanged);

            _pluginHost.DeviceCenter.OnDeviceConnected += new DeviceEventHandler(ResetDeviceList_OnDeviceChanged);
            _pluginHost.DeviceCenter.OnDeviceDisconnected +=
                new DeviceEventHandler(ResetDeviceList_OnDeviceChanged);

            _downloadAfterAdded = new Dictionary<string, List<string>>();
            _sendAfterAdded = new Dictionary<ItemToSend, IDeviceConnectionInfo>();

            // Runs only after _mainView has been set, here and in MainViewInit alike.
            CommandBindingFunc();

            CheckItunesUsed();

            CheckDeviceExist();
        }

        /// <summary>
        /// Attaches a view to a model built by the view-less constructor and does the
        /// view-dependent steps that constructor skipped. It then asks the list view to refresh its
        /// all-selected state against the current selection.
        /// </summary>
        public void MainViewInit(PodcasterMainView view)
        {
            _mainView = view;
            CommandBindingFunc();

            CheckItunesUsed();
            _mainView.ListTypeView.CheckIsAllSelected();
        }

        /// <summary>
        /// Shows a ripping-info popup for the parameter. A single DataRowView that is a live
        /// channel row gets a channel SimpleInfoPopup, created with false where the other info
        /// commands pass true. A list of several items gets one MultiInfoPopup over their rows. A
        /// list of one item gets a DetailInfoPopup for its first media row, but only while the
        /// item's status is New or Default.
        /// </summary>
        private void ThumbnailRippingInfoCommand_Execute(object param)
        {
            if (param is DataRowView)
            {
                DataRowView rowView = param as DataRowView;

                // Deleted or detached rows are skipped, because reading fields of a deleted row
                // throws in ADO.NET.
                if (rowView != null && rowView.Row.RowState != DataRowState.Deleted &&
                    rowView.Row.RowState != DataRowState.Detached &&
                    rowView.Row.Table == _channelTable)
                {
                    SimpleInfoPopup view = new SimpleInfoPopup(SimpleInfoPopup.InfoType.Channel, rowView.Row,
                        false);


                    EvvinorPopupFrame.Show(Application.Current.MainWindow, view, Res.MNU_RippingInfo, true);
                }
            }

            else if (param is IList)
            {
                IList list = param as IList;

                if (list != null)
                {
                    UserControl view;

                    // Every element must be a DataRowView; the foreach cast requires it.
                    if (list.Count > 1)
                    {
                        List<object> rows = new List<object>();
                        foreach (DataRowView rowView in list)
                        {
                            rows.Add(rowView.Row);
                        }

                        view = new MultiInfoPopup(rows, _podcastDB);
                        EvvinorPopupFrame.Show(Application.Current.MainWindow, view, Res.MNU_RippingInfo, true);
                    }
                    else if (list.Count == 1)
                    {
                        // A single-item list is assumed to hold DataRowViews. An empty list shows
                        // nothing.
                        DataRow row = ((DataRowView) list[0]).Row;

                        if (row == null)
                        {
                            return;
                        }

                        // Status is compared as text with the enum names. A null or non-string
                        // value matches neither name, so the method returns without a popup.
                        if (row["Status"] as string !=
                            PodcastPostItemStatus.New.ToString() &&
                            row["Status"] as string !=
                            PodcastPostItemStatus.Default.ToString())
                        {
                            return;
                        }

                        // The POST_MEDIA relation gives the episode's media rows. Only the first
                        // one is shown, and nothing appears when there are none.
                        DataRow[] childrows =
                            row.GetChildRows(
                                PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].
                                    RelationName);

                        if (childrows != null && childrows.Length > 0)
                        {
                            view = new DetailInfoPopup(childrows[0], _podcastDB);
                            EvvinorPopupFrame.Show(Application.Current.MainWindow, view, Res.MNU_RippingInfo, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Created lazily and kept for reuse; it stays enabled while SelectedItem is not null.
        /// </summary>
        public ICommand ContextMenuViewInfoCommand
        {
            get
            {
                if (_contextMenuViewInfoCommand == null)
                {
                    _contextMenuViewInfoCommand = new RelayCommand(
                        param => this.ContextMenuViewInfoCommand_Execute(param),
                        param => !(SelectedItem == null));
                }
                return _contextMenuViewInfoCommand;
            }
        }

        private void ContextMenuViewInfoCommand_Execute(object param)
        {
            // Only a TreeViewItem selection is handled, and its DataContext row picks the popup:
            // channel rows get a channel description and episode rows an episode description. A
            // row belongs to a single table, so at most one popup opens.
            if (SelectedItem is TreeViewItem)
            {
                DataRowView view = (SelectedItem as TreeViewItem).DataContext as DataRowView;
                if (view != null)
                {
                    if (view.Row.RowState != DataRowState.Deleted && view.Row.RowState != DataRowState.Detached &&
                        view.Row.Table == _channelTable)
                    {
                        SimpleInfoPopup popup = new SimpleInfoPopup(SimpleInfoPopup.InfoType.Channel, view.Row,
                            true);

                        EvvinorPopupFrame.Show(Application.Current.MainWindow, popup, Res.MNU_Description, true);
                    }

                    if (view.Row.RowState != DataRowState.Deleted && view.Row.RowState != DataRowState.Detached &&
                        view.Row.Table == _episodeTable)
                    {
                        SimpleInfoPopup popup = new SimpleInfoPopup(SimpleInfoPopup.InfoType.Episode, view.Row,
                            true);
                        EvvinorPopupFrame.Show(Application.Current.MainWindow, popup, Res.MNU_Description, true);
                    }
                }
            }
        }

        /// <summary>
        /// The thumbnail variant has no CanExecute, so it is always enabled; the row comes in as
        /// the parameter.
        /// </summary>
        public ICommand ThumbnailViewInfoCommand
        {
            get
            {
                if (_ThumbnailViewInfoCommand == null)
                {
                    _ThumbnailViewInfoCommand = new RelayCommand(
                        param => this.ThumbnailViewInfoCommand_Execute(param));
                }
                return _ThumbnailViewInfoCommand;
            }
        }

        private void ThumbnailViewInfoCommand_Execute(object param)
        {
            DataRowView row = param as DataRowView;

            if (row != null)
            {
                if (row.Row.RowState != DataRowState.Deleted && row.Row.RowState != DataRowState.Detached &&
                    row.Row.Table == _channelTable)
                {
                    SimpleInfoPopup popup = new SimpleInfoPopup(SimpleInfoPopup.InfoType.Channel, row.Row,
                        true);
                    EvvinorPopupFrame.Show(Application.Current.MainWindow, popup, Res.MNU_Description, true);
                }

                if (row.Row.RowState != DataRowState.Deleted && row.Row.RowState != DataRowState.Detached &&
                    row.Row.Table == _episodeTable)
                {
                    SimpleInfoPopup popup = new SimpleInfoPopup(SimpleInfoPopup.InfoType.Episode, row.Row,
                        true);
                    EvvinorPopupFrame.Show(Application.Current.MainWindow, popup, Res.MNU_Description, true);
                }
            }
        }

        public ICommand ContextMenuOpenExplorerCommand
        {
            get
            {
                if (_contextMenuOpenExplorerCommand == null)
                {
                    _contextMenuOpenExplorerCommand = new RelayCommand(
                        param => ContextMenuOpenExplorerCommand_Execute(param),
                        param => ContextMenuOpenExplorerCommand_CanExecute(param));
                }
                return _contextMenuOpenExplorerCommand;
            }
        }

        /// <summary>
        /// Enabled only when the selected tree item wraps a live episode row. The parameter is
        /// ignored here, even though Execute also accepts a DataRowView parameter.
        /// </summary>
        public bool ContextMenuOpenExplorerCommand_CanExecute(object param)
        {
            if (SelectedItem is TreeViewItem)
            {
                DataRowView view = (SelectedItem as TreeViewItem).DataContext as DataRowView;
                if (view != null)
                {
                    if (view.Row.RowState != DataRowState.Deleted && view.Row.RowState != DataRowState.Detached &&
                        view.Row.Table == _episodeTable)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The episode is the parameter (the Detail page's) or else the list's selected item.
        /// </summary>
        private void ContextMenuOpenExplorerCommand_Execute(object param)
        {
            if (param is DataRowView || SelectedItem is TreeViewItem)
            {
                // The parameter wins over the selection because of ??; only when the parameter is
                // not a DataRowView is the selected tree item's DataContext used.
                DataRowView view = param as DataRowView ?? (SelectedItem as TreeViewItem).DataContext as DataRowView;
                if (view != null)
                {
                    if (view.Row.RowState != DataRowState.Deleted && view.Row.RowState != DataRowState.Detached &&
                        view.Row.Table == _episodeTable)
                    {
                        // Only the first media row's file path is used. Nothing happens when the
                        // episode has no media row or when the file is not on disk.
                        DataRow[] mediaRow = view.Row.GetChildRows(
                            PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].
                                RelationName);
                        if (mediaRow == null || mediaRow.Length < 1)
                        {
                            return;
                        }

                        if (File.Exists(mediaRow[0][MediaFilePathColumnName] as string))
                        {
                            string clickedFilePath = mediaRow[0][MediaFilePathColumnName] as string;
                            // Explorer's /select switch opens the containing folder with this file
                            // highlighted; the path is quoted so spaces stay in one argument.
                            string argument = " /select, \"" + clickedFilePath + "\"";
                            System.Diagnostics.Process.Start("explorer.exe", argument);
                        }
                    }
                }
            }
        }

        public ICommand ThumbnailWindowExploereCommand
        {
            get
            {
                if (_ThumbnailWindowExploereCommand == null)
                {
                    _ThumbnailWindowExploereCommand = new RelayCommand(
                        param => this.ThumbnailWindowExploereCommand_Execute(param));
                }
                return _ThumbnailWindowExploereCommand;
            }
        }

        private void ThumbnailWindowExploereCommand_Execute(object param)
        {
            DataRowView row = param as DataRowView;
            if (row != null)
            {
                // The folder is named after the channel title the way downloads name it, placed
                // under the default podcast folder.
                string folderName = ConvertAvailableFileName(row["Title"].ToString());
                if (folderName.Length > MaxPathNameLength) folderName = folderName.Substring(0, MaxPathNameLength);
                string folderPath =
                    string.Format("{0}\\{1}", Podcaster.Plugin.PluginHost.EnvironVar.DefaultPodcastFolder,
                        folderName.Trim().TrimEnd('.'));
                if (!string.IsNullOrEmpty(folderPath))
                {
                    // Double quotes are removed so the path stays a single quoted argument for
                    // Explorer.
                    string argument = " /select, \"" + folderPath.Replace("\"", string.Empty) + "\"";
                    System.Diagnostics.Process.Start("explorer.exe", argument);
                }
            }
        }

        public ICommand ContextMenuCopyURLCommand
        {
            get
            {
                if (_contextMenuCopyURLCommand == null)
                {
                    _contextMenuCopyURLCommand = new RelayCommand(
                        param => this.ContextMenuCopyURLCommand_Execute(param),
                        param => !(SelectedItem == null));
                }
                return _contextMenuCopyURLCommand;
            }
        }

        /// <summary>
        /// The row is the parameter (the Detail page's) or else the list's selected item.
        /// </summary>
        private void ContextMenuCopyURLCommand_Execute(object param)
        {
            if (param is DataRowView || SelectedItem is TreeViewItem)
            {
                DataRowView view = param as DataRowView ?? (SelectedItem as TreeViewItem).DataContext as DataRowView;

                if (view != null)
                {
                    try
                    {
                        if (view.Row.RowState != DataRowState.Deleted && view.Row.RowState != DataRowState.Detached &&
                            view.Row.Table == _channelTable)
                        {
                            if (view.Row[ChannelURLColumn] is string)
                            {
                                Clipboard.SetText(view.Row[ChannelURLColumn] as string);
                            }
                        }

                        if (view.Row.RowState != DataRowState.Deleted && view.Row.RowState != DataRowState.Detached &&
                            view.Row.Table == _episodeTable)
                        {
                            DataRow row = view.Row.GetParentRow(
                                PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                            if (row != null)
                            {
                                if (row[ChannelURLColumn] is string)
                                {
                                    Clipboard.SetText(row[ChannelURLColumn] as string);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log(e.ToString());
                    }
                }
            }
        }

        public ICommand TumbnailCopyURLCommand
        {
            get
            {
                if (_TumbnailCopyURLCommand == null)
                {
                    _TumbnailCopyURLCommand = new RelayCommand(
                        param => this.TumbnailCopyURLCommand_Execute(param));
                }
                return _TumbnailCopyURLCommand;
            }
        }

        /// <summary>
        /// Thumbnail variant that copies URLs of channel rows only; episode rows and other
        /// parameters are ignored.
        /// </summary>
        private void TumbnailCopyURLCommand_Execute(object param)
        {
            DataRowView view = param as DataRowView;

            if (view != null)
            {
                if (view.Row.RowState != DataRowState.Deleted && view.Row.RowState != DataRowState.Detached &&
                    view.Row.Table == _channelTable)
                {
                    if (view.Row[ChannelURLColumn] is string)
                    {
                        Clipboard.SetText(view.Row[ChannelURLColumn] as string);
                    }
                }
            }
        }

        public ICommand DetailViewContextDownLoadCommand
        {
            get
            {
                if (_DetailViewContextDownLoadCommand == null)
                {
                    _DetailViewContextDownLoadCommand = new RelayCommand(
                        param => this.DetailViewContextDownLoadCommand_Execute(param));
                }
                return _DetailViewContextDownLoadCommand;
            }
        }

        /// <summary>
        /// Takes either a list of DataRowViews (every element must be one, as the foreach cast
        /// requires) or a single DataRowView. Rows outside the episode table are skipped, so
        /// channels in a mixed selection are not downloaded by this command.
        /// </summary>
        private void DetailViewContextDownLoadCommand_Execute(object param)
        {
            if (param is IList)
            {
                IList list = param as IList;
                if (list != null)
                {
                    foreach (DataRowView rowView in list)
                    {
                        if (rowView.Row.Table == _episodeTable)
                        {
                            EpisodeDownload(rowView.Row);
                        }
                    }
                }
            }
            else if (param is DataRowView && ((DataRowView) param).Row.Table == _episodeTable)
            {
                EpisodeDownload(((DataRowView) param).Row);
            }
        }

        /// <summary>
        /// Builds a podcast data object from the current selection and places it on the clipboard
        /// under PodcastDataObject.DataObjectKey. Nothing is placed when the builder fails or
        /// returns no entries, and clipboard errors are only logged.
        /// </summary>
        public void ContextMenuCopyCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            PodcastDataObject podcastData;
            StringCollection pathList;

            if (!GetCurrentSelectedItemsAsPodcastDataObject(out podcastData, out pathList))
            {
                return;
            }

            try
            {
                if (podcastData.PodcastDataObjectList.Count > 0)
                {
                    DataObject dataObject = new DataObject();
                    dataObject.SetData(PodcastDataObject.DataObjectKey, podcastData);
                    Clipboard.SetDataObject(dataObject);
                }
            }
            catch
            {
                Log("Clipboard Copy Failed!");
            }
        }

        public void ContextMenuCopyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Setting Handled stops the routed CanExecute query from travelling further up the
            // element tree.
            e.CanExecute = (SelectedItems != null && SelectedItems.Count > 0);
            e.Handled = true;
        }

        /// <summary>
        /// Takes in what the clipboard holds, as a drop of it would.
        /// </summary>
        public void ContextMenuPasteCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Drop(new DropInfo(Clipboard.GetDataObject(), false));
        }

        public void ContextMenuPasteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever the channel table exists or the selection list is not null; what
            // the clipboard holds is not checked here.
            e.CanExecute = (_channelTable != null || SelectedItems != null);
            e.Handled = true;
        }

        public ICommand DownloadPodcastCommand
        {
            get
            {
                if (_DownloadPodcastCommand == null)
                {
                    _DownloadPodcastCommand = new RelayCommand(param => DownloadPodcastCommand_Execute(param),
                        param => DownloadPodcastCommand_CanExecute(param));
                }
                return _DownloadPodcastCommand;
            }
        }

        /// <summary>
        /// Example: selected rows with statuses New, NotDownloaded and Downloading give a count of
        /// 2, so the command is enabled; a selection holding only New rows leaves it disabled.
        /// </summary>
        private bool DownloadPodcastCommand_CanExecute(object param)
        {
            if (SelectedItems == null || SelectedItems.Count == 0)
                return false;

            int count = 0;
            // Selected items are treated as DataRows here, and deleted or detached ones are skipped.
            // The command is enabled when at least one row can be downloaded, or cancelled while
            // it is being downloaded.
            foreach (DataRow row in SelectedItems)
            {
                if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached &&
                    (row["Status"] as string == PodcastPostItemStatus.NotDownloaded.ToString() ||
                    row["Status"] as string == PodcastPostItemStatus.Downloading.ToString() ||
                    row["Status"] as string == PodcastPostItemStatus.WaitForDownloading.ToString()))
                {
                    count++;
                }
            }

            if (count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// The parameter's text picks the action: if it equals the cancel label
        /// Res.MNU_CancleGetAll, downloads are cancelled; any other text starts them. Channel rows
        /// go to the channel download methods and episode rows to the episode ones; deleted or
        /// detached rows are skipped.
        /// </summary>
        private void DownloadPodcastCommand_Execute(object param)
        {
            foreach (DataRow curItem in SelectedItems)
            {
                if (curItem.RowState != DataRowState.Deleted && curItem.RowState != DataRowState.Detached)
                {
                    if (curItem.Table == _channelTable)
                    {
                        if (param.ToString() == Res.MNU_CancleGetAll)
                        {
                            ChannelDownloadCancel(curItem);
                        }
                        else
                        {
                            ChannelDownload(curItem);
                        }
                    }

                    if (curItem.Table == _episodeTable)
                    {
                        if (param.ToString() == Res.MNU_CancleGetAll)
                        {
                            EpisodeDownloadCancel(curItem);
                        }
                        else
                        {
                            EpisodeDownload(curItem);
                        }
                    }
                }
            }
        }

        public ICommand SortingTreeListViewCommand
        {
            get
            {
                if (_sortingTreeListViewCommand == null)
                {
                    _sortingTreeListViewCommand = new RelayCommand(
                        param => this.SortingTreeListViewCommand_Execute(param), param => true);
                }
                return _sortingTreeListViewCommand;
            }
        }

        /// <summary>
        /// Flips the direction and applies it to both levels: channels sort by LastBuildDateFormat,
        /// episodes by PublishDateFormat, always in the same direction. The player's playlist is
        /// refreshed afterwards so playback order follows the new sort.
        /// </summary>
        private void SortingTreeListViewCommand_Execute(object param)
        {
            if (CurrentSortingDirection == ListSortDirection.Ascending)
            {
                CurrentSortingDirection = ListSortDirection.Descending;

                if (ChannelTable.DefaultView != null)
                {
                    ChannelTable.DefaultView.Sort = string.Format("{0} DESC", "LastBuildDateFormat");
                }

                EpisodeDataRowViewFactory.Sort(string.Format("{0} DESC", "PublishDateFormat"));
                _podcastPlayer.RefreshPlaylistProvider();
            }
            else
            {
                CurrentSortingDirection = ListSortDirection.Ascending;

                if (ChannelTable.DefaultView != null)
                {
                    ChannelTable.DefaultView.Sort = string.Format("{0} ASC", "LastBuildDateFormat");
                }

                EpisodeDataRowViewFactory.Sort(string.Format("{0} ASC", "PublishDateFormat"));
                _podcastPlayer.RefreshPlaylistProvider();
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                if (_SearchCommand == null)
                {
                    _SearchCommand = new RelayCommand(param => this.SearchCommand_Execute(param),
                        param => true);
                }
                return _SearchCommand;
            }
        }

        /// <summary>
        /// Filters episodes by matching the search text in Title, Description or SubTitle, using
        /// DataColumn expression syntax. Example: "50%" becomes "50[%]", giving "Title LIKE
        /// '%50[%]%' OR Description LIKE '%50[%]%' OR SubTitle LIKE '%50[%]%'". Empty text gives
        /// the pattern '%%', which matches any value of those columns.
        /// </summary>
        private void SearchCommand_Execute(object param)
        {
            string text = param as string;
            SearchText = text;
            string filterText = EscapeLikeValue(text);
            string searchText = string.Empty;
            searchText += string.Format("{0} LIKE '%{1}%' OR ", "Title", filterText);
            searchText += string.Format("{0} LIKE '%{1}%' OR ", "Description", filterText);
            searchText += string.Format("{0} LIKE '%{1}%'", "SubTitle", filterText);

            EpisodeDataRowViewFactory.Filter(searchText);

            // Empty text ends the search: the Detail page stays where it is, and any other page
            // returns to List or Thumbnail according to the current list view kind. The search
            // element is hidden in every case.
            if (string.IsNullOrEmpty(text))
            {
                if (CurrentPageType.Equals(PageType.Detail))
                {
                    SearchElementVisibility = Visibility.Collapsed;
                    return;
                }

                if (CurrentListViewType.Equals(ListViewKind.List))
                {
                    PageType view = PageType.List;
                    CurrentPageType = PageType.List;
                    SetPage(view);
                }
                else
                {
                    PageType view = PageType.Thumbnail;
                    CurrentPageType = PageType.Thumbnail;
                    SetPage(view);
                }

                SearchElementVisibility = Visibility.Collapsed;
                return;
            }

            // The search element is visible only in the thumbnail list kind.
            if (CurrentListViewType.Equals(ListViewKind.Thumbnail))
            {
                SearchElementVisibility = Visibility.Visible;
            }
            else
            {
                SearchElementVisibility = Visibility.Collapsed;
            }

            // On the Detail page the filter is applied without leaving the page; any other page
            // switches to the Search page.
            if (CurrentPageType.Equals(PageType.Detail))
            {
                return;
            }
            else
            {
                SetPage(PageType.Search);
            }
        }

        /// <summary>
        /// Escapes text for use inside a quoted LIKE literal. '[', ']', '*' and '%' are wrapped in
        /// brackets so they match themselves, and a single quote is doubled so the literal stays
        /// closed. Example: "it's [1]*" becomes "it''s [[]1[]][*]". Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (ch == '[' || ch == ']' || ch == '*' || ch == '%')
                {
                    builder.Append('[').Append(ch).Append(']');
                }
                else if (ch == '\'')
                {
                    builder.Append("''");
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Selects everything in the control of the current page; on pages other than List,
        /// Thumbnail and Detail it does nothing.
        /// </summary>
        public void SelectAllCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mainView == null)
            {
                return;
            }

            if (CurrentPageType.Equals(PageType.List))
            {
                _mainView.ListTypeView.SelectAll();
            }
            else if (CurrentPageType.Equals(PageType.Thumbnail))
            {
                ((ListBox) _mainView.ThumbnailView.ui_lsvChannels).SelectAll();
            }
            else if (CurrentPageType.Equals(PageType.Detail))
            {
                ((ListBox) _mainView.DetailView.ui_lsvPost).SelectAll();
            }
        }

        public void SelectAllCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever the channel table exists, whatever the current page.
            e.CanExecute = (_channelTable != null);
            e.Handled = true;
        }

        public void UnSelectAllCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mainView == null)
            {
                return;
            }

            if (CurrentPageType.Equals(PageType.List))
            {
                // The list view's isUseCheckBoxEvent flag is turned off before UnselectAll runs.
                _mainView.ListTypeView.isUseCheckBoxEvent = false;
                _mainView.ListTypeView.UnselectAll();
            }
            else if (CurrentPageType.Equals(PageType.Thumbnail))
            {
                ((ListBox) _mainView.ThumbnailView.ui_lsvChannels).SelectedItems.Clear();
            }
            else if (CurrentPageType.Equals(PageType.Detail))
            {
                ((ListBox) _mainView.DetailView.ui_lsvPost).SelectedItems.Clear();
            }
        }

        public void UnSelectAllCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_channelTable != null);
            e.Handled = true;
        }

        /// <summary>
        /// Shows the library-related UI only when the library XML file named by ITunesHelper exists
        /// on disk. The check happens once, when a view is attached.
        /// </summary>
        public void CheckItunesUsed()
        {
            ITunesHelper iTunesHelper = new ITunesHelper();
            if (File.Exists(iTunesHelper.GetLibraryXMLPath()))
            {
                ITunesUsedVisbility = Visibility.Visible;
            }
            else
            {
                ITunesUsedVisbility = Visibility.Collapsed;
            }
        }

        public void CheckServiceAvailable()
        {
            // The region value is trimmed and upper-cased, so " cn" also matches "CN" and hides
            // the service UI; any other region shows it.
            if (_pluginHost.EnvironVar.Region.Trim().ToUpperInvariant() == "CN")
            {
                IsServiceAvailable = Visibility.Collapsed;
            }
            else
            {
                IsServiceAvailable = Visibility.Visible;
            }
        }

        private void _channelTable_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            // Only a Delete action triggers the refresh, which makes the episode view factory drop
            // episodes of the changed channel.
            if (e.Action == DataRowAction.Delete)
            {
                EpisodeDataRowViewFactory.RemoveChangedChannel();
            }
        }
    }
}
