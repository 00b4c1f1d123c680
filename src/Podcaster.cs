/*
 * Runs the podcast plug-in: on first load it builds the main view and binds it to the one view
 * model created in the constructor, tears the view down after unload, and saves column layouts
 * when the app is about to close. Channel requests from other plug-ins and from drops arrive
 * through OnReceivePluginMessage and Drop and pass one by one to ProcessOuterMessage, where the
 * view model adds or updates the feed and queues episode downloads. Drags it does not handle are
 * forwarded to other plug-ins through the host. The static Plugin property holds the most recently
 * constructed instance until Dispose clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;

using GongSolutions.Wpf.DragDrop;

using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Util;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Plugin.Podcaster.View;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.Util;
using Evvinor.Locale.Resources;

using System.Collections.ObjectModel;
using Evvinor.UI.Controls;

namespace Evvinor.Plugin.Podcaster
{
    public class Podcaster : PluginBase, IPlayerControlFramework
    {
        /// <summary>
        /// Sidebar tree entry for this plug-in. It stays null until view_Loaded takes the tree's
        /// selection or OnReceivePluginMessage looks it up, and neither path replaces it once it is
        /// set.
        /// </summary>
        private IPluginTreeItem _sidebarItem = null;
        public IPluginTreeItem SidebarItem
        {
            get { return _sidebarItem; }
        }

        private PodcasterMainVM _mainVM;
        public PodcasterMainVM MainVM
        {
            get { return _mainVM; }
        }

        public IPlayerControl Player
        {
            // Null while there is no host, so callers must check the result before driving
            // playback.
            get
            {
                if (PluginHost != null)
                    return PluginHost.Player;

                return null;
            }
        }

        public static PluginBase Plugin { get; set; }

        public Podcaster(IPluginHost pluginHost)
            : base(pluginHost)
        {
            // Set first, so the static Plugin already points to this instance when PodcasterMainVM
            // is constructed below.
            Plugin = this;

            // Initialize the Plugin
            PluginName = Evvinor.Locale.Resources.Res.MNU_PodcastMainTitle;

            PluginTreeIconPath = "pack://application:,,,/Evvinor.Theme;Component/Images/Main/iconSideBarPodcast.png";
            PluginTreeSelectedIconPath = "pack://application:,,,/Evvinor.Theme;Component/Images/Main/iconSideBarPodcast_p.png";

            // Initialize each ViewModel
            _mainVM = new PodcasterMainVM(this);
        }

        /// <summary>
        /// Unhooks itself so it runs once per view. It takes the main window tree's selected item
        /// as the sidebar item only if this plug-in is the current one and no item is known yet.
        /// Otherwise the item stays null until OnReceivePluginMessage finds it.
        /// </summary>
        private void view_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is PodcasterMainView)
            {
                (sender as PodcasterMainView).Loaded -= view_Loaded;
            }

            if (_sidebarItem == null && PluginHost.PluginTree.CurrentPlugin == this)
            {
                TreeView tree = Application.Current.MainWindow.FindName("ui_pluginTreeView") as TreeView;
                if (tree != null)
                {
                    _sidebarItem = tree.SelectedItem as IPluginTreeItem;
                }
            }
        }

        public override void LoadPlugin()
        {
            // A view is built on the first load, and again after a non-full-mode UnloadPlugin has
            // set MainView to null.
            if (MainView == null)
            {
                PodcasterMainView mainView = new PodcasterMainView();
                mainView.DataContext = _mainVM;
                mainView.Loaded += view_Loaded;

                MainView = mainView;

                if (_mainVM != null)
                {
                    _mainVM.MainViewInit(mainView);
                }

            }

            // Runs on every load, not just the first: it marks the view model loaded and posts one
            // usage record, both before base.LoadPlugin.
            if (_mainVM != null)
            {
                _mainVM.PluginLoaded();
                try
                {
                    SimpleJson.SimpleJsonLogData<SimpleJson.UserAccessRecord> data = new SimpleJson.SimpleJsonLogData<SimpleJson.UserAccessRecord>();
                    data.Add(new SimpleJson.UserAccessRecord() { ViewID = "VIEW_SUBSCRIBE", Count = "1" });
                    string json = SimpleJson.SimpleJsonLogHelper.ParseToJson(data);
                    string uri = SimpleJson.SimpleJsonLogHelper.GetUri(SimpleJson.SendDataKinds.UserAccess);
                    SimpleJson.SimpleJsonLogHelper.SendDataToServer(uri, json);
                }
                catch (Exception ex)
                {
                    PluginHost.EvvinorLogger.Log(ex.ToString());
                }
            }

            base.LoadPlugin();

            this._mainVM.SetMainMenuCommand();
        }

        public override void UnloadPlugin()
        {
            base.UnloadPlugin();

            // Teardown is posted at ContextIdle priority. It therefore runs after
            // base.UnloadPlugin has returned and after the dispatcher's pending higher-priority
            // work.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                // In full mode the view is kept for the next load. Otherwise its bindings, Loaded
                // handler and data context are cleared, and MainView is set to null so LoadPlugin
                // builds a new view.
                if (PluginHost != null && !PluginHost.IsEvvinorFullMode && MainView != null)
                {
                    BindingOperations.ClearAllBindings(MainView);
                    MainView.Loaded -= view_Loaded;
                    MainView.DataContext = null;
                    MainView = null;
                }

                if (_mainVM != null)
                {
                    if (PluginHost != null && !PluginHost.IsEvvinorFullMode)
                    {
                        _mainVM.RemoveMainView();
                    }

                    // Called in both modes, after any view release above.
                    _mainVM.PluginUnLoaded();
                }
            }
            ));
        }

        /// <summary>
        /// Accepts a single SendPodcastChannel, a List of them, or a DropInfo. Channel messages are
        /// handled only when a view model exists, and a DropInfo goes to DragOver while dragging
        /// and to Drop otherwise. Every input, including unrecognized ones, returns true.
        /// </summary>
        public override bool OnReceivePluginMessage(object param)
        {
            if (SidebarItem == null)
            {
                // Looks the sidebar entry up by category and full type name when view_Loaded did
                // not capture it.
                this._sidebarItem = Plugin.PluginHost.PluginTree.FindPluginTreeItem(PluginCategoryEnum.Multimedia, "Evvinor.Plugin.Podcaster.Podcaster");
            }

            if (this._mainVM != null)
            {
                if (param is SendPodcastChannel)
                {
                    ProcessOuterMessage(param as SendPodcastChannel);
                }
                else if (param is List<SendPodcastChannel>)
                {
                    foreach (SendPodcastChannel channelMsg in (param as List<SendPodcastChannel>))
                    {
                        ProcessOuterMessage(channelMsg);
                    }
                }
            }

            // drag and drop

            if (param != null && param is DropInfo)
            {
                if ((param as DropInfo).IsDragging)
                {
                    DragOver(param);
                }
                else
                {
                    Drop(param);
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// For a download request, the episodes' enclosure URLs are collected and sent to the
        /// device when a name and connection info are given. The channel is then added with those
        /// URLs. Downloads are queued here only when the add reports Duplicated. Example: a new
        /// feed with two episodes is added with both URLs and no download call. An existing feed is
        /// updated, and the two URLs are queued together with the feed URI if the result is
        /// InUpdating. They are queued without it for any other result except None.
        /// </summary>
        private void ProcessOuterMessage(SendPodcastChannel channelMsg)
        {
            if (channelMsg == null)
            {
                return;
            }

            if (channelMsg.IsEpisodeDownload)
            {
                List<string> episodeList = new List<string>();
                foreach (var episode in channelMsg.Episodes)
                {
                    episodeList.Add(episode.EnclosureUrl);
                }

                if (!string.IsNullOrEmpty(channelMsg.DeviceName) && channelMsg.DeviceConnectionInfo != null)
                {
                    _mainVM.EpisodeSendFromMediaURL(episodeList,
                        channelMsg.DeviceConnectionInfo);
                }

                if (_mainVM.AddChannel(channelMsg.FeedUri, channelMsg.IsSubscription, episodeList) == AddResult.Duplicated)
                {
                    AddResult result = _mainVM.UpdateChannel(channelMsg.FeedUri, channelMsg.IsSubscription, episodeList);

                    if (result != AddResult.None)
                    {
                        if (result == AddResult.InUpdating)
                        {
                            // While the feed is updating, the URLs are tied to its URI; the return
                            // skips the unbound download call below.
                            _mainVM.EpisodeDownloadFromMediaURL(episodeList, channelMsg.FeedUri);
                            return;
                        }

                        _mainVM.EpisodeDownloadFromMediaURL(episodeList);
                    }
                }
            }
            // In case that the same feed has been added due to duplicated subscribe request.
            else
            {
                // No episode list is passed for a plain subscription; a duplicate is updated with
                // the subscription flag only.
                if (_mainVM.AddChannel(channelMsg.FeedUri, channelMsg.IsSubscription, null) == AddResult.Duplicated)
                {
                    _mainVM.UpdateChannel(channelMsg.FeedUri, channelMsg.IsSubscription);
                }
            }
        }

        /// <summary>
        /// Clears the view's command bindings, disposes the view model, empties
        /// EpisodeDataRowViewFactory and releases the static Plugin reference. The local mainView
        /// is set to null, but the MainView property is not changed here.
        /// </summary>
        public override void Dispose()
        {
            PodcasterMainView mainView = (MainView as PodcasterMainView);
            if (mainView != null)
            {
                mainView.CommandBindings.Clear();
                mainView = null;
            }

            if (_mainVM != null)
            {
                _mainVM.Dispose();
            }

            EpisodeDataRowViewFactory.RemoveAll();
            Plugin = null;
        }

        /// <summary>
        /// Saves the podcast database and the column layouts, then always returns true, so saving
        /// never holds up closing. A failed settings save is only logged.
        /// </summary>
        public override bool IsReadyToClose()
        {
            if (MainVM != null)
            {
                MainVM.UpdatePodcastDB();
                #region Save UI periodSettingView set.

                // These four list settings have no default value, so they can be null on first
                // run. Empty lists are created before anything is cleared, added or saved.
                if (Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeader == null)
                {
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeader = new ArrayList();
                }

                if (Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeaderSize == null)
                {
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeaderSize = new ArrayList();
                }

                if (Evvinor.Plugin.Podcaster.Properties.Settings.Default.EpisodeViewColumnHeaders == null)
                {
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.EpisodeViewColumnHeaders = new ArrayList();
                }

                if (Evvinor.Plugin.Podcaster.Properties.Settings.Default.EpisodeViewColumnHeaderSize == null)
                {
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.EpisodeViewColumnHeaderSize = new ArrayList();
                }

                // The column lists are kept only while the main view exists; a plug-in that was
                // never opened, or was unloaded, leaves the stored ones as they are.
                if (MainView != null)
                {
                    // Cleared and rebuilt so the stored order follows the columns' current
                    // on-screen order.
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeader.Clear();
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeaderSize.Clear();

                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.EpisodeViewColumnHeaders.Clear();
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.EpisodeViewColumnHeaderSize.Clear();

                    System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.GridViewColumn> points =
                        ((MainView as PodcasterMainView).ListTypeView.ui_tlvMainListView).Columns;
                    // Each column with a header text adds its resource name and its current width
                    // as text at the same index in the paired header and size lists; for example,
                    // a 120-pixel-wide column stores "120".
                    foreach (SortableGridViewColumn column in points)
                    {
                        if (!string.IsNullOrEmpty(column.HeaderInfo))
                        {
                            Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeader.Add(((MainView as
                                PodcasterMainView).ListTypeView).GetResourceName(column.HeaderInfo));
                            Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeaderSize.Add(column.
                                ActualWidth.ToString());
                        }
                    }

                    // The episode detail list is stored the same way, into its own pair of lists.
                    points =
                        (((MainView as PodcasterMainView).DetailView.ui_lsvPost.View as GridView).Columns);

                    if (points != null)
                    {
                        foreach (SortableGridViewColumn column in points)
                        {
                            if (!string.IsNullOrEmpty((column as SortableGridViewColumn).HeaderInfo))
                            {
                                Evvinor.Plugin.Podcaster.Properties.Settings.Default.EpisodeViewColumnHeaders.Add(((MainView as
                                    PodcasterMainView).DetailView).GetResourceName((column as SortableGridViewColumn).
                                    HeaderInfo));
                                Evvinor.Plugin.Podcaster.Properties.Settings.Default.EpisodeViewColumnHeaderSize.Add(column.
                                    ActualWidth.ToString());
                            }
                        }
                    }
                }

                #endregion //Save UI periodSettingView set.

                try
                {
                    Evvinor.Plugin.Podcaster.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    PluginHost.EvvinorLogger.Log("[PhotoManager.IsReadyToClose()] " + ex.Message);
                }
            }
            return true;
        }

        #region drag and drop related
        /// <summary>
        /// Chooses the drop effect from what the data object carries. Podcast data, a channel or a
        /// channel list gives Copy. A drag info object whose type is in the phonebook namespace is
        /// forwarded to that plug-in, and any other drag info object gives Copy. All other data is
        /// forwarded to the music manager plug-in. A forward that returns false sets None.
        /// </summary>
        public override void DragOver(object dropInfo)
        {
            DropInfo info = dropInfo as DropInfo;
            DataObject droppedData = info.Data as DataObject;
            if (droppedData == null)
            {
                info.Effects = System.Windows.DragDropEffects.None;
                return;
            }

            // not be able to drag from podcast plugin to media storage
            PodcastDataObject podcastObj = droppedData.GetData(PodcastDataObject.DataObjectKey) as PodcastDataObject;
            if (podcastObj == null)
            {
                SendPodcastChannel oppositePodcastObj = droppedData.GetData(typeof(SendPodcastChannel)) as SendPodcastChannel;
                if (oppositePodcastObj == null)
                {
                    List<SendPodcastChannel> channelList = droppedData.GetData(typeof(List<SendPodcastChannel>)) as List<SendPodcastChannel>;
                    if (channelList == null)
                    {
                        // Marks the info as a drag-over, the same flag OnReceivePluginMessage
                        // checks to pick DragOver over Drop.
                        info.IsDragging = true;

                        var dragInfoObj = droppedData.GetData(typeof(IDragInfoObject)) as IDragInfoObject;
                        if (dragInfoObj != null)
                        {
                            // Exact namespace match, so types in sub-namespaces are not treated as
                            // phonebook items.
                            if (dragInfoObj.GetType().Namespace == "Evvinor.Plugin.Phonebook")
                            {
                                // Phonebook can have multiple items
                                if (!PluginHost.SendPluginMessage(PluginCategoryEnum.Multimedia, "Evvinor.Plugin.Phonebook.PhonebookPlugin", info))
                                {
                                    info.Effects = System.Windows.DragDropEffects.None;
                                    return;
                                }
                            }
                            else
                            {
                                info.Effects = System.Windows.DragDropEffects.Copy;
                            }
                            return;
                        }

                        bool isOpened = false;
                        isOpened = PluginHost.SendPluginMessage(PluginCategoryEnum.Multimedia, "Evvinor.Plugin.MusicManager.MusicManager", info);
                        if (!isOpened)
                        {
                            info.Effects = System.Windows.DragDropEffects.None;
                        }
                        return;
                    }
                }
            }
            info.Effects = System.Windows.DragDropEffects.Copy;
        }

        /// <summary>
        /// Channel data is handled as if it arrived as a plug-in message. Other drops without the
        /// podcast key are forwarded as in DragOver but with IsDragging cleared. Data that carries
        /// the podcast key is completed through its IDropCallBackObject instead.
        /// </summary>
        public override void Drop(object dropInfo)
        {
            DropInfo info = dropInfo as DropInfo;
            if (info == null)
            {
                return;
            }

            if (info == null)
            {
                return;
            }

            DataObject droppedData = info.Data as DataObject;
            if (droppedData == null)
            {
                return;
            }

            // not be able to drag from podcast plugin to media storage
            PodcastDataObject podcastObj = droppedData.GetData(PodcastDataObject.DataObjectKey) as PodcastDataObject;
            if (podcastObj == null)
            {
                SendPodcastChannel oppositePodcastObj = droppedData.GetData(typeof(SendPodcastChannel)) as SendPodcastChannel;
                if (oppositePodcastObj != null)
                {
                    // Re-enters OnReceivePluginMessage, which also fills in the sidebar item when
                    // it is missing.
                    OnReceivePluginMessage(oppositePodcastObj);
                    return;
                }

                List<SendPodcastChannel> channelList = droppedData.GetData(typeof(List<SendPodcastChannel>)) as List<SendPodcastChannel>;
                if (channelList != null)
                {
                    foreach (SendPodcastChannel channelMsg in channelList)
                    {
                        OnReceivePluginMessage(channelMsg);
                    }

                    return;
                }

                // Cleared so a receiver that checks IsDragging, as OnReceivePluginMessage does,
                // treats this as a drop.
                info.IsDragging = false;
                var dragInfoObj = droppedData.GetData(typeof(IDragInfoObject)) as IDragInfoObject;
                if (dragInfoObj != null)
                {
                    if (dragInfoObj.GetType().Namespace == "Evvinor.Plugin.Phonebook")
                    {
                        PluginHost.SendPluginMessage(PluginCategoryEnum.Multimedia, "Evvinor.Plugin.Phonebook.PhonebookPlugin", info);
                        return;
                    }
                }

                bool isOpened = false;
                isOpened = PluginHost.SendPluginMessage(PluginCategoryEnum.Multimedia, "Evvinor.Plugin.MusicManager.MusicManager", dropInfo);
                if (!isOpened)
                {
                    info.Effects = System.Windows.DragDropEffects.None;
                }
                return;
            }

            IDropCallBackObject dropObj = droppedData.GetData(typeof(IDropCallBackObject)) as IDropCallBackObject;
            if (dropObj == null)
                return;
            // The callback is attached before DoDrop, so it is in place for anything DoDrop
            // reports back.
            dropObj.FileRegisterCallback = FileRegisterCallback;
            dropObj.DoDrop();
        }

        private void FileRegisterCallback(IEnumerable<string> fileList)
        {
        }
        #endregion

    }
}
