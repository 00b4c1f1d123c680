/*
 * Supplies the podcast view model's command properties and their handlers for playing and pausing,
 * information popups, subscribing and unsubscribing, switching list, thumbnail and grouping views,
 * and updating or downloading channels. Each handler finds a row in its command parameter (a
 * DataRowView, a DataRow or a list of them) or in SelectedItem or SelectedItems. It drops rows
 * that are Deleted or Detached, branches on whether the row belongs to _channelTable or
 * _episodeTable, and for an episode often moves to its parent channel through the EPISODE_CHANNEL
 * relation. The work then goes to _podcastPlayer, _podcastDB, UpdateChannel or a popup. Every
 * ICommand property builds its RelayCommand on first read and caches it in a backing field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Interface.Database;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Util;
using Evvinor.MVVM;
using Evvinor.Plugin.Podcaster.Popup;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.UI.Dialogs;
using Evvinor.Locale;
using Evvinor.Locale.Resources;
using Evvinor.Interface.Multimedia.Podcast;
#pragma warning disable 1591
namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public partial class PodcasterMainVM : ViewModelBase, IDisposable, IDragSource, IDropTarget, IDragInfoObject
    {
        #region Implicit UI Command

        /// <summary>
        /// Ignores param and reads the row from the DataContext of SelectedItem, which must be a
        /// TreeViewItem bound to a DataRowView; any other selection does nothing. A channel row is
        /// played directly. An episode row is downloaded, has its media record reset, or is played,
        /// depending on its Status and on whether its media file exists.
        /// </summary>
        void PlayMediaCommand_Execute(Object param)
        {
            if (SelectedItem is TreeViewItem)
            {
                DataRowView selectedRowView = (SelectedItem as TreeViewItem).DataContext as DataRowView;

                if (selectedRowView != null)
                {
                    // Reading fields of a Deleted row throws DeletedRowInaccessibleException, so
                    // this guard comes before any field access. The same Deleted and Detached
                    // guard recurs in nearly every handler in this file.
                    if (selectedRowView.Row.RowState != DataRowState.Deleted &&
                         selectedRowView.Row.RowState != DataRowState.Detached &&
                        selectedRowView.Row.Table == _channelTable)
                    {
                        _podcastPlayer.PlayChannel(selectedRowView.Row);
                    }

                    // This is a separate if and not an else-if, but a row belongs to only one
                    // table, so at most one of the two branches runs.
                    if (selectedRowView.Row.RowState != DataRowState.Deleted &&
                         selectedRowView.Row.RowState != DataRowState.Detached &&
                        selectedRowView.Row.Table == _episodeTable)
                    {
                        // POST_MEDIA child rows are the episode's media records. Only the first
                        // one, index 0, is used below.
                        var relationTable = selectedRowView.Row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                        // An episode whose Status is NotDownloaded is downloaded instead of played. Any
                        // other status goes on to check the media file before playback.
                        if (selectedRowView.Row["Status"] as string != PodcastPostItemStatus.NotDownloaded.ToString())
                        {
                            // When the episode has no media child row, the file check is skipped
                            // and control falls through to PlayEpisode.
                            if (relationTable != null && relationTable.Length > 0)
                            {
                                // A DBNull path becomes "" through ToString, which CheckFileExist
                                // rejects. Such a row is handled the same way as a file that has
                                // been deleted from disk.
                                bool result = CheckFileExist(relationTable[0][MediaFilePathColumnName].ToString());
                                if (result == false)
                                {
                                    // When the media file is missing, the media row is reset first
                                    // and then both the media row and the episode row are written
                                    // through IMediaDB. The write therefore stores the values
                                    // after the reset.
                                    _podcastDB.MediaInitialize(relationTable[0]);
                                    ((IMediaDB)_podcastDB).UpdateTable(relationTable[0]);
                                    ((IMediaDB)_podcastDB).UpdateTable(selectedRowView.Row);

                                    // Refreshes the playlist provider so it reflects the reset
                                    // rows. The method then returns without starting playback.
                                    _podcastPlayer.RefreshPlaylistProvider();

                                    return;
                                }
                            }
                        }
                        else
                        {
                            // In case of status = Success, Episode item double-click or Play Button click -> Do Download!!
                            EpisodeDownload(selectedRowView.Row);

                            return;
                        }

                        // Reached only when Status is anything other than NotDownloaded and either
                        // no media row exists or its file was found on disk.
                        _podcastPlayer.PlayEpisode(selectedRowView.Row);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a non-empty path that File.Exists accepts. File.Exists also
        /// returns false for invalid paths and for files the process cannot access, so all of those
        /// count as missing.
        /// </summary>
        private bool CheckFileExist(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            if (!File.Exists(filePath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Thumbnail Play button command.
        /// Play  the selected item in 'Thumbnail view', 'Detail View'.
        /// </summary>
        public ICommand PlayThumbnailPlayCommand
        {
            get
            {
                // Created on first read and cached, so every binding that reads the property gets
                // the same RelayCommand instance. No CanExecute predicate is passed.
                if (_playThumbnailPlayCommand == null)
                {
                    _playThumbnailPlayCommand = new RelayCommand(param => PlayThumbnailPlayCommand_Execute(param));
                }

                return _playThumbnailPlayCommand;
            }
        }

        /// <summary>
        /// Unlike PlayMediaCommand, this handler takes the row from param, which must be a
        /// DataRowView. An episode is always played with PageType.Detail, whatever page is current.
        /// </summary>
        void PlayThumbnailPlayCommand_Execute(object param)
        {
            {
                if (param == null)
                {
                    return;
                }

                DataRowView selectedRowView = param as DataRowView;
                if (selectedRowView != null)
                {
                    if (selectedRowView.Row.RowState != DataRowState.Deleted &&
                         selectedRowView.Row.RowState != DataRowState.Detached &&
                        selectedRowView.Row.Table == _channelTable)
                    {
                        // case of current page is Thumbnail
                        _podcastPlayer.PlayChannel(selectedRowView.Row);
                        Log("Play Episode in ThumbnailView!!");
                    }
                    else if (selectedRowView.Row.RowState != DataRowState.Deleted &&
                              selectedRowView.Row.RowState != DataRowState.Detached &&
                             selectedRowView.Row.Table == _episodeTable)
                    {
                        // case of current page is Detail
                        _podcastPlayer.PlayEpisode(selectedRowView.Row, PageType.Detail);
                        Log("Play Episode in DetailView!!");
                    }
                }
            }
        }

        /// <summary>
        /// Thumbnail Pause button command.
        /// Pause the media in Player if the media is playing. 
        /// </summary>
        public ICommand PlayThumbnaiPauseCommand
        {
            get
            {
                if (_playThumbnaiPauseCommand == null)
                {
                    _playThumbnaiPauseCommand = new RelayCommand(param => PlayThumbnaiPauseCommand_Execute(param));
                }

                return _playThumbnaiPauseCommand;
            }
        }

        /// <summary>
        /// Both the channel branch and the episode branch make the same PausePlayer call. A
        /// parameter that is null, not a DataRowView, stale, or from another table does nothing.
        /// </summary>
        void PlayThumbnaiPauseCommand_Execute(object param)
        {
            {
                if (param == null)
                {
                    return;
                }

                DataRowView selectedRowView = param as DataRowView;
                if (selectedRowView != null)
                {
                    if (selectedRowView.Row.RowState != DataRowState.Deleted &&
                         selectedRowView.Row.RowState != DataRowState.Detached &&
                        selectedRowView.Row.Table == _channelTable)
                    {
                        _podcastPlayer.PausePlayer();
                    }
                    else if (selectedRowView.Row.RowState != DataRowState.Deleted &&
                              selectedRowView.Row.RowState != DataRowState.Detached &&
                             selectedRowView.Row.Table == _episodeTable)
                    {
                        _podcastPlayer.PausePlayer();
                    }
                }
            }
        }

        public ICommand SimpleInfoViewCommand
        {
            get
            {
                if (this._simpleInfoViewCommand == null)
                {
                    _simpleInfoViewCommand = new RelayCommand((param) => this.SimpleInfoViewCommand_Execute(param),
                                                                (param) => this.SimpleInfoViewCommand_CanExecute(param));
                }

                return _simpleInfoViewCommand;
            }
        }

        /// <summary>
        /// Checks only SelectedItems and ignores its argument, while Execute acts on param. The
        /// command can therefore be enabled with a parameter that Execute later ignores, for
        /// example one that is not a DataRowView.
        /// </summary>
        private bool SimpleInfoViewCommand_CanExecute(object sender)
        {
            if (SelectedItems == null)
            {
                return false;
            }
            if (SelectedItems.Count < 1)
            {
                return false;
            }

            return true;
        }

        private void SimpleInfoViewCommand_Execute(object param)
        {
            // Only a DataRowView parameter is handled. A channel row opens the channel variant of
            // SimpleInfoPopup and an episode row opens the episode variant; rows of other tables
            // do nothing.
            DataRowView selectedRowView = param as DataRowView;

            if (selectedRowView == null)
            {
                return;
            }

            // if selected item is 'Channel'
            if (selectedRowView.Row.Table == _channelTable)
            {
                // Passes true as the third argument here. The ripping-info path further down
                // passes false for the same popup type.
                SimpleInfoPopup popupDialog = new SimpleInfoPopup(SimpleInfoPopup.InfoType.Channel, selectedRowView.Row, true);
                EvvinorPopupFrame.Show(Application.Current.MainWindow, popupDialog, Res.MNU_Information);
            }
            if (selectedRowView.Row.Table == _episodeTable)
            {
                SimpleInfoPopup popupDialog = new SimpleInfoPopup(SimpleInfoPopup.InfoType.Episode, selectedRowView.Row, true);
                EvvinorPopupFrame.Show(Application.Current.MainWindow, popupDialog, Res.MNU_Information);
            }
        }

        public ICommand SubscriptionCommand
        {
            get
            {
                if (this._subscriptionCommand == null)
                {
                    _subscriptionCommand = new RelayCommand(param => this.SubscriptionCommand_Execute(param), param => true);
                }

                return _subscriptionCommand;
            }
        }

        /// <summary>
        /// Subscribes the channel rows found in param and skips rows of any other table. There is
        /// no Deleted or Detached guard here, unlike most handlers in this file.
        /// </summary>
        private void SubscriptionCommand_Execute(object param)
        {
            // Thumbnail View
            if (param is DataRowView)
            {
                DataRowView dataRowView = param as DataRowView;
                if (dataRowView != null)
                {
                    if (dataRowView.Row.Table == _channelTable)
                    {
                        // Always passes true as the second argument, whatever the row's current
                        // SubscriptChannel value.
                        this.UpdateChannel(dataRowView.Row, true);
                    }
                }
            }
            // ListView
            else if (param is IList<object>)
            {
                // The foreach casts every element to DataRowView, so every element of the list
                // must be one; any other element type throws InvalidCastException.
                foreach (DataRowView dataRowView in (IList<object>)param)
                {
                    if (dataRowView.Row.Table == _channelTable)
                    {
                        this.UpdateChannel(dataRowView.Row, true);
                    }
                }
            }
        }

        public ICommand SubscriptionCancelCommand
        {
            get
            {
                if (this._subscriptionCancelCommand == null)
                {
                    _subscriptionCancelCommand = new RelayCommand(param => this.SubscriptionCancelCommand_Execute(param), param => true);
                }

                return _subscriptionCancelCommand;
            }
        }

        /// <summary>
        /// Accepts a DataRowView (thumbnail view), a bare DataRow (as passed by
        /// ContextMenuSubscriptionCommand), or an IList&lt;object&gt; of DataRowViews. Only channel
        /// rows are changed.
        /// </summary>
        private void SubscriptionCancelCommand_Execute(object param)
        {
            // Runs UnSelectAllCommand with a null parameter and target before any row is changed,
            // and this happens on every call, including each toggle made by
            // ContextMenuSubscriptionCommand.
            UnSelectAllCommand.Execute(null, null);

            if (param is DataRowView)
            {
                DataRowView dataRowView = param as DataRowView;
                if (dataRowView != null)
                {
                    if (dataRowView.Row.Table == _channelTable)
                    {
                        // The flag is set before UpdateChannelsTable so that the save includes it.
                        // FilterUnsubcriptEpisode then receives the already-updated channel row.
                        dataRowView.Row["SubscriptChannel"] = false;
                        _podcastDB.UpdateChannelsTable();
                        FilterUnsubcriptEpisode(dataRowView.Row);
                    }
                }
            }
            else if (param is DataRow)
            {
                DataRow dataRow = param as DataRow;
                if (dataRow != null)
                {
                    if (dataRow.Table == _channelTable)
                    {
                        dataRow["SubscriptChannel"] = false;
                        _podcastDB.UpdateChannelsTable();
                        FilterUnsubcriptEpisode(dataRow);
                    }
                }
            }
            else if (param is IList<object>)
            {
                // Every element must be a DataRowView, because the foreach casts each one.
                foreach (DataRowView dataRowView in (IList<object>)param)
                {
                    if (dataRowView.Row.Table == _channelTable)
                    {
                        dataRowView.Row["SubscriptChannel"] = false;
                        // UpdateChannelsTable runs once for each cancelled channel, not once after
                        // the whole loop.
                        _podcastDB.UpdateChannelsTable();
                        FilterUnsubcriptEpisode(dataRowView.Row);
                    }
                }               
            }
        }

        public ICommand ViewChangeCommand
        {
            get
            {
                if (this._viewChangeCommand == null)
                {
                    _viewChangeCommand = new RelayCommand(param => this.ViewChangeCommand_Execute(param), param => true);
                }

                return _viewChangeCommand;
            }
        }

        /// <summary>
        /// Unboxes param. It must be a boxed PageType: null throws NullReferenceException and any
        /// other type throws InvalidCastException.
        /// </summary>
        private void ViewChangeCommand_Execute(object param)
        {
            this.CurrentPageType = (PageType)param;
        }

        public PageType OldPageType { get; set; }

        public ICommand ListViewTypeChangeCommand
        {
            get
            {
                if (this._ListViewTypeChangeCommand == null)
                {
                    _ListViewTypeChangeCommand = new RelayCommand(param => this.ListViewTypeChangeCommand_Execute(param), 
                                                                param => true);
                }

                return _ListViewTypeChangeCommand;
            }
        }

        /// <summary>
        /// Sets the list kind, then the matching page and grouping, then the check marks on the two
        /// View menu items. param must be a boxed ListViewKind.
        /// </summary>
        private void ListViewTypeChangeCommand_Execute(object param)
        {
            this.CurrentListViewType = (ListViewKind)param;

            if (((ListViewKind)param).Equals(ListViewKind.List))
            {
                this.SetPage(PageType.List);

                // The list page always resets grouping to None.
                this.CurrentGroupingType = GroupingKind.None;

                // The empty catch swallows any failure while looking up or checking the menu
                // items. The page and grouping changes above have already happened and stay in
                // place.
                try
                {
                    MenuItem listMenu = _plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ListView);
                    MenuItem thumbnailMenu = _plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailView);
                    listMenu.IsChecked = true;
                    thumbnailMenu.IsChecked = false;
                }
                catch { }
            }
            else
            {
                this.SetPage(PageType.Thumbnail);

                // When grouping is already Podcast, it is first set to None so that the next
                // assignment is a change from None rather than a repeat of the same value.
                if (this.CurrentGroupingType.Equals(GroupingKind.Podcast))
                {
                    this.CurrentGroupingType = GroupingKind.None;
                }
                // The thumbnail page always ends with Podcast grouping, whatever grouping it had
                // before.
                this.CurrentGroupingType = GroupingKind.Podcast;

                try
                {
                    MenuItem listMenu = _plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ListView);
                    MenuItem thumbnailMenu = _plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailView);
                    listMenu.IsChecked = false;
                    thumbnailMenu.IsChecked = true;
                }
                catch { }
            }
        }

        public ICommand GroupTypeChangeCommand
        {
            get
            {
                if (this._GroupTypeChangeCommand == null)
                {
                    _GroupTypeChangeCommand = new RelayCommand(param => this.GroupTypeChangeCommand_Execute(param), 
                                                                param => true);
                }

                return _GroupTypeChangeCommand;
            }
        }

        private void GroupTypeChangeCommand_Execute(object param)
        {
            // Unboxes param. It must be a boxed GroupingKind, with the same exceptions as
            // ViewChangeCommand_Execute for null or a wrong type.
            this.CurrentGroupingType = (GroupingKind)param;
        }

        /// <summary>
        /// Handles the address box through the routed event's OriginalSource. When the source is a
        /// TextBox with non-empty text, that text is passed to AddChannel with true, and the box is
        /// cleared afterwards. Other sources and empty text are ignored.
        /// </summary>
        public void DefaultViewPreKeyDownCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox addressTextBox = e.OriginalSource as TextBox;
            if (addressTextBox != null && !string.IsNullOrEmpty(addressTextBox.Text))
            {
                this.AddChannel(addressTextBox.Text, true);
                addressTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Always enables the command and marks the query as handled, so the CanExecute query does
        /// not route any further.
        /// </summary>
        public void DefaultViewPreKeyDownCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Has no condition; the companion CanExecute handler below always enables the command in
        /// the same way.
        /// </summary>
        public void DefaultViewGoServiceCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.GoToPodcastServicePlugIn();
        }

        public void DefaultViewGoServiceCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion

        #region ListView Context Menu

        public ICommand ContextMenuChannelUpdateCommand
        {
            get
            {
                if (this._contextMenuChannelUpdateCommand == null)
                {
                    _contextMenuChannelUpdateCommand = new RelayCommand(param => this.ContextMenuChannelUpdateCommand_Execute(param),
                                                                        param => this.SelectedItems != null && this.SelectedItems.Count > 0);
                }

                return _contextMenuChannelUpdateCommand;
            }
        }

        /// <summary>
        /// Iterates SelectedItems and ignores param; only DataRow items are used. A channel is
        /// updated with its own SubscriptChannel value and an episode updates its parent channel.
        /// Nothing removes duplicates, so two selected episodes of one channel call UpdateChannel
        /// for that channel twice.
        /// </summary>
        private void ContextMenuChannelUpdateCommand_Execute(object param)
        {
            foreach (object item in SelectedItems)
            {
                DataRow selectedItemRow = item as DataRow;

                if (selectedItemRow != null)
                {
                    if (selectedItemRow.RowState != DataRowState.Deleted &&
                        selectedItemRow.RowState != DataRowState.Detached &&
                        selectedItemRow.Table == _channelTable)
                    {
                        // The (bool) cast unboxes SubscriptChannel. The column must hold a bool,
                        // because DBNull throws InvalidCastException here.
                        this.UpdateChannel(selectedItemRow, (bool)(selectedItemRow["SubscriptChannel"]));
                    }

                    if (selectedItemRow.RowState != DataRowState.Deleted &&
                        selectedItemRow.RowState != DataRowState.Detached &&
                        selectedItemRow.Table == _episodeTable)
                    {
                        // An episode without a parent channel row is skipped.
                        DataRow parentItemRow = selectedItemRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                        if (parentItemRow != null)
                        {
                            this.UpdateChannel(parentItemRow, (bool)(parentItemRow["SubscriptChannel"]));
                        }
                    }
                }
            }
        }

        public ICommand ContextMenuChannelUpdateAllCommand
        {
            get
            {
                if (this._contextMenuChannelUpdateAllCommand == null)
                {
                    _contextMenuChannelUpdateAllCommand = new RelayCommand(param => this.ContextMenuChannelUpdateAllCommand_Execute(param), 
                                                                            param => this.SelectedItems != null && this.SelectedItems.Count > 0);
                }

                return _contextMenuChannelUpdateAllCommand;
            }
        }

        /// <summary>
        /// Same selection walk as ContextMenuChannelUpdateCommand, but passes true as a third
        /// argument to UpdateChannel. The two table checks are joined by else-if.
        /// </summary>
        private void ContextMenuChannelUpdateAllCommand_Execute(object param)
        {
            foreach (object item in SelectedItems)
            {
                DataRow selectedItemRow = item as DataRow;

                if (selectedItemRow != null)
                {
                    if (selectedItemRow.RowState != DataRowState.Deleted && 
                        selectedItemRow.RowState!= DataRowState.Detached &&
                        selectedItemRow.Table == _channelTable)
                    {
                        this.UpdateChannel(selectedItemRow, (bool)(selectedItemRow["SubscriptChannel"]), true);
                    }
                    else if (selectedItemRow.RowState != DataRowState.Deleted && 
                             selectedItemRow.RowState != DataRowState.Detached &&
                             selectedItemRow.Table == _episodeTable)
                    {
                        DataRow parentItemRow = selectedItemRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                        if (parentItemRow != null)
                        {
                            this.UpdateChannel(parentItemRow, (bool)(parentItemRow["SubscriptChannel"]), true);
                        }
                    }
                }
            }
        }

        #endregion

        #region Thumbnail View Context Menu

        public ICommand ThumbnailChannelUpdateCommand
        {
            get
            {
                if (this._thumbnailChannelUpdateCommand == null)
                {
                    _thumbnailChannelUpdateCommand = new RelayCommand(param => this.ThumbnailChannelUpdateCommand_Execute(param));
                }

                return _thumbnailChannelUpdateCommand;
            }
        }

        /// <summary>
        /// Uses param, not SelectedItems. The non-generic IList check matches any List&lt;T&gt; or
        /// array, unlike the IList&lt;object&gt; checks above. Items that are not DataRowView are
        /// skipped. A channel is updated with its own SubscriptChannel value; an episode updates
        /// its parent channel.
        /// </summary>
        private void ThumbnailChannelUpdateCommand_Execute(object param)
        {            
            if (param is IList)
            {
                IList commandParamAsIList = param as IList;
                foreach (Object item in commandParamAsIList)
                {
                    DataRowView selectedItemRowView = item as DataRowView;
                    if (selectedItemRowView != null)
                    {
                        // Channel Item
                        if (selectedItemRowView.Row.RowState != DataRowState.Deleted &&
                            selectedItemRowView.Row.RowState != DataRowState.Detached &&
                            selectedItemRowView.Row.Table == _channelTable)
                        {
                            this.UpdateChannel(selectedItemRowView.Row, (bool)(selectedItemRowView.Row["SubscriptChannel"]));                            
                        }
                        // Episode Item
                        else if (selectedItemRowView.Row.RowState != DataRowState.Deleted &&
                                selectedItemRowView.Row.RowState != DataRowState.Detached &&
                                selectedItemRowView.Row.Table == _episodeTable)
                        {
                            DataRow parentItemRow = selectedItemRowView.Row.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                            if (parentItemRow != null)
                            {
                                this.UpdateChannel(parentItemRow, (bool)(parentItemRow["SubscriptChannel"]));
                            }
                        }
                    }                    
                }
            }
        }

        public ICommand ThumbnailChannelUpdateAllCommand
        {
            get
            {
                if (this._thumbnailChannelUpdateAllCommand == null)
                {
                    _thumbnailChannelUpdateAllCommand = new RelayCommand(param => this.ThumbnailChannelUpdateAllCommand_Execute(param));
                }

                return _thumbnailChannelUpdateAllCommand;
            }
        }

        /// <summary>
        /// The row source depends on the current page. Detail uses DetailVIewSelectedItem,
        /// Thumbnail uses the rows in param, and any other page does nothing.
        /// </summary>
        private void ThumbnailChannelUpdateAllCommand_Execute(object param)
        {
            if (this.CurrentPageType.Equals(PageType.Detail))
            {
                if(DetailVIewSelectedItem != null)
                {
                    // There is no table check in this method. Any live row reaches UpdateChannel
                    // and must carry a bool SubscriptChannel column, or the cast throws.
                    if(DetailVIewSelectedItem.Row.RowState != DataRowState.Deleted && DetailVIewSelectedItem.Row.RowState != DataRowState.Detached)
                    {
                        this.UpdateChannel(DetailVIewSelectedItem.Row, (bool)(DetailVIewSelectedItem.Row["SubscriptChannel"]), true);
                    }
                }
            }
            else if (this.CurrentPageType.Equals(PageType.Thumbnail))
            {
                if (param is IList)
                {
                    IList commandParamAsIList = param as IList;

                    foreach (Object item in commandParamAsIList)
                    {
                        DataRowView selectedItemRowView = item as DataRowView;

                        if (selectedItemRowView != null)
                        {
                            if (selectedItemRowView.Row.RowState != DataRowState.Deleted && selectedItemRowView.Row.RowState != DataRowState.Detached)
                            {
                                this.UpdateChannel(selectedItemRowView.Row, (bool)(selectedItemRowView.Row["SubscriptChannel"]), true);
                            }
                        }
                    }
                }
            }
        }

        public ICommand ContextMenuSubscriptionCommand
        {
            get
            {
                if (this._contextMenuSubscriptionCommand == null)
                {
                    _contextMenuSubscriptionCommand = new RelayCommand(param => this.ContextMenuSubscriptionCommand_Execute(param),
                                                                        param => this.SelectedItems != null && this.SelectedItems.Count > 0);
                }

                return _contextMenuSubscriptionCommand;
            }
        }

        /// <summary>
        /// Toggles the subscription of each channel involved in the selection. An unsubscribed
        /// channel is subscribed through UpdateChannel, and a subscribed one is cancelled through
        /// SubscriptionCancelCommand. Each channel is toggled at most once per call.
        /// </summary>
        private void ContextMenuSubscriptionCommand_Execute(object param)
        {
            // Collecting Selected items! 
            List<DataRow> updateItemRowsByNoDuplication = new List<DataRow>();

            // Copies the live DataRow items before any toggling starts. The loop below therefore
            // works from this copy while the commands it runs change rows and the selection.
            foreach (object item in this.SelectedItems)
            {
                if (item is DataRow && (item as DataRow).RowState != DataRowState.Detached &&
                    (item as DataRow).RowState != DataRowState.Deleted)
                {
                    updateItemRowsByNoDuplication.Add(item as DataRow);
                }
            }

            if (updateItemRowsByNoDuplication == null || updateItemRowsByNoDuplication.Count < 1)
            {
                return;
            }

            // Update!
            List<DataRow> originalParentchannelRows = new List<DataRow>();
            // Example: a selection of channel A and two of A's episodes toggles A once. The first
            // row A is toggled and recorded; both episodes resolve to A, find it in the list, and
            // are skipped.
            foreach (DataRow item in updateItemRowsByNoDuplication)
            {
                // Channel Row
                if (item.RowState != DataRowState.Deleted && item.RowState != DataRowState.Detached &&
                    item.Table == _channelTable)
                {
                    // 중복 업데이트 되지 않도록 예외처리
                    if (originalParentchannelRows.Contains(item))
                    {
                        continue;
                    }

                    if ((bool)item["SubscriptChannel"] == false)
                    {
                        this.UpdateChannel(item, true);
                    }
                    else
                    {
                        // Passes the bare DataRow, so SubscriptionCancelCommand_Execute takes its
                        // DataRow branch.
                        this.SubscriptionCancelCommand.Execute(item);
                    }

                    originalParentchannelRows.Add(item);
                }
                // Episode Row
                else if (item.RowState != DataRowState.Deleted && item.RowState != DataRowState.Detached &&
                         item.Table == _episodeTable)
                {
                    // Episode rows act on their parent channel. An episode without a parent is
                    // skipped and not recorded.
                    DataRow parentRow = item.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                    if (parentRow == null)
                    {
                        continue;
                    }
                    // 중복 업데이트 되지 않도록 예외처리
                    if (originalParentchannelRows.Contains(parentRow))
                    {
                        continue;
                    }

                    if ((bool)parentRow["SubscriptChannel"] == false)
                    {
                        this.UpdateChannel(parentRow, true);
                    }
                    else
                    {
                        this.SubscriptionCancelCommand.Execute(parentRow);
                    }

                    originalParentchannelRows.Add(parentRow);
                }
            }

            originalParentchannelRows.Clear();
        }

        public ICommand ContextMenuDownloadAllCommand
        {
            get
            {
                if (this._contextMenuDownloadAllCommand == null)
                {
                    _contextMenuDownloadAllCommand = new RelayCommand(param => this.ContextMenuDownloadAllCommand_Execute(param),
                                                                        param => this.SelectedItems != null && this.SelectedItems.Count > 0);
                }

                return _contextMenuDownloadAllCommand;
            }
        }

        /// <summary>
        /// Enabled from SelectedItems but acts on SelectedItem, which must be a TreeViewItem bound
        /// to a DataRowView. A channel row is downloaded directly, and an episode row downloads its
        /// parent channel.
        /// </summary>
        private void ContextMenuDownloadAllCommand_Execute(object param)
        {
            if (SelectedItem is TreeViewItem)
            {
                DataRowView selectedRowView = (SelectedItem as TreeViewItem).DataContext as DataRowView;

                if (selectedRowView != null)
                {
                    if (selectedRowView.Row.RowState != DataRowState.Deleted &&
                        selectedRowView.Row.RowState != DataRowState.Detached &&
                        selectedRowView.Row.Table == _channelTable)
                    {
                        ChannelDownload(selectedRowView.Row);
                    }

                    if (selectedRowView.Row.RowState != DataRowState.Deleted &&
                        selectedRowView.Row.RowState != DataRowState.Detached &&
                        selectedRowView.Row.Table == _episodeTable)
                    {
                        // The parent row is passed to ChannelDownload as it is, without the null
                        // check used in the other handlers in this file.
                        DataRow parentRow = selectedRowView.Row.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                        ChannelDownload(parentRow);
                    }
                }
            }
        }

        public ICommand ContextMenuViewDetailInfoCommand
        {
            get
            {
                if (this._contextMenuViewDetailInfoCommand == null)
                {
                    _contextMenuViewDetailInfoCommand = new RelayCommand((param) => this.ContextMenuViewDetailInfoCommand_Execute(param),
                                                                            (param) => this.ContextMenuViewDetailInfoCommand_CanExecute(param));
                }

                return _contextMenuViewDetailInfoCommand;
            }
        }

        /// <summary>
        /// More than one selected item always enables the command. A single item enables it only
        /// when it is an episode row whose Status text is "New" or "Default", matching the names of
        /// the enum members Execute tests. No selection disables it.
        /// </summary>
        private bool ContextMenuViewDetailInfoCommand_CanExecute(object sender)
        {
            if (this.SelectedItems != null)
            {
                if (this.SelectedItems.Count > 1)
                {
                    return true;
                }
                // DB data load 미완료 상황 2번 클릭 시 DataRow is null
                else if (this.SelectedItems.Count == 1)
                {
                    DataRow dataRow = this.SelectedItems[0] as DataRow;

                    if (dataRow != null && dataRow.Table == _episodeTable)
                    {
                        if (dataRow["Status"].ToString() == "New" || dataRow["Status"].ToString() == "Default")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires SelectedItem to be a TreeViewItem bound to a DataRowView even on the
        /// multi-selection path, which then reads SelectedItems instead.
        /// </summary>
        void ContextMenuViewDetailInfoCommand_Execute(object param)
        {
            if (this.SelectedItem is TreeViewItem)
            {
                DataRowView selectedRowView = (this.SelectedItem as TreeViewItem).DataContext as DataRowView;

                if (selectedRowView != null)
                {
                    // Multi Selected!
                    if (this.SelectedItems.Count > 1)
                    {
                        // A channel row first in the selection switches to the channel-versus-multi
                        // check below; any other first item shows the multi-item popup.
                        DataRow firstItemRow = this.SelectedItems[0] as DataRow;

                        if (firstItemRow != null && firstItemRow.RowState != DataRowState.Deleted && firstItemRow.RowState != DataRowState.Detached &&
                            firstItemRow.Table == _channelTable)
                        {
                            // The count and MaintainedPostCount are compared as text. Example: a
                            // channel with MaintainedPostCount 5 first in a selection of 6 items
                            // gives "5" == "5", so the channel popup is shown; 4 or 7 items show
                            // MultiInfoPopup instead.
                            if ((this.SelectedItems.Count - 1).ToString() == firstItemRow["MaintainedPostCount"].ToString())
                            {
                                SimpleInfoPopup popupDialog = new SimpleInfoPopup(SimpleInfoPopup.InfoType.Channel, firstItemRow, false);
                                EvvinorPopupFrame.Show(Application.Current.MainWindow, popupDialog, Res.MNU_RippingInfo);
                            }
                            else
                            {
                                // Receives the whole SelectedItems collection together with
                                // _podcastDB.
                                MultiInfoPopup popupDialog = new MultiInfoPopup(this.SelectedItems, _podcastDB);
                                EvvinorPopupFrame.Show(Application.Current.MainWindow, popupDialog, Res.MNU_RippingInfo);
                            }
                        }
                        else
                        {
                            MultiInfoPopup popupDialog = new MultiInfoPopup(this.SelectedItems, _podcastDB);
                            EvvinorPopupFrame.Show(Application.Current.MainWindow, popupDialog, Res.MNU_RippingInfo);
                        }
                    }
                    // Single Selected
                    else
                    {
                        // The single-item path tests the Status of the tree item's row, not of
                        // SelectedItems[0]. It continues only for the Default or New status and
                        // otherwise returns without showing anything.
                        if (selectedRowView.Row["Status"] as string != PodcastPostItemStatus.Default.ToString() &&
                            selectedRowView.Row["Status"] as string != PodcastPostItemStatus.New.ToString())
                        {
                            // Do not export any message.
                            return;
                        }

                        // Only the first POST_MEDIA child row is shown. An episode with no media
                        // row opens no popup.
                        var relationTable = selectedRowView.Row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                        
                        if (relationTable != null && relationTable.Length > 0)
                        {
                            DetailInfoPopup popupDialog = new DetailInfoPopup(relationTable[0], _podcastDB);
                            EvvinorPopupFrame.Show(Application.Current.MainWindow, popupDialog, Res.MNU_RippingInfo);
                        }
                    }
                }
            }
        }

        public ICommand ThumbnailRippingInfoCommand
        {
            get
            {
                // Created on first read and cached like the other commands in this file, with no
                // CanExecute predicate passed.
                if (this._ThumbnailRippingInfoCommand == null)
                {
                    _ThumbnailRippingInfoCommand = new RelayCommand(param => this.ThumbnailRippingInfoCommand_Execute(param));
                }

                return _ThumbnailRippingInfoCommand;
            }
        }
        #endregion
    }
}
