/*
 * Drives the main podcast screen as a partial view model that keeps the channel, episode and media
 * DataTables and answers the view's commands. Routed commands (import, add, remove, update
 * settings, send to device) and lazily built RelayCommands (start or cancel download, play, detail
 * selection) first pick the selection by CurrentPageType. In the List page they use SelectedItems,
 * which holds DataRows; in the Thumbnail and Detail pages they use the view's ListBox selections,
 * which hold DataRowViews. Each row is then checked for state and for which table owns it before
 * the work goes to AddChannel, DeleteChannel, DeleteEpisodes and the download helpers. _mainView
 * must be set before the remove and send checks do anything, and _podcastPlayer before any
 * SelectedItem assignment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Data;
using System.ComponentModel.Design;

using Evvinor.MVVM;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Interface.Database;
using Evvinor.Plugin.Podcaster.View;
using Evvinor.Plugin.Podcaster.Popup;
using Evvinor.Interface.Device;
using Evvinor.Interface.Multimedia.Metadata;

using Evvinor.UI.Dialogs;
using Evvinor.Util;
using Microsoft.Win32;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Plugin.ContentsManagerLib;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public partial class PodcasterMainVM : ViewModelBase, IDisposable, IDragSource, IDropTarget, IDragInfoObject
    {
        #region Constant variables

        public const int MaxPathNameLength = 50;
        private const string DefaultFolderName = @"\Podcast";

        private const string ChannelURLColumn = "ChannelURL";
        private const string EpisodeStatusColumnName = "Status";
        /// <summary>
        /// Holds the same text as EpisodeStatusColumnName, so code that reads the Status column by
        /// name gets a value from either table.
        /// </summary>
        private const string ChannelStatusColumnName = "Status";
        private const string MediaFilePathColumnName = "FilePath";
        private const string MediaFileLengthColumnName = "Length";
        #endregion

        #region Member variables

        /// <summary>
        /// The remove and send-to-device handlers reach through this into its ThumbnailView,
        /// DetailView and ListTypeView controls, and they return early while it is null.
        /// </summary>
        private PodcasterMainView _mainView = null;
        private IPluginHost _pluginHost = null;
        /// <summary>
        /// UpdateSettingClickCommand_Execute casts this to IMediaDB to call UpdateTable after the
        /// settings popup is confirmed.
        /// </summary>
        public IPodcastDB _podcastDB = null;

        private IPlugin _plugin;
        /// <summary>
        /// Commands tell channel rows from episode rows by comparing row.Table with this reference
        /// and with _episodeTable.
        /// </summary>
        public DataTable _channelTable = null;
        /// <summary>
        /// Rows whose Table is this reference are treated as episodes: their Status text decides
        /// whether they can be sent or played, and they are gathered for DeleteEpisodes.
        /// </summary>
        private DataTable _episodeTable = null;
        private DataTable _mediaTable = null;
        private PodcastFeedManager _feedManager = null;
        private PobcastDownloadManager _downloadManager = null;
        /// <summary>
        /// The SelectedItem setter writes through to this player without a null check, so the
        /// player has to exist before the first selection arrives.
        /// </summary>
        private PodcastPlayer _podcastPlayer = null;
        private bool _isLoaded = false;
        /// <summary>
        /// Starts true; both branches of SendToDeviceClickCommandCanExecute report false while it
        /// is false.
        /// </summary>
        private bool _isDeviceExist = true;

        private Dictionary<string, List<string>> _downloadAfterAdded;
        private Dictionary<ItemToSend, IDeviceConnectionInfo> _sendAfterAdded;
        /// <summary>
        /// Public field behind SelectedItem; writing it directly skips both the player update and
        /// the change notification.
        /// </summary>
        public object _SelectedItem = null;
        private bool _isContextMenuOpened;
        private GroupingKind _CurrentGroupingType;
        private ListViewKind _CurrentListViewType;
        private PageType _currentPageType;
        private string _searchText;
        private bool _IsExistTransferDeviceTargetItems;
        private Visibility _IsServiceAvailable;

        private RelayCommand _playThumbnailPlayCommand = null;
        private RelayCommand _playThumbnaiPauseCommand = null;
        private RelayCommand _simpleInfoViewCommand = null;
        private RelayCommand _subscriptionCommand = null;
        private RelayCommand _subscriptionCancelCommand = null;
        private RelayCommand _viewChangeCommand = null;
        private RelayCommand _ListViewTypeChangeCommand = null;
        private RelayCommand _GroupTypeChangeCommand = null;
        private RelayCommand _contextMenuChannelUpdateCommand = null;
        private RelayCommand _contextMenuChannelUpdateAllCommand = null;
        private RelayCommand _thumbnailChannelUpdateCommand = null;
        private RelayCommand _thumbnailChannelUpdateAllCommand = null;
        private RelayCommand _contextMenuSubscriptionCommand = null;
        private RelayCommand _contextMenuDownloadAllCommand = null;
        private RelayCommand _contextMenuViewDetailInfoCommand = null;
        private RelayCommand _ThumbnailRippingInfoCommand = null;
        private RelayCommand _contextMenuViewInfoCommand = null;
        private RelayCommand _ThumbnailViewInfoCommand = null;
        private RelayCommand _contextMenuOpenExplorerCommand = null;
        private RelayCommand _ThumbnailWindowExploereCommand = null;
        private RelayCommand _contextMenuCopyURLCommand = null;
        private RelayCommand _TumbnailCopyURLCommand = null;
        private RelayCommand _DetailViewContextDownLoadCommand = null;
        private RelayCommand _DownloadPodcastCommand = null;
        private RelayCommand _sortingTreeListViewCommand = null;
        private RelayCommand _SearchCommand = null;
        public bool _isThumbnailViewSelected = false;
        private RelayCommand _showThumbnailViewCommand = null;
        private RelayCommand _showListViewCommand = null;
        private RelayCommand _SelectAllCommand_forEditMenu = null;
        private RelayCommand _UnSelectAllCommand_forEditMenu = null;
        int _xmlItemToSendCount = 0;
        private RelayCommand _sendToDeviceMenuSelectCommand = null;
        public CountriesModel CountryList = new CountriesModel();
        private bool _isListDraging = false;
        /// <summary>
        /// Static, so every instance of this view model shares one value.
        /// </summary>
        private static Evvinor.Interface.Multimedia.Podcast.CallDevicePodcast _callDevicePodcast = null;

        #endregion

        #region Properties

        /// <summary>
        /// Static with a private setter, so every instance shares the value and only this class
        /// assigns it.
        /// </summary>
        public static IFileFormatManager FormatManager { get; private set; }

        public static IMetadataManager MetadataManager { get; private set; }

        public static IntPtr WindowHandler { get; private set; }

        /// <summary>
        /// Raises PropertyChanged only when the new name differs from the stored one.
        /// </summary>
        public string PluginName
        {
            get { return _PluginName; }
            set
            {
                if (_PluginName != value)
                {
                    _PluginName = value;
                    OnPropertyChanged("PluginName");
                }
            }
        }

        /// <summary>
        /// Raises no notification. The setter swaps the list reference, while the remove command
        /// clears the current list in place.
        /// </summary>
        public IList<object> SelectedItems
        {
            get { return _SelectedItems; }
            set { _SelectedItems = value; }
        }

        public DataTable ChannelTable
        {
            get { return _channelTable; }
        }

        /// <summary>
        /// Returns the table's DefaultView, so sorting or filtering set through this view is seen
        /// by every binding that uses the same DefaultView; it is null until the channel table
        /// exists.
        /// </summary>
        public DataView ChannelView
        {
            get { return _channelTable == null ? null : _channelTable.DefaultView; }
        }

        /// <summary>
        /// Setting a different object forwards it to the player before notifying. Setting the same
        /// reference does nothing.
        /// </summary>
        public object SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                if (_SelectedItem != value)
                {
                    _SelectedItem = value;
                    _podcastPlayer.SelectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// A new collection is built on every read, so each PropertyChanged for this name makes
        /// bindings fetch the current set of connected devices.
        /// </summary>
        public ObservableCollection<MenuItem> SentToDeviceMenu
        {
            get
            {
                ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();
                if (_pluginHost == null || _pluginHost.DeviceCenter == null)
                    return menuItems;

                // The device items are copied into the local collection and each is enabled. With
                // no host or no device center, the empty collection is returned instead.
                ObservableCollection<MenuItem> deviceItems = _pluginHost.DeviceCenter.GetConnectedDeviceMenuItems(DeviceServiceEnum.Podcast, SendToDeviceMenuSelectCommand);
                foreach (MenuItem item in deviceItems)
                {
                    menuItems.Add(item);
                    item.IsEnabled = true;
                }

                return menuItems;
            }
        }

        /// <summary>
        /// Raising the notification makes bindings re-read the getter, which rebuilds the menu from
        /// the devices connected now.
        /// </summary>
        public void ReloadSentToDeviceMenu()
        {
            OnPropertyChanged("SentToDeviceMenu");
        }

        /// <summary>
        /// Notifies on every set, even with an unchanged value. It also notifies SentToDeviceMenu,
        /// so the device list is rebuilt each time the menu opens or closes.
        /// </summary>
        public bool IsContextMenuOpened
        {
            get { return _isContextMenuOpened; }
            set
            {
                _isContextMenuOpened = value;
                OnPropertyChanged("IsContextMenuOpened");
                OnPropertyChanged("SentToDeviceMenu");
            }
        }

        public string TransferDevice
        {
            get { return _TransferDevice; }
            set
            {
                _TransferDevice = value;
                OnPropertyChanged("TransferDevice");
            }
        }

        /// <summary>
        /// Sets the tool button label from the number of connected devices. With two devices the
        /// label becomes the caption followed by "▼", matching SendToDeviceClickCommand_Execute,
        /// which opens a menu in that case. With zero or one device it is the plain caption.
        /// </summary>
        public void RefreshTransferToDeviceMenuToolButton()
        {
            ObservableCollection<MenuItem> deviceItems = _pluginHost.DeviceCenter.GetConnectedDeviceMenuItems(DeviceServiceEnum.Podcast, SendToDeviceMenuSelectCommand);
            if (deviceItems == null)
                return;

            if (deviceItems.Count > 1)
                TransferDevice = string.Format("{0} {1}", Res.MNU_TransferDevice, "▼");
            else
                TransferDevice = Res.MNU_TransferDevice;
        }

        public Visibility SearchElementVisibility
        {
            get { return _searchElementVisibility; }
            set
            {
                _searchElementVisibility = value;
                OnPropertyChanged("SearchElementVisibility");
            }
        }

        public GroupingKind CurrentGroupingType
        {
            get { return _CurrentGroupingType; }
            set
            {
                _CurrentGroupingType = value;
                OnPropertyChanged("CurrentGroupingType");
            }
        }

        public ListViewKind CurrentListViewType
        {
            get { return _CurrentListViewType; }
            set
            {
                _CurrentListViewType = value;
                OnPropertyChanged("CurrentListViewType");
            }
        }

        /// <summary>
        /// Compares the doubles exactly and notifies only when the value changes.
        /// </summary>
        public double ScaleValue
        {
            get { return _ScaleValue; }
            set
            {
                if (_ScaleValue != value)
                {
                    _ScaleValue = value;
                    OnPropertyChanged("ScaleValue");
                }
            }
        }

        /// <summary>
        /// Raises no notification, so bindings do not see changes made through this setter.
        /// </summary>
        public ListSortDirection CurrentSortingDirection
        {
            get { return _currentSortingDirection; }
            set { _currentSortingDirection = value; }
        }

        /// <summary>
        /// Before overwriting, the setter stores the current page in OldPageType. Example: going
        /// from List to Detail leaves OldPageType as List. Setting the same page again makes
        /// OldPageType equal to it.
        /// </summary>
        public PageType CurrentPageType
        {
            get { return _currentPageType; }
            private set
            {
                OldPageType = _currentPageType;
                _currentPageType = value;
                OnPropertyChanged("CurrentPageType");
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        public bool IsExistTransferDeviceTargetItems
        {
            get { return _IsExistTransferDeviceTargetItems; }
            set
            {
                if (_IsExistTransferDeviceTargetItems != value)
                {
                    _IsExistTransferDeviceTargetItems = value;
                    OnPropertyChanged("IsExistTransferDeviceTargetItems");
                }
            }
        }

        /// <summary>
        /// Returns early on an unchanged value, so listeners hear only real visibility changes.
        /// </summary>
        public Visibility ITunesUsedVisbility
        {
            get { return _ITunesUsedVisbility; }
            set
            {
                if (value == _ITunesUsedVisbility)
                    return;

                _ITunesUsedVisbility = value;
                OnPropertyChanged("ITunesUsedVisbility");
            }
        }

        /// <summary>
        /// Same early return as ITunesUsedVisbility, so PropertyChanged fires only on a real
        /// change.
        /// </summary>
        public Visibility IsServiceAvailable
        {
            get { return _IsServiceAvailable; }
            set
            {
                if (value == _IsServiceAvailable)
                    return;

                _IsServiceAvailable = value;
                OnPropertyChanged("IsServiceAvailable");
            }
        }

        #endregion

        #region Instance variables

        #region DetailViewSelectCommand
        private RelayCommand _DetailViewSelectCommand = null;
        /// <summary>
        /// Built on first read and reused afterwards. CanExecute is true for any parameter, and the
        /// execute step casts the parameter to DataRowView, so any other type throws
        /// InvalidCastException there.
        /// </summary>
        public System.Windows.Input.ICommand DetailViewSelectCommand
        {
            get
            {
                if (_DetailViewSelectCommand == null)
                    _DetailViewSelectCommand = new RelayCommand(
                         (param) => DetailViewSelectCommand_Execute(param),
                    (param) => true);

                return _DetailViewSelectCommand;
            }
        }

        /// <summary>
        /// Stores the row first, then asks SelectedItemDetailView to load that row's episodes into
        /// SelectedChannelChildView.
        /// </summary>
        private void DetailViewSelectCommand_Execute(object param)
        {
            DetailVIewSelectedItem = (DataRowView)param;
            SelectedItemDetailView();
        }
        public DataRowView _detailVIewSelectedItem = null;
        /// <summary>
        /// Notifies on every set, including when the same row is set again.
        /// </summary>
        public DataRowView DetailVIewSelectedItem 
        {
            get { return _detailVIewSelectedItem; }
            set { _detailVIewSelectedItem = value;
            OnPropertyChanged("DetailVIewSelectedItem");
            }
        
        }

        private DataView _selectedChannelChildView = null;
        public DataView SelectedChannelChildView
        {
            get
            { return _selectedChannelChildView; }
            set
            {
                _selectedChannelChildView = value;
                OnPropertyChanged("SelectedChannelChildView");

            }

        }


        /// <summary>
        /// Loading is queued at ContextIdle, so it runs after pending input and layout work. The
        /// queued action reads DetailVIewSelectedItem when it runs, so a newer selection made
        /// before then is the one loaded. The try block covers only the null check and the queuing;
        /// the action itself runs later on the dispatcher, outside it.
        /// </summary>
        internal void SelectedItemDetailView()
        {
            try
            {
                if (DetailVIewSelectedItem == null)
                    return;

                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(() =>
                {

                    DataView episodeTable = EpisodeDataRowViewFactory.GetEpisodeView(DetailVIewSelectedItem);

                    SelectedChannelChildView = episodeTable;

                }));
            }
            catch (Exception ex)
            {
              }
        }

        #endregion



        /// <summary>
        /// Copied from the add-channel popup after AddChannel has already returned.
        /// </summary>
        private bool IsUserRegisrerChecked = false;


        /// <summary>
        /// Set from the import popup's choice just before the selected channels are added.
        /// </summary>
        public bool importEpisode = false;

        /// <summary>
        /// Filled from the import popup with episode lists keyed by string, before ImportChannels
        /// runs.
        /// </summary>
        private Dictionary<string, List<Episode>> channelEpisodes = null;

        #region Click commands

        /// <summary>
        /// Nothing changes unless the popup is confirmed. The episode paths and the import flag are
        /// stored before ImportChannels, so they are in place while the channels are added.
        /// </summary>
        public void ImportiTunesPodcastClickCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            iTunesPodcastImportPopup importPopup = new iTunesPodcastImportPopup();
            iTunesPodcastImportPopupVM importVM = new iTunesPodcastImportPopupVM(_plugin, _podcastDB);
            importPopup.DataContext = importVM;

            if (EvvinorPopupFrame.Show(Application.Current.MainWindow, importPopup, Res.MNU_Notify))
            {
                channelEpisodes = importVM.GetAllEpisodePaths();
                importEpisode = importVM.ImportDownloadEpisode;
                ImportChannels(importVM.ChannelList);
            }
        }

        public void ImportiTunesPodcastClickCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Adds only the entries the user checked. Each is added with false as the second argument
        /// and JobFrom.itunes as the source. The parameter name hides the channelEpisodes field
        /// inside this method.
        /// </summary>
        private void ImportChannels(ObservableCollection<EpisodeDummy> channelEpisodes)
        {
            foreach (EpisodeDummy channel in channelEpisodes)
            {
                if (channel.IsChecked)
                    AddChannel(channel.ChannelURL, false, JobFrom.itunes);
            }
        }

        /// <summary>
        /// Without a parameter, the add popup is shown again until a non-empty URL is confirmed.
        /// Example: confirming with an empty box reopens the popup. Cancelling returns, and
        /// choosing the podcast service opens that plugin instead. With a parameter, its ToString()
        /// is used as the URL and no popup is shown.
        /// </summary>
        public void AddPodcastClickCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            AddResult result = AddResult.None;

            if (e.Parameter == null)
            {
                AddChannelPopup addPopup = null;
                do
                {
                    addPopup = new AddChannelPopup();
                    EvvinorPopupFrame.Show(Application.Current.MainWindow, addPopup, Res.MNU_PodcastAddChannel, true);

                    if (!addPopup.DialogResult)
                        return;

                    if (addPopup.IsGoPodcastService)
                    {
                        GoToPodcastServicePlugIn();
                        return;
                    }
                } while (string.IsNullOrEmpty(addPopup.URLPath));

                result = AddChannel(addPopup.URLPath, true);
                IsUserRegisrerChecked = addPopup.IsUserRegisrerChecked;
            }
            else
            {
                result = AddChannel(e.Parameter.ToString(), true);
            }

            // Only a duplicate result shows a message; every other AddResult ends silently here.
            if (result == AddResult.Duplicated)
                EvvinorMessageBox.Show(Res.MSG_PodcastExistChannel);
        }

        public void AddPodcastClickCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Chooses where the selection comes from by page. The List page reads SelectedItems
        /// (DataRows), and the Thumbnail and Detail pages read their ListBox selections
        /// (DataRowViews). Nothing is deleted unless the confirmation passes.
        /// </summary>
        public void RemovePodcastClickCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mainView == null)
                return;

            if (CurrentPageType == PageType.List)
            {
                if (SelectedItems.Count == 0)
                    return;

                bool containsChannel = false;
                // The non-null items are copied first, so the deletes and the final
                // SelectedItems.Clear do not act on the list being looped over.
                List<object> items = new List<object>();
                foreach (object item in SelectedItems)
                {
                    if (item != null)
                        items.Add(item);
                }

                // This first pass only decides which confirmation message to show: channel wording
                // if any live channel row is selected, episode wording otherwise.
                foreach (object item in items)
                {
                    DataRow row = item as DataRow;
                    if (row != null && row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && row.Table == _channelTable)
                    {
                        containsChannel = true;
                        break;
                    }
                }

                if (!PopupRemoveConfirmPopup(containsChannel))
                    return;

                List<DataRow> episodesToDelete = new List<DataRow>();
                foreach (object item in items)
                {
                    DataRow row = item as DataRow;
                    if (row == null)
                        continue;

                    // Each row's state is checked again at its turn, so a row that an earlier
                    // delete in this loop has already deleted or detached is skipped.
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && row.Table == _channelTable)
                        DeleteChannel(row);

                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && row.Table == _episodeTable)
                        episodesToDelete.Add(row);
                }

                // Channels are deleted one by one inside the loop, and the episode rows are
                // deleted together in one call afterwards.
                DeleteEpisodes(episodesToDelete);
                SelectedItems.Clear();
            }
            else if (CurrentPageType == PageType.Thumbnail)
            {
                // In this page every selected item is cast to DataRowView, and the confirmation
                // always uses the channel wording.
                ListBox channelList = (ListBox)_mainView.ThumbnailView.ui_lsvChannels;
                List<DataRowView> selectedChannels = new List<DataRowView>();
                foreach (object item in channelList.SelectedItems)
                {
                    selectedChannels.Add((DataRowView)item);
                }

                if (selectedChannels.Count == 0)
                    return;

                if (!PopupRemoveConfirmPopup(true))
                    return;

                foreach (DataRowView rowView in selectedChannels)
                {
                    if (rowView != null && rowView.Row.RowState != DataRowState.Deleted && rowView.Row.RowState != DataRowState.Detached && rowView.Row.Table == _channelTable)
                        DeleteChannel(rowView.Row);
                }

                // Both the ListBox selection and SelectedItems are cleared, so the two stay empty
                // together after the delete.
                channelList.SelectedItems.Clear();
                SelectedItems.Clear();
            }
            else if (CurrentPageType == PageType.Detail)
            {
                // Only live episode rows are deleted here, and the ListBox selection is left for
                // the list to update.
                List<DataRowView> selectedPosts = new List<DataRowView>();
                foreach (object item in ((ListBox)_mainView.DetailView.ui_lsvPost).SelectedItems)
                {
                    selectedPosts.Add((DataRowView)item);
                }

                if (selectedPosts.Count == 0)
                    return;

                if (!PopupRemoveConfirmPopup(false))
                    return;

                List<DataRow> episodesToDelete = new List<DataRow>();
                foreach (DataRowView rowView in selectedPosts)
                {
                    if (rowView != null && rowView.Row.RowState != DataRowState.Deleted && rowView.Row.RowState != DataRowState.Detached && rowView.Row.Table == _episodeTable)
                        episodesToDelete.Add(rowView.Row);
                }

                DeleteEpisodes(episodesToDelete);
            }

            // Reached after any page branch that finishes, and also when the page is none of the
            // three.
            _mainView.ListTypeView.UpdateDisplayStatusInfo();
        }

        public void RemovePodcastClickCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when SelectedItems exists and holds at least one item.
            e.CanExecute = SelectedItems != null && SelectedItems.Count > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Returns true at once, without asking, when DoNotAskLater is set. Otherwise it shows the
        /// dialog and returns false on cancel. If saving the don't-ask choice fails, the error is
        /// logged and the removal still goes ahead.
        /// </summary>
        private bool PopupRemoveConfirmPopup(bool isContainChannel)
        {
            string message = string.Empty;
            if (isContainChannel)
                message = string.Format(Res.MSG_PodcastDeleteEpisod);
            else
                message = string.Format(Res.MSG_DeleteEpisodatPC);

            if (!CommonSettings.DoNotAskLater)
            {
                DeleteFileDialog deleteDialog = new DeleteFileDialog();
                ((FrameworkElement)deleteDialog).DataContext = new DeleteFileDialogVM(message);
                EvvinorPopupFrame.Show(Application.Current.MainWindow, deleteDialog, Res.MNU_Delete);

                if (!deleteDialog.DialogResult)
                    return false;

                try
                {
                    // The checkbox value is stored even when it is unchecked, so the choice is
                    // rewritten each time the dialog is confirmed.
                    CommonSettings.DoNotAskLater = deleteDialog.IsDoNotAskLater;
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    Log(ex.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// The popup edits the channel rows directly, and the database table is updated only when
        /// the popup reports a confirmed result.
        /// </summary>
        public void UpdateSettingClickCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_channelTable == null)
                return;

            UpdateSettingPopup settingPopup = new UpdateSettingPopup(_channelTable.Rows);
            EvvinorPopupFrame.Show(Application.Current.MainWindow, settingPopup, Res.MNU_PodcastSettingUpdate, true);

            if (settingPopup.DialogResult)
                ((IMediaDB)_podcastDB).UpdateTable();
        }

        public void UpdateSettingClickCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _channelTable != null;
            e.Handled = true;
        }

        /// <summary>
        /// Acts only when the parameter is a Button and at least one device is connected. With more
        /// than one device, a context menu of devices opens below the button. With exactly one,
        /// that device's command runs at once with its own parameter. The event is marked handled
        /// whenever e exists.
        /// </summary>
        public void SendToDeviceClickCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedItems == null || SelectedItems.Count == 0)
                return;

            if (e != null && _pluginHost != null && _pluginHost.DeviceCenter != null)
            {
                Button button = e.Parameter as Button;
                if (button != null)
                {
                    ObservableCollection<MenuItem> deviceItems = _pluginHost.DeviceCenter.GetConnectedDeviceMenuItems(DeviceServiceEnum.Podcast, SendToDeviceMenuSelectCommand);
                    if (deviceItems != null && deviceItems.Count != 0)
                    {
                        foreach (MenuItem item in deviceItems)
                        {
                            item.IsEnabled = true;
                        }

                        if (deviceItems.Count > 1)
                        {
                            ContextMenu deviceMenu = new ContextMenu();
                            deviceMenu.ItemsSource = deviceItems;
                            button.ContextMenu = deviceMenu;
                            button.ContextMenu.PlacementTarget = button;
                            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                            button.ContextMenu.IsOpen = true;
                        }
                        else if (deviceItems.Count == 1 && deviceItems[0].Command != null)
                        {
                            deviceItems[0].Command.Execute(deviceItems[0].CommandParameter);
                        }
                    }
                }
            }

            if (e != null)
                e.Handled = true;
        }

        /// <summary>
        /// Refreshes the button label on every requery. While _mainView is null it returns before
        /// setting anything, so CanExecute keeps its default of false. The Detail page checks the
        /// detail ListBox selection, and the other pages check SelectedItems.
        /// </summary>
        public void SendToDeviceClickCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_mainView == null)
                return;

            RefreshTransferToDeviceMenuToolButton();

            if (CurrentPageType == PageType.Detail)
            {
                bool canSend = false;
                ListBox postList = (ListBox)_mainView.DetailView.ui_lsvPost;
                if (_isDeviceExist && postList.SelectedItems != null)
                {
                    foreach (object item in postList.SelectedItems)
                    {
                        DataRowView rowView = item as DataRowView;
                        DataRow row = null;
                        if (rowView != null)
                            row = rowView.Row;

                        if (row == null)
                            continue;

                        // A channel row counts only when IsPlayEnabled holds a boolean true; a
                        // DBNull or any non-bool value fails the is-check.
                        if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && row.Table == _channelTable &&
                            row["IsPlayEnabled"] is bool && (bool)row["IsPlayEnabled"])
                        {
                            canSend = true;
                            break;
                        }

                        // An episode row counts as sendable only when its Status text equals the
                        // name of New or Default. The check compares strings, so the stored
                        // value must match the enum name exactly.
                        if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && row.Table == _episodeTable &&
                            (row[EpisodeStatusColumnName] as string == Evvinor.Interface.Multimedia.Podcast.PodcastPostItemStatus.New.ToString() ||
                             row[EpisodeStatusColumnName] as string == Evvinor.Interface.Multimedia.Podcast.PodcastPostItemStatus.Default.ToString()))
                        {
                            canSend = true;
                            break;
                        }
                    }
                }

                e.CanExecute = canSend;
            }
            else
            {
                bool canSend = false;
                if (_isDeviceExist && SelectedItems != null)
                {
                    // Outside the Detail page the selection holds DataRows, not DataRowViews, so
                    // each item is cast straight to DataRow.
                    foreach (object item in SelectedItems)
                    {
                        DataRow row = item as DataRow;
                        if (row == null)
                            continue;

                        if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && row.Table == _channelTable &&
                            row["IsPlayEnabled"] is bool && (bool)row["IsPlayEnabled"])
                        {
                            canSend = true;
                            break;
                        }

                        if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && row.Table == _episodeTable &&
                            (row[EpisodeStatusColumnName] as string == Evvinor.Interface.Multimedia.Podcast.PodcastPostItemStatus.New.ToString() ||
                             row[EpisodeStatusColumnName] as string == Evvinor.Interface.Multimedia.Podcast.PodcastPostItemStatus.Default.ToString()))
                        {
                            canSend = true;
                            break;
                        }
                    }
                }

                e.CanExecute = canSend;
            }

            e.Handled = true;
        }

        #endregion

        #region StartDownloadCommand

        private RelayCommand _startDownloadCommand = null;
        /// <summary>
        /// Built once and reused. The execute step acts only on a DataRowView and picks channel or
        /// episode download by the row's table; any other parameter does nothing.
        /// </summary>
        public System.Windows.Input.ICommand StartDownloadCommand
        {
            get
            {
                if (_startDownloadCommand == null)
                    _startDownloadCommand = new RelayCommand(
                        (param) => StartDownloadCommand_Execute(param),
                        (param) => true);

                return _startDownloadCommand;
            }
        }

        private void StartDownloadCommand_Execute(object param)
        {
            if (param is DataRowView)
            {
                DataRowView drv = param as DataRowView;
                if (drv != null)
                {
                    if (drv.Row.Table == _channelTable)
                    {
                        ChannelDownload(drv.Row);
                    }

                    if (drv.Row.Table == _episodeTable)
                    {
                        EpisodeDownload(drv.Row);
                    }
                }
            }
        }

        #endregion

        #region CancelDownloadCommand

        private RelayCommand _cancelDownloadCommand = null;
        public System.Windows.Input.ICommand CancelDownloadCommand
        {
            get
            {
                if (_cancelDownloadCommand == null)
                    _cancelDownloadCommand = new RelayCommand(
                        (param) => CancelDownloadCommand_Execute(param),
                        (param) => true);

                return _cancelDownloadCommand;
            }
        }

        private void CancelDownloadCommand_Execute(object param)
        {
            // The question is asked before the parameter is looked at, so it appears even when
            // nothing matches; only OK goes on.
            MessageBoxResult result = EvvinorMessageBox.Show(Res.MSG_PodcastCancelDownload, Res.MNU_Notify, MessageBoxButton.OKCancel);
            if (result.Equals(MessageBoxResult.OK))
            {
                DataRowView drv = param as DataRowView;
                // A list of episode rows (the Detail page's selection) is cancelled under the one
                // question; rows not being downloaded are left as they are.
                if (param is System.Collections.IList)
                {
                    foreach (DataRowView rowView in (System.Collections.IList)param)
                        EpisodeDownloadCancel(rowView.Row);
                }
                // A list parameter is not a DataRowView, so after its rows are handled the method
                // returns here.
                if (drv == null)
                    return;

                if (drv.Row.Table == _channelTable)
                {
                    ChannelDownloadCancel(drv.Row);
                }

                if (drv.Row.Table == _episodeTable)
                {
                    EpisodeDownloadCancel(drv.Row);
                }
            }
        }

        #endregion

        #region PlayMediaCommand

        private RelayCommand _playMediaCommand = null;
        /// <summary>
        /// Unlike the other relay commands, this one has a real CanExecute predicate, which depends
        /// on the current SelectedItems.
        /// </summary>
        public System.Windows.Input.ICommand PlayMediaCommand
        {
            get
            {
                if (_playMediaCommand == null)
                    _playMediaCommand = new RelayCommand(
                        new Action<object>(PlayMediaCommand_Execute), new Predicate<object>(PlayMediaCommand_CanExecute));

                return _playMediaCommand;
            }
        }

        private bool PlayMediaCommand_CanExecute(object param)
        {
            // A null or empty selection disables play before any row is read.
            if (SelectedItems == null || SelectedItems.Count == 0)
                return false;

            int count = 0;
            bool allPlayable = false;
            // The loop stops at the first item that is not a live row, New or Default; an item
            // that is not a DataRow, or a deleted or detached row, stops it too.
            foreach (object item in SelectedItems)
            {
                DataRow dr = item as DataRow;
                // The Status column is read by name from whichever table owns the row. Because
                // both tables use the name Status, a selected channel row is judged by its own
                // status text.
                if (dr != null && dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Detached &&
                    (dr[EpisodeStatusColumnName] as string == Evvinor.Interface.Multimedia.Podcast.PodcastPostItemStatus.New.ToString() ||
                    dr[EpisodeStatusColumnName] as string == Evvinor.Interface.Multimedia.Podcast.PodcastPostItemStatus.Default.ToString()))
                {
                    count++;
                    allPlayable = true;
                }
                else
                {
                    allPlayable = false;
                    break;
                }
            }

            // Play is enabled only when at least one row was checked and every row checked was
            // New or Default. Example: New, Default gives true; New, then a row with another
            // status gives false.
            if (count > 0)
            {
                if (allPlayable)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #endregion
    }
}
