/*
 * Code-behind for a tree-shaped list of podcast channels and their episodes. Selection lives in
 * two places, each row's IsSelected field and a SelectedItems list shared with the view model
 * through a binding, and Select and Deselect keep the two in step. On load it rebuilds the visible
 * grid columns from saved settings or defaults and fills a context menu for showing, hiding and
 * resetting them. Mouse, keyboard, checkbox and expander handlers all funnel into Select and
 * Deselect, with range selection walking channels and their date-sorted episodes in display order.
 * Afterwards CheckIsAllSelected and UpdateDisplayStatusInfo refresh the header check, the delete
 * button and a status-bar summary, while isUseCheckBoxEvent is switched off around code-driven
 * changes so the row checkbox handlers only refresh the all-selected state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Evvinor.UI.Controls;
using System.ComponentModel;
using Evvinor.Interface.Database;
using System.Data;
using System.Windows;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.Interface.Multimedia.Podcast;
using System.Windows.Input;
using Evvinor.UI.Util;
using System.Windows.Threading;
using Evvinor.Locale.Resources;
using Evvinor.UI.Common;
using System.Text;
using System.Collections;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.MediaPlay;
using System.Windows.Data;

namespace Evvinor.Plugin.Podcaster.View
{
    public partial class ListTypeView : UserControl, IDisposable
    {
        #region DependencyProperty

        /// <summary>
        /// Number of entries in the list's default collection view, kept current by
        /// ListTypeView_CollectionChanged; it reads 0 until the first change arrives.
        /// </summary>
        public static readonly DependencyProperty ItemCountProperty = DependencyProperty.Register("ItemCount", typeof(int), typeof(ListTypeView), new PropertyMetadata(0));

        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }

        /// <summary>
        /// True when CheckIsAllSelected finds every collapsed channel, and every episode of each
        /// expanded channel, selected. SelectedAllViewSetting and UnSelectedViewSetting also set it
        /// directly.
        /// </summary>
        public static readonly DependencyProperty IsAllSelectedProperty = DependencyProperty.Register("IsAllSelected", typeof(bool), typeof(ListTypeView), new PropertyMetadata(false));

        public bool IsAllSelected
        {
            get { return (bool)GetValue(IsAllSelectedProperty); }
            set { SetValue(IsAllSelectedProperty, value); }
        }

        /// <summary>
        /// Bound one-way in ListTypeView_Loaded to the DataContext's SelectedItems, so this
        /// property holds the view model's own list object and Select, Deselect and UnselectAll
        /// change that list in place instead of assigning a new one. Before the binding resolves it
        /// is null, the metadata default.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IList<object>), typeof(ListTypeView), new PropertyMetadata());

        public IList<object> SelectedItems
        {
            get { return this.GetValue(SelectedItemsProperty) as IList<object>; }
            set { this.SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Bound two-way to the DataContext's IsListDraging. ui_tlvMainListView_PreviewMouseDown
        /// sets it when a press lands on a row that is already selected, and the range-by-mouse
        /// handler clears it.
        /// </summary>
        public static readonly DependencyProperty IsDragingProperty = DependencyProperty.Register("IsDraging", typeof(bool), typeof(ListTypeView), new PropertyMetadata(false));

        public bool IsDraging
        {
            get { return (bool)GetValue(IsDragingProperty); }
            set { SetValue(IsDragingProperty, value); }
        }

        #endregion

        /// <summary>
        /// Default view over the list items, kept so its CollectionChanged handler can be attached
        /// here and detached again in Dispose.
        /// </summary>
        private ICollectionView _colView = null;
        /// <summary>
        /// Resource key names, not display texts, of the columns shown when no saved layout exists.
        /// They are compared against GetResourceName output so the check does not depend on the UI
        /// language, and InitColCollection uses them to decide which columns a reset turns back on.
        /// </summary>
        private ArrayList defaultColumns = new ArrayList { "Res.MNU_Title", "Res.MNU_PlayingTime", "Res.MNU_PodcastKind", "Res.MNU_ReleaseDate", "Res.MNU_PodcastDesc" };

        /// <summary>
        /// Formatted parts of the status-bar message. Every status update replaces all three with
        /// new builders, so they only ever hold the values of the last message.
        /// </summary>
        private StringBuilder EpisodeCount = new StringBuilder();
        private StringBuilder Playtime = new StringBuilder();
        private StringBuilder fileLength = new StringBuilder();

        /// <summary>
        /// Snapshots of the selection taken on the first range notification of a Shift or Ctrl
        /// drag. ShiftDragSelect and CtrlDragSelect reselect them before each new range is applied,
        /// so the dragged range adds to what was selected before the drag. Both are emptied on
        /// mouse up and on a plain press without modifiers.
        /// </summary>
        private IList<object> ShiftDragSelectedItems = new List<object>();
        private IList<object> CtrlDragSelectedItems = new List<object>();

        /// <summary>
        /// Set after a row checkbox changed the selection directly and cleared when the checkbox
        /// handlers run with isUseCheckBoxEvent off; while it is set, a double-click on the list
        /// does not start playback.
        /// </summary>
        private bool IsDriectCheck;

        /// <summary>
        /// Shared by the Shift and Ctrl drag paths: true until the first range notification of a
        /// drag copies SelectedItems into a snapshot, then false until ui_tlvMainListView_MouseUp
        /// resets it for the next drag.
        /// </summary>
        private bool IsFirstCtrlDragSelect = true;

        /// <summary>
        /// Taken from the plugin's main view in ListTypeView_Loaded and used for the delete-channel
        /// button and for the Detail page's post selection. The cast leaves it null when the main
        /// view is of another type.
        /// </summary>
        private PodcasterMainView mainView;
        /// <summary>
        /// Every column from the gvc_ListColumns resource in resource order, shown or hidden.
        /// Column_Checked uses this order to put a re-shown column back beside its neighbours.
        /// </summary>
        private List<SortableGridViewColumn> _fullColumnList;
        /// <summary>
        /// Row most recently switched to selected by Select; it becomes the Shift anchor when the
        /// list has no BeforeSelectedItem yet.
        /// </summary>
        private object lastSelectedItem;

        /// <summary>
        /// Gate for the row checkbox Checked and Unchecked handlers. While false they only refresh
        /// the all-selected state, so selection already changed by click handlers, drags or
        /// select-all is not applied a second time. Mouse up and a checkbox click turn it back on.
        /// </summary>
        public bool isUseCheckBoxEvent = true;

        /// <summary>
        /// The column menu and the column collection are created here because ListTypeView_Loaded
        /// fills them; the remaining setup waits for Loaded.
        /// </summary>
        public ListTypeView()
        {
            this.InitializeComponent();

            this.ColumnSelectMenu = new ContextMenu();
            this.CurrentColumnList = new GridViewColumnCollection();

            this._fullColumnList = new List<SortableGridViewColumn>();

            // Watching the default view of Items keeps ItemCount equal to the number of rows after
            // every add, remove or reset.
            this._colView = CollectionViewSource.GetDefaultView(this.ui_tlvMainListView.Items);
            if (this._colView != null)
            {
                this._colView.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ListTypeView_CollectionChanged);
            }

            this.Loaded += new RoutedEventHandler(ListTypeView_Loaded);
            this.Unloaded += new RoutedEventHandler(ListTypeView_UnLoaded);
        }

        void ListTypeView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ui_tlvMainListView.Items != null)
            {
                ItemCount = ui_tlvMainListView.Items.Count;
            }
            else
            {
                ItemCount = 0;
            }
        }

        /// <summary>
        /// Applies fixed pixel widths to the visible columns, matched by localized header text; a
        /// column whose header matches none of these keeps its current width. The Auto width menu
        /// entry calls it, and so does the end of a column reset.
        /// </summary>
        private void SetDefaultColumSize()
        {
            foreach (SortableGridViewColumn gridCol in ui_tlvMainListView.Columns)
            {
                if (gridCol.HeaderInfo.Equals(Res.MNU_Title))
                {
                    gridCol.Width = 288;
                }
                else if (gridCol.HeaderInfo.Equals(Res.MNU_PodcastKind))
                {
                    gridCol.Width = 109;
                }
                else if (gridCol.HeaderInfo.Equals(Res.MNU_PlayingTime))
                {
                    gridCol.Width = 113;
                }
                else if (gridCol.HeaderInfo.Equals(Res.MNU_ReleaseDate))
                {
                    gridCol.Width = 137;
                }
                else if (gridCol.HeaderInfo.Equals(Res.MNU_PodcastDesc))
                {
                    gridCol.Width = 298;
                }
                else if (gridCol.HeaderInfo.Equals(Res.MNU_PodcastCategory))
                {
                    gridCol.Width = 97;
                }
                else if (gridCol.HeaderInfo.Equals(Res.MNU_PodcastFileSize))
                {
                    gridCol.Width = 97;  //Default 97
                }
            }
        }

        /// <summary>
        /// Runs once: it detaches itself first, so a second Loaded, when the control re-enters the
        /// visual tree, does not add the column menu entries and event handlers again.
        /// </summary>
        private void ListTypeView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(ListTypeView_Loaded);

            // One-way because the view never assigns a new list, it only edits the one the view
            // model supplies; the drag flag goes both ways so the view model sees drag state set
            // here.
            Binding selectedBinding = new Binding("SelectedItems") { Mode = BindingMode.OneWay };
            this.SetBinding(SelectedItemsProperty, selectedBinding);

            Binding isDragingBinding = new Binding("IsListDraging") { Mode = BindingMode.TwoWay };
            this.SetBinding(IsDragingProperty, isDragingBinding);

            this.mainView = Podcaster.Plugin.MainView as PodcasterMainView;

            // The resource holds every possible column. It is copied into _fullColumnList before
            // the resource collection is cleared further down, so the full set stays reachable for
            // the column menu.
            var gridViewCols = this.FindResource("gvc_ListColumns") as GridViewColumnCollection;

            this._fullColumnList.Clear();
            foreach (SortableGridViewColumn col in gridViewCols)
            {
                this._fullColumnList.Add(col);
            }

            // Saved layout as two parallel lists, header resource names and widths at matching
            // indexes. With no settings, or an empty list in either setting, the default columns
            // are used with each one's width from the resource; otherwise both lists come from
            // settings.
            List<string> saveHeaders = new List<string>();
            List<double> saveHeaderWidths = new List<double>();

            if (Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeader == null ||
                Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeaderSize == null ||
                Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeaderSize.Count == 0 ||
                Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeader.Count == 0)
            {
                foreach (string column in this.defaultColumns)
                {
                    saveHeaders.Add(column);
                    // Each default column's width is taken from the resource column whose header
                    // maps to the same resource name; the inner loop stops at the first match.
                    foreach (SortableGridViewColumn gridColumn in this._fullColumnList)
                    {
                        if (column.Equals(GetResourceName(gridColumn.HeaderInfo)))
                        {
                            saveHeaderWidths.Add(gridColumn.Width);
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (string column in Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeader)
                {
                    saveHeaders.Add(column);
                }

                foreach (string column in Evvinor.Plugin.Podcaster.Properties.Settings.Default.PodcastViewColumnHeaderSize)
                {
                    // Saved widths are stored as text and read back with Double.Parse, which
                    // follows the current culture.
                    saveHeaderWidths.Add(Double.Parse(column));
                }
            }

            #region Column Menu

            // The column menu starts with Initialize, which resets to the defaults, and Auto
            // width, each followed by a separator, then one checkable entry per column.
            if (gridViewCols != null)
            {
                MenuItem initMenu = new MenuItem();
                initMenu.Header = Res.MNU_InitializeColumn;
                initMenu.Click += new RoutedEventHandler(initMenu_Click);
                this.ColumnSelectMenu.Items.Add(initMenu);
                this.ColumnSelectMenu.Items.Add(new Separator());

                MenuItem autoWidthMenu = new MenuItem();
                autoWidthMenu.Header = Res.MNU_AutoRow;
                autoWidthMenu.Click += new RoutedEventHandler(autoWidthMenu_Click);
                this.ColumnSelectMenu.Items.Add(autoWidthMenu);
                this.ColumnSelectMenu.Items.Add(new Separator());

                foreach (SortableGridViewColumn col in gridViewCols)
                {
                    // The title column gets no menu entry, so it cannot be hidden; columns with a
                    // null header get none either.
                    if (col.Header != null && !col.Header.Equals(Res.MNU_Title))
                    {
                        MenuItem colMenu = new MenuItem();
                        colMenu.Header = col.Header;
                        colMenu.IsCheckable = true;

                        // The initial check mark follows whether the saved layout lists the
                        // column. IsChecked is set before the Checked and Unchecked handlers are
                        // attached, so this inserts or removes nothing; the Tag ties the entry to
                        // its column for those handlers.
                        if (col.Header is string && saveHeaders.Contains(this.GetResourceName(col.Header.ToString()).ToString()))
                        {
                            colMenu.IsChecked = true;
                        }
                        else
                        {
                            colMenu.IsChecked = false;
                        }
                        colMenu.Checked += new RoutedEventHandler(Column_Checked);
                        colMenu.Unchecked += new RoutedEventHandler(Column_UnChecked);
                        colMenu.Tag = col;
                        this.ColumnSelectMenu.Items.Add(colMenu);
                    }
                }
                // A GridViewColumn can belong to only one GridViewColumnCollection at a time;
                // clearing the resource collection frees the columns so they can be added to
                // CurrentColumnList below.
                gridViewCols.Clear();

                SortableGridViewColumn titleColumn = null;

                // Columns are added in saved order: for each saved name the full list is searched
                // for the column whose resource name matches, and Contains keeps a column from
                // being added twice.
                foreach (string column in saveHeaders)
                {
                    foreach (SortableGridViewColumn col in this._fullColumnList)
                    {
                        // A column whose HeaderInfo text is empty is picked up on the way as the
                        // title column.
                        if (string.IsNullOrEmpty(col.HeaderInfo.ToString()))
                        {
                            titleColumn = col;
                        }

                        if (column.Equals(this.GetResourceName(col.HeaderInfo.ToString())))
                        {
                            int cnt = saveHeaders.IndexOf(column);
                            // The width is the entry at the same index in saveHeaderWidths as the
                            // name in saveHeaders; for example the third saved name takes the
                            // third saved width.
                            col.Width = Double.Parse(saveHeaderWidths[cnt].ToString());
                            if (!this.CurrentColumnList.Contains(col))
                            {
                                this.CurrentColumnList.Add(col);
                            }
                        }
                    }
                }

                // The title column always goes first, ahead of every saved column that was found.
                if (titleColumn != null)
                {
                    if (CurrentColumnList.Count > 0)
                    {
                        this.CurrentColumnList.Insert(0, titleColumn);
                    }
                    else
                    {
                        this.CurrentColumnList.Add(titleColumn);
                    }
                }

                // A result of two columns or fewer, for example the title plus one saved column,
                // is replaced by the default set through InitColCollection, which works through
                // the menu entries built above.
                if (this.CurrentColumnList.Count <= 2)
                {
                    InitColCollection();
                }
                // Visibility changes are only handled when the column resource was found.
                this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ListTypeView_IsVisibleChanged);
            }
            #endregion Column Menu

            //Processing the Acceleration Key
            this.PreviewKeyDown += new KeyEventHandler(ListTypeView_PreviewKeyDown);

            //Processing the Selection Change Event
            this.ui_tlvMainListView.PreviewMouseDown += new MouseButtonEventHandler(ui_tlvMainListView_PreviewMouseDown);
            // A double-click is seen twice: the preview handler toggles a channel's expansion and
            // the bubbling handler starts playback.
            this.ui_tlvMainListView.MouseDoubleClick += new MouseButtonEventHandler(ui_tlvMainListView_MouseDoubleClick);
            this.ui_tlvMainListView.PreviewMouseDoubleClick += new MouseButtonEventHandler(ui_tlvMainListView_PreviewMouseDoubleClick);
            this.ui_tlvMainListView.PreviewMouseRightButtonUp += new MouseButtonEventHandler(ui_tlvMainListView_PreviewMouseRightButtonUp);
            this.ui_tlvMainListView.MouseDown += new MouseButtonEventHandler(ui_tlvMainListView_MouseDown);
            this.ui_tlvMainListView.MouseUp += new MouseButtonEventHandler(ui_tlvMainListView_MouseUp);
            // The two range events of the tree list feed SelectRange and SelectRangeByMouse;
            // ui_tlvMainListView_PreviewMouseDown later detaches or reattaches the range-by-mouse
            // handler depending on where a press lands.
            this.ui_tlvMainListView.SelectedItemRangeChanged += new RoutedEventHandler(ui_tlvMainListView_SelectedItemRangeChanged);
            this.ui_tlvMainListView.ChangedSelectedItemRangeByMouse += new Action<object, object>(ui_tlvMainListView_ChangedSelectedItemRangeByMouse);
            this.ui_tlvMainListView.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);

            this.UpdateDisplayStatusInfo(); // Set Episode Count Latest(When App Relaunched)
            this.ui_tlvMainListView.Focus();  // 初始化时设置view获得焦点
        }

        /// <summary>
        /// A double-click on a channel row toggles its expansion. Clicks outside a row are ignored,
        /// as are rows that are deleted or detached or that belong to any table other than the view
        /// model's channel table, which rules out episodes.
        /// </summary>
        private void ui_tlvMainListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var tlvItem = e.OriginalSource.FindParentControlOfType(typeof(TreeListViewItem)) as TreeListViewItem;
            if (tlvItem == null)
                return;

            if (tlvItem.Header == null)
                return;

            var rowView = tlvItem.Header as DataRowView;
            var vm = this.DataContext as PodcasterMainVM;
            if (rowView == null || vm == null)
                return;

            if (rowView.Row.RowState == DataRowState.Deleted ||
                rowView.Row.RowState == DataRowState.Detached ||
                rowView.Row.Table != vm._channelTable)    // only accept podcast.
                return;

            if (!tlvItem.IsExpanded)
            {
                tlvItem.IsExpanded = true;
            }
            else
            {
                tlvItem.IsExpanded = false;
            }
        }

        private void ListTypeView_UnLoaded(object senter, RoutedEventArgs e)
        {
            this.Unloaded -= new RoutedEventHandler(ListTypeView_UnLoaded);
        }

        /// <summary>
        /// Only the change to visible does anything. Coming back from the Detail page, the
        /// selection is replaced by the rows selected in that page's post list, with
        /// isUseCheckBoxEvent off so the checkbox events raised by the rebuild do not add or remove
        /// rows themselves.
        /// </summary>
        private void ListTypeView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)   // Only Display
            {
                var vm = this.DataContext as PodcasterMainVM;
                if (vm != null)
                {
                    if (vm.OldPageType == PageType.Detail)
                    {
                        this.isUseCheckBoxEvent = false;

                        this.UnselectAll();
                        foreach (DataRowView drv in mainView.DetailView.ui_lsvPost.SelectedItems)
                        {
                            Select(drv.Row);
                        }
                    }

                    // When a search text remains but neither the current nor the previous page is
                    // the search page, focus returns to the list. BeginInvoke at Background
                    // priority runs this after pending layout and input work, when the list can
                    // take focus.
                    if (vm.CurrentPageType != PageType.Search && vm.OldPageType != PageType.Search && !string.IsNullOrEmpty(vm.SearchText))
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            (Action)(() =>
                            {
                                if (!this.ui_tlvMainListView.IsFocused)
                                {
                                    this.ui_tlvMainListView.Focus();
                                }
                            }));

                    }

                    // An expanded channel shows its selection through its episodes, so the parent
                    // of a selected episode is unmarked while expanded. Channel rows have no
                    // parent row and are passed over.
                    foreach (DataRow row in SelectedItems)
                    {
                        DataRow rowParent = row.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                        if (rowParent != null && rowParent["IsExpanded"].Equals(true))
                        {
                            rowParent["IsSelected"] = false;
                        }
                    }

                    // Keeps the grouping radio buttons on the search tab in line with the view
                    // model's grouping kind.
                    if (bor_SearchTab.Visibility.Equals(Visibility.Visible))
                    {
                        if (vm.CurrentGroupingType.Equals(GroupingKind.Podcast))
                        {
                            this.ui_rdbPodcast.IsChecked = true;
                            this.ui_rdbCategory.IsChecked = false;
                        }
                        else
                        {
                            this.ui_rdbCategory.IsChecked = false;
                            this.ui_rdbCategory.IsChecked = true;
                        }
                    }
                }
                this.UpdateDisplayStatusInfo();
            }
        }

        /// <summary>
        /// Both group tabs first switch to the thumbnail page and then change the grouping.
        /// </summary>
        private void GroupPodcastTapRadioButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                vm.ViewChangeCommand.Execute(PageType.Thumbnail);
                vm.GroupTypeChangeCommand.Execute(GroupingKind.Podcast);
            }
        }

        private void GroupCategoryTapRadioButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                vm.ViewChangeCommand.Execute(PageType.Thumbnail);
                vm.GroupTypeChangeCommand.Execute(GroupingKind.Category);
            }
        }

        /// <summary>
        /// Starts playback on a double-click in the rows area. Double-clicks on a column header,
        /// and those right after a direct checkbox toggle as recorded in IsDriectCheck, are
        /// ignored.
        /// </summary>
        private void ui_tlvMainListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var IsHeader = e.OriginalSource.FindParentControlOfType(typeof(GridViewColumnHeader));
            if (IsHeader != null)
            {
                return;
            }

            if (IsDriectCheck)
            {
                return;
            }

            var vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                vm.PlayMediaCommand.Execute(null);
            }
        }

        private TreeListViewItem _DownedItem = null;//마우스를 눌렀을때 TreeListViewItem
        private TreeListViewItem _FirstDownedItem = null;//마우스를 눌렀을때 첫 Item
        
        /// <summary>
        /// Decides whether a press starts a drag-and-drop of the selection or a new range
        /// selection. A press on an already selected row sets IsDraging, detaches the
        /// range-by-mouse handler and sets IsMouseSelectDragStop so moving the mouse leaves the
        /// selection alone. Any other press reattaches the handler, removing it first so it is
        /// never attached twice.
        /// </summary>
        private void ui_tlvMainListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var tlvItem = e.OriginalSource.FindParentControlOfType(typeof(TreeListViewItem)) as TreeListViewItem;
            // Both start as the pressed row, or null outside any row. ui_tlvMainListView_MouseDown
            // later clears _DownedItem while _FirstDownedItem keeps the press; the range-by-mouse
            // handler tells its cases apart by these two.
            _DownedItem = tlvItem;
            _FirstDownedItem = tlvItem;
            if (tlvItem != null)
            {
                IsDraging = false;

                // Deleted and detached rows are skipped because reading a column of a deleted row
                // throws.
                foreach (DataRow drv in SelectedItems)
                {
                    if (drv.RowState.Equals(DataRowState.Deleted) || drv.RowState.Equals(DataRowState.Detached))
                    {
                        continue;
                    }
                    // Rows are matched by their NID value, not by reference, against the row
                    // behind the pressed item.
                    if (drv["NID"].Equals(((DataRowView)_DownedItem.DataContext).Row["NID"]))
                    {
                        IsDraging = true;
                        break;
                    }
                }
                if (IsDraging)
                {
                    this.ui_tlvMainListView.ChangedSelectedItemRangeByMouse -= this.ui_tlvMainListView_ChangedSelectedItemRangeByMouse;
                    this.ui_tlvMainListView.IsMouseSelectDragStop = true;
                    return;
                }
                else
                {
                    this.ui_tlvMainListView.ChangedSelectedItemRangeByMouse -= this.ui_tlvMainListView_ChangedSelectedItemRangeByMouse;
                    this.ui_tlvMainListView.ChangedSelectedItemRangeByMouse += this.ui_tlvMainListView_ChangedSelectedItemRangeByMouse;
                    this.ui_tlvMainListView.IsMouseSelectDragStop = false;
                }
            }
            else
            {
                this.ui_tlvMainListView.ChangedSelectedItemRangeByMouse -= this.ui_tlvMainListView_ChangedSelectedItemRangeByMouse;
                this.ui_tlvMainListView.ChangedSelectedItemRangeByMouse += this.ui_tlvMainListView_ChangedSelectedItemRangeByMouse;

                IsDraging = false;
                this.ui_tlvMainListView.IsMouseSelectDragStop = false;
            }
        }

        /// <summary>
        /// Arrow keys are marked handled so the list's own navigation does not run. Up and Down
        /// move the selection one line, Left does nothing, Right skips to the next track unless the
        /// player is stopped, and Space pauses while playing and resumes while paused but does
        /// nothing when stopped.
        /// </summary>
        private void ListTypeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }

            if (e.Key == Key.Up)
            {
                this.ui_tlvMainListView.SelectUpLine();
            }
            else if (e.Key == Key.Down)
            {
                this.ui_tlvMainListView.SelectDownLine();
            }
            else if (e.Key == Key.Left)
            {
            }
            else if (e.Key == Key.Right)
            {
                if (Podcaster.Plugin.PluginHost.Player.CurrentPlayState != PlayStates.STOP)
                    Podcaster.Plugin.PluginHost.Player.PlayNext();
            }
            else if (e.Key == Key.Return)
            {
            }
            else if (e.Key == Key.Space)
            {
                if (Podcaster.Plugin.PluginHost.Player.CurrentPlayState == PlayStates.Playing)
                {
                    Podcaster.Plugin.PluginHost.Player.Pause();
                }
                else if (Podcaster.Plugin.PluginHost.Player.CurrentPlayState == PlayStates.PAUSE)
                {
                    Podcaster.Plugin.PluginHost.Player.Play();
                }
            }
        }
        
        /// <summary>
        /// Runs when a channel's expander collapses. days turns true once any episode is selected
        /// and sources turns false once any is not; a collapsed channel that is not yet selected
        /// becomes selected when at least one episode was, so the selection stays visible on the
        /// collapsed row. Any exception is swallowed.
        /// </summary>
        private void TreeListViewExpander_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                var targetExpander = sender as TreeListViewExpander;
                var selectedObject = targetExpander.DataContext;
                if (selectedObject != null)
                {
                    bool days = false;
                    bool sources = true;
                    var dataRow = selectedObject as DataRowView;
                    if (dataRow != null)
                    {
                        if (dataRow.Row.RowState != DataRowState.Detached && dataRow.Row.RowState != DataRowState.Deleted)
                        {
                            var episodeRows = dataRow.Row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                            foreach (DataRow episode in episodeRows)
                            {
                                if (episode["IsSelected"].Equals(true))
                                {
                                    days = true;
                                }
                                else
                                {
                                    sources = false;
                                }
                                // Example: with episodes selected, not selected, selected, the
                                // loop stops after the second with days true and sources false,
                                // since the rest cannot change the outcome.
                                if (days && !sources)
                                {
                                    break;
                                }
                            }

                            if (!dataRow.Row["IsSelected"].Equals(true))
                            {
                                if (days)
                                {
                                    Select(dataRow.Row);
                                }
                            }
                        }
                    }
                }
                CheckIsAllSelected();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Runs when a channel expands. The row's IsExpanded follows the item, and the channel
        /// itself is unmarked and taken out of SelectedItems, because an expanded channel is never
        /// selected itself and its episodes carry the selection. Exceptions, such as a DataContext
        /// that is not a DataRowView, are swallowed.
        /// </summary>
        private void TreeListViewExpander_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var targetExpander = sender as TreeListViewExpander;
                if (targetExpander != null)
                {
                    var item = sender.FindParentControlOfType(typeof(TreeListViewItem)) as TreeListViewItem;
                    if (item != null)
                    {
                        item.IsClickedByUser = false; // If Spread the list by the Expander, this property repeat recursively.
                        ((DataRowView)targetExpander.DataContext).Row["IsExpanded"] = item.IsExpanded;
                        ((DataRowView)targetExpander.DataContext).Row["IsSelected"] = false;
                    }

                    Deselect(((DataRowView)targetExpander.DataContext).Row);
                }
                CheckIsAllSelected();
            }
            catch
            {
            }
        }

        private void TreeListViewExpander_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Header check-all box: checked selects every row, while unchecked or the indeterminate
        /// null state clears the selection. isUseCheckBoxEvent is off for the duration so the
        /// per-row checkbox events raised by the bulk change do not call Select or Deselect again.
        /// </summary>
        private void ListViewHeader_AllCheck_Click(object sender, RoutedEventArgs e)
        {
            this.isUseCheckBoxEvent = false;
            var thisCb = sender as CheckBox;
            if (thisCb != null)
            {
                // IsChecked가 True이면 모든 아이템이 "SELECTED", 그렇지 않으면(False이면) 모든 아이템이 "NONE"
                var isSelected = thisCb.IsChecked;
                if (isSelected ?? false)
                {
                    SelectedAllViewSetting();
                }
                else
                {
                    UnSelectedViewSetting();
                }
            }
            this.ui_tlvMainListView.Focus();
            this.isUseCheckBoxEvent = true;
        }

        /// <summary>
        /// Returns focus to the list and turns row checkbox handling back on after a click handler
        /// turned it off.
        /// </summary>
        private void TreeListViewItem_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.ui_tlvMainListView.Focus();
            this.isUseCheckBoxEvent = true;
        }

        /// <summary>
        /// With handling on, checking a row's box selects its row, refreshes the all-selected flag
        /// and status bar, and sets IsDriectCheck so a double-click right after does not play. With
        /// handling off the change came from code, so only the all-selected flag is refreshed and
        /// IsDriectCheck is cleared.
        /// </summary>
        private void TreeListViewItem_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.isUseCheckBoxEvent)
            {
                CheckIsAllSelected();
                this.IsDriectCheck = false;
                return;
            }

            var thisCheckBox = sender as CheckBox;
            if (thisCheckBox == null) return;
            if (thisCheckBox.DataContext == null) return;
            var rowView = thisCheckBox.DataContext as DataRowView;
            if (rowView != null)
            {
                Select(rowView.Row);
            }

            CheckIsAllSelected();
            UpdateDisplayStatusInfo();
            this.IsDriectCheck = true;
        }

        /// <summary>
        /// Counterpart of the Checked handler: with handling on it deselects the row and refreshes
        /// the state, with handling off it only updates the all-selected flag.
        /// </summary>
        private void TreeListViewItem_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.isUseCheckBoxEvent)
            {
                CheckIsAllSelected();
                this.IsDriectCheck = false;
                return;
            }

            var thisCheckBox = sender as CheckBox;
            if (thisCheckBox == null) return;
            if (thisCheckBox.DataContext == null) return;
            var rowView = thisCheckBox.DataContext as DataRowView;
            if (rowView != null)
            {
                Deselect(rowView.Row);
            }
            CheckIsAllSelected();
            UpdateDisplayStatusInfo();
            this.IsDriectCheck = true;
        }
        /// <summary>
        /// Only the release-date column sorts. The arrow template is chosen from the direction read
        /// before SortingTreeListViewCommand runs: the down arrow when it was ascending, the up
        /// arrow otherwise.
        /// </summary>
        private void TreeListView_ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // sorting
            var column = e.OriginalSource as GridViewColumnHeader;
            if (column == null || column.Content == null)
            {
                return;
            }

            if (!column.Content.ToString().Equals(Res.MNU_ReleaseDate))
            {
                return;
            }

            ListSortDirection sortingDirection = ListSortDirection.Descending;
            var vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                sortingDirection = vm.CurrentSortingDirection;
                if (sortingDirection == ListSortDirection.Ascending)
                {
                    column.ContentTemplate = this.FindResource("dtp_gvcHeaderArrowDown") as DataTemplate;
                }
                else
                {
                    column.ContentTemplate = this.FindResource("dtp_gvcHeaderArrowUp") as DataTemplate;
                }
                vm.SortingTreeListViewCommand.Execute(null);
            }
        }

        // ContextMenu가 스크롤바에서 열리지 않도록 함.
        private void OnScrollbarContextMenuOpening(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Adjusts the row context menu to the current selection each time it opens, after the
        /// send-to-device submenu has been reloaded.
        /// </summary>
        private void ListView_ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var contextMenu = sender as ContextMenu;
            if (contextMenu != null && contextMenu.IsOpen)
            {
                var vm = this.DataContext as PodcasterMainVM;
                if (vm != null)
                {
                    vm.ReloadSentToDeviceMenu();
                    for (int i = 0; i < contextMenu.Items.Count; i++)
                    {
                        MenuItem item = contextMenu.Items[i] as MenuItem;
                        if (item != null)
                        {
                            // Playback stays visible only while every selected row has Default or
                            // New status; the first row in any other state collapses it and ends
                            // the check. With nothing selected the entry keeps its previous
                            // visibility.
                            if (Res.MNU_PlayBack == item.Header.ToString())
                            {
                                foreach (DataRow data in this.SelectedItems)
                                {
                                    if (data["Status"] as string == PodcastPostItemStatus.Default.ToString() || data["Status"] as string == PodcastPostItemStatus.New.ToString())
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                        break;
                                    }
                                }
                            }

                            // Rows being downloaded turn the Download item into Cancel, as on the
                            // Detail page. It stands before the subscription item, which ends
                            // the loop.
                            if (Res.MNU_DownloadPodcast == item.Header.ToString() || Res.MNU_CancleGetAll == item.Header.ToString())
                            {
                                bool isDownloading = false;
                                foreach (DataRow data in this.SelectedItems)
                                {
                                    if (data["Status"] as string == PodcastPostItemStatus.Downloading.ToString() || data["Status"] as string == PodcastPostItemStatus.WaitForDownloading.ToString())
                                        isDownloading = true;
                                }
                                item.Header = isDownloading ? Res.MNU_CancleGetAll : Res.MNU_DownloadPodcast;
                            }

                            // Subscription state is judged per channel: selected channels count as
                            // they are and each selected episode brings its parent channel, added
                            // once. If any of those channels is unsubscribed the entry offers
                            // Subscribe, otherwise Cancel subscription.
                            if (Res.MNU_PodcastSubscription == item.Header.ToString() || Res.MNU_CnacelSubscriber == item.Header.ToString())
                            {
                                bool isSubscript = true;
                                IList<DataRow> parentEpisodeRows = new List<DataRow>();

                                foreach (DataRow data in this.SelectedItems)
                                {
                                    DataRow parentEpisodeRow = data.GetParentRow("EpisodeInChannel");
                                    if (parentEpisodeRow == null)
                                    {
                                        parentEpisodeRows.Add(data);
                                    }
                                    else if (!parentEpisodeRows.Contains(parentEpisodeRow))
                                    {
                                        parentEpisodeRows.Add(parentEpisodeRow);
                                    }
                                }
                                foreach (DataRow data in parentEpisodeRows)
                                {
                                    if (data["SubscriptChannel"].Equals(false))
                                    {
                                        isSubscript = false;
                                        break;
                                    }
                                }
                                item.Header = isSubscript ? Res.MNU_CnacelSubscriber : Res.MNU_PodcastSubscription;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the columns to the defaults by toggling each menu entry. Setting IsChecked to the
        /// opposite value and then to the target makes the Checked or Unchecked handler run even
        /// when the entry already has the target state, so a default column is removed and
        /// reinserted at its ordered place and a non-default one is added and then removed. The
        /// Initialize and Auto width entries carry no column Tag, so toggling them changes no
        /// column.
        /// </summary>
        private void InitColCollection()
        {
            foreach (object item in this.ColumnSelectMenu.Items)
            {
                if (item is MenuItem)
                {
                    bool IsDefaultCol = false;
                    foreach (GridViewColumn col in this._fullColumnList)
                    {
                        if ((item as MenuItem).Tag == col && col.Header is string && defaultColumns.Contains(this.GetResourceName(col.Header.ToString())))
                        {
                            IsDefaultCol = true;
                            break;
                        }
                    }
                    if (IsDefaultCol)
                    {
                        (item as MenuItem).IsChecked = false;
                        (item as MenuItem).IsChecked = true;
                    }
                    else
                    {
                        (item as MenuItem).IsChecked = true;
                        (item as MenuItem).IsChecked = false;
                    }
                }
            }

            // Fixed widths are applied only after the column set has been rebuilt.
            SetDefaultColumSize();
        }

        private void initMenu_Click(object sender, RoutedEventArgs e)
        {
            this.InitColCollection();
        }

        private void autoWidthMenu_Click(object sender, RoutedEventArgs e)
        {
            this.SetDefaultColumSize();
        }

        private void OnDefaultColumSize()
        {
            foreach (GridViewColumn col in this.CurrentColumnList)
            {
            }
        }

        /// <summary>
        /// Re-shows a column in resource order. It walks back through _fullColumnList to the
        /// nearest earlier column that is currently shown and inserts right after it; if none is
        /// shown, index runs down to 0 and the column goes first. Example: the column sits at full
        /// index 5, index 4 is hidden and index 3 is shown at visible position 2, so it is inserted
        /// at position 3.
        /// </summary>
        private void Column_Checked(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem))
            {
                return;
            }

            var inputMenu = sender as MenuItem;
            if (inputMenu.Tag is SortableGridViewColumn)
            {
                int index = this._fullColumnList.IndexOf(inputMenu.Tag as SortableGridViewColumn);
                if (index == -1)
                {
                    return;
                }
                if (index > 0)
                {
                    for (; index > 0; index--)
                    {
                        if (this.CurrentColumnList.Contains(this._fullColumnList[index - 1]))
                        {
                            index = this.CurrentColumnList.IndexOf(this._fullColumnList[index - 1]) + 1;
                            break;
                        }
                    }
                }

                // A column already shown is not inserted again.
                if (!this.CurrentColumnList.Contains(inputMenu.Tag as GridViewColumn))
                {
                    this.CurrentColumnList.Insert(index, inputMenu.Tag as GridViewColumn);
                }
            }
        }

        /// <summary>
        /// Hides a column. Its rendered ActualWidth is copied into Width before removal, so showing
        /// it again restores the width it had on screen, also for a column whose Width was auto.
        /// </summary>
        private void Column_UnChecked(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem))
            {
                return;
            }

            var inputMenu = sender as MenuItem;
            if (inputMenu.Tag is GridViewColumn && this.CurrentColumnList.Contains(inputMenu.Tag as GridViewColumn))
            {
                (inputMenu.Tag as GridViewColumn).Width = (inputMenu.Tag as GridViewColumn).ActualWidth;
                this.CurrentColumnList.Remove(inputMenu.Tag as GridViewColumn);
            }
        }

        /// <summary>
        /// ColumnSelectMenu holds the column entries built in ListTypeView_Loaded;
        /// CurrentColumnList holds the shown columns in display order, and the menu handlers insert
        /// into and remove from it.
        /// </summary>
        public ContextMenu ColumnSelectMenu { get; set; }
        public GridViewColumnCollection CurrentColumnList { get; set; }

        /// <summary>
        /// Maps a localized header text back to its resource key name, such as the current text of
        /// Res.MNU_Title to "Res.MNU_Title", so saved layouts and defaultColumns stay valid across
        /// languages. Any other text, including an empty one, yields an empty string.
        /// </summary>
        public string GetResourceName(string headerText)
        {
            string resName = string.Empty;
            if (headerText.Equals(Res.MNU_Title))
            {
                resName = "Res.MNU_Title";
            }
            else if (headerText.Equals(Res.MNU_PodcastFileSize))
            {
                resName = "Res.MNU_PodcastFileSize";
            }
            else if (headerText.Equals(Res.MNU_PodcastKind))
            {
                resName = "Res.MNU_PodcastKind";
            }
            else if (headerText.Equals(Res.MNU_PodcastCategory))
            {
                resName = "Res.MNU_PodcastCategory";
            }
            else if (headerText.Equals(Res.MNU_PlayingTime))
            {
                resName = "Res.MNU_PlayingTime";
            }
            else if (headerText.Equals(Res.MNU_ReleaseDate))
            {
                resName = "Res.MNU_ReleaseDate";
            }
            else if (headerText.Equals(Res.MNU_PodcastDesc))
            {
                resName = "Res.MNU_PodcastDesc";
            }

            return resName;
        }

        #region Select behaivor

        /// <summary>
        /// Selects everything through SelectAll, sets IsAllSelected and enables the delete-channel
        /// button when the list has rows.
        /// </summary>
        internal void SelectedAllViewSetting()
        {
            SelectAll();
            this.IsAllSelected = true;

            if (this.mainView != null)
                this.mainView.ui_btnDelChannel.IsEnabled = ui_tlvMainListView.HasItems;
        }

        /// <summary>
        /// Clears the selection and IsAllSelected, leaving isUseCheckBoxEvent off;
        /// ListViewHeader_AllCheck_Click turns it back on after the call.
        /// </summary>
        internal void UnSelectedViewSetting()
        {
            isUseCheckBoxEvent = false;

            if (ui_tlvMainListView.Items.Count > 0) UnselectAll();
            if (IsAllSelected) this.IsAllSelected = false;
        }

        /// <summary>
        /// Builds the status-bar summary from the selection in three passes. First each selected
        /// channel row, one whose table has no parent relation, is counted, and channels with no
        /// selected episode are set aside. Second each selected Default or New episode is counted
        /// with the Length and Duration of its media row. Third the set-aside channels add all
        /// their Default or New episodes, so a selected channel stands for its whole content unless
        /// some of its episodes were picked individually.
        /// </summary>
        public void UpdateDisplayStatusInfo()
        {
            DisplayInfo tempsum = new DisplayInfo();
            if (SelectedItems != null && SelectedItems.Count > 0)
            {
                List<DataRow> parentRowList = new List<DataRow>();
                bool isChildSelected = false;
                foreach (DataRow item in SelectedItems)
                {
                    if (item.RowState != DataRowState.Deleted && item.RowState != DataRowState.Detached && item.Table.ParentRelations.Count == 0 && item.RowState != DataRowState.Detached)
                    {
                        tempsum.ChannelSumValue++;
                        isChildSelected = false;
                        // A channel with even one selected episode is not added whole; only its
                        // selected episodes count, through the second pass.
                        DataRow[] episodeRows = item.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                        foreach (DataRow episodeRow in episodeRows)
                        {
                            if (SelectedItems.Contains(episodeRow))
                            {
                                isChildSelected = true;
                                break;
                            }
                        }

                        if (!isChildSelected)
                            parentRowList.Add(item);
                    }
                }

                foreach (DataRow drw in SelectedItems)
                {
                    if (drw.RowState != DataRowState.Deleted && drw.RowState != DataRowState.Detached && drw.Table.ParentRelations.Count > 0)
                    {
                        var drwStatus = drw["Status"];
                        if (drwStatus.Equals(PodcastPostItemStatus.Default.ToString()) || drwStatus.Equals(PodcastPostItemStatus.New.ToString()))
                        {
                            tempsum.EpisodeSumValue++;

                            // The media row is found through the child relation named
                            // MediaInEpisode, DataRelation.ToString returning the relation name,
                            // and a filter on PostGuid. Single quotes are doubled so a quote in
                            // the value does not break the filter expression, and only the first
                            // matching media row is used.
                            foreach (var cr in drw.Table.ChildRelations)
                            {
                                if (cr.ToString().Equals("MediaInEpisode"))
                                {
                                    DataRelation dr = cr as DataRelation;
                                    var childrenTable = dr.ChildTable;
                                    string drwPostGuid = drw["PostGuid"].ToString();
                                    DataRow[] mediaRows = childrenTable.Select("PostGuid = '" + drwPostGuid.Replace("'", "''") + "'");
                                    if (mediaRows != null && mediaRows.Length > 0)
                                    {
                                        DataRow extractDataTable = mediaRows[0];
                                        for (int cnt = 0; cnt < extractDataTable.Table.Columns.Count; cnt++)
                                        {
                                            if (extractDataTable.Table.Columns[cnt].ToString().Equals("Length"))
                                            {
                                                long newSum = Int64.Parse((extractDataTable[cnt].ToString()));
                                                tempsum.FileLengthSumValue += newSum;
                                            }

                                            if (extractDataTable.Table.Columns[cnt].ToString().Equals("Duration"))
                                            {
                                                TimeSpan newSum = new TimeSpan(0, 0, 0);
                                                string timeSpanStr = extractDataTable[cnt].ToString();
                                                // A Duration of exactly "00:00:00" adds nothing; any
                                                // other text is read as a number of seconds, so
                                                // "1800" adds 30 minutes, and text that is not a
                                                // plain number leaves value at 0.
                                                if (!timeSpanStr.Equals("00:00:00"))
                                                {
                                                    //TimeSpan Parse 사용 시 , 00:30:00(30 Mins) 이런 시간 형식만 가져와서 변환됨.
                                                    // ref. http://stackoverflow.com/questions/3156876/simple-question-concerning-timespan-struct-c-sharp
                                                    double value = 0;
                                                    double.TryParse(timeSpanStr, out value);
                                                    newSum = TimeSpan.FromSeconds(value);
                                                }
                                                tempsum.PlayTimeSumValue += newSum;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Third pass: channels selected without any selected episode contribute every
                // Default or New episode, with the same media lookup as above.
                foreach (DataRow parentRow in parentRowList)
                {
                    DataRow[] episodeRows = parentRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                    foreach (DataRow episodeRow in episodeRows)
                    {
                        var episodeRawStatus = episodeRow["Status"];
                        if (episodeRawStatus.Equals(PodcastPostItemStatus.Default.ToString()) || episodeRawStatus.Equals(PodcastPostItemStatus.New.ToString()))
                        {
                            tempsum.EpisodeSumValue++;

                            foreach (var cr in episodeRow.Table.ChildRelations)
                            {
                                if (cr.ToString().Equals("MediaInEpisode"))
                                {
                                    DataRelation dr = cr as DataRelation;
                                    var childrenTable = dr.ChildTable;
                                    string drwPostGuid = episodeRow["PostGuid"].ToString();
                                    DataRow[] mediaRows = childrenTable.Select("PostGuid = '" + drwPostGuid.Replace("'", "''") + "'");
                                    if (mediaRows != null && mediaRows.Length > 0)
                                    {
                                        DataRow extractDataTable = mediaRows[0];
                                        for (int cnt = 0; cnt < extractDataTable.Table.Columns.Count; cnt++)
                                        {
                                            if (extractDataTable.Table.Columns[cnt].ToString().Equals("Length"))
                                            {
                                                long newSum = Int64.Parse((extractDataTable[cnt].ToString()));
                                                tempsum.FileLengthSumValue += newSum;
                                            }

                                            if (extractDataTable.Table.Columns[cnt].ToString().Equals("Duration"))
                                            {
                                                TimeSpan newSum = new TimeSpan(0, 0, 0);
                                                string timeSpanStr = extractDataTable[cnt].ToString();
                                                if (!timeSpanStr.Equals("00:00:00"))
                                                {
                                                    //TimeSpan Parse 사용 시 , 00:30:00(30 Mins) 이런 시간 형식만 가져와서 변환됨.
                                                    // ref. http://stackoverflow.com/questions/3156876/simple-question-concerning-timespan-struct-c-sharp
                                                    double value = 0;
                                                    double.TryParse(timeSpanStr, out value);
                                                    newSum = TimeSpan.FromSeconds(value);
                                                }
                                                tempsum.PlayTimeSumValue += newSum;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // When nothing was counted, for example when the selection holds only episodes in
                // other states, the summary falls back to the whole list.
                if (tempsum.ChannelSumValue == 0 && tempsum.EpisodeSumValue == 0)
                {
                    UpdateDisplayStatusInfoAllItems(tempsum);
                }
                else
                {
                    // With channels counted the message names channels and episodes; with episodes
                    // only it uses the shorter episode message.
                    if (tempsum.ChannelSumValue > 0)
                    {
                        // Counts below 10 are printed as they are because the "0,0" custom format
                        // pads to two digits: 5 would show as "05", while 1234 shows as "1,234"
                        // with the culture's group separator.
                        string channelCount = (tempsum.ChannelSumValue < 10) ? tempsum.ChannelSumValue.ToString() : String.Format("{0:0,0}", tempsum.ChannelSumValue);
                        EpisodeCount = new StringBuilder((tempsum.EpisodeSumValue < 10) ? tempsum.EpisodeSumValue.ToString() : String.Format("{0:0,0}", tempsum.EpisodeSumValue));
                        Playtime = new StringBuilder(Podcaster.Plugin.PluginHost.MetadataManager.GetPlayLengthString((int)tempsum.PlayTimeSumValue.TotalSeconds));
                        fileLength = new StringBuilder(String.Format("{0:0,0}", PodcasterCommonUtil.GetFileSize(tempsum.FileLengthSumValue)));
                        //Update selected count message on the status bar
                        Podcaster.Plugin.StatusBarMessage = string.Format(Res.MNU_PodcastCont, EpisodeCount.ToString(), channelCount, Playtime.ToString(), fileLength.ToString());
                    }
                    else
                    {
                        EpisodeCount = new StringBuilder((tempsum.EpisodeSumValue < 10) ? tempsum.EpisodeSumValue.ToString() : String.Format("{0:0,0}", tempsum.EpisodeSumValue));
                        Playtime = new StringBuilder(Podcaster.Plugin.PluginHost.MetadataManager.GetPlayLengthString((int)tempsum.PlayTimeSumValue.TotalSeconds));
                        fileLength = new StringBuilder(String.Format("{0:0,0}", PodcasterCommonUtil.GetFileSize(tempsum.FileLengthSumValue)));
                        //Update selected count message on the status bar
                        Podcaster.Plugin.StatusBarMessage = string.Format(Res.MSG_EpisodContentsInfo, EpisodeCount, Playtime, fileLength);
                    }
                }
            }
            else
            {
                UpdateDisplayStatusInfoAllItems(tempsum);
            }
        }

        /// <summary>
        /// Summary for the whole list, used when nothing countable is selected; the passed
        /// DisplayInfo is added to. Every top-level row's episodes are walked, but only Default and
        /// New episodes are counted, while the Length and Duration of the first media row are added
        /// for every episode whatever its status.
        /// </summary>
        private void UpdateDisplayStatusInfoAllItems(DisplayInfo DisplayStatusbar)
        {
            foreach (DataRowView drw in this.ui_tlvMainListView.Items)
            {
                DataRow[] episodeRows = drw.Row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                foreach (DataRow episode in episodeRows)
                {
                    var drwStatus = episode["Status"];
                    if (drwStatus.Equals(PodcastPostItemStatus.Default.ToString()) || drwStatus.Equals(PodcastPostItemStatus.New.ToString()))
                    {
                        DisplayStatusbar.EpisodeSumValue++;
                    }

                    // Same MediaInEpisode lookup by escaped PostGuid as in
                    // UpdateDisplayStatusInfo.
                    foreach (var cr in episode.Table.ChildRelations)
                    {
                        if (cr.ToString().Equals("MediaInEpisode"))
                        {
                            DataRelation dr = cr as DataRelation;
                            var childrenTable = dr.ChildTable;
                            string drwPostGuid = episode["PostGuid"].ToString();
                            DataRow[] mediaRows = childrenTable.Select("PostGuid = '" + drwPostGuid.Replace("'", "''") + "'");
                            if (mediaRows != null && mediaRows.Length > 0)
                            {
                                DataRow extractDataTable = mediaRows[0];
                                for (int cnt = 0; cnt < extractDataTable.Table.Columns.Count; cnt++)
                                {
                                    if (extractDataTable.Table.Columns[cnt].ToString().Equals("Length"))
                                    {
                                        long newSum = Int64.Parse((extractDataTable[cnt].ToString()));
                                        DisplayStatusbar.FileLengthSumValue += newSum;
                                    }

                                    if (extractDataTable.Table.Columns[cnt].ToString().Equals("Duration"))
                                    {
                                        TimeSpan newSum = new TimeSpan(0, 0, 0);
                                        string timeSpanStr = extractDataTable[cnt].ToString();
                                        if (!timeSpanStr.Equals("00:00:00"))
                                        {
                                            // TimeSpan Parse 사용 시 , 00:30:00(30 Mins) 이런 시간 형식만 가져와서 변환됨.
                                            // ref. http://stackoverflow.com/questions/3156876/simple-question-concerning-timespan-struct-c-sharp
                                            double value = 0;
                                            double.TryParse(timeSpanStr, out value);
                                            newSum = TimeSpan.FromSeconds(value);
                                        }
                                        DisplayStatusbar.PlayTimeSumValue += newSum;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Same number rule as in UpdateDisplayStatusInfo: plain digits below 10 and "0,0"
            // grouping from 10 up.
            EpisodeCount =  new StringBuilder((DisplayStatusbar.EpisodeSumValue < 10) ? DisplayStatusbar.EpisodeSumValue.ToString() : String.Format("{0:0,0}", DisplayStatusbar.EpisodeSumValue));
            Playtime = new StringBuilder(Podcaster.Plugin.PluginHost.MetadataManager.GetPlayLengthString((int)DisplayStatusbar.PlayTimeSumValue.TotalSeconds));
            fileLength = new StringBuilder(String.Format("{0:0,0}", PodcasterCommonUtil.GetFileSize(DisplayStatusbar.FileLengthSumValue)));

            //Update selected count message on the status bar
            Podcaster.Plugin.StatusBarMessage = string.Format(Res.MSG_EpisodContentsInfo, EpisodeCount.ToString(), Playtime.ToString(), fileLength.ToString());
        }

        /// <summary>
        /// Classifies the selection into a ContextMenuType value, splitting rows into channels,
        /// which have no parent row, and episodes. One New episode gives
        /// ITEM_EPISODE_SELECT_DEFAULT_NEW; several episodes give ITEM_EPISODE_MELT_DEFAULT_NEW if
        /// any is Default or New and ITEM_EPISODE_MELT_OTHER if none is; several episodes plus a
        /// channel give ITEM_EPISODE_MELT_CHANNEL_MELT; one episode plus channels keeps the
        /// single-episode type; channels alone give ITEM_CHANNEL_SELECT for one and ITEM_CHANNEL
        /// for more; an empty selection gives NONE.
        /// </summary>
        private int GetTypeOfContextMenuType()
        {
            int menuType = 0;
            List<DataRow> episodeList = new List<DataRow>();
            List<DataRow> channelList = new List<DataRow>();

            foreach (DataRow item in SelectedItems)
            {
                bool isChannel = false;
                DataRow channelRow = item.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                if (channelRow == null)
                {
                    isChannel = true;
                }
                else
                {
                    isChannel = false;
                }

                if (isChannel)
                {
                    channelList.Add(item);
                }
                else
                {
                    episodeList.Add(item);
                }
            }

            if (episodeList.Count() > 0)
            {
                menuType = (int)ContextMenuType.ITEM_EPISODE;
                if (episodeList.Count == 1)
                {
                    menuType = (int)ContextMenuType.ITEM_EPISODE_SELECT;

                    var status = episodeList[0]["Status"];
                    if (status.Equals(PodcastPostItemStatus.Default.ToString()) || status.Equals(PodcastPostItemStatus.New.ToString()))
                    {
                        menuType = (int)ContextMenuType.ITEM_EPISODE_SELECT_DEFAULT_NEW;
                    }
                    else
                    {
                        menuType = (int)ContextMenuType.ITEM_EPISODE_SELECT_OTHER;
                    }
                }

                // Among several episodes one Default or New episode is enough: the loop breaks on
                // it, and otherwise it ends on ITEM_EPISODE_MELT_OTHER.
                if (episodeList.Count() > 1)
                {
                    foreach (DataRow item in episodeList)
                    {
                        var itemStatus = item["Status"];
                        if (itemStatus.Equals(PodcastPostItemStatus.Default.ToString()) || itemStatus.Equals(PodcastPostItemStatus.New.ToString()))
                        {
                            menuType = (int)ContextMenuType.ITEM_EPISODE_MELT_DEFAULT_NEW;
                            break;
                        }
                        else
                        {
                            menuType = (int)ContextMenuType.ITEM_EPISODE_MELT_OTHER;
                        }
                    }
                }

                // With channels also selected, a single episode keeps its status-based single
                // type, recomputed by the loop below.
                if (channelList.Count() > 0)
                {
                    if (episodeList.Count() > 1)
                    {
                        menuType = (int)ContextMenuType.ITEM_EPISODE_MELT_CHANNEL_MELT;
                    }
                    else
                    {
                        foreach (DataRow item in episodeList)
                        {
                            var itemStatus = item["Status"];
                            if (itemStatus.Equals(PodcastPostItemStatus.Default.ToString()) || itemStatus.Equals(PodcastPostItemStatus.New.ToString()))
                            {
                                menuType = (int)ContextMenuType.ITEM_EPISODE_SELECT_DEFAULT_NEW;
                                break;
                            }
                            else
                            {
                                menuType = (int)ContextMenuType.ITEM_EPISODE_SELECT_OTHER;
                            }
                        }
                    }
                }
            }
            else if (channelList.Count() > 0)
            {
                menuType = (int)ContextMenuType.ITEM_CHANNEL;
                if (channelList.Count() == 1)
                {
                    menuType = (int)ContextMenuType.ITEM_CHANNEL_SELECT;
                }
            }
            else if (channelList.Count() == 0)
            {
                menuType = (int)ContextMenuType.NONE;
            }

            return menuType;
        }
        #endregion

        /// <summary>
        /// Detaches the CollectionChanged handler attached in the constructor, so ItemCount stops
        /// following the list.
        /// </summary>
        public void Dispose()
        {
            if (this._colView != null)
            {
                this._colView.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ListTypeView_CollectionChanged);
            }
            this._colView = null;
        }

        /// <summary>
        /// Returns to the thumbnail list and hides the search elements.
        /// </summary>
        private void ui_btnTop_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                vm.ListViewTypeChangeCommand.Execute(ListViewKind.Thumbnail);
                vm.SearchElementVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// When an expander becomes enabled while visible, it takes keyboard focus.
        /// </summary>
        private void ui_List_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool && (bool)e.NewValue)
            {
                var tblvItem = sender as TreeListViewExpander;
                if (tblvItem != null && tblvItem.IsVisible && tblvItem.IsEnabled)
                {
                    tblvItem.Focus();
                }
            }
        }

        /// <summary>
        /// Ctrl-click toggling. For a channel at Level 0, the channel row is deselected when it is
        /// expanded with children and selected otherwise, and every child shown under it is then
        /// selected whatever its state. For an episode its IsSelected value decides: selected
        /// becomes deselected and the other way round.
        /// </summary>
        private void ReverseItem(TreeListViewItem item)
        {
            DataRow clickedRow = ((DataRowView)item.DataContext).Row;
            if (clickedRow != null)
            {
                if (item.Level == 0)
                {
                    if (item.Items.Count > 0 && item.IsExpanded)
                    {
                        Deselect(clickedRow);
                    }
                    else
                    {
                        Select(clickedRow);
                    }

                    foreach (var obj in item.Items)
                    {
                        var rowView = obj as DataRowView;
                        if (rowView != null) Select(rowView.Row);
                    }
                }
                else
                {
                    if (clickedRow["IsSelected"].Equals(true))
                    {
                        Deselect(clickedRow);
                    }
                    else
                    {
                        Select(clickedRow);
                    }
                }
            }
        }

        /// <summary>
        /// The one place that marks a row selected: it adds the row to SelectedItems once, then
        /// sets IsSelected. A row already marked returns early, so lastSelectedItem moves only when
        /// a row actually changes to selected; a null row is ignored.
        /// </summary>
        internal void Select(DataRow item)
        {
            if (item == null)
            {
                return;
            }

            if(SelectedItems != null && !SelectedItems.Contains(item))
            {
                SelectedItems.Add(item);
            }

            if (item["IsSelected"].Equals(true))
                return;

            item["IsSelected"] = true;
            lastSelectedItem = item;
        }

        /// <summary>
        /// Takes the row out of SelectedItems and clears IsSelected when it was set.
        /// </summary>
        internal void Deselect(DataRow item)
        {
            if (SelectedItems != null)
            {
                SelectedItems.Remove(item);
            }

            if (item["IsSelected"].Equals(true))
                item["IsSelected"] = false;
        }

        /// <summary>
        /// Selects the whole list: collapsed channels are selected, expanded ones are deselected
        /// because their episodes carry the selection, and every episode of every channel is
        /// selected. An empty IsExpanded value counts as collapsed.
        /// </summary>
        internal void SelectAll()
        {
            foreach (DataRowView drv in ui_tlvMainListView.Items)
            {
                bool isExpanded = false;
                if (!string.IsNullOrEmpty(drv.Row["IsExpanded"].ToString()))
                {
                    isExpanded = (bool)drv.Row["IsExpanded"];
                }

                if (isExpanded.Equals(true))
                {
                    Deselect(drv.Row);
                }
                else
                {
                    Select(drv.Row);
                }
                DataRow[] episodeRows = drv.Row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                foreach (DataRow episode in episodeRows)
                {
                    Select(episode);
                }
            }

            UpdateDisplayStatusInfo();
        }

        /// <summary>
        /// Clears IsSelected on every row in SelectedItems and empties the list, then also clears
        /// IsSelected on every top-level row, which reaches channels marked without being in the
        /// list. It ends with a status refresh.
        /// </summary>
        internal void UnselectAll()
        {
            foreach (DataRow dr in SelectedItems)
            {
                dr["IsSelected"] = false;
            }
            SelectedItems.Clear();
            
            foreach (DataRowView drv in ui_tlvMainListView.Items)
            {
                drv["IsSelected"] = false;
            }
            UpdateDisplayStatusInfo();
        }

        /// <summary>
        /// Recursive depth-first walk for Shift ranges, called for each top-level row and then for
        /// its episodes in displayed date order. found turns on at the first of startItem or
        /// endItem reached and finish at the second; both are passed by ref so the walk carries on
        /// across siblings and channels. Rows in between are selected, channels only while
        /// collapsed, and under Shift each selected row is also recorded in ShiftDragSelectedItems.
        /// Example: channel A expanded with episodes a1 to a3, start a1 and end a3: a1 sets found,
        /// a2 is selected, a3 sets finish, and A itself stays unselected.
        /// </summary>
        private void SelectRange(DataRow parentItem, DataRow startItem, DataRow endItem, ref bool found, ref bool finish)
        {
            if (finish)
            {
                return;
            }

            if (parentItem.Equals(startItem) || parentItem.Equals(endItem))
            {
                if (!found)
                {
                    this.Select(parentItem);
                    if(this.ui_tlvMainListView.IsShiftKeyPressed)
                    {
                        ShiftDragSelectedItems.Add(parentItem);
                    }
                    found = true;
                }
                else
                {
                    this.Select(parentItem);
                    if (this.ui_tlvMainListView.IsShiftKeyPressed)
                    {
                        ShiftDragSelectedItems.Add(parentItem);
                    }
                    finish = true;
                    found = false;
                    return;
                }
            }
            else if (found)
            {
                var parent = parentItem.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                if (parent == null)
                {
                    if (parentItem["IsExpanded"].Equals(false))
                    {
                        this.Select(parentItem);
                        if (this.ui_tlvMainListView.IsShiftKeyPressed)
                        {
                            ShiftDragSelectedItems.Add(parentItem);
                        }
                    }
                }
                else
                {
                    // With start and end the same row, the next episode reached ends the walk
                    // without being selected.
                    if (!startItem.Equals(endItem))
                    {
                        this.Select(parentItem);
                        if (this.ui_tlvMainListView.IsShiftKeyPressed && !ShiftDragSelectedItems.Contains(parentItem))
                        {
                            ShiftDragSelectedItems.Add(parentItem);
                        }
                    }
                    else
                    {
                        finish = true;
                    }
                }
            }

            // Episodes are ordered by their PublishDateFormat text in the view model's sort
            // direction, to follow the order the list shows; the ordering compares text, not date
            // values.
            var childItems = parentItem.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
            DataRow[] sortedChildItems = null;
            var vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                if (vm.CurrentSortingDirection.Equals(ListSortDirection.Ascending))
                {
                    sortedChildItems = childItems.OrderBy(p => p.Field<object>("PublishDateFormat").ToString()).ToArray();
                }
                else
                {
                    sortedChildItems = childItems.OrderByDescending(p => p.Field<object>("PublishDateFormat").ToString()).ToArray();
                }

            }

            // sortedChildItems stays null when DataContext is not the main view model. In that case
            // this foreach throws.
            foreach (DataRow r in sortedChildItems)
            {
                this.SelectRange(r, startItem, endItem, ref found, ref finish);
                if (finish)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Applies a drag range between the pressed row and the row under the pointer. Top-level
        /// rows and each channel's episodes are walked in displayed order; found turns on at
        /// whichever end comes first, and mouseDownedItemIsFirstSelectedItem turns false when the
        /// pointer row comes first, as in an upward drag. finished turns on at the other end and
        /// stops the walk. Rows in the span are selected, except that under Ctrl a row selected
        /// before the drag, listed in CtrlDragSelectedItems, is toggled.
        /// </summary>
        private void SelectRangeByMouse(TreeListViewItem _mouseDownedItem, TreeListViewItem _mouseCurrentPositionItem)
        {
            DataRow downedItem = ((DataRowView)_mouseDownedItem.DataContext).Row;
            DataRow currentItem = ((DataRowView)_mouseCurrentPositionItem.DataContext).Row;
            
            bool found = false;
            bool finished = false;
            bool mouseDownedItemIsFirstSelectedItem = true;

            foreach (DataRowView parentItem in ui_tlvMainListView.Items)
            {
                var childItems = parentItem.Row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                DataRow[] sortedChildItems = null;

                // The children are sorted the same way the list shows them, so the walk meets
                // episodes in on-screen order. Without a view model sortedChildItems stays null, and
                // the loops over it would throw.
                var vm = this.DataContext as PodcasterMainVM;
                if (vm != null)
                {
                    if (vm.CurrentSortingDirection.Equals(ListSortDirection.Ascending))
                    {
                        sortedChildItems = childItems.OrderBy(p => p.Field<object>("PublishDateFormat").ToString()).ToArray();
                    }
                    else
                    {
                        sortedChildItems = childItems.OrderByDescending(p => p.Field<object>("PublishDateFormat").ToString()).ToArray();
                    }

                }
                
                #region Child Content Select
                if (!found)
                {
                    found = downedItem.Equals(parentItem.Row);
                    if (!found)
                    {
                        found = currentItem.Equals(parentItem.Row);
                        if (found)
                        {
                            mouseDownedItemIsFirstSelectedItem = false;
                        }
                    }
                }

                if (found && !finished)
                {
                    if (mouseDownedItemIsFirstSelectedItem)
                    {
                        finished = currentItem.Equals(parentItem.Row);
                    }
                    else
                    {
                        finished = downedItem.Equals(parentItem.Row);
                    }
                }

                // A channel in the span that has episodes, MaintainedPostCount above 0, is
                // selected together with all its episodes only while collapsed; an expanded one is
                // left to the episode walk below. A channel without episodes is selected on its
                // own, and the finished branch does the same before leaving the loop.
                if (found)
                {
                    if(finished)
                    {
                        // MaintainedPostCount is parsed from its text; a count of 0 means there
                        // are no episodes to take along.
                        int maintainedPostCount = int.Parse(parentItem.Row["MaintainedPostCount"].ToString());
                        if (maintainedPostCount > 0)
                        {
                            if (parentItem.Row["IsExpanded"].Equals(false))
                            {
                                if (this.ui_tlvMainListView.IsShiftKeyPressed)
                                {
                                    if (ShiftDragSelectedItems.Contains(parentItem.Row))
                                    {
                                        ShiftDragSelectedItems.Remove(parentItem.Row);
                                    }
                                    Select(parentItem.Row);
                                    foreach (var r in sortedChildItems)
                                    {
                                        Select(r);
                                    }
                                }
                                else if (this.ui_tlvMainListView.IsCtrlKeyPressed)
                                {
                                    // Under Ctrl a collapsed channel that was selected before the
                                    // drag is toggled: if it is still marked, it and its episodes
                                    // are deselected and the episodes join the Ctrl snapshot; if
                                    // not, they are all selected.
                                    if (CtrlDragSelectedItems.Contains(parentItem.Row))
                                    {
                                        if ((bool)parentItem.Row["IsSelected"])
                                        {
                                            Deselect(parentItem.Row);
                                            foreach (var r in sortedChildItems)
                                            {
                                                if (!CtrlDragSelectedItems.Contains(r))
                                                {
                                                    CtrlDragSelectedItems.Add(r);
                                                }
                                                Deselect(r);
                                            }
                                        }
                                        else
                                        {
                                            Select(parentItem.Row);
                                            foreach (var r in sortedChildItems)
                                            {
                                                Select(r);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Select(parentItem.Row);
                                        foreach (var r in sortedChildItems)
                                        {
                                            Select(r);
                                        }
                                    }
                                }
                                else
                                {
                                    Select(parentItem.Row);
                                    foreach (var r in sortedChildItems)
                                    {
                                        Select(r);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Select(parentItem.Row);
                        }
                        break;
                    }
                    else
                    {
                        int maintainedPostCount = int.Parse(parentItem.Row["MaintainedPostCount"].ToString());
                        if (maintainedPostCount > 0)
                        {
                            if (parentItem.Row["IsExpanded"].Equals(false))
                            {
                                if (this.ui_tlvMainListView.IsShiftKeyPressed)
                                {
                                    if (ShiftDragSelectedItems.Contains(parentItem.Row))
                                    {
                                        ShiftDragSelectedItems.Remove(parentItem.Row);
                                    }
                                    Select(parentItem.Row);
                                    foreach (var r in sortedChildItems)
                                    {
                                        Select(r);
                                    }
                                }
                                else if (this.ui_tlvMainListView.IsCtrlKeyPressed)
                                {
                                    if (CtrlDragSelectedItems.Contains(parentItem.Row))
                                    {
                                        if ((bool)parentItem.Row["IsSelected"])
                                        {
                                            Deselect(parentItem.Row);
                                            foreach (var r in sortedChildItems)
                                            {
                                                if (!CtrlDragSelectedItems.Contains(r))
                                                {
                                                    CtrlDragSelectedItems.Add(r);
                                                }
                                                Deselect(r);
                                            }
                                        }
                                        else
                                        {
                                            Select(parentItem.Row);
                                            foreach (var r in sortedChildItems)
                                            {
                                                Select(r);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Select(parentItem.Row);
                                        foreach (var r in sortedChildItems)
                                        {
                                            Select(r);
                                        }
                                    }
                                }
                                else
                                {
                                    Select(parentItem.Row);
                                    foreach (var r in sortedChildItems)
                                    {
                                        Select(r);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Select(parentItem.Row);
                        }
                    }
                }
                #endregion Child Content Select

                // The episode walk runs for expanded channels, and for collapsed ones too unless
                // Ctrl is held, where the channel step above has already decided for their
                // episodes.
                if (!parentItem.Row["IsExpanded"].Equals(false) || !this.ui_tlvMainListView.IsCtrlKeyPressed)
                {
                    #region Episode Select
                    foreach (var r in sortedChildItems)
                    {
                        if (!found)
                        {
                            found = downedItem.Equals(r);
                            if (!found)
                            {
                                found = currentItem.Equals(r);
                                if (found)
                                {
                                    mouseDownedItemIsFirstSelectedItem = false;
                                }
                            }
                        }

                        // Without Shift, whichever end came first becomes the list's
                        // BeforeSelectedItem, the anchor for a later Shift range.
                        if (!this.ui_tlvMainListView.IsShiftKeyPressed)
                        {
                            if (mouseDownedItemIsFirstSelectedItem)
                            {
                                this.ui_tlvMainListView.BeforeSelectedItem = _mouseDownedItem;
                            }
                            else
                            {
                                this.ui_tlvMainListView.BeforeSelectedItem = _mouseCurrentPositionItem;
                            }
                        }

                        if (found && !finished)
                        {
                            if (mouseDownedItemIsFirstSelectedItem)
                            {
                                finished = currentItem.Equals(r);
                            }
                            else
                            {
                                finished = downedItem.Equals(r);
                            }
                        }

                        if (found)
                        {
                            if(finished)
                            {
                                // At the closing episode Ctrl toggles it if it was selected before
                                // the drag, Shift drops it from the snapshot and selects it, and a
                                // plain drag selects it; the episode loop then stops.
                                if (this.ui_tlvMainListView.IsCtrlKeyPressed)
                                {
                                    if (CtrlDragSelectedItems.Contains(r))
                                    {
                                        if ((bool)r["IsSelected"])
                                        {
                                            Deselect(r);
                                        }
                                        else
                                        {
                                            Select(r);
                                        }
                                    }
                                    else
                                    {
                                        Select(r);
                                    }
                                }
                                else if (this.ui_tlvMainListView.IsShiftKeyPressed)
                                {
                                    if (ShiftDragSelectedItems.Contains(r))
                                    {
                                        ShiftDragSelectedItems.Remove(r);
                                    }
                                    Select(r);
                                }
                                else
                                {
                                    Select(r);
                                }
                                break;
                            }
                            else
                            {
                                if (this.ui_tlvMainListView.IsCtrlKeyPressed)
                                {
                                    if (CtrlDragSelectedItems.Contains(r))
                                    {
                                        if ((bool)r["IsSelected"])
                                        {
                                            Deselect(r);
                                        }
                                        else
                                        {
                                            Select(r);
                                        }
                                    }
                                    else
                                    {
                                        Select(r);
                                    }
                                }
                                else if (this.ui_tlvMainListView.IsShiftKeyPressed)
                                {
                                    if (ShiftDragSelectedItems.Contains(r))
                                    {
                                        ShiftDragSelectedItems.Remove(r);
                                    }
                                    Select(r);
                                }
                                else
                                {
                                    Select(r);
                                }
                            }
                        }
                    }
                    #endregion Episode Select

                    // Leaves the channel loop once the closing episode has been handled.
                    if (found && finished)
                    {
                        break;
                    }
                }
            }

            this.UpdateDisplayStatusInfo();
        }

        /// <summary>
        /// Handles the list's range-by-mouse notification. A null pressedItem and currentItem with a stored pressed item
        /// means a single click with no drag. A null currentItem with a pressed item means a reverse Shift
        /// drag. A null pressed item with a non-null currentItem means the drag scrolled to the bottom.
        /// Every other case goes to the final branch.
        /// </summary>
        private void ui_tlvMainListView_ChangedSelectedItemRangeByMouse(object pressedItem, object currentItem)
        {
            // Each notification rebuilds the selection: without modifiers everything is cleared
            // first, and with Shift or Ctrl the snapshot is reselected below, so shrinking the
            // drag also shrinks the selection. isUseCheckBoxEvent stays off until mouse up so the
            // checkbox events this raises do not edit the selection.
            TreeListViewItem downedItem = null;
            TreeListViewItem currentPositionItem = null;
            this.IsDraging = false;
            this.ui_tlvMainListView.Focus();
            this.isUseCheckBoxEvent = false;
            if (!this.ui_tlvMainListView.IsCtrlKeyPressed && !this.ui_tlvMainListView.IsShiftKeyPressed)
            {
                UnselectAll();
                ShiftDragSelectedItems.Clear();
                CtrlDragSelectedItems.Clear();
            }

            if (pressedItem == null && currentItem == null && this._DownedItem != null)//한번만 선택됐을경우
            {
                // A click without a drag disables the delete button and, under Ctrl or Shift,
                // restores only the selection held before the drag.
                this.mainView.ui_btnDelChannel.IsEnabled = false;
                if (this.ui_tlvMainListView.IsCtrlKeyPressed)
                {
                    this.CtrlDragSelect();
                }
                else if (this.ui_tlvMainListView.IsShiftKeyPressed)
                {
                    this.ShiftDragSelect();
                }
                return;
            }

            if (this._DownedItem != null && currentItem == null)//거꾸로 Shift 드래그 되는 경우
            {
                // The range runs from the pressed row to the list's last item when a row was first
                // pressed; otherwise it has no end and the method returns inside the lock.
                downedItem = this._DownedItem;
                if (this._FirstDownedItem != null)
                {
                    currentPositionItem = this.ui_tlvMainListView.GetLastItem();
                }
                else
                {
                    currentPositionItem = null;
                }
            }
            else if (this._DownedItem == null && currentItem != null)//Drag 하는 도중에 스크롤이 최하단으로 이동하는 경우
            {
                // If the list has a last item and the reported row is hidden, nothing happens.
                // Otherwise the reported row becomes both ends and the new _DownedItem, so later
                // notifications that carry a row take the final branch.
                TreeListViewItem lastItem = this.ui_tlvMainListView.GetLastItem();
                if (lastItem != null)
                {
                    FrameworkElement lastItemFrame = currentItem as FrameworkElement;
                    if (lastItemFrame != null && !lastItemFrame.IsVisible)
                    {
                        return;
                    }
                }
                currentPositionItem = currentItem as TreeListViewItem;
                downedItem = currentItem as TreeListViewItem;
                this._DownedItem = downedItem = currentPositionItem;
            }
            else
            {
                // A hidden reported row with no first pressed row only restores the snapshot.
                // Otherwise the range starts at the pressed row, or at the list's last item when
                // the press was outside any row, and ends at the reported row, or at the last item
                // when that row is hidden.
                FrameworkElement impossibleItemFrame = currentItem as FrameworkElement;
                if (impossibleItemFrame != null && (!impossibleItemFrame.IsVisible && this._FirstDownedItem == null))
                {
                    if (this.ui_tlvMainListView.IsCtrlKeyPressed)
                    {
                        this.CtrlDragSelect();
                    }
                    else if (this.ui_tlvMainListView.IsShiftKeyPressed)
                    {
                        this.ShiftDragSelect();
                    }
                    return;
                }

                if (this._FirstDownedItem == null)
                {
                    downedItem = this.ui_tlvMainListView.GetLastItem();
                }
                else
                {
                    downedItem = this._DownedItem;
                }
                
                if (impossibleItemFrame != null && !impossibleItemFrame.IsVisible)
                {
                    currentPositionItem = this.ui_tlvMainListView.GetLastItem();
                }
                else
                {
                    currentPositionItem = currentItem as TreeListViewItem;
                }
            }

            // The lock on this instance keeps this update from overlapping itself; without both
            // ends there is nothing to apply.
            lock (this)
            {
                if (downedItem == null || currentPositionItem == null)
                {
                    return;
                }

                // Shift: a drag that started outside any row snapshots the current selection once
                // per drag; one that started on a row sets the list's AfterSelectedItem to the
                // pressed row, with the Before anchor falling back to lastSelectedItem or the
                // first item. The snapshot is then reselected before the mouse range is applied.
                if (this.ui_tlvMainListView.IsShiftKeyPressed)
                {
                    if (_FirstDownedItem == null)
                    {
                        if (IsFirstCtrlDragSelect)
                        {
                            foreach (DataRow selecteditem in SelectedItems)
                            {
                                ShiftDragSelectedItems.Add(selecteditem);
                            }
                            IsFirstCtrlDragSelect = false;
                        }
                    }
                    else
                    {
                        if (this.ui_tlvMainListView.BeforeSelectedItem == null)
                        {
                            // lastSelectedItem is a DataRow, which is why
                            // ui_tlvMainListView_SelectedItemRangeChanged accepts a DataRow end as
                            // well as an item.
                            if (lastSelectedItem == null)
                            {
                                this.ui_tlvMainListView.BeforeSelectedItem = this.ui_tlvMainListView.GetFirstItem();
                            }
                            else
                            {
                                this.ui_tlvMainListView.BeforeSelectedItem = lastSelectedItem;
                            }
                        }
                        this.ui_tlvMainListView.AfterSelectedItem = downedItem;
                    }
                    ShiftDragSelect();
                }

                // Ctrl: the first notification of the drag copies the current selection into the
                // Ctrl snapshot without duplicates; each notification then reselects that snapshot
                // before the range is applied, which lets the range toggle rows inside it.
                if (this.ui_tlvMainListView.IsCtrlKeyPressed)
                {
                    if (IsFirstCtrlDragSelect)
                    {
                        foreach (DataRow selecteditem in SelectedItems)
                        {
                            if (!CtrlDragSelectedItems.Contains(selecteditem))
                            {
                                CtrlDragSelectedItems.Add(selecteditem);
                            }
                        }
                        IsFirstCtrlDragSelect = false;
                    }
                    CtrlDragSelect();
                }
                SelectRangeByMouse(downedItem, currentPositionItem);
            }

            CheckIsAllSelected();
        }

        /// <summary>
        /// Resets the selection to exactly the Ctrl snapshot; with an empty snapshot the selection
        /// ends up empty, and UnselectAll refreshes the status bar.
        /// </summary>
        private void CtrlDragSelect()
        {
            UnselectAll();
            if (CtrlDragSelectedItems.Count > 0)
            {
                foreach (DataRow crow in CtrlDragSelectedItems)
                {
                    Select(crow);
                }
            }
        }

        /// <summary>
        /// Resets the selection to exactly the Shift snapshot, the same way as CtrlDragSelect.
        /// </summary>
        private void ShiftDragSelect()
        {
            UnselectAll();
            if (ShiftDragSelectedItems.Count > 0)
            {
                foreach (DataRow drow in ShiftDragSelectedItems)
                {
                    Select(drow);
                }
            }
        }

        /// <summary>
        /// Applies a range between the list's BeforeSelectedItem and AfterSelectedItem. Either end
        /// may be a TreeListViewItem, whose row is taken from its DataContext, or a DataRow such as
        /// lastSelectedItem. Top-level rows are fed to SelectRange until it reports the second end
        /// reached.
        /// </summary>
        private void ui_tlvMainListView_SelectedItemRangeChanged(object sender, RoutedEventArgs e)
        {
            bool found = false;
            bool finished = false;
            DataRow start = null;
            TreeListViewItem tempBefore = this.ui_tlvMainListView.BeforeSelectedItem as TreeListViewItem;
            if (tempBefore != null)
            {
                start = ((DataRowView)tempBefore.DataContext).Row;
            }
            else if (this.ui_tlvMainListView.BeforeSelectedItem is DataRow)
            {
                start = this.ui_tlvMainListView.BeforeSelectedItem as DataRow;
            }

            DataRow end = null;
            TreeListViewItem tempAfter = this.ui_tlvMainListView.AfterSelectedItem as TreeListViewItem;
            if (tempAfter != null)
            {
                end = ((DataRowView)tempAfter.DataContext).Row;
            }
            else if (this.ui_tlvMainListView.AfterSelectedItem is DataRow)
            {
                end = this.ui_tlvMainListView.AfterSelectedItem as DataRow;
            }

            foreach (DataRowView item in ui_tlvMainListView.Items)
            {
                this.SelectRange(item.Row, start, end, ref found, ref finished);
                if (finished)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Click on an episode row. The view model gets the clicked item, and without Ctrl every
        /// other selected row is deselected first. Then Shift sets the range ends, taking the
        /// anchor from lastSelectedItem or the first item when none is set, Ctrl toggles the row
        /// through ReverseItem, and a plain click makes the row the anchor and selects it.
        /// </summary>
        private void EpisodeItem_Click(object sender, RoutedEventArgs e)
        {
            this.isUseCheckBoxEvent = false;
            TreeListViewItem item = sender as TreeListViewItem;
            if (item == null)
            {
                return;
            }

            var vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                vm.SelectedItem = item;
            }
            
            if (!this.ui_tlvMainListView.IsCtrlKeyPressed)
            {
                // Copied first because Deselect removes rows from SelectedItems during the loop;
                // detached rows and the clicked row are kept.
                IList<object> selectedList = new List<object>();
                foreach(DataRow selecteditem in SelectedItems)
                {
                    selectedList.Add(selecteditem);
                }
                foreach (DataRow d in selectedList)
                {
                    if (!d.RowState.Equals(DataRowState.Detached) && !d.Equals(((DataRowView)item.DataContext).Row))
                    {
                        Deselect(d);
                    }
                }
                selectedList.Clear();
                selectedList = null;
            }

            if (this.ui_tlvMainListView.IsShiftKeyPressed)
            {
                if (this.ui_tlvMainListView.BeforeSelectedItem == null)
                {
                    if (this.lastSelectedItem == null)
                    {
                        this.lastSelectedItem = this.ui_tlvMainListView.GetFirstItem();
                    }
                    this.ui_tlvMainListView.BeforeSelectedItem = this.lastSelectedItem;
                    this.ui_tlvMainListView.AfterSelectedItem = item;
                }
                else
                {
                    this.ui_tlvMainListView.AfterSelectedItem = item;
                }
            }
            else if (this.ui_tlvMainListView.IsCtrlKeyPressed)
            {
                ReverseItem(item);
            }
            else
            {
                this.ui_tlvMainListView.BeforeSelectedItem = item;
                Select(((DataRowView)item.DataContext).Row);
            }

            if (this.mainView != null)
            {
                // The delete button is enabled only when the list has rows and something is
                // selected.
                this.mainView.ui_btnDelChannel.IsEnabled = ui_tlvMainListView.HasItems && SelectedItems.Count > 0;
            }

            UpdateDisplayStatusInfo();
        }

        /// <summary>
        /// Click on a channel row; IsClickedByUser marks it as a user click before SelectChannel
        /// applies the selection.
        /// </summary>
        private void ChannelItem_Click(object sender, RoutedEventArgs e)
        {
            this.isUseCheckBoxEvent = false;
            TreeListViewItem item = sender as TreeListViewItem;
            if (item == null)
                return;

            var vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                vm.SelectedItem = item;
            }

            item.IsClickedByUser = true;
            this.SelectChannel(item);
            this.CheckIsAllSelected();
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                var stat = this.ui_tlvMainListView.ItemContainerGenerator.Status;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Waits until the first channel's own child containers exist, then detaches itself and
        /// selects the row of the first item under that channel.
        /// </summary>
        private void FirstChannelItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            TreeListViewItem firstChannel = this.ui_tlvMainListView.ItemContainerGenerator.ContainerFromIndex(0) as TreeListViewItem;
            if (firstChannel.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                firstChannel.ItemContainerGenerator.StatusChanged -= new EventHandler(FirstChannelItemContainerGenerator_StatusChanged);
                TreeListViewItem firstChannelItem = firstChannel.ItemContainerGenerator.ContainerFromIndex(0) as TreeListViewItem;
                Select(((DataRowView)firstChannelItem.DataContext).Row);
            }
        }

        /// <summary>
        /// End of any press: row checkbox handling is back on, and the drag snapshots and the
        /// first-drag flag are reset for the next drag.
        /// </summary>
        private void ui_tlvMainListView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.isUseCheckBoxEvent = true;
            ShiftDragSelectedItems.Clear();
            CtrlDragSelectedItems.Clear();
            IsFirstCtrlDragSelect = true;
        }

        /// <summary>
        /// A plain left press clears the current selection, while Shift or Ctrl keeps it for the
        /// range or toggle to build on. _DownedItem is cleared here while _FirstDownedItem keeps
        /// the press recorded by PreviewMouseDown.
        /// </summary>
        private void ui_tlvMainListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.isUseCheckBoxEvent = false;
            this._DownedItem = null;
            if (e.ChangedButton == MouseButton.Left)
            {
                if (SelectedItems.Count > 0 && !this.ui_tlvMainListView.IsShiftKeyPressed && !this.ui_tlvMainListView.IsCtrlKeyPressed)
                {
                    UnselectAll();
                }
                CheckIsAllSelected();
            }
        }

        /// <summary>
        /// Right-clicking a row that is not selected clicks it, so the context menu acts on that
        /// row; right-clicking a selected row keeps a multi-row selection intact.
        /// </summary>
        private void ui_tlvMainListView_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = e.OriginalSource.FindParentControlOfType(typeof(TreeListViewItem)) as TreeListViewItem;
            if (item == null)
            {
                return;
            }

            if (SelectedItems.Contains(((DataRowView)item.DataContext).Row))
            {
            }
            else
            {
                this.ui_tlvMainListView.ClickItem(item);
            }
        }

        /// <summary>
        /// The list counts as all selected when every collapsed channel is selected and, for each
        /// expanded channel, every episode is selected, or the channel itself when it has none. An
        /// empty IsSelected value, such as DBNull, counts as not selected, and the loop stops at
        /// the first miss. The delete button then follows whether SelectedItems holds anything.
        /// </summary>
        public void CheckIsAllSelected()
        {
            bool selectedall = true;   // 기본값을 true로, foreach 반복문 진행하면서 선택 안된것이 있으면 selectedall 값 false로 처리됨.

            foreach (DataRowView drv in ui_tlvMainListView.Items)
            {
                DataRow drw = drv.Row;
                if (drw["IsExpanded"].Equals(true))
                {
                    if (selectedall != false)
                    {
                        DataRow[] childrenDrowList = drw.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                        if (childrenDrowList.Count() > 0)
                        {
                            foreach (DataRow forChildDrw in childrenDrowList)
                            {
                                if (forChildDrw["IsSelected"].Equals(false) || forChildDrw["IsSelected"].ToString().Equals(""))
                                {
                                    selectedall = false;
                                }
                            }
                        }
                        else if ((drv.Row["IsSelected"].Equals(false) || drv["IsSelected"].ToString().Equals("")))
                        {
                            selectedall = false;
                        }
                    }
                }
                else if (drv.Row["IsSelected"].Equals(false) || drv["IsSelected"].ToString().Equals(""))
                {
                    selectedall = false;
                }

                if (!selectedall)
                {
                    break;
                }
            }
            IsAllSelected = selectedall;

            
            if (this.SelectedItems != null && this.SelectedItems.Count > 0)
            {
                if (this.mainView != null)
                    this.mainView.ui_btnDelChannel.IsEnabled = true;
            }
            else
            {
                if (this.mainView != null)
                    this.mainView.ui_btnDelChannel.IsEnabled = false;
            }
            
        }

        /// <summary>
        /// Channel click: without Ctrl every selected row except detached ones is deselected. Shift
        /// only records the range ends; otherwise the channel becomes the anchor and ReverseItem
        /// selects it and its shown children.
        /// </summary>
        public void SelectChannel(TreeListViewItem clickedUIItem)
        {
            if (!this.ui_tlvMainListView.IsCtrlKeyPressed)
            {
                List<DataRow> selectedList = new List<DataRow>();
                foreach (DataRow selecteditem in SelectedItems)
                {
                    selectedList.Add(selecteditem);
                }
                
                foreach (DataRow d in selectedList)
                {
                    if (!d.RowState.Equals(DataRowState.Detached))
                    {
                        Deselect(d);
                    }
                }

                selectedList.Clear();
                selectedList = null;
            }

            if (this.ui_tlvMainListView.IsShiftKeyPressed)
            {
                if (this.ui_tlvMainListView.BeforeSelectedItem == null)
                {
                    this.ui_tlvMainListView.BeforeSelectedItem = clickedUIItem;    // Impossible Case
                }
                else
                {
                    this.ui_tlvMainListView.AfterSelectedItem = clickedUIItem;
                }
            }
            else
            {
                this.ui_tlvMainListView.BeforeSelectedItem = clickedUIItem;
                ReverseItem(clickedUIItem);
            }

            DataRow selectRow = ((DataRowView)clickedUIItem.DataContext).Row;
            var childRows = selectRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

            // With more than one episode all of them are selected and an expanded channel is
            // unmarked, as elsewhere; with one episode or none, an expanded channel is collapsed
            // instead.
            if (childRows.Count() > 1)
            {
                foreach (DataRow childRow in childRows)
                {
                    Select(childRow);
                }

                if (selectRow["IsExpanded"].Equals(true))
                {
                    selectRow["IsSelected"] = false;
                }
            }
            else
            {
                if (selectRow["IsExpanded"].Equals(true))
                {
                    selectRow["IsExpanded"] = false;
                }
            }

            if (this.mainView != null)
            {
                this.mainView.ui_btnDelChannel.IsEnabled = ui_tlvMainListView.HasItems && SelectedItems.Count > 0;
            }

            this.UpdateDisplayStatusInfo();

        }
    }
}
