// Stands in for GongSolutions.Wpf.DragDrop, which no package registry here serves: a small
// working replacement with only what the plug-in uses. A view names its drag source and drop
// target through the attached properties below; the handlers default to the element's DataContext.
using System.Windows;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }

    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);

        void Drop(DropInfo dropInfo);
    }

    /// <summary>
    /// What a drag source fills in: the data to drag and the effects it allows.
    /// </summary>
    public class DragInfo
    {
        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// The data over a drop target; IsDragging tells the drag phase from the drop itself.
    /// </summary>
    public class DropInfo
    {
        public DropInfo(object data, bool isDragging)
        {
            Data = data;
            IsDragging = isDragging;
        }

        public object Data { get; private set; }

        public DragDropEffects Effects { get; set; }

        public bool IsDragging { get; set; }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static readonly DependencyProperty StartPointProperty = DependencyProperty.RegisterAttached(
            "StartPoint", typeof(Point?), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static IDragSource GetDragHandler(UIElement target) { return (IDragSource)target.GetValue(DragHandlerProperty); }
        public static void SetDragHandler(UIElement target, IDragSource value) { target.SetValue(DragHandlerProperty, value); }
        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnMouseDown;
                element.PreviewMouseMove += OnMouseMove;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= OnDragOver;
            element.PreviewDrop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += OnDragOver;
                element.PreviewDrop += OnDrop;
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = (UIElement)sender;
            element.SetValue(StartPointProperty, e.GetPosition(element));
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            UIElement element = (UIElement)sender;
            Point? start = (Point?)element.GetValue(StartPointProperty);
            if (start == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector moved = e.GetPosition(element) - start.Value;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            element.SetValue(StartPointProperty, null);
            IDragSource handler = GetDragHandler(element) ?? DataContextOf(element) as IDragSource;
            if (handler == null)
            {
                return;
            }

            DragInfo dragInfo = new DragInfo();
            handler.StartDrag(dragInfo);
            if (dragInfo.Data != null && dragInfo.Effects != DragDropEffects.None)
            {
                System.Windows.DragDrop.DoDragDrop(element, dragInfo.Data, dragInfo.Effects);
            }
        }

        private static IDropTarget DropHandlerOf(object sender)
        {
            UIElement element = (UIElement)sender;
            return GetDropHandler(element) ?? DataContextOf(element) as IDropTarget;
        }

        private static object DataContextOf(UIElement element)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            return frameworkElement == null ? null : frameworkElement.DataContext;
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            IDropTarget handler = DropHandlerOf(sender);
            if (handler == null)
            {
                return;
            }

            DropInfo dropInfo = new DropInfo(e.Data, true);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            IDropTarget handler = DropHandlerOf(sender);
            if (handler == null)
            {
                return;
            }

            DropInfo dropInfo = new DropInfo(e.Data, false);
            handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }
}
