// Stands in for the host program: the controls of Evvinor.UI that the plug-in's views use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Evvinor.UI.Controls
{
    using Evvinor.UI.Util;

    public class LenTextBox : TextBox
    {
    }

    public class NumericTextBox : TextBox
    {
    }

    public class SearchTextBox : TextBox
    {
    }

    public class ImageButton : Button
    {
    }

    public class ImageToggleButton : ToggleButton
    {
    }

    public enum SortedType
    {
        NONE,
        UP,
        DOWN
    }

    public class SortableGridViewColumn : GridViewColumn
    {
        public string HeaderInfo { get; set; }

        public SortedType MySortedType { get; set; }
    }

    public class MultiDragListView : ListView
    {
        /// <summary>
        /// Selects exactly the given items, whatever the selection mode.
        /// </summary>
        public void SetSelectedItemsByForce(IList selectedItem)
        {
            SetSelectedItems(selectedItem);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MultiDragListViewItem();
        }

        /// <summary>
        /// The selected item pressed last; it is selected alone when the button is released
        /// over it without a drag, before the list's own mouse-up handlers run.
        /// </summary>
        internal MultiDragListViewItem PressedSelectedItem { get; set; }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (PressedSelectedItem != null && PressedSelectedItem.IsMouseOver)
            {
                SelectedItem = ItemContainerGenerator.ItemFromContainer(PressedSelectedItem);
            }

            PressedSelectedItem = null;
            base.OnPreviewMouseLeftButtonUp(e);
        }
    }

    public class MultiDragListViewItem : ListViewItem
    {
        /// <summary>
        /// A press on a selected item keeps the selection, so that all of it can be dragged.
        /// Any press that a control in the item did not take goes on to the item's own handlers.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            bool keepSelection = IsSelected && Keyboard.Modifiers == ModifierKeys.None;
            MultiDragListView list = ItemsControl.ItemsControlFromItemContainer(this) as MultiDragListView;
            if (list != null)
            {
                list.PressedSelectedItem = keepSelection ? this : null;
            }

            if (!keepSelection)
            {
                base.OnMouseLeftButtonDown(e);
                e.Handled = false;
            }
        }
    }

    /// <summary>
    /// Opens and closes its row: checked while the row is expanded, hidden for a row without
    /// children.
    /// </summary>
    public class TreeListViewExpander : ToggleButton
    {
        static TreeListViewExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewExpander), new FrameworkPropertyMetadata(typeof(TreeListViewExpander)));
        }

        public TreeListViewExpander()
        {
            System.Windows.Data.RelativeSource row = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(TreeListViewItem), 1);
            SetBinding(IsCheckedProperty, new System.Windows.Data.Binding("IsExpanded") { RelativeSource = row, Mode = System.Windows.Data.BindingMode.TwoWay });
            SetBinding(VisibilityProperty, new System.Windows.Data.Binding("HasItems") { RelativeSource = row, Converter = new VisibleWhenTrue() });
        }

        private class VisibleWhenTrue : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return true.Equals(value) ? Visibility.Visible : Visibility.Hidden;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// A tree whose rows are laid out in grid columns. It keeps the range of a Shift selection
    /// (BeforeSelectedItem to AfterSelectedItem) and reports it, and reports a range dragged with
    /// the mouse.
    /// </summary>
    public class TreeListView : TreeView
    {
        public static readonly RoutedEvent SelectedItemRangeChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedItemRangeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeListView));

        private object _afterSelectedItem;
        private TreeListViewItem _mouseDownItem;

        static TreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        public event RoutedEventHandler SelectedItemRangeChanged
        {
            add { AddHandler(SelectedItemRangeChangedEvent, value); }
            remove { RemoveHandler(SelectedItemRangeChangedEvent, value); }
        }

        /// <summary>
        /// Raised while the mouse drags over rows: the row pressed and the row under the mouse.
        /// </summary>
        public event Action<object, object> ChangedSelectedItemRangeByMouse;

        public bool IsMouseSelectDragStop { get; set; }

        public bool IsShiftKeyPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift; }
        }

        public bool IsCtrlKeyPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; }
        }

        public object BeforeSelectedItem { get; set; }

        public object AfterSelectedItem
        {
            get { return _afterSelectedItem; }
            set
            {
                _afterSelectedItem = value;
                RaiseEvent(new RoutedEventArgs(SelectedItemRangeChangedEvent, this));
            }
        }

        public TreeListViewItem GetFirstItem()
        {
            List<TreeListViewItem> rows = VisibleItems();
            return rows.Count > 0 ? rows[0] : null;
        }

        public TreeListViewItem GetLastItem()
        {
            List<TreeListViewItem> rows = VisibleItems();
            return rows.Count > 0 ? rows[rows.Count - 1] : null;
        }

        public void SelectUpLine()
        {
            MoveLine(-1);
        }

        public void SelectDownLine()
        {
            MoveLine(1);
        }

        public void ClickItem(TreeListViewItem item)
        {
            if (item != null)
            {
                item.RaiseEvent(new RoutedEventArgs(TreeListViewItem.ClickEvent, item));
            }
        }

        /// <summary>
        /// The rows as shown, top to bottom: every item whose parents are expanded.
        /// </summary>
        private List<TreeListViewItem> VisibleItems()
        {
            List<TreeListViewItem> rows = new List<TreeListViewItem>();
            AddVisible(this, rows);
            return rows;
        }

        private static void AddVisible(ItemsControl parent, List<TreeListViewItem> rows)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                TreeListViewItem item = parent.ItemContainerGenerator.ContainerFromIndex(i) as TreeListViewItem;
                if (item == null)
                {
                    continue;
                }

                rows.Add(item);
                if (item.IsExpanded)
                {
                    AddVisible(item, rows);
                }
            }
        }

        private void MoveLine(int step)
        {
            List<TreeListViewItem> rows = VisibleItems();
            if (rows.Count == 0)
            {
                return;
            }

            TreeListViewItem current = (AfterSelectedItem ?? BeforeSelectedItem) as TreeListViewItem;
            int index = current == null ? (step > 0 ? -1 : rows.Count) : rows.IndexOf(current);
            int next = Math.Max(0, Math.Min(rows.Count - 1, index + step));
            rows[next].BringIntoView();
            ClickItem(rows[next]);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _mouseDownItem = ((DependencyObject)e.OriginalSource).FindParentControlOfType(typeof(TreeListViewItem)) as TreeListViewItem;
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (e.LeftButton != MouseButtonState.Pressed || _mouseDownItem == null || IsMouseSelectDragStop)
            {
                return;
            }

            TreeListViewItem current = ((DependencyObject)e.OriginalSource).FindParentControlOfType(typeof(TreeListViewItem)) as TreeListViewItem;
            if (current != null && current != _mouseDownItem && ChangedSelectedItemRangeByMouse != null)
            {
                ChangedSelectedItemRangeByMouse(_mouseDownItem, current);
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _mouseDownItem = null;
            base.OnPreviewMouseLeftButtonUp(e);
        }

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            "Columns", typeof(GridViewColumnCollection), typeof(TreeListView), new PropertyMetadata(new GridViewColumnCollection()));

        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }
    }

    public class TreeListViewItem : TreeViewItem
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TreeListViewItem));

        static TreeListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
        }

        private bool _clickOnRelease;

        /// <summary>
        /// Set by the view when the user, not code, clicked the row.
        /// </summary>
        public bool IsClickedByUser { get; set; }

        /// <summary>
        /// Depth in the tree: 0 for a top-level row.
        /// </summary>
        public int Level
        {
            get
            {
                int level = 0;
                for (ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(this); parent is TreeListViewItem; parent = ItemsControl.ItemsControlFromItemContainer(parent))
                {
                    level++;
                }

                return level;
            }
        }

        /// <summary>
        /// Clicked when pressed; a press on a row of the selection, for which the view stops the
        /// mouse's range selection, keeps the selection so that all of it can be dragged, and
        /// clicks the row when the button is released without a drag.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _clickOnRelease = false;
            if (!e.Handled)
            {
                ItemsControl list = ItemsControl.ItemsControlFromItemContainer(this);
                while (list is TreeListViewItem)
                {
                    list = ItemsControl.ItemsControlFromItemContainer(list);
                }

                _clickOnRelease = list is TreeListView && ((TreeListView)list).IsMouseSelectDragStop;
                if (!_clickOnRelease)
                {
                    RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                }

                e.Handled = true;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_clickOnRelease && !e.Handled)
            {
                _clickOnRelease = false;
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                e.Handled = true;
            }

            base.OnMouseLeftButtonUp(e);
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }
    }
}

