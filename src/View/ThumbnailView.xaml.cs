/*
 * Shows podcast channels as tiles in a ListView bound to the view model's channel table, and
 * forwards tile, button and context-menu actions to PodcasterMainVM commands. Selection is kept in
 * step with the host's list-type view in both directions: when the control becomes visible,
 * SelectSync pulls the selection from that view's selected episodes, and each mouse-up pushes the
 * selected channels and their episodes back. Grouping (flat, Podcast or Category) follows the
 * bound GroupingType property and two radio buttons, and per-group header checkboxes track whether
 * everything or nothing is selected. List and table handlers are attached on Loaded and detached
 * on Unloaded.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Evvinor.Common.Util;
using Evvinor.Interface.Database;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.UI.Controls;
using Evvinor.UI.Util;

#endregion

namespace Evvinor.Plugin.Podcaster.View
{
    /// <summary>
    /// Interaction logic for ThumbnailView.xaml
    /// </summary>
    public partial class ThumbnailView : UserControl
    {
        #region DepemdencyProperty

        /// <summary>
        /// Defaults to None. The constructor binds it to the data context's CurrentGroupingType, so
        /// a change of that value rebuilds the grouping through the callback below.
        /// </summary>
        public static readonly DependencyProperty GroupingTypeProperty = DependencyProperty.Register(name: "GroupingType", propertyType: typeof(GroupingKind), ownerType: typeof(ThumbnailView), typeMetadata: new PropertyMetadata(defaultValue: GroupingKind.None, propertyChangedCallback: OnGroupingTypeChanged));

        /// <summary>
        /// Runs only when the value actually changes. It is ignored for any owner that is not a
        /// ThumbnailView.
        /// </summary>
        private static void OnGroupingTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ThumbnailView view = o as ThumbnailView;

            if (view != null)
            {
                // This syncs the radio buttons as well as the list's grouping and sorting.
                view.ChangedGroupingType(type: (GroupingKind)e.NewValue);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The plugin's main view, read on each load and cleared on unload. Its ListTypeView is the
        /// other side of the selection sync.
        /// </summary>
        private PodcasterMainView mainView;
        /// <summary>
        /// Holds the channel table whose ColumnChanging event is subscribed, so that Unloaded can
        /// detach from that same table.
        /// </summary>
        private DataTable tableForEvent;
        /// <summary>
        /// The RemovedItems of the latest SelectionChanged. The next mouse-up deselects these rows
        /// and their episodes in the list-type view, and the field keeps its value until another
        /// SelectionChanged replaces it.
        /// </summary>
        private IList removeItems;
        /// <summary>
        /// The play toggle that last got a left-button press. A release only counts as a click when
        /// it happens on this same button.
        /// </summary>
        private ImageToggleButton tmpDownButton;
        /// <summary>
        /// False while SelectSync runs, and true once it finishes without an exception. Mouse-up
        /// selection pushes are skipped while it is false.
        /// </summary>
        private bool isSelectSycnCompleted;
        /// <summary>
        /// Sort used by both grouping kinds. Category grouping puts it second, after sd_Category.
        /// </summary>
        private SortDescription sd_Title = new SortDescription(propertyName: "Title", direction: ListSortDirection.Ascending);
        private SortDescription sd_Category = new SortDescription(propertyName: "Category", direction: ListSortDirection.Ascending);
        /// <summary>
        /// Created on the first GroupingChanging call and reused afterwards.
        /// </summary>
        private PropertyGroupDescription gd_Category;
        /// <summary>
        /// Group header checkboxes that are loaded right now. It is filled and emptied by their
        /// Loaded and Unloaded events and cleared when the grouping is rebuilt.
        /// </summary>
        private List<CheckBox> GroupCheckBoxList = new List<CheckBox>();
        /// <summary>
        /// Panel templates reloaded from resources on each grouping change: Panel1 is used for
        /// Podcast and Panel2 for Category.
        /// </summary>
        private ItemsPanelTemplate ipt_Panel1;
        private ItemsPanelTemplate ipt_Panel2;
        /// <summary>
        /// The group style resource, looked up once and reused.
        /// </summary>
        private GroupStyle group;

        #endregion

        #region Properties

        public GroupingKind GroupingType
        {
            get { return (GroupingKind)this.GetValue(dp: GroupingTypeProperty); }
            set { this.SetValue(dp: GroupingTypeProperty, value: value); }
        }

        /// <summary>
        /// True when the selected count equals the item count. With an empty list and no selection
        /// this gives 0 == 0, so it is true, and the Select All menu item is disabled.
        /// </summary>
        public bool IsAllSelected
        {
            get
            {
                var isAllSelected = false;
                if (ui_lsvChannels.SelectedItems != null)
                {
                    isAllSelected = ui_lsvChannels.SelectedItems.Count == ui_lsvChannels.Items.Count;
                }

                return isAllSelected;
            }
        }

        /// <summary>
        /// The collection view that the ListView is bound to after loading. Grouping and sorting on
        /// ui_lsvChannels.Items act through it.
        /// </summary>
        private BindingListCollectionView TableSource { get; set; }

        #endregion

        #region Init

        public ThumbnailView()
        {
            this.InitializeComponent();

            // Binds to CurrentGroupingType on whatever DataContext the control has, so a change
            // from the view model goes through OnGroupingTypeChanged.
            this.SetBinding(dp: GroupingTypeProperty, path: "CurrentGroupingType");

            this.Loaded += this.ThumbnailView_Loaded;
            this.Unloaded += this.ThumbnailView_UnLoaded;
        }

        private void ThumbnailView_Loaded(object sender, RoutedEventArgs e)
        {
            // This is null when the plugin's main view is not a PodcasterMainView. The selection
            // sync handlers rely on it.
            this.mainView = Podcaster.Plugin.MainView as PodcasterMainView;

            // The Unloaded handler detaches itself, so each load attaches it again, once.
            this.Unloaded -= this.ThumbnailView_UnLoaded;
            this.Unloaded += this.ThumbnailView_UnLoaded;
            this.IsVisibleChanged += this.ThumbnailView_IsVisibleChanged;
            this.ui_lsvChannels.SelectionChanged += this.ui_lsvChannels_SelectionChanged;
            this.ui_lsvChannels.PreviewMouseUp += this.ui_lsvChannels_PreviewMouseUp;

            // 원본 ListView ItemsSource
            var itemsSource = this.ui_lsvChannels.ItemsSource;
            // Without a PodcasterMainVM data context, the list keeps its XAML ItemsSource and no
            // selection is restored.
            var mainVM = this.DataContext as PodcasterMainVM;

            if (mainVM != null)
            {
                this.tableForEvent = mainVM.ChannelTable;


                // The direct cast requires the table's default view to be a
                // BindingListCollectionView, which WPF gives for a DataTable. Any other view type
                // would throw here.
                this.TableSource = (BindingListCollectionView)CollectionViewSource.GetDefaultView(source: this.tableForEvent);
                this.ui_lsvChannels.ItemsSource = this.TableSource;
                // Status changes in the table redraw the whole list (see table_ColumnChanging).
                this.tableForEvent.ColumnChanging += this.table_ColumnChanging;

                // Restores the selection stored in each row's IsSelected column. A row counts only
                // if that column equals boolean true, so DBNull or false rows stay unselected.
                IList rows = new List<object>();
                foreach (object item in this.ui_lsvChannels.ItemsSource)
                {
                    var rowView = item as DataRowView;
                    if (rowView["IsSelected"].Equals(obj: true))
                    {
                        rows.Add(value: item);
                    }
                }

                if (rows.Count > 0)
                {
                    // This is skipped when no row is marked, so an empty set is never pushed to
                    // the list.
                    this.ui_lsvChannels.SetSelectedItemsByForce(selectedItem: rows);
                }
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Undoes everything Loaded attached. It also drops the table and main view references, so
        /// a later load has to look them up again.
        /// </summary>
        private void ThumbnailView_UnLoaded(object sender, System.EventArgs e)
        {
            this.Unloaded -= this.ThumbnailView_UnLoaded;
            this.IsVisibleChanged -= this.ThumbnailView_IsVisibleChanged;
            this.ui_lsvChannels.SelectionChanged -= this.ui_lsvChannels_SelectionChanged;
            this.ui_lsvChannels.PreviewMouseUp -= this.ui_lsvChannels_PreviewMouseUp;

            // The check keeps a second unload, or an unload with no view model, from touching a
            // null table.
            if (this.tableForEvent != null)
            {
                this.tableForEvent.ColumnChanging -= this.table_ColumnChanging;
                this.tableForEvent = null;
            }

            this.mainView = null;
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Any change to a row's Status column refreshes the entire list, so the tile templates
        /// that depend on status are rebuilt. Changes to other columns are ignored.
        /// </summary>
        private void table_ColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Column.ColumnName.Equals(value: "Status"))
            {
                this.ui_lsvChannels.Items.Refresh();
            }
        }

        /// <summary>
        /// Pushes the channel selection into the host's list-type view on mouse release. First the
        /// channels removed by the last selection change are deselected along with all their
        /// episodes. Then every selected channel and its episodes are selected, and finally the
        /// view's status display is updated.
        /// </summary>
        private void ui_lsvChannels_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Pushing is blocked until SelectSync has finished, so a half-rebuilt selection is
            // never copied back.
            if (!this.isSelectSycnCompleted)
            {
                return;
            }

            if (this.removeItems != null)
            {
                foreach (object removeItem in this.removeItems)
                {
                    // Rows that have been deleted or removed are skipped. Reading child rows from
                    // such a DataRow throws.
                    if (((DataRowView)removeItem).Row.RowState.Equals(obj: DataRowState.Deleted) || ((DataRowView)removeItem).Row.RowState.Equals(obj: DataRowState.Detached))
                    {
                        continue;
                    }

                    // Episodes are the child rows of the channel through the EPISODE_CHANNEL
                    // relation. The same relation is used by every other episode lookup in this
                    // control.
                    var episodes = ((DataRowView)removeItem).Row.GetChildRows(relationName: PodcastTableRelation.RelationColumnName[key: PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                    // The channel row itself is deselected first, followed by each of its
                    // episodes.
                    this.mainView.ListTypeView.Deselect(item: ((DataRowView)removeItem).Row);
                    foreach (DataRow episode in episodes)
                    {
                        this.mainView.ListTypeView.Deselect(item: episode);
                    }
                }
            }

            // This runs whether or not removeItems was set. An empty selection selects nothing but
            // still updates the status display.
            foreach (var item in this.ui_lsvChannels.SelectedItems)
            {
                var episodes = ((DataRowView)item).Row.GetChildRows(relationName: PodcastTableRelation.RelationColumnName[key: PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                this.mainView.ListTypeView.Select(item: ((DataRowView)item).Row);
                foreach (DataRow episode in episodes)
                {
                    this.mainView.ListTypeView.Select(item: episode);
                }
            }

            // Called once after all the select and deselect calls, not once for each row.
            this.mainView.ListTypeView.UpdateDisplayStatusInfo();
        }

        /// <summary>
        /// Records removed items for the next mouse-up and keeps the group header checkboxes in
        /// line with the selection. With nothing selected, every header is unchecked. With
        /// everything selected, every header is checked. A partial selection leaves the headers as
        /// they are.
        /// </summary>
        private void ui_lsvChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.removeItems = e.RemovedItems;

            // With no group headers loaded (flat or Podcast layout), only removeItems is updated.
            if ((this.ui_lsvChannels.SelectedItems != null) && this.GroupCheckBoxList.Count > 0)
            {
                if (this.ui_lsvChannels.SelectedItems.Count == 0)
                {
                    foreach (var item in this.GroupCheckBoxList)
                    {
                        item.IsChecked = false;
                    }
                }
                else if (this.ui_lsvChannels.SelectedItems.Count == this.ui_lsvChannels.Items.Count)
                {
                    // Selecting all channels checks the header of every group, because every group
                    // is then fully selected.
                    foreach (var item in this.GroupCheckBoxList)
                    {
                        item.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only the shown case is handled. Hiding the control does nothing here.
        /// </summary>
        private void ThumbnailView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Pulls the selection from the list-type view before the deferred refresh runs.
                this.SelectSync();

                // Deferred to Background priority so the refresh and focus run after the layout
                // for the newly visible control.
                this.Dispatcher.BeginInvoke(priority: System.Windows.Threading.DispatcherPriority.Background, method: (System.Action)(() =>
                {
                    this.ui_lsvChannels.Items.Refresh();

                    var mainVM = this.DataContext as PodcasterMainVM;
                    // Focus is skipped when the previous page was Search, or when the search text
                    // is empty. It is taken only without a view model, or when coming from another
                    // page with non-empty search text.
                    if ((mainVM != null) && ((mainVM.OldPageType == PageType.Search) || (mainVM.SearchText == string.Empty)))
                    {
                        return;
                    }

                    this.ui_lsvChannels.Focus();
                }));
            }
        }

        /// <summary>
        /// Asks the view model to switch to the thumbnail list kind, then hides the search element.
        /// </summary>
        private void ui_btnTop_Click(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.ListViewTypeChangeCommand.Execute(parameter: ListViewKind.Thumbnail);
                mainVM.SearchElementVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Snaps the zoom slider to its midpoint when it comes near it. The band is 8% of the
        /// midpoint value on each side.
        /// </summary>
        private void ui_scale_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double mid = 0;
            double magneticness = 0;

            var slider = e.Source as Slider;
            if (slider != null)
            {
                // Worked example: with Minimum 0 and Maximum 100, mid is 50 and magneticness is 4.
                // Any value strictly between 46 and 54 is set to 50, while 46 and 54 themselves
                // stay where they are.
                mid = (slider.Minimum + slider.Maximum) / 2;
                magneticness = mid * 0.08;

                if ((e.NewValue < mid + magneticness) && (e.NewValue > mid - magneticness))
                {
                    // Setting Value here raises ValueChanged again with mid. Mid lies inside the
                    // band, so the value stays at mid.
                    slider.Value = mid;
                }
            }
        }

        /// <summary>
        /// When an already selected tile is pressed, its episodes are selected in the list-type
        /// view. After that the view model is marked as dragging, whether or not the tile was
        /// selected.
        /// </summary>
        private void ListViewItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as MultiDragListViewItem;

            // Only a tile that is already part of the selection has its episodes pushed. A press
            // on an unselected tile relies on the later mouse-up sync.
            if (this.ui_lsvChannels.SelectedItems.Contains(value: item.DataContext))
            {
                var episodes = ((DataRowView)item.DataContext).Row.GetChildRows(relationName: PodcastTableRelation.RelationColumnName[key: PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                foreach (DataRow episode in episodes)
                {
                    this.mainView.ListTypeView.Select(item: episode);
                }
            }

            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                // Set on every left press of a tile while a view model exists. Nothing in this
                // control sets it back.
                mainVM.IsListDraging = true;
            }
        }

        /// <summary>
        /// Opens the detail page for the tile that was double-clicked. The item is chosen first,
        /// then the page switches.
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listViewItem = sender as ListViewItem;

            if (listViewItem == null)
            {
                return;
            }

            try
            {
                var mainVM = this.DataContext as PodcasterMainVM;

                if (mainVM != null)
                {
                    // The order matters: the detail item must be set before the page changes to
                    // Detail.
                    mainVM.DetailViewSelectCommand.Execute(parameter: listViewItem.DataContext);
                    mainVM.ViewChangeCommand.Execute(parameter: PageType.Detail);
                }
            }
            catch
            {
                // Any exception from either command is swallowed and only logged, so the
                // double-click has no visible effect.
                THNRLogger.Log(value: "[OnChannelSelectionChanged] SelectionChanged Failed");
            }
        }

        /// <summary>
        /// This acts on the tile whose button was clicked.
        /// </summary>
        private void btnDownloadCancel_Click(object sender, RoutedEventArgs e)
        {
            // Uses the clicked button's own data context, so the command cancels the download for
            // that tile and not for the list selection.
            var selectedItem = ((FrameworkElement)sender).DataContext;

            if (selectedItem == null)
            {
                return;
            }

            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.CancelDownloadCommand.Execute(parameter: selectedItem);
            }
        }

        /// <summary>
        /// Turns a press followed by a release on the same play toggle, with the pointer still over
        /// it, into a Click routed event. A press on one button and release on another does not
        /// count.
        /// </summary>
        private void PlayButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var chb = sender as ImageToggleButton;
            if (this.tmpDownButton != null && ((object)this.tmpDownButton).Equals(obj: chb) && chb.IsMouseOver)
            {
                // The Click routed event is raised by hand, so the click handling runs from this
                // release.
                var r = new RoutedEventArgs(routedEvent: ImageToggleButton.ClickEvent);
                chb.RaiseEvent(e: r);
            }
        }

        /// <summary>
        /// Remembers the toggle under the press. The field is overwritten by the next press and is
        /// never cleared.
        /// </summary>
        private void PlayButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.tmpDownButton = sender as ImageToggleButton;
        }

        /// <summary>
        /// IsChecked is read after the toggle has flipped. False means play and true means pause,
        /// and both act on the toggle's own tile.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            var play = sender as ImageToggleButton;

            if (play == null)
            {
                return;
            }

            if (play.IsChecked == false)
            {
                var mainVM = this.DataContext as PodcasterMainVM;
                if (mainVM != null)
                {
                    mainVM.PlayThumbnailPlayCommand.Execute(parameter: play.DataContext);
                }
            }
            else
            {
                var mainVM = this.DataContext as PodcasterMainVM;
                if (mainVM != null)
                {
                    mainVM.PlayThumbnaiPauseCommand.Execute(parameter: play.DataContext);
                }
            }
        }

        /// <summary>
        /// Registers each group header checkbox as it appears, so SelectionChanged can update all
        /// of them.
        /// </summary>
        private void GroupCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            var chb = sender as CheckBox;
            if (chb != null)
            {
                GroupCheckBoxList.Add(chb);
            }
        }

        /// <summary>
        /// Drops a header checkbox from the list when its group header goes away.
        /// </summary>
        private void GroupCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            var chb = sender as CheckBox;
            if (chb != null)
            {
                GroupCheckBoxList.Remove(chb);
            }
        }

        /// <summary>
        /// Selects or deselects a whole group from its header checkbox. The ListView's
        /// SelectionChanged handler is detached while the selection is rewritten, so neither
        /// removeItems nor the other headers react to this change.
        /// </summary>
        private void GroupCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var chb = sender as CheckBox;

            if (chb == null)
            {
                return;
            }

            // In a grouped view, the header's DataContext is the CollectionViewGroup. Any other
            // context makes the click do nothing.
            var group = chb.DataContext as CollectionViewGroup;

            if (group != null)
            {
                // A checked box passes the group's items to SetSelectedItemsByForce. An empty
                // group changes nothing.
                if ((chb.IsChecked == true) && chb.IsChecked.HasValue)
                {
                    if (group.Items != null && group.Items.Count > 0)
                    {
                        this.ui_lsvChannels.SelectionChanged -= this.ui_lsvChannels_SelectionChanged;
                        this.ui_lsvChannels.SetSelectedItemsByForce(selectedItem: group.Items);
                        this.ui_lsvChannels.SelectionChanged += this.ui_lsvChannels_SelectionChanged;
                    }
                }
                else
                {
                    // An unchecked box keeps every selected item that is outside this group. For
                    // example, with A1 and B1 selected and group A unchecked, only B1 is kept.
                    IList selected = new List<object>();

                    foreach (var item in this.ui_lsvChannels.SelectedItems)
                    {
                        if (!group.Items.Contains(value: item))
                        {
                            selected.Add(item);
                        }
                    }

                    // If nothing outside the group was selected, the whole selection is cleared
                    // instead of passing an empty list.
                    this.ui_lsvChannels.SelectionChanged -= this.ui_lsvChannels_SelectionChanged;
                    if (selected.Count > 0)
                    {
                        this.ui_lsvChannels.SetSelectedItemsByForce(selectedItem: selected);
                    }
                    else
                    {
                        this.ui_lsvChannels.UnselectAll();
                    }

                    this.ui_lsvChannels.SelectionChanged += this.ui_lsvChannels_SelectionChanged;
                }
            }
        }

        /// <summary>
        /// Clicking anywhere on a group header panel acts like clicking its chb_Group checkbox.
        /// </summary>
        private void GroupHeaderPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var panel = sender as FrameworkElement;

            if (panel == null)
            {
                return;
            }

            // Finds the header's checkbox by its element name inside the panel.
            var chb = panel.GetDescendantByName(name: "chb_Group") as CheckBox;
            if (chb != null)
            {
                // Flips the state: checked becomes false, while unchecked or indeterminate becomes
                // true.
                var isChecked = !chb.IsChecked == true;
                chb.IsChecked = isChecked;
                // The Click event is raised after IsChecked has been set, so the group click
                // handling sees the new state, just as with a real click on the box.
                chb.RaiseEvent(e: new RoutedEventArgs(routedEvent: Button.ClickEvent));
            }
        }

        /// <summary>
        /// Switches to Podcast grouping and then refreshes the list and gives it focus.
        /// </summary>
        private void ListTapRadioButton_Click(object sender, RoutedEventArgs e)
        {

            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                // The view model is told first. If that changes the bound CurrentGroupingType, the
                // property callback has already rebuilt the grouping.
                mainVM.GroupTypeChangeCommand.Execute(parameter: GroupingKind.Podcast);
            }

            // The rebuild runs here only when GroupingType is not yet Podcast. GroupingChanging
            // must not run twice for the same kind.
            if (this.GroupingType != GroupingKind.Podcast)
            {
                this.GroupingChanging(type: GroupingKind.Podcast);
            }

            // Refresh and focus wait until Background priority, after the grouping change has been
            // processed.
            this.Dispatcher.BeginInvoke(priority:System.Windows.Threading.DispatcherPriority.Background, method: (System.Action)(() =>
            {
                this.ui_lsvChannels.Items.Refresh();
                this.ui_lsvChannels.Focus();
            }));
        }

        /// <summary>
        /// The same sequence as the Podcast radio button, but for Category grouping.
        /// </summary>
        private void GroupTapRadioButton_Click(object sender, RoutedEventArgs e)
        {

            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.GroupTypeChangeCommand.Execute(parameter: GroupingKind.Category);
            }

            // This guard matters most for Category: rebuilding while the group style is still
            // attached would clear the grouping and add nothing back.
            if (this.GroupingType != GroupingKind.Category)
            {
                this.GroupingChanging(type: GroupingKind.Category);
            }

            this.Dispatcher.BeginInvoke(priority:System.Windows.Threading.DispatcherPriority.Background, method: (System.Action)(() =>
            {
                this.ui_lsvChannels.Items.Refresh();
                this.ui_lsvChannels.Focus();
            }));
        }

        #region ContextMenu EventHandler

        /// <summary>
        /// The menu item's header text decides between pause and play. The command gets the first
        /// selected channel.
        /// </summary>
        private void OnPlayContextMenu(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                // The Opened handler turns the item into Pause for the channel playing now.
                if ((sender as MenuItem).Header.ToString().Equals(value: Evvinor.Locale.Resources.Res.MNU_Pause))
                    mainVM.PlayThumbnaiPauseCommand.Execute(parameter: this.ui_lsvChannels.SelectedItem);
                else
                    mainVM.PlayThumbnailPlayCommand.Execute(parameter: this.ui_lsvChannels.SelectedItem);
            }
        }

        /// <summary>
        /// Passes the live SelectedItems collection, not a copy.
        /// </summary>
        private void OnUpdateChannelContextMenu(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.ThumbnailChannelUpdateCommand.Execute(parameter: this.ui_lsvChannels.SelectedItems);
            }
        }

        /// <summary>
        /// One menu item serves both subscribe and cancel. Its header, set when the menu opens,
        /// chooses the command. A header matching neither text does nothing.
        /// </summary>
        private void OnSubscriptionContextMenu(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                var mi = sender as MenuItem;
                if (mi != null)
                {
                    if (mi.Header.ToString().Equals(value: Evvinor.Locale.Resources.Res.MNU_PodcastSubscription))
                    {
                        mainVM.SubscriptionCommand.Execute(parameter: this.ui_lsvChannels.SelectedItems);
                    }
                    else if (mi.Header.ToString().Equals(value: Evvinor.Locale.Resources.Res.MNU_CnacelSubscriber))
                    {
                        // A copy, because the command first clears this selection.
                        mainVM.SubscriptionCancelCommand.Execute(parameter: this.ui_lsvChannels.SelectedItems.Cast<object>().ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the first selected channel. The menu only shows this item when exactly one
        /// channel is selected.
        /// </summary>
        private void OnRippingInfo(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.ThumbnailRippingInfoCommand.Execute(parameter: this.ui_lsvChannels.SelectedItem);
            }
        }

        /// <summary>
        /// Acts on the first selected channel. The Opened handler hides the item unless exactly one
        /// channel is selected.
        /// </summary>
        private void OnDescription(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.ThumbnailViewInfoCommand.Execute(parameter: this.ui_lsvChannels.SelectedItem);
            }
        }

        /// <summary>
        /// Acts on the first selected channel, and is offered only for a single selection.
        /// </summary>
        private void OnWindowExplorer(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.ThumbnailWindowExploereCommand.Execute(parameter: this.ui_lsvChannels.SelectedItem);
            }
        }

        /// <summary>
        /// Copies the URL of the first selected channel, and is shown only for a single selection.
        /// </summary>
        private void OnCopyURL(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.TumbnailCopyURLCommand.Execute(parameter: this.ui_lsvChannels.SelectedItem);
            }
        }

        /// <summary>
        /// Passes the current selection to the update-all command, like the single update item
        /// does.
        /// </summary>
        private void OnUpdateChannelAllContextMenu(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as PodcasterMainVM;
            if (mainVM != null)
            {
                mainVM.ThumbnailChannelUpdateAllCommand.Execute(parameter: this.ui_lsvChannels.SelectedItems);
            }
        }

        /// <summary>
        /// Sets up the context menu for the current selection each time it opens. Items are
        /// recognized by their header text, compared with the localized resource strings. Items
        /// whose header toggles (Play/Pause, Subscribe/Cancel) match either text, so they are still
        /// recognized on the next opening.
        /// </summary>
        private void ThumbnailView_ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if ((sender as ContextMenu).IsOpen)
            {
                var mainVM = this.DataContext as PodcasterMainVM;
                if (mainVM != null)
                {
                    // The send-to-device submenu is reloaded before the Transfer Device item below
                    // checks whether it has entries.
                    mainVM.ReloadSentToDeviceMenu();
                }
            }

            // Selector.SelectedItem is the first item of the selection, so single-item rules below
            // look at that item only.
            var selectedItem = this.ui_lsvChannels.SelectedItem;
            var contextMenu = (ContextMenu)sender;

            if (contextMenu == null)
            {
                return;
            }

            // These flags remember whether the items above the next separator were hidden. Each
            // separator reads them and then clears them, so a flag affects only the first
            // separator after it.
            bool? isListeitemExist = default(bool?);
            bool? isButtonVisible = default(bool?);
            bool? isChecked = default(bool?);
            bool? isParingEnabled = default(bool?);
            bool? transformDevice = default(bool?);

            // Items are walked in menu order. This is what lets each separator read the flags set
            // by the items above it.
            for (int i = 0; i < contextMenu.Items.Count; i++)
            {
                // A separator starts visible and is collapsed when nothing is selected, or when
                // the group above it was hidden.
                var separator = contextMenu.Items[i] as Separator;
                if (separator != null)
                {
                    separator.Visibility = Visibility.Visible;

                    if (this.ui_lsvChannels.SelectedItems.Count < 1)
                    {
                        separator.Visibility = Visibility.Collapsed;
                    }

                    if (isButtonVisible.HasValue)
                    {
                        if (isButtonVisible == false)
                        {
                            separator.Visibility = Visibility.Collapsed;
                        }

                        isButtonVisible = default(bool?);
                    }

                    if (isChecked.HasValue)
                    {
                        if (isChecked == false)
                        {
                            separator.Visibility = Visibility.Collapsed;
                        }

                        isChecked = default(bool?);
                    }

                    // Both flags are only ever set to false, by Ripping Info and Description. So
                    // this separator collapses only when both of those items were hidden.
                    if (isParingEnabled.HasValue && isListeitemExist.HasValue)
                    {
                        if ((isParingEnabled == false) && (isListeitemExist == false))
                        {
                            separator.Visibility = Visibility.Collapsed;
                        }

                        isParingEnabled = default(bool?);
                        isListeitemExist = default(bool?);
                    }

                    if (transformDevice.HasValue)
                    {
                        if (transformDevice == false)
                        {
                            separator.Visibility = Visibility.Collapsed;
                        }

                        transformDevice = default(bool?);
                    }
                }

                // Each menu item matches at most one branch below, chosen by its current header
                // text.
                var item = contextMenu.Items[i] as MenuItem;
                if (item != null)
                {
                    #region ContextMenu_Play

                    // Play is offered only for exactly one selected channel. Its visibility
                    // follows the first episode that is either playing or in Default/New status,
                    // and its header becomes Pause if an episode that is playing is found.
                    if ((Evvinor.Locale.Resources.Res.MNU_PlayBack == item.Header.ToString()) || (Evvinor.Locale.Resources.Res.MNU_Pause == item.Header.ToString()))
                    {
                        isButtonVisible = true;
                        item.Visibility = Visibility.Visible;

                        // 선택한 항목이 2개 그상이면 비활성화
                        if (this.ui_lsvChannels.SelectedItems.Count > 1)
                        {
                            isButtonVisible = false;
                            item.Visibility = Visibility.Collapsed;
                        }


                        // SelectItems에서 선택된 아이템
                        else if (this.ui_lsvChannels.SelectedItem != null)
                        {
                            // Play visibility for a single selected channel is decided from that
                            // channel's episodes in the loop below.
                            var dataRow = this.ui_lsvChannels.SelectedItem;
                            var isPlayStatus = false;

                            var dataView = dataRow as DataRowView;
                            if (dataView != null)
                            {
                                // A channel with no episodes skips the loop, keeps the item
                                // visible with the Play header, and leaves isButtonVisible true.
                                var childRows = dataView.Row.GetChildRows(relationName: PodcastTableRelation.RelationColumnName[key: PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                                foreach (var childRow in childRows)
                                {
                                    // A playing episode ends the loop at once, so the visibility
                                    // stays as earlier episodes left it. For example, with
                                    // [Downloaded, Playing] the item stays collapsed but its
                                    // header becomes Pause.
                                    if (childRow["PlayStatus"].Equals(obj: "Play"))
                                    {
                                        isPlayStatus = true;
                                        break;
                                    }

                                    // The first Default or New episode makes the item visible and
                                    // ends the loop. Every other status collapses it, and the loop
                                    // goes on.
                                    if ((childRow["Status"] as string == PodcastPostItemStatus.Default.ToString()) || (childRow["Status"] as string == PodcastPostItemStatus.New.ToString()))
                                    {
                                        item.Visibility = Visibility.Visible;
                                        isButtonVisible = true;
                                        break;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                        isButtonVisible = false;
                                    }
                                }

                                // Setting the header here also changes which text
                                // OnPlayContextMenu compares against when the item is clicked.
                                item.Header = isPlayStatus ? Evvinor.Locale.Resources.Res.MNU_Pause : Evvinor.Locale.Resources.Res.MNU_PlayBack;
                            }
                        }

                        // SelectItems에서 선택되지 않음
                        else
                        {
                            // A null SelectedItem with a non-empty count is not expected. With no
                            // selection at all, this branch hides Play.
                            item.Visibility = Visibility.Collapsed;
                            isButtonVisible = false;
                        }
                    }

                    #endregion

                    #region ContextMenu Podcast Update

                    else if (Evvinor.Locale.Resources.Res.MNU_PodcastUpdate == item.Header.ToString())
                    {
                        // Hidden with no selection. When items are selected, it is enabled only if
                        // the first selected channel is subscribed.
                        if (this.ui_lsvChannels.SelectedItems.Count < 1)
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            item.Visibility = Visibility.Visible;
                            // The item is disabled, not hidden, when there is no first selected
                            // item.
                            if (selectedItem == null)
                            {
                                item.IsEnabled = false;
                            }
                            else
                            {
                                var drv = selectedItem as DataRowView;
                                if (drv != null)
                                {
                                    // A SubscriptChannel value that is false or DBNull disables
                                    // the item.
                                    if (drv["SubscriptChannel"].Equals(obj: true))
                                    {
                                        item.IsEnabled = true;
                                    }
                                    else
                                    {
                                        item.IsEnabled = false;
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region ContextMenu Subscription & Cancel

                    else if ((Evvinor.Locale.Resources.Res.MNU_PodcastSubscription == item.Header.ToString()) || Evvinor.Locale.Resources.Res.MNU_CnacelSubscriber == item.Header.ToString())
                    {
                        // One item is relabelled by the selection: Cancel if every selected
                        // channel is subscribed, otherwise Subscribe.
                        if (this.ui_lsvChannels.SelectedItems.Count < 1)
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            item.IsEnabled = true;
                            item.Visibility = Visibility.Visible;
                            if (this.ui_lsvChannels.SelectedItems.Count > 1)
                            {
                                // True means no selected row has SubscriptChannel equal to false.
                                // Rows with DBNull count as subscribed here.
                                var containsFalse = true;
                                foreach (var selectedItem1 in this.ui_lsvChannels.SelectedItems)
                                {
                                    var drv = selectedItem1 as DataRowView;
                                    if ((drv != null) && drv["SubscriptChannel"].Equals(obj: false))
                                    {
                                        containsFalse = false;
                                        break;
                                    }
                                }

                                // Example: with two channels selected, one subscribed and one not,
                                // the loop stops at the second, and the header becomes Subscribe.
                                item.Header = containsFalse ? Evvinor.Locale.Resources.Res.MNU_CnacelSubscriber : Evvinor.Locale.Resources.Res.MNU_PodcastSubscription;
                            }
                            else if (selectedItem != null)
                            {
                                var drv = selectedItem as DataRowView;
                                if (drv != null)
                                {
                                    // A single channel gets Cancel when it is subscribed, and
                                    // Subscribe when its value is false or DBNull.
                                    item.Header = drv["SubscriptChannel"].Equals(obj: true) ? Evvinor.Locale.Resources.Res.MNU_CnacelSubscriber : Evvinor.Locale.Resources.Res.MNU_PodcastSubscription;
                                }
                            }
                            else
                            {
                                // Reached only when the count is exactly one but SelectedItem is
                                // null. The item stays visible but disabled.
                                item.IsEnabled = false;
                            }
                        }
                    }
                    #endregion

                    #region ContextMenu_RippingInfo

                    else if (Evvinor.Locale.Resources.Res.MNU_RippingInfo == item.Header.ToString())
                    {
                        // Hidden for a multi-selection or when there is no first item, and then it
                        // clears the flag used by the following separator.
                        if (this.ui_lsvChannels.SelectedItems.Count > 1)
                        {
                            item.Visibility = Visibility.Collapsed;
                            isListeitemExist = false;
                        }
                        else if (selectedItem == null)
                        {
                            item.Visibility = Visibility.Collapsed;
                            isListeitemExist = false;
                        }
                        else
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }

                    #endregion

                    #region ContextMenu_Description

                    else if (Evvinor.Locale.Resources.Res.MNU_Description == item.Header.ToString())
                    {
                        // Follows the same rule as Ripping Info and sets the second flag that the
                        // shared separator reads.
                        if (this.ui_lsvChannels.SelectedItems.Count > 1)
                        {
                            item.Visibility = Visibility.Collapsed;
                            isParingEnabled = false;
                        }
                        else if (selectedItem == null)
                        {
                            item.Visibility = Visibility.Collapsed;
                            isParingEnabled = false;
                        }
                        else
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }

                    #endregion

                    #region ContextMenu_Explorer

                    else if (Evvinor.Locale.Resources.Res.MNU_WindowsExplorer == item.Header.ToString())
                    {
                        // Shown only for exactly one selected channel. It sets no separator flag.
                        if (this.ui_lsvChannels.SelectedItems.Count > 1)
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else if (selectedItem == null)
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }

                    #endregion

                    #region ContextMenu_Transform

                    else if (Evvinor.Locale.Resources.Res.MNU_TransferDevice == item.Header.ToString())
                    {
                        // Hidden with no selection. When shown, it is enabled only if the submenu
                        // has at least one entry.
                        if (this.ui_lsvChannels.SelectedItems.Count < 1)
                        {
                            item.Visibility = Visibility.Collapsed;
                            transformDevice = false;
                        }
                        else
                        {
                            item.Visibility = Visibility.Visible;
                            item.IsEnabled = (item.Items != null) && (item.Items.Count > 0);

                            transformDevice = true;
                        }
                    }

                    #endregion

                    #region ContextMenu_CopyPodCast

                    else if (item.Header.ToString().Equals(value: Evvinor.Locale.Resources.Res.MNU_CopyPodcast))
                    {
                        // This item is always hidden in the thumbnail view.
                        item.Visibility = Visibility.Collapsed;
                    }

                    #endregion

                    #region ContextMenu_Paste

                    else if (item.Header.ToString().Equals(value: Evvinor.Locale.Resources.Res.MNU_Paste))
                    {
                        item.Visibility = Visibility.Collapsed;
                    }

                    #endregion

                    #region ContextMenu_CopyURL

                    else if (Evvinor.Locale.Resources.Res.MNU_PodcastCopyURL == item.Header.ToString())
                    {
                        if (this.ui_lsvChannels.SelectedItems.Count > 1)
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else if (selectedItem == null)
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }

                    #endregion

                    #region ContextMenu_SelectAll

                    else if (item.Header.ToString().Equals(value: Evvinor.Locale.Resources.Res.MNU_SelectAll))
                    {
                        // Disabled when every item is already selected, including the empty-list
                        // case (see IsAllSelected).
                        item.IsEnabled = !this.IsAllSelected;
                    }
                    #endregion

                    #region ContextMenu_Deselect

                    else if (item.Header.ToString().Equals(value: Evvinor.Locale.Resources.Res.MNU_Deselect))
                    {
                        // Enabled only when at least one channel is selected. Unlike most items,
                        // it stays visible either way.
                        if ((this.ui_lsvChannels.SelectedItems == null) || (this.ui_lsvChannels.SelectedItems.Count == 0))
                        {
                            item.IsEnabled = false;
                        }
                        else
                        {
                            item.IsEnabled = true;
                        }
                    }

                    #endregion

                    #region ContextMenu_Delete

                    else if (Evvinor.Locale.Resources.Res.MNU_Delete == item.Header.ToString())
                    {
                        // Shown whenever at least one channel is selected, including a
                        // multi-selection.
                        if (this.ui_lsvChannels.SelectedItems.Count < 1)
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }
                    #endregion
                }
            }
        }
        #endregion

        #endregion

        #region Private Functions

        /// <summary>
        /// Rebuilds the channel selection from the episodes selected in the list-type view: each
        /// episode's parent channel row is found and its row view in the list is selected. The flag
        /// stays false from the start until the rebuild completes, so mouse-up pushes wait for it.
        /// </summary>
        private void SelectSync()
        {
            try
            {
                this.isSelectSycnCompleted = false;

                // Detached so that clearing and re-adding the selection does not overwrite
                // removeItems or change the group header checkboxes.
                this.ui_lsvChannels.SelectionChanged -= this.ui_lsvChannels_SelectionChanged;
                this.ui_lsvChannels.SelectedItems.Clear();

                // Channels come only from selected episodes, so a channel with none of its
                // episodes selected ends up unselected.
                foreach (DataRow episode in this.mainView.ListTypeView.SelectedItems)
                {
                    var channel = episode.GetParentRow(relationName: PodcastTableRelation.RelationColumnName[key: PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                    // A linear scan of the list for each episode. Several episodes of the same
                    // channel find the same row view again.
                    foreach (DataRowView item in this.ui_lsvChannels.Items)
                    {
                        if (item.Row.Equals(obj: channel))
                        {
                            this.ui_lsvChannels.SelectedItems.Add(value: item);
                        }
                    }
                }

                this.ui_lsvChannels.SelectionChanged += this.ui_lsvChannels_SelectionChanged;

                // Not reached if anything above throws, so the flag then stays false and mouse-up
                // pushes are blocked.
                this.isSelectSycnCompleted = true;
            }
            catch (System.Exception)
            {
                // Failures are logged and swallowed. The list keeps whatever selection it had
                // reached.
                THNRLogger.Log(value: "[SelectSync()] PodCaster Thumnail ListView SelctedItems Sync Fail");
            }
        }

        /// <summary>
        /// Mirrors the bound grouping kind on the radio buttons and then rebuilds the grouping.
        /// Setting IsChecked from code raises no Click, so the radio button click handlers do not
        /// run again.
        /// </summary>
        private void ChangedGroupingType(GroupingKind type)
        {
            if (type == GroupingKind.Podcast)
            {
                this.ui_rdbPodcast.IsChecked = true;
            }

            else if (type == GroupingKind.Category)
            {
                this.ui_rdbCategory.IsChecked = true;
            }
            else
            {
                // Any kind other than Podcast or Category unchecks both buttons.
                this.ui_rdbPodcast.IsChecked = false;
                this.ui_rdbCategory.IsChecked = false;
            }

            this.GroupingChanging(type: type);
        }

        /// <summary>
        /// This clears the grouping and sorting every time and then rebuilds them. Podcast gives an
        /// unsorted-group wrap layout sorted by Title. Category gives a stack layout with group
        /// headers, sorted by Category and then Title. None leaves the list flat and unsorted, on
        /// whatever panel it already had.
        /// </summary>
        private void GroupingChanging(GroupingKind type)
        {
            // Created lazily and kept, so every Category rebuild adds the same description
            // instance.
            if (this.gd_Category == null)
            {
                this.gd_Category = new PropertyGroupDescription(propertyName: "Category");
            }

            // FindResource throws if a key is missing. The as casts give null only when the
            // resource has another type.
            this.ipt_Panel1 = this.FindResource(resourceKey: "ipt_Panel1") as ItemsPanelTemplate;
            this.ipt_Panel2 = this.FindResource(resourceKey: "ipt_Panel2") as ItemsPanelTemplate;

            if (this.group == null)
            {
                // The group style is looked up once. If it is null, Category grouping is never
                // applied.
                this.group = this.FindResource(resourceKey: "ThumbnailGroupStyle") as GroupStyle;
            }

            // Header checkboxes are dropped here because the groups they belong to are about to be
            // rebuilt.
            this.GroupCheckBoxList.Clear();
            if ((this.ui_lsvChannels.Items != null) && (this.ui_lsvChannels.Items.GroupDescriptions != null))
            {
                this.ui_lsvChannels.Items.GroupDescriptions.Clear();
                this.ui_lsvChannels.Items.SortDescriptions.Clear();
            }

            // None removes the group style, so a later Category call can attach it again.
            if (type == GroupingKind.None)
            {
                this.ui_lsvChannels.GroupStyle.Clear();
                return;
            }

            // Podcast removes the group style too, leaving a flat list sorted only by title.
            if (type == GroupingKind.Podcast)
            {
                this.ui_lsvChannels.GroupStyle.Clear();
                this.ui_lsvChannels.Items.SortDescriptions.Add(item: this.sd_Title);
                this.ui_lsvChannels.ItemsPanel = this.ipt_Panel1;
            }
            else
            {
                // Category is applied only when no group style is attached. If one is already
                // attached, this call leaves the list ungrouped and unsorted, so callers reach it
                // only when the kind changes.
                if ((this.group != null) && (this.ui_lsvChannels.GroupStyle.Count == 0))
                {
                    this.ui_lsvChannels.GroupStyle.Add(item: this.group);
                    this.ui_lsvChannels.Items.SortDescriptions.Add(item: this.sd_Category);
                    this.ui_lsvChannels.Items.SortDescriptions.Add(item: this.sd_Title);
                    this.ui_lsvChannels.Items.GroupDescriptions.Add(item: this.gd_Category);
                    this.ui_lsvChannels.ItemsPanel = this.ipt_Panel2;
                }
            }
        }

        #endregion
    }
}
