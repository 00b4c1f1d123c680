/*
 * Handles the episode list of a podcast plug-in's detail page. The list ui_lsvPost holds
 * DataRowView rows, and user actions are passed to commands on the PodcasterMainVM found in
 * DataContext. On load the control finds the plug-in's main view. Each time it becomes visible it
 * takes the thumbnail view's channel collection for previous/next channel navigation, matches the
 * grouping radio buttons to the view model and selects the first row. The row context menu is
 * rebuilt on every opening from the selection and each row's Status column, and its separators are
 * hidden by flags that the items before them set. Grid columns come from a pool captured at
 * construction and are laid out from saved settings or a default list, and each selection change
 * recomputes the status bar totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Locale.Resources;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.UI.Controls;
using Evvinor.UI.Util;

namespace Evvinor.Plugin.Podcaster.View
{
    /// <summary>
    /// DetailView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DetailView : UserControl
    {
        /// <summary>
        /// Stays null until DetailView_Loaded runs, and also when the plug-in's main view is not a
        /// PodcasterMainView; every use below checks it first.
        /// </summary>
        PodcasterMainView mainView = null;
        /// <summary>
        /// The thumbnail view's channel Items collection, which previous/next navigation walks
        /// through. It is null until the view is first shown, and SetNavigateButton treats null as
        /// an empty list.
        /// </summary>
        private System.Windows.Controls.ItemCollection ThumbnailList;
        
        /// <summary>
        /// InitializeComponent must run first, because InitListViewColumns reads the GridView
        /// columns of ui_lsvPost declared in XAML. The visibility handler is attached here so that
        /// the first showing is seen as well.
        /// </summary>
        public DetailView()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(DetailView_Loaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(DetailView_IsVisibleChanged);

            // Runs once per instance. fullColumns is captured from the XAML columns before any
            // saved or default layout clears them.
            this.InitListViewColumns();
        }

        private void DetailView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the control re-enters the visual tree. Removing the
            // handler on its first run keeps the list handlers below from being attached twice,
            // which would run each of them twice per event.
            this.Loaded -= new RoutedEventHandler(DetailView_Loaded);

            // Every later use of mainView needs this cast to have succeeded, so each one checks
            // for null.
            mainView = Podcaster.Plugin.MainView as PodcasterMainView;

            // The preview event fires before the list changes its selection, so the mouse-down
            // handler still sees the selection that was there before the click.
            this.ui_lsvPost.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ui_lsvPost_MouseLeftButtonDown);
            this.ui_lsvPost.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(ui_lsvPost_MouseDoubleClick);
            this.ui_lsvPost.SelectionChanged += new SelectionChangedEventHandler(ui_lsvPost_SelectionChanged);
        }

        /// <summary>
        /// A dependency property, so it can take part in bindings. SelectionChanged sets it, and
        /// the context menu reads it to disable Select All.
        /// </summary>
        public bool IsAllSelected
        {
            get { return (bool)this.GetValue(IsAllSelectedProperty); }
            set { this.SetValue(IsAllSelectedProperty, value); }
        }


        /// <summary>
        /// Starts false until the first selection change sets it.
        /// </summary>
        public static readonly DependencyProperty IsAllSelectedProperty = DependencyProperty.Register("IsAllSelected", typeof(bool), typeof(DetailView), new PropertyMetadata(false));

        /// <summary>
        /// A double-click acts like the Play menu item. Because the sender is null, the play
        /// command is always chosen, never pause.
        /// </summary>
        private void ui_lsvPost_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.OnPlayContextMenu(null, null);
        }

        /// <summary>
        /// Decides whether a press starts a drag of the current selection. If the element under the
        /// pointer has a data context equal to one of the selected rows, IsListDraging becomes
        /// true; otherwise it becomes false. Example: with rows A and B selected, a press on B
        /// gives true and a press on C gives false.
        /// </summary>
        private void ui_lsvPost_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                FrameworkElement FE = e.OriginalSource as FrameworkElement;

                Boolean bInSelectedItem = false;
                Boolean bInSelectRow = false;

                bInSelectRow = false;

                if (this.ui_lsvPost.SelectedItems == null)
                {
                    bInSelectedItem = false;
                }
                else
                {
                    // A list row's element tree inherits the row's item as DataContext, so
                    // comparing it with the selected items tells which row was hit. A press on
                    // blank space has no matching context and counts as outside the selection.
                    object Ctx = FE.DataContext;
                    if (null != Ctx)
                    {
                        foreach (object obj in this.ui_lsvPost.SelectedItems)
                        {
                            if (null != obj && obj.Equals(Ctx))
                            {
                                bInSelectedItem = true;
                                break;
                            }
                        }
                    }
                }

                // bInSelectRow is false on every path here, so the outcome depends on
                // bInSelectedItem alone.
                if (bInSelectedItem == false && bInSelectRow == false)
                {
                    PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
                    if (null != vm)
                        vm.IsListDraging = false;
                }
                else
                {
                    PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
                    if (null != vm)
                        vm.IsListDraging = true ;
                }
            }        }

        /// <summary>
        /// Runs after each selection change. IsAllSelected is true when the selected count equals
        /// the item count, and that includes an empty list (0 of 0). Example: 5 rows with 5
        /// selected gives true; with 4 selected it gives false.
        /// </summary>
        private void ui_lsvPost_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MultiDragListView LV = sender as MultiDragListView;
            if (null == LV)
                return;

            //Check All Select
            if (LV.Items.Count == LV.SelectedItems.Count)
                this.IsAllSelected = true;
            else
                this.IsAllSelected = false;

            // The main view's delete button is enabled whenever some row is selected. The status
            // bar is then recomputed for the new selection.
            if (mainView != null)
                mainView.ui_btnDelChannel.IsEnabled = mainView.ui_btnDelChannel.IsEnabled = !(this.ui_lsvPost.SelectedItem == null);
            UpdateStatusInfo();
        }

        /// <summary>
        /// On show, this takes the channel list for navigation, subscribes to its changes, matches
        /// the radio buttons to the grouping, selects the first row and focuses the list. On hide
        /// it only unsubscribes from the channel list.
        /// </summary>
        private void DetailView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if((Boolean)e.NewValue)
            {
                if(mainView != null)
                {
                    // The collection is taken again at every showing, so navigation follows
                    // whatever the thumbnail view holds at that moment.
                    this.ThumbnailList = mainView.ThumbnailView.ui_lsvChannels.Items;
                    (this.mainView.ThumbnailView.ui_lsvChannels.Items as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DetailView_CollectionChanged);
                    this.SetNavigateButton();

                    PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
                    
                    if (null != vm)
                    {
                        // Any grouping kind other than Podcast or Category leaves both radio
                        // buttons unchecked.
                        if (vm.CurrentGroupingType.Equals(GroupingKind.Podcast))
                        {
                            this.ui_rdbPodcast.IsChecked = true;
                            this.ui_rdbCategory.IsChecked = false;
                        }
                        else if (vm.CurrentGroupingType.Equals(GroupingKind.Category))
                        {
                            this.ui_rdbPodcast.IsChecked = false;
                            this.ui_rdbCategory.IsChecked = true;
                        }
                        else
                        {
                            this.ui_rdbPodcast.IsChecked = false;
                            this.ui_rdbCategory.IsChecked = false;
                        }
                    }
                    // After the clear the selection is always empty, so both checks below pass.
                    // The first row is selected whenever the list has rows, and that raises
                    // SelectionChanged, which refreshes the status bar.
                    this.ui_lsvPost.SelectedItems.Clear();

                    if (this.ui_lsvPost.SelectedItems == null || this.ui_lsvPost.SelectedItems.Count == 0)
                    {
                        if (this.ui_lsvPost.SelectedItems == null || this.ui_lsvPost.SelectedItems.Count == 0)
                        {
                            if (this.ui_lsvPost.Items.Count > 0)
                            {
                                this.ui_lsvPost.SelectedItem = this.ui_lsvPost.Items[0];
                            }
                        }
                    }
                }

                // Background priority runs the focus call after pending layout and rendering work,
                // once the list is visible and able to take keyboard focus.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                {
                    ui_lsvPost.Focus();
                }));
            }
            else
            {
                if (mainView != null)
                {
                    (this.mainView.ThumbnailView.ui_lsvChannels.Items as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DetailView_CollectionChanged);
                }
            }
        }

        /// <summary>
        /// The header check box selects or clears every row. SelectionChanged then sets
        /// IsAllSelected from the result.
        /// </summary>
        private void ListViewHeader_AllCheck_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkAll = sender as CheckBox;
            if (null != chkAll)
            {
                if (chkAll.IsChecked == true)
                    this.ui_lsvPost.SelectAll();
                else
                    this.ui_lsvPost.UnselectAll();
            }
        }

        /// <summary>
        /// Any change to the channel collection recomputes which navigation buttons apply to the
        /// current channel's position.
        /// </summary>
        void DetailView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.SetNavigateButton();
        }

        /// <summary>
        /// Changing the grouping from this page also leaves it: the grouping command runs first,
        /// then the view returns to the thumbnail page. Any radio button not named ui_rdbPodcast
        /// selects category grouping.
        /// </summary>
        private void ui_rdbTabHeader_Click(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                RadioButton rdb = sender as RadioButton;
                if (null != rdb)
                {
                    if (rdb.Name.Equals("ui_rdbPodcast"))
                        vm.GroupTypeChangeCommand.Execute(GroupingKind.Podcast);
                    else
                        vm.GroupTypeChangeCommand.Execute(GroupingKind.Category);
                }

                vm.ViewChangeCommand.Execute(PageType.Thumbnail);
            }
        }

        /// <summary>
        /// The next and previous buttons can only be clicked while SetNavigateButton has enabled
        /// them, and it does so only when a neighbouring channel exists in that direction.
        /// </summary>
        private void PostNextButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetNextChannel();
        }

        private void PostPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetPreviewChannel();
        }

        /// <summary>
        /// Returns to the thumbnail page without changing the grouping.
        /// </summary>
        private void PostMoveButton_Click(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;

            if (null != vm)
            {                
                vm.ViewChangeCommand.Execute(PageType.Thumbnail);

            }
        }

        /// <summary>
        /// Subscribes the channel shown on this page (DetailVIewSelectedItem), not the selected
        /// episode rows. Afterwards the delete button and status bar are refreshed in the same way
        /// as on a selection change.
        /// </summary>
        private void ui_btnSubscription_Click(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.SubscriptionCommand.Execute(vm.DetailVIewSelectedItem);
            }
            if (mainView != null)
                mainView.ui_btnDelChannel.IsEnabled = mainView.ui_btnDelChannel.IsEnabled = !(this.ui_lsvPost.SelectedItem == null);
            UpdateStatusInfo();
        }

        /// <summary>
        /// The same steps as the subscription button, except that the command cancels the shown
        /// channel's subscription.
        /// </summary>
        private void ui_btnCancelSubscription_Click(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.SubscriptionCancelCommand.Execute(vm.DetailVIewSelectedItem);
            }
            if (mainView != null)
                mainView.ui_btnDelChannel.IsEnabled = mainView.ui_btnDelChannel.IsEnabled = !(this.ui_lsvPost.SelectedItem == null);
            UpdateStatusInfo();
        }

        /// <summary>
        /// Rebuilds the row context menu each time it opens. Items are found by their current
        /// header text, so an item whose header this code rewrites (Play/Pause, Download/Cancel,
        /// Subscribe/Unsubscribe) is matched under either text. Each item's visibility and enabled
        /// state come from the selection and the Status column of the rows.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The device submenu is reloaded first, so the Transfer item further down sees its new
            // item count.
            if ((sender as ContextMenu).IsOpen)
            {
                PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
                if (null != vm)
                    vm.ReloadSentToDeviceMenu();
            }
                


            // Rows are DataRowView, and the value is null when nothing is selected. With several
            // rows selected this is the single row that SelectedItem reports, and several checks
            // below look only at that row.
            DataRowView selectedRowView = (DataRowView)this.ui_lsvPost.SelectedItem;

            // Each flag carries state from an item to the next separator. An item sets its flag,
            // the following separator reads it and collapses when it is false, and the separator
            // then resets it to null so it affects only that one separator.
            ContextMenu cm = (ContextMenu)sender;

            //ViewModel의 Property를 Setter에서 Visibility 처리하여 수행 하려 하였으나,
            //메뉴의 Index 를 이용한 방식으로 부득이 수행
            Nullable<bool> bPlayMenuVisble = null;
            Nullable<bool> bEpisodeDownloadVisble = null;
            Nullable<bool> bRippingInfoVisble = null;
            Nullable<bool> bDescViewMenu = null;
            Nullable<bool> bTransferVisble = null;
            // Example: one row is selected and its status is Downloading. Play is hidden and
            // bPlayMenuVisble becomes false, so the separator after it collapses. A later
            // separator with no flags set stays visible.
            for(int i = 0; i < cm.Items.Count; i ++)
            {
                Separator sp = cm.Items[i] as Separator;
                if (null != sp)
                {
                    sp.Visibility = Visibility.Visible;

                    // With nothing selected every separator is hidden, whatever the flags hold.
                    if (this.ui_lsvPost.SelectedItems.Count < 1)
                        sp.Visibility = Visibility.Collapsed;

                    if(bPlayMenuVisble != null)
                    {
                        if(bPlayMenuVisble == false)
                            sp.Visibility = Visibility.Collapsed;

                        bPlayMenuVisble = null;
                    }

                    if(bEpisodeDownloadVisble != null)
                    {
                        if(bEpisodeDownloadVisble == false)
                            sp.Visibility = Visibility.Collapsed;

                        bEpisodeDownloadVisble = null;
                    }

                    // Ripping Info and Description share one separator. It collapses only when
                    // both items have reported and both are hidden.
                    if(bRippingInfoVisble != null && bDescViewMenu != null)
                    {
                        if(bRippingInfoVisble == false && bDescViewMenu == false)
                            sp.Visibility = Visibility.Collapsed;

                        bRippingInfoVisble = null;
                        bDescViewMenu = null;
                    }

                    if(bTransferVisble != null)
                    {
                        if(bTransferVisble == false)
                            sp.Visibility = Visibility.Collapsed;

                        bTransferVisble = null;
                    }
                }
                else
                {
                    MenuItem mi = cm.Items[i] as MenuItem;
                    if(null != mi)
                    {
                        // The play item is hidden when there is no selection. Otherwise it starts
                        // disabled and is enabled only if the status rules below allow it.
                        if(mi.Header.ToString() == Res.MNU_PlayBack ||
                            mi.Header.ToString() == Res.MNU_Pause)
                        {
                            //Res.MNU_PlayBack
                            if (selectedRowView == null)
                            {
                                mi.Visibility = Visibility.Collapsed;
                                mi.IsEnabled = false;
                            }
                            else
                            {
                                mi.IsEnabled = false;
                                mi.Visibility = Visibility.Visible;

                                // With several rows selected, the header is reset to Play, and the
                                // item stays enabled only if every selected row is Default or New.
                                // The first row with another status hides the item and ends the
                                // scan. Example: rows New and Default show it; rows New and
                                // Downloading hide it.
                                if (this.ui_lsvPost.SelectedItems.Count > 1)
                                {
                                    mi.Header = Res.MNU_PlayBack;
                                    foreach (DataRowView item in this.ui_lsvPost.SelectedItems)
                                    {
                                        Object statusObj = item.Row["Status"];
                                        if (statusObj.Equals(PodcastPostItemStatus.Default.ToString())
                                            || statusObj.Equals(PodcastPostItemStatus.New.ToString()))
                                        {
                                            mi.IsEnabled = true;
                                            mi.Visibility = Visibility.Visible;

                                            //Play MenuItem
                                            bPlayMenuVisble = true;
                                        }
                                        else
                                        {
                                            mi.Visibility = Visibility.Collapsed;

                                            //Play MenuItem
                                            bPlayMenuVisble = false;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    Object statusObj = selectedRowView.Row["Status"];
                                    if (statusObj.Equals(PodcastPostItemStatus.Default.ToString())
                                            || statusObj.Equals(PodcastPostItemStatus.New.ToString()))
                                    {
                                        // For a single row the header becomes Pause when the row's
                                        // PlayStatus is "Play", so OnPlayContextMenu will pause
                                        // rather than play.
                                        mi.Header = selectedRowView.Row["PlayStatus"].Equals("Play") ? Res.MNU_Pause : Res.MNU_PlayBack;
                                        mi.IsEnabled = true;
                                        mi.Visibility = Visibility.Visible;

                                        //Play MenuItem
                                        bPlayMenuVisble = true;
                                    }
                                    else
                                    {
                                        mi.IsEnabled = false;
                                        mi.Visibility = Visibility.Collapsed;

                                        //Play MenuItem
                                        bPlayMenuVisble = false;
                                    }
                                }
                            }
                        }

                        // With no selection the download item is disabled. The next block repeats
                        // this and also hides it.
                        if(mi.Header.ToString() == Res.MNU_DownloadPodcast ||
                            mi.Header.ToString() == Res.MNU_CancleGetAll)
                        {
                            //Res.MNU_DownloadPodcast
                            if (selectedRowView == null)
                            {
                                mi.IsEnabled = false;
                            }
                        }

                        // The item turns into Cancel while the selected row is Downloading and
                        // back into Download when it is NotDownloaded. Default and New rows hide
                        // it and mark its separator hidden. Any other status leaves it visible and
                        // enabled under its current header.
                        if(mi.Header.ToString() == Res.MNU_DownloadPodcast ||
                            mi.Header.ToString() == Res.MNU_CancleGetAll)
                        {
                            //Res.MNU_DownloadPodcast
                            if (selectedRowView == null)
                            {
                                mi.Visibility = Visibility.Collapsed;
                                mi.IsEnabled = false;
                            }
                            else
                            {
                                mi.Visibility = Visibility.Visible;
                                mi.IsEnabled = true;

                                Object statusObj = selectedRowView.Row["Status"];
                                if (statusObj.Equals(PodcastPostItemStatus.Downloading.ToString()))
                                {
                                    mi.Header = Res.MNU_CancleGetAll;
                                }
                                else if (statusObj.Equals(PodcastPostItemStatus.NotDownloaded.ToString()))
                                {
                                    mi.Header = Res.MNU_DownloadPodcast;
                                }
                                else if(statusObj.Equals(PodcastPostItemStatus.Default.ToString()) ||
                                    statusObj.Equals(PodcastPostItemStatus.New.ToString()))
                                {
                                    mi.IsEnabled = false;
                                    mi.Visibility = Visibility.Collapsed;

                                    bEpisodeDownloadVisble = false;
                                }
                            }
                        }

                        // The update item is enabled only when the channel shown on this page is
                        // subscribed, which is read from the SubscriptChannel column of
                        // DetailVIewSelectedItem.
                        if(mi.Header.ToString() == Res.MNU_PodcastUpdate)
                        {
                            if (selectedRowView == null)
                            {
                                mi.Visibility = Visibility.Collapsed;
                                mi.IsEnabled = false;
                            }
                            else
                            {
                                //Res.MNU_PodcastUpdate
                                mi.Visibility = Visibility.Visible;

                                PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
                                if (null != vm)
                                {
                                    DataRowView drv = vm.DetailVIewSelectedItem;

                                    mi.IsEnabled = (Boolean)drv.Row["SubscriptChannel"];
                                }
                            }
                        }

                        // The header follows the channel's subscription state, so
                        // OnSubscriptionContextMenu can tell from the header which command to run.
                        if(mi.Header.ToString() == Res.MNU_PodcastSubscription ||
                            mi.Header.ToString() == Res.MNU_CnacelSubscriber)
                        {
                            //Res.MNU_PodcastSubscription
                            //Res.MNU_CnacelSubscriber
                            if (selectedRowView == null)
                            {
                                mi.Visibility = Visibility.Collapsed;
                                mi.IsEnabled = false;
                            }
                            else
                            {
                                mi.Visibility = Visibility.Visible;
                                mi.IsEnabled = true;

                                PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
                                if (null != vm)
                                {
                                    DataRowView drv = vm.DetailVIewSelectedItem;
                                    bool bIsSubscription = (Boolean)drv.Row["SubscriptChannel"];

                                    if (bIsSubscription)
                                        mi.Header = Res.MNU_CnacelSubscriber;
                                    else
                                        mi.Header = Res.MNU_PodcastSubscription;
                                }
                            }
                        }

                        // Ripping Info is hidden without a selection. Otherwise it is enabled, and
                        // its visibility depends on how many rows are selected.
                        if(mi.Header.ToString() == Res.MNU_RippingInfo)
                        {
                            if (selectedRowView == null)
                            {
                                mi.IsEnabled = false;
                                mi.Visibility = Visibility.Collapsed;

                                bRippingInfoVisble = false;
                            }
                            else
                            {
                                mi.IsEnabled = true;

                                if (this.ui_lsvPost.SelectedItems.Count > 1)
                                {

                                    // With more than one row selected the loop always has a first
                                    // row, so the flag is set on it and the item is shown.
                                    bool bMultiCheckFlag = false;
                                    foreach (DataRowView item in this.ui_lsvPost.SelectedItems)
                                    {
                                        Object statusObj = item.Row["Status"];
                                        bMultiCheckFlag = true;
                                        break;
                                    }

                                    if(bMultiCheckFlag)
                                    {
                                        mi.Visibility = Visibility.Visible;

                                        bRippingInfoVisble = true;
                                    }
                                    else
                                    {
                                        mi.Visibility = Visibility.Collapsed;

                                        bRippingInfoVisble = false;
                                    }
                                }
                                else
                                {
                                    // For a single row the item is shown only when the row's
                                    // status is Default or New.
                                    Object statusObj = selectedRowView.Row["Status"];
                                    if (statusObj.Equals(PodcastPostItemStatus.Default.ToString())
                                            || statusObj.Equals(PodcastPostItemStatus.New.ToString()))
                                    {
                                        mi.Visibility = Visibility.Visible;

                                        bRippingInfoVisble = true;
                                    }
                                    else
                                    {
                                        mi.Visibility = Visibility.Collapsed;

                                        bRippingInfoVisble = false;
                                    }
                                }
                            }
                        }

                        // Description is enabled with any selection but is visible only when
                        // exactly one row is selected. bDescViewMenu pairs with the ripping flag
                        // for their shared separator.
                        if(mi.Header.ToString() == Res.MNU_Description)
                        {
                            mi.IsEnabled = selectedRowView != null ? true : false;
                            mi.Visibility = (this.ui_lsvPost.SelectedItems.Count == 1) ? Visibility.Visible : Visibility.Collapsed;

                            bDescViewMenu = (this.ui_lsvPost.SelectedItems.Count == 1);
                        }

                        // The explorer item is hidden when several rows are selected. For a single
                        // row it is shown and enabled only for Default or New status; otherwise it
                        // is hidden and its enabled state is left as it was.
                        if(mi.Header.ToString() == Res.MNU_WindowsExplorer)
                        {
                            if (selectedRowView == null)
                            {
                                mi.IsEnabled = false;
                                mi.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                if (this.ui_lsvPost.SelectedItems.Count > 1)
                                {
                                    mi.IsEnabled = true;
                                    mi.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    Object statusObj = selectedRowView.Row["Status"];

                                    if (statusObj.Equals(PodcastPostItemStatus.Default.ToString())
                                            || statusObj.Equals(PodcastPostItemStatus.New.ToString()))
                                    {
                                        mi.IsEnabled = true;
                                        mi.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        mi.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }

                        // Copy is enabled only when the row that SelectedItem reports has status
                        // Default or New.
                        if (mi.Header.ToString().Equals(Res.MNU_CopyPodcast))
                        {
                            mi.IsEnabled = (selectedRowView != null) ? true : false;

                            if (selectedRowView == null)
                            {
                                mi.IsEnabled = false;
                            }
                            else
                            {
                                object episodeStatus = selectedRowView.Row["Status"];
                                if (episodeStatus.Equals(PodcastPostItemStatus.Default.ToString()) || episodeStatus.Equals(PodcastPostItemStatus.New.ToString()))
                                {
                                    mi.IsEnabled = true;
                                }
                                else
                                {
                                    mi.IsEnabled = false;
                                }
                            }
                        }

                        if (mi.Header.ToString().Equals(Res.MNU_Paste))
                        {
                            // Paste is enabled only while the clipboard holds files that the paste
                            // takes in: files from outside, not the "Evvinor.Podcast" data of this
                            // plug-in.
                            object clipbaordData = Clipboard.GetData("Evvinor.Podcast");
                            mi.IsEnabled = clipbaordData == null && Clipboard.ContainsFileDropList();
                        }

                        // Copy URL is enabled with any selection but is visible only when exactly
                        // one row is selected.
                        if(mi.Header.ToString() == Res.MNU_PodcastCopyURL)
                        {
                            mi.IsEnabled = selectedRowView != null ? true : false;
                            mi.Visibility = (this.ui_lsvPost.SelectedItems.Count == 1) ? Visibility.Visible : Visibility.Collapsed;
                        }

                        // The transfer item is enabled only when the reloaded device submenu has
                        // entries. Its separator flag stays true unless the item ends up hidden.
                        if(mi.Header.ToString() == Res.MNU_TransferDevice)
                        {
                            //Res.MNU_TransferDevice
                            mi.IsEnabled = false;
                            mi.Visibility = Visibility.Visible;

                            bTransferVisble = true;

                            if (selectedRowView == null)
                            {
                                mi.Visibility = Visibility.Collapsed;

                                //Transfer Sep
                                bTransferVisble = false;
                            }
                            else
                            {
                                mi.IsEnabled = (mi.Items != null && mi.Items.Count > 0);


                                DataRowView drv = this.ui_lsvPost.SelectedItem as DataRowView;
                                if(null == drv)
                                    return;

                                if(mi.Visibility == Visibility.Collapsed)
                                    bTransferVisble = false;
                            }
                        }
                        else if (mi.Header.ToString().Equals(Res.MNU_SelectAll))
                        {
                            // Select All is disabled once every row is already selected.
                            mi.IsEnabled = IsAllSelected ? false : true;
                        }
                        else if (mi.Header.ToString().Equals(Res.MNU_Deselect))
                        {
                            if (null == this.ui_lsvPost.SelectedItems || this.ui_lsvPost.SelectedItems.Count == 0)
                                mi.IsEnabled = false;
                            else
                                mi.IsEnabled = true;
                        }

                        // Delete is shown only while rows are selected. Its enabled state is not
                        // changed here.
                        if(mi.Header.ToString() == Res.MNU_Delete)
                        {
                            if (this.ui_lsvPost.SelectedItems.Count < 1)
                            {
                                mi.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                mi.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set when the column-header menu opens: the index, among the current columns, of the
        /// header the menu was opened on. It is reset to 0 at the start of each opening.
        /// </summary>
        int iClickedHederIndex = 0;
        /// <summary>
        /// ContextMenu가 열리는 시점에 Header의 상태 값을 같이 연동
        /// </summary>
        private void ListViewHeader_ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Each column-menu item is checked when a shown column's HeaderInfo equals its header,
            // so the menu reflects the current column set.
            this.iClickedHederIndex = 0;

            GridView gv = this.ui_lsvPost.View as GridView;
            if (null == gv)
                return;

            ContextMenu cm = sender as ContextMenu;
            if (null == cm)
                return;

            for (int i = 0; i < cm.Items.Count; i++)
            {
                MenuItem mi = cm.Items[i] as MenuItem;
                if (null != mi)
                {
                    bool isContainColumn = false;
                    foreach (SortableGridViewColumn sgvc in gv.Columns)
                    {
                        if (false == String.IsNullOrEmpty(sgvc.HeaderInfo) && sgvc.HeaderInfo.Equals(mi.Header))
                        {
                            isContainColumn = true;
                            break;
                        }
                    }
                    mi.IsChecked = isContainColumn;
                }
            }

            // PlacementTarget is the header the menu was opened on. IndexOf gives -1 when that
            // column is not among the current columns.
            SortableGridViewColumn column = ((cm.PlacementTarget as GridViewColumnHeader).Column as SortableGridViewColumn);
            this.iClickedHederIndex = gv.Columns.IndexOf(column);

        }

        /// <summary>
        /// Checking a menu item adds the column named by its header text.
        /// </summary>
        private void ListViewHeader_ContextMenu_Checked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (null == mi)
                return;
            string headerName = mi.Header as string;
            if (string.IsNullOrEmpty(headerName))
                return;
            this.AddListViewColumn(headerName);
        }

        private void ListViewHeader_ContextMenu_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (null == mi)
                return;

            GridView gv = this.ui_lsvPost.View as GridView;
            if (null == gv)
                return;

            // The grid keeps at least two columns. Unchecking when two or fewer remain puts the
            // check back and changes nothing. Putting the check back raises Checked, but
            // AddListViewColumn finds the column already shown and does nothing. Example: with
            // only icon and Title shown, unchecking Title is undone.
            if (gv.Columns.Count <= 2)
            {
                mi.IsChecked = true;
                return;
            }

            string headerName = mi.Header as string;
            if (string.IsNullOrEmpty(headerName))
                return;

            this.RemoveListViewColumn(headerName);
        }

        /// <summary>
        /// Restores the default column set and widths.
        /// </summary>
        private void InitializeColumn_Click(object sender, RoutedEventArgs e)
        {
            this.SetDefaultColumns();
        }

        private void AutoRowSize_Click(object sender, RoutedEventArgs e)
        {
            this.SetDefaultColumSize();
        }

        /// <summary>
        /// Adds a column from the pool fullColumns, matched by HeaderInfo, unless a column with
        /// that HeaderInfo is already shown; an unknown name adds nothing. A new column goes in at
        /// index 2, after the first two columns, or is appended when two or fewer are shown.
        /// Example: [icon, Title, Kind] plus Release Date gives [icon, Title, Release Date, Kind].
        /// </summary>
        private void AddListViewColumn(string headerName)
        {
            GridView gv = this.ui_lsvPost.View as GridView;
            if (null == gv)
                return;

            bool isContainColumn = false;

            foreach (SortableGridViewColumn sgvc in gv.Columns)
            {
                if (false == String.IsNullOrEmpty(sgvc.HeaderInfo) && sgvc.HeaderInfo.Equals(headerName))
                {
                    isContainColumn = true;
                    break;
                }
            }

            if (false == isContainColumn)
            {
                SortableGridViewColumn column = null;
                foreach (SortableGridViewColumn sgvc in this.fullColumns)
                {
                    if (sgvc.HeaderInfo.Equals(headerName))
                    {
                        column = sgvc;
                        break;
                    }
                }
                if (null != column)
                {
                    if (gv.Columns.Count <= 2)
                    {
                        gv.Columns.Add(column);
                    }
                    else
                    {
                        gv.Columns.Insert(2, column);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the column by its header rather than its HeaderInfo. A plain header object is
        /// compared by its ToString text, and a GridViewColumnHeader by the text of its Content.
        /// The first match is removed; with no match nothing changes.
        /// </summary>
        private void RemoveListViewColumn(string headerName)
        {
            GridView gv = this.ui_lsvPost.View as GridView;

            SortableGridViewColumn column = null;
            foreach (SortableGridViewColumn sgvc in gv.Columns)
            {
                if (null != sgvc.Header)
                {
                    GridViewColumnHeader gvh = sgvc.Header as GridViewColumnHeader;
                    if (null == gvh)
                    {
                        if (!headerName.Equals(sgvc.Header.ToString()))
                            continue;

                        column = sgvc;
                        break;
                    }

                    if (null != gvh.Content && headerName.Equals(gvh.Content.ToString()))
                    {
                        column = sgvc;
                        break;
                    }
                }
            }
            if (null != column)
            {
                gv.Columns.Remove(column);
            }
        }

        /// <summary>
        /// Maps a displayed header text back to the name of its resource entry, the form stored in
        /// defaultColumns and in the saved settings. Any text not listed gives an empty string,
        /// which matches no entry.
        /// </summary>
        public string GetResourceName(string headerText)
        {
            string res = string.Empty;

            if (headerText.Equals(Res.MNU_Title))
            {
                res = "Res.MNU_Title";
            }
            else if (headerText.Equals(Res.MNU_PodcastFileSize))
            {
                res = "Res.MNU_PodcastFileSize";
            }
            else if (headerText.Equals(Res.MNU_PodcastKind))
            {
                res = "Res.MNU_PodcastKind";
            }
            else if (headerText.Equals(Res.MNU_PodcastCategory))
            {
                res = "Res.MNU_PodcastCategory";
            }
            else if (headerText.Equals(Res.MNU_PlayingTime))
            {
                res = "Res.MNU_PlayingTime";
            }
            else if (headerText.Equals(Res.MNU_ReleaseDate))
            {
                res = "Res.MNU_ReleaseDate";
            }
            else if (headerText.Equals(Res.MNU_PodcastDesc))
            {
                res = "Res.MNU_PodcastDesc";
            }

            return res;
        }

        /// <summary>
        /// set default colums by view setting default
        /// </summary>
        private void SetDefaultColumns()
        {
            // Rebuilds the columns in the order of defaultColumns: for each key, every pooled
            // column whose header maps to it is appended. The column with empty HeaderInfo is
            // taken as the icon column and placed first. Result: icon, Title, Playing Time, Kind,
            // Release Date, Description.
            GridView gv = this.ui_lsvPost.View as GridView;
            if (null == gv)
                return;

            SortableGridViewColumn iconColumn = null;

            gv.Columns.Clear();

            foreach (string strDefault in defaultColumns)
            {
                foreach (SortableGridViewColumn sgvc in this.fullColumns)
                {
                    if(String.IsNullOrEmpty(sgvc.HeaderInfo))
                    {
                        iconColumn = sgvc;
                    }

                    if(strDefault.Equals(GetResourceName(sgvc.HeaderInfo)))
                    {
                        gv.Columns.Add(sgvc);
                    }
                }
            }

            if(null != iconColumn)
            {
                if (gv.Columns.Count > 0)
                    gv.Columns.Insert(0, iconColumn);
                else
                    gv.Columns.Add(iconColumn);
            }

            // Widths are reset too, because the pooled column objects keep whatever width they
            // last had.
            this.SetDefaultColumSize();
        }

        /// <summary>
        /// Applies a fixed width for each known header. Columns not listed, such as the icon
        /// column, keep their current width.
        /// </summary>
        private void SetDefaultColumSize()
        {
            GridView gv = this.ui_lsvPost.View as GridView;

            foreach (SortableGridViewColumn sgvc in gv.Columns)
            {
                if (sgvc.HeaderInfo.Equals(Res.MNU_Title))
                {
                    sgvc.Width = 288;
                }
                else if (sgvc.HeaderInfo.Equals(Res.MNU_PodcastKind))
                {
                    sgvc.Width = 109;
                }
                else if (sgvc.HeaderInfo.Equals(Res.MNU_PlayingTime))
                {
                    sgvc.Width = 113;
                }
                else if (sgvc.HeaderInfo.Equals(Res.MNU_ReleaseDate))
                {
                    sgvc.Width = 137;
                }
                else if (sgvc.HeaderInfo.Equals(Res.MNU_PodcastDesc))
                {
                    sgvc.Width = 298;
                }
                else if (sgvc.HeaderInfo.Equals(Res.MNU_PodcastCategory))
                {
                    sgvc.Width = 97;
                }
                else if (sgvc.HeaderInfo.Equals(Res.MNU_PodcastFileSize))
                {
                    sgvc.Width = 97;                       
                }
            }
        }

        /// <summary>
        /// Lays out the columns from saved settings. The order follows EpisodeViewColumnHeaders,
        /// and each width is parsed from EpisodeViewColumnHeaderSize at the same index.
        /// InitListViewColumns calls this only when both lists are non-empty and have equal counts,
        /// so each index has a size. The icon column goes first.
        /// </summary>
        private void ColumnsAttach()
        {
            GridView gv = this.ui_lsvPost.View as GridView;
            if (null == gv)
                return;

            SortableGridViewColumn iconColumn = null;

            gv.Columns.Clear();

            for (int i = 0; i < Properties.Settings.Default.EpisodeViewColumnHeaders.Count; i++)
            {
                foreach (SortableGridViewColumn sgvc in this.fullColumns)
                {
                    if (String.IsNullOrEmpty(sgvc.HeaderInfo))
                    {
                        iconColumn = sgvc;
                    }

                    if (Properties.Settings.Default.EpisodeViewColumnHeaders[i].ToString().Equals(GetResourceName(sgvc.HeaderInfo)))
                    {
                        // Double.Parse throws on text that is not a number. The caller's catch
                        // swallows it, leaving only the columns added before that point.
                        sgvc.Width = Double.Parse(Properties.Settings.Default.EpisodeViewColumnHeaderSize[i].ToString());
                        gv.Columns.Add(sgvc);
                    }
                }
            }

            if (null != iconColumn)
            {
                if(gv.Columns.Count == 0)
                    gv.Columns.Add(iconColumn);
                else
                    gv.Columns.Insert(0, iconColumn);
            }
        }

        /// <summary>
        /// Builds the column pool and the starting layout. Any exception is swallowed, leaving the
        /// columns as far as they got.
        /// </summary>
        private void InitListViewColumns()
        {
            try
            {
                // Filled from the XAML columns before either layout method clears gv.Columns.
                // After that it is the only source for adding columns back.
                if(this.fullColumns == null)
                {
                    this.fullColumns = new List<SortableGridViewColumn>();
                    foreach (SortableGridViewColumn sgvc in (this.ui_lsvPost.View as GridView).Columns)
                    {
                        this.fullColumns.Add(sgvc);
                    }
                }

                // The saved layout is used only when both lists exist, are non-empty and have the
                // same count. Example: 5 headers with 4 sizes falls back to the defaults.
                if (Properties.Settings.Default.EpisodeViewColumnHeaders == null || Properties.Settings.Default.EpisodeViewColumnHeaders.Count == 0
                    || Properties.Settings.Default.EpisodeViewColumnHeaderSize == null || Properties.Settings.Default.EpisodeViewColumnHeaderSize.Count == 0)
                {
                    SetDefaultColumns();
                }
                else if (!Properties.Settings.Default.EpisodeViewColumnHeaderSize.Count.Equals(Properties.Settings.Default.EpisodeViewColumnHeaders.Count))
                {
                    SetDefaultColumns();
                }
                else
                {
                    this.ColumnsAttach();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only a click on the Release Date header sorts; clicks on other headers and on anything
        /// that is not a header are ignored.
        /// </summary>
        private void ui_lsvPostColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerColumn = e.OriginalSource as GridViewColumnHeader;
            if (null == headerColumn)
                return;

            if (null == headerColumn.Content)
                return;
            if (false == headerColumn.Content.ToString().Equals(Res.MNU_ReleaseDate))
                return;

            SortableGridViewColumn sortableColumn = headerColumn.Column as SortableGridViewColumn;
            if (null == sortableColumn)
                return;
            if(string.IsNullOrEmpty(sortableColumn.HeaderInfo))
                return;

            // An unsorted column is treated as DOWN, so the first click shows the up arrow. After
            // that each click alternates: NONE→UP, UP→DOWN, DOWN→UP. The view model flips the
            // episode sort with each click, as the list page does.
            if (sortableColumn.MySortedType.Equals(SortedType.NONE))
                sortableColumn.MySortedType = SortedType.DOWN;

            // The view-model command takes no argument and reverses its own order. The header
            // arrow is set after it runs, from MySortedType.
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
                vm.SortingTreeListViewCommand.Execute(null);

            if(sortableColumn.MySortedType == SortedType.DOWN)
            {
                sortableColumn.HeaderTemplate = this.FindResource("dtp_gvcHeaderArrowUp") as DataTemplate;
                sortableColumn.MySortedType = SortedType.UP;
                return;
            }
            else
            {
                sortableColumn.HeaderTemplate = this.FindResource("dtp_gvcHeaderArrowDown") as DataTemplate;
                sortableColumn.MySortedType = SortedType.DOWN;
            }
        }

        /// <summary>
        /// contextmenu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPlayContextMenu(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                // The Opened handler turns the item into Pause for the row playing now. A
                // double-click comes without a menu item and plays.
                MenuItem mi = sender as MenuItem;
                if (null != mi && mi.Header.ToString().Equals(Res.MNU_Pause))
                    vm.PlayThumbnaiPauseCommand.Execute(this.ui_lsvPost.SelectedItem);
                else
                    vm.PlayThumbnailPlayCommand.Execute(this.ui_lsvPost.SelectedItem);
            }
        }

        /// <summary>
        /// Sends the whole selection to the channel update command.
        /// </summary>
        private void OnUpdateChannelContextMenu(object sender, RoutedEventArgs e) 
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.ThumbnailChannelUpdateCommand.Execute(this.ui_lsvPost.SelectedItems);
            }
        }

        /// <summary>
        /// The Opened handler has set the header to Subscribe or Cancel Subscription to match the
        /// channel, and any other header does nothing. Both commands act on the shown channel.
        /// </summary>
        private void OnSubscriptionContextMenu(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                MenuItem mi = sender as MenuItem;
                if (null != mi)
                {
                    if (mi.Header.ToString().Equals(Res.MNU_PodcastSubscription))
                        vm.SubscriptionCommand.Execute(vm.DetailVIewSelectedItem);
                    else if(mi.Header.ToString().Equals(Res.MNU_CnacelSubscriber))
                        vm.SubscriptionCancelCommand.Execute(vm.DetailVIewSelectedItem);
                    else
                        return;
                }
            }
        }

        /// <summary>
        /// Passes the whole selection to the ripping-info command.
        /// </summary>
        private void OnRippingInfo(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.ThumbnailRippingInfoCommand.Execute(this.ui_lsvPost.SelectedItems);
            }
        }

        /// <summary>
        /// Shows the description of the single row that SelectedItem reports.
        /// </summary>
        private void OnDescription(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.ThumbnailViewInfoCommand.Execute(this.ui_lsvPost.SelectedItem);
            }
        }

        /// <summary>
        /// Opens the selected row's location through the view model's explorer command.
        /// </summary>
        private void OnWindowExplorer(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.ContextMenuOpenExplorerCommand.Execute(this.ui_lsvPost.SelectedItem);
            }
        }

        /// <summary>
        /// Copies the URL of the row that SelectedItem reports.
        /// </summary>
        private void OnCopyURL(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.ContextMenuCopyURLCommand.Execute(this.ui_lsvPost.SelectedItem);
            }
        }

        private void OnDownLoad(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                // The Opened handler turns the item into Cancel for a row being downloaded.
                if ((sender as MenuItem).Header.ToString().Equals(Res.MNU_CancleGetAll))
                {
                    // A copy of the selection is passed here, so later changes to SelectedItems do
                    // not alter the list the cancel command received. The download path below
                    // passes the live collection.
                    vm.CancelDownloadCommand.Execute(new System.Collections.ArrayList(this.ui_lsvPost.SelectedItems));
                }
                else
                {
                    vm.DetailViewContextDownLoadCommand.Execute(this.ui_lsvPost.SelectedItems);
                }
            }
        }

        /// <summary>
        /// A download button inside a row. It walks up the visual tree to the containing
        /// MultiDragListViewItem, whose DataContext is that row's item, so the action applies to
        /// that row whatever the selection is. The ImageButton fallback compiles only because
        /// ImageButton is a Button.
        /// </summary>
        private void EpisodeDown_Click(object sender, RoutedEventArgs e)
        {
            Button LsvItemDownBtn = sender as Button;
            if (null == LsvItemDownBtn)
                LsvItemDownBtn = sender as ImageButton;

            if (null == LsvItemDownBtn)
                return;

            MultiDragListViewItem LsvItem = VisualTreeSearch.FindParentControlOfType(LsvItemDownBtn, typeof(MultiDragListViewItem)) as MultiDragListViewItem;
            if (null == LsvItem)
                return;

            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.StartDownloadCommand.Execute(LsvItem.DataContext);
            }
        }

        /// <summary>
        /// Finds the row in the same way as EpisodeDown_Click and cancels that one row's download.
        /// </summary>
        private void EpisodeDownCancel_Click(object sender, RoutedEventArgs e)
        {
            Button LsvItemDownBtn = sender as Button;
            if (null == LsvItemDownBtn)
                LsvItemDownBtn = sender as ImageButton;

            if (null == LsvItemDownBtn)
                return;

            MultiDragListViewItem LsvItem = VisualTreeSearch.FindParentControlOfType(LsvItemDownBtn, typeof(MultiDragListViewItem)) as MultiDragListViewItem;
            if (null == LsvItem)
                return;

            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.CancelDownloadCommand.Execute(LsvItem.DataContext);
            }
        }

        /// <summary>
        /// Finds the row in the same way as EpisodeDown_Click and opens that row's info.
        /// </summary>
        private void ui_btnInfo_Click(object sender, RoutedEventArgs e)
        {
            Button LsvItemDownBtn = sender as Button;
            if (null == LsvItemDownBtn)
                LsvItemDownBtn = sender as ImageButton;

            if (null == LsvItemDownBtn)
                return;

            MultiDragListViewItem LsvItem = VisualTreeSearch.FindParentControlOfType(LsvItemDownBtn, typeof(MultiDragListViewItem)) as MultiDragListViewItem;
            if (null == LsvItem)
                return;

            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.ThumbnailViewInfoCommand.Execute(LsvItem.DataContext);
            }
        }

        /// <summary>
        /// Passes only the single selected item to the update-all command.
        /// </summary>
        private void OnUpdateChannelAllContextMenu(object sender, RoutedEventArgs e)
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                vm.ThumbnailChannelUpdateAllCommand.Execute(this.ui_lsvPost.SelectedItem);
            }
        }

        #region Element Interectives
        /// <summary>
        /// Snaps the slider to its middle when the new value falls strictly within 8% of the middle
        /// value. Example: with minimum 0 and maximum 200, mid is 100 and the band is 92 to 108
        /// exclusive, so 95 becomes 100 while 108 stays 108.
        /// </summary>
        private void ui_scale_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double min = 0;
            double max = 0;
            double mid = 0;
            double ratio = 0.08;
            double lower = 0;
            double upper = 0;

            Slider dest = e.Source as Slider;
            if (null != dest)
            {
                min = dest.Minimum;
                max = dest.Maximum;

                mid = (min + max) / 2;
                ratio = 0.08;
                lower = mid - (mid * ratio);
                upper = mid + (mid * ratio);

                if (e.NewValue < upper && e.NewValue > lower)
                {
                    // Setting Value runs this handler again. The nested call finds the value
                    // already at mid, so nothing changes further.
                    dest.Value = mid;
                }
            }
        }

        #endregion


        /// <summary>
        /// Moves the page to the channel after the current one, using the current channel's index
        /// in ThumbnailList, then refreshes the buttons for the new position.
        /// </summary>
        private void SetNextChannel()
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                int idx = this.ThumbnailList.IndexOf(vm.DetailVIewSelectedItem);


                vm.DetailViewSelectCommand.Execute(this.ThumbnailList[idx + 1]);
                this.SetNavigateButton();
            }
        }

        /// <summary>
        /// Moves the page to the channel before the current one, then refreshes the buttons.
        /// </summary>
        private void SetPreviewChannel()
        {
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (null != vm)
            {
                int idx = this.ThumbnailList.IndexOf(vm.DetailVIewSelectedItem);

                vm.DetailViewSelectCommand.Execute(this.ThumbnailList[idx - 1]);
                this.SetNavigateButton();
            }
        }

        /// <summary>
        /// Both buttons start disabled and are enabled only where a neighbour exists. Example with
        /// 5 channels: index 0 enables only Next, index 4 only Previous, and index 2 both. A single
        /// channel leaves both disabled.
        /// </summary>
        private void SetNavigateButton()
        {
            this.ui_btnNext.IsEnabled = false;
            this.ui_btnPreviouse.IsEnabled = false;

            if (null != this.ThumbnailList && this.ThumbnailList.Count > 0)
            {
                if (this.ThumbnailList.Count == 1)
                {
                    this.ui_btnPreviouse.IsEnabled = false;
                    this.ui_btnNext.IsEnabled = false;
                    return;
                }

                PodcasterMainVM vm = this.DataContext as PodcasterMainVM;

                if (null != vm)
                {
                    // IndexOf returns -1 when the current channel is not in the list, which
                    // leaves both buttons disabled.
                    int idx = this.ThumbnailList.IndexOf(vm.DetailVIewSelectedItem);                    

                    if (idx == 0)
                    {
                        this.ui_btnPreviouse.IsEnabled = false;
                        this.ui_btnNext.IsEnabled = true;
                        return;
                    }
                    else if (idx == (this.ThumbnailList.Count - 1))
                    {
                        this.ui_btnPreviouse.IsEnabled = true;
                        this.ui_btnNext.IsEnabled = false;
                        return;
                    }
                    else if (idx > 0)
                    {
                        this.ui_btnPreviouse.IsEnabled = true;
                        this.ui_btnNext.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the status bar with totals over the selected rows, or over all rows when none are
        /// selected. Deleted or detached rows are skipped, and only rows whose table has a parent
        /// relation are counted. The episode count includes only New and Default rows, but size and
        /// duration are added for every counted row. Any exception leaves the previous status
        /// message in place.
        /// </summary>
        private void UpdateStatusInfo()
        {
            try
            {

                DisplayInfo theDisplayInfo = new DisplayInfo();
                // The channel total is always 1 here.
                theDisplayInfo.ChannelSumValue = 1;

                if (ui_lsvPost.SelectedItems.Count > 0)
                {
                    foreach (DataRowView Selected in ui_lsvPost.SelectedItems)
                    {
                        DataRow SelectedRow = Selected.Row;
                        if (SelectedRow.RowState != DataRowState.Deleted && SelectedRow.RowState != DataRowState.Detached)
                        {
                            if (SelectedRow.Table.ParentRelations.Count > 0)
                            {
                                Object Status = SelectedRow["Status"];
                                if (Status.Equals(PodcastPostItemStatus.New.ToString()) || Status.Equals(PodcastPostItemStatus.Default.ToString()))
                                {
                                    theDisplayInfo.EpisodeSumValue++;
                                }

                                // DataRelation.ToString returns the relation's name, so this finds
                                // the relation named MediaInEpisode and looks up its child rows by
                                // PostGuid.
                                foreach (object obj in SelectedRow.Table.ChildRelations)
                                {
                                    if (obj.ToString().Equals("MediaInEpisode"))
                                    {
                                        DataRelation parentRelation = obj as DataRelation;
                                        DataTable dt = parentRelation.ChildTable;
                                        string scriptKey = SelectedRow["PostGuid"].ToString();

                                        // Single quotes in the key are doubled for the filter
                                        // expression: the key a'b gives PostGuid = 'a''b'. Only
                                        // the first matching media row is used.
                                        DataRow[] drs = dt.Select("PostGuid = '" + scriptKey.Replace("'", "''") + "'");
                                        if (drs != null && drs.Length > 0)
                                        {
                                            DataRow linkedRow = drs[0];
                                            for (int k = 0; k < linkedRow.Table.Columns.Count; k++)
                                            {
                                                if (linkedRow.Table.Columns[k].ToString().Equals("Length"))
                                                {
                                                    // long.Parse throws on an empty or non-numeric
                                                    // Length, which ends the whole update through the
                                                    // catch.
                                                    long fileLength = long.Parse(linkedRow[k].ToString());
                                                    theDisplayInfo.FileLengthSumValue += fileLength;
                                                }
                                                if (linkedRow.Table.Columns[k].ToString().Equals("Duration"))
                                                {
                                                    TimeSpan thisTimeSpan = new TimeSpan(0, 0, 0);
                                                    string durationString = linkedRow[k].ToString();
                                                    // The duration text is read as a number of seconds:
                                                    // "125" gives 2 minutes 5 seconds. "00:00:00" is
                                                    // skipped, and any text TryParse rejects adds zero.
                                                    if (!durationString.Equals("00:00:00"))
                                                    {
                                                        double totalSeconds = 0;
                                                        double.TryParse(durationString, out totalSeconds);
                                                        thisTimeSpan = TimeSpan.FromSeconds(totalSeconds);
                                                    }
                                                    theDisplayInfo.PlayTimeSumValue += thisTimeSpan;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The same totals as above, taken over every row in the list.
                    foreach (DataRowView Selected in ui_lsvPost.Items)
                    {
                        DataRow SelectedRow = Selected.Row;
                        if (SelectedRow.RowState != DataRowState.Deleted && SelectedRow.RowState != DataRowState.Detached)
                        {
                            if (SelectedRow.Table.ParentRelations.Count > 0)
                            {
                                Object Status = SelectedRow["Status"];
                                if (Status.Equals(PodcastPostItemStatus.New.ToString()) || Status.Equals(PodcastPostItemStatus.Default.ToString()))
                                {
                                    theDisplayInfo.EpisodeSumValue++;
                                }

                                foreach (object obj in SelectedRow.Table.ChildRelations)
                                {
                                    if (obj.ToString().Equals("MediaInEpisode"))
                                    {
                                        DataRelation parentRelation = obj as DataRelation;
                                        DataTable dt = parentRelation.ChildTable;
                                        string scriptKey = SelectedRow["PostGuid"].ToString();

                                        DataRow[] drs = dt.Select("PostGuid = '" + scriptKey.Replace("'", "''") + "'");
                                        if (drs != null && drs.Length > 0)
                                        {
                                            DataRow linkedRow = drs[0];
                                            for (int k = 0; k < linkedRow.Table.Columns.Count; k++)
                                            {
                                                if (linkedRow.Table.Columns[k].ToString().Equals("Length"))
                                                {
                                                    long fileLength = long.Parse(linkedRow[k].ToString());
                                                    theDisplayInfo.FileLengthSumValue += fileLength;
                                                }
                                                if (linkedRow.Table.Columns[k].ToString().Equals("Duration"))
                                                {
                                                    TimeSpan thisTimeSpan = new TimeSpan(0, 0, 0);
                                                    string durationString = linkedRow[k].ToString();
                                                    if (!durationString.Equals("00:00:00"))
                                                    {
                                                        double totalSeconds = 0;
                                                        double.TryParse(durationString, out totalSeconds);
                                                        thisTimeSpan = TimeSpan.FromSeconds(totalSeconds);
                                                    }
                                                    theDisplayInfo.PlayTimeSumValue += thisTimeSpan;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                string channelCount = theDisplayInfo.ChannelSumValue.ToString();

                // The format "0,0" pads to at least two digits, so values under 10 use plain
                // ToString instead: 7 gives "7", not "07". With comma grouping, 1234 gives
                // "1,234".
                EpisodeCount = new StringBuilder(theDisplayInfo.EpisodeSumValue < 10 ? theDisplayInfo.EpisodeSumValue.ToString() : String.Format("{0:0,0}", theDisplayInfo.EpisodeSumValue));
                // Total seconds are truncated to a whole number before formatting.
                Playtime = new StringBuilder(Podcaster.Plugin.PluginHost.MetadataManager.GetPlayLengthString((int)theDisplayInfo.PlayTimeSumValue.TotalSeconds));
                fileLength = new StringBuilder(String.Format("{0:0,0}", PodcasterCommonUtil.GetFileSize(theDisplayInfo.FileLengthSumValue)));

                // Res.MNU_PodcastCont receives episodes, channels, play time and size, in that
                // order.
                Podcaster.Plugin.StatusBarMessage = String.Format(Res.MNU_PodcastCont, EpisodeCount.ToString(), channelCount, Playtime.ToString(), fileLength.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilt on each status update and holding the text last shown.
        /// </summary>
        private StringBuilder EpisodeCount = new StringBuilder();
        private StringBuilder Playtime = new StringBuilder();
        private StringBuilder fileLength = new StringBuilder();

        /// <summary>
        /// Resource key names rather than display text, compared through GetResourceName. Their
        /// order sets the default column order.
        /// </summary>
        private List<object> defaultColumns = new List<object>() { "Res.MNU_Title", "Res.MNU_PlayingTime", "Res.MNU_PodcastKind", "Res.MNU_ReleaseDate", "Res.MNU_PodcastDesc", };
        /// <summary>
        /// The pool of every column declared in XAML, filled once by InitListViewColumns and null
        /// before that.
        /// </summary>
        private List<SortableGridViewColumn> fullColumns;
    }
}