namespace Evvinor.UI.Util
{
    using System.Windows;
    public static class VisualTreeSearch
    {
        /// <summary>
        /// The element itself or the nearest ancestor in the visual tree of the given type; null
        /// when there is none.
        /// </summary>
        public static object FindParentControlOfType(this object element, System.Type type)
        {
            DependencyObject current = element as DependencyObject;
            while (current != null)
            {
                if (type.IsInstanceOfType(current))
                {
                    return current;
                }

                current = current is System.Windows.Media.Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? System.Windows.Media.VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// The first element below this one in the visual tree with the given name.
        /// </summary>
        public static object GetDescendantByName(this FrameworkElement element, string name)
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                FrameworkElement child = System.Windows.Media.VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child == null)
                {
                    continue;
                }

                if (child.Name == name)
                {
                    return child;
                }

                object found = GetDescendantByName(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}

namespace Evvinor.UI.Common
{
    /// <summary>
    /// Which list context menu a selection calls for.
    /// </summary>
    public enum ContextMenuType
    {
        NONE,
        ITEM_CHANNEL,
        ITEM_CHANNEL_SELECT,
        ITEM_EPISODE,
        ITEM_EPISODE_SELECT,
        ITEM_EPISODE_SELECT_DEFAULT_NEW,
        ITEM_EPISODE_SELECT_OTHER,
        ITEM_EPISODE_MELT_DEFAULT_NEW,
        ITEM_EPISODE_MELT_OTHER,
        ITEM_EPISODE_MELT_CHANNEL_MELT
    }
}
