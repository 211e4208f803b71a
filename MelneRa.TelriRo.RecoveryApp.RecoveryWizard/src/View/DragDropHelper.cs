using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Attached properties that drag an item of one element onto another with the mouse. The drag
    /// source takes the mouse capture once the mouse has moved the system drag distance with the
    /// left button down; its DragDropAdorner follows the mouse on the DragDropControl canvas. A
    /// release over an element marked IsDropTarget raises ItemDropped with the dragged item, that
    /// element and the release's mouse event. A release anywhere else drops nothing.
    /// </summary>
    public static class DragDropHelper
    {
        public static event EventHandler<DragDropEventArgs> ItemDropped;

        private static UIElement _dragSource;
        private static object _dragContent;
        private static Point _startPoint;
        private static bool _isDragging;
        private static Panel _dragDropControl;
        private static DragDropAdornerBase _adorner;
        private static UIElement _dropTarget;

        #region Attached properties

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDropHelper),
            new PropertyMetadata(false, IsDragSourceChanged));

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDropHelper),
            new PropertyMetadata(false));

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        /// <summary>
        /// The canvas the adorner is drawn on. Inherited, so it can be set once on a panel that
        /// holds both the drag source and the canvas.
        /// </summary>
        public static readonly DependencyProperty DragDropControlProperty =
            DependencyProperty.RegisterAttached("DragDropControl", typeof(Panel), typeof(DragDropHelper),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static Panel GetDragDropControl(DependencyObject target)
        {
            return (Panel)target.GetValue(DragDropControlProperty);
        }

        public static void SetDragDropControl(DependencyObject target, Panel value)
        {
            target.SetValue(DragDropControlProperty, value);
        }

        public static readonly DependencyProperty DragDropAdornerProperty =
            DependencyProperty.RegisterAttached("DragDropAdorner", typeof(DragDropAdornerBase), typeof(DragDropHelper),
            new PropertyMetadata(null));

        public static DragDropAdornerBase GetDragDropAdorner(UIElement target)
        {
            return (DragDropAdornerBase)target.GetValue(DragDropAdornerProperty);
        }

        public static void SetDragDropAdorner(UIElement target, DragDropAdornerBase value)
        {
            target.SetValue(DragDropAdornerProperty, value);
        }

        #endregion Attached properties

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement source = d as UIElement;
            if (source == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                source.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                source.PreviewMouseMove += DragSource_PreviewMouseMove;
                source.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
            else
            {
                source.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
                source.PreviewMouseMove -= DragSource_PreviewMouseMove;
                source.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            }
        }

        /// <summary>
        /// Records the item under the mouse: the item of its container when the source is an
        /// ItemsControl (e.g. a DataGrid row), else the source's DataContext. A press on no item
        /// (a header, empty space) starts no drag.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EndDrag();

            UIElement source = (UIElement)sender;
            object content = null;

            ItemsControl itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                DependencyObject container = ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject);
                if (container != null)
                {
                    content = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    if (content == DependencyProperty.UnsetValue)
                    {
                        content = null;
                    }
                }
            }
            else
            {
                FrameworkElement fe = sender as FrameworkElement;
                if (fe != null)
                {
                    content = fe.DataContext;
                }
            }

            if (content != null)
            {
                _dragSource = source;
                _dragContent = content;
                _startPoint = e.GetPosition(source);
            }
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragSource == null || _dragSource != sender)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDrag();
                return;
            }

            if (!_isDragging)
            {
                Vector moved = e.GetPosition(_dragSource) - _startPoint;
                if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                {
                    return;
                }
                BeginDrag();
            }

            MoveAdorner(e);
            SetDropTarget(FindDropTarget(e));

            // While dragging, the source's own mouse-move handling (e.g. a DataGrid's drag
            // selection and auto-scroll) would change its selection under the dragged item.
            e.Handled = true;
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragSource == null || _dragSource != sender)
            {
                return;
            }

            bool wasDragging = _isDragging;
            object content = _dragContent;
            UIElement target = wasDragging ? FindDropTarget(e) : null;

            EndDrag();

            if (target != null && ItemDropped != null)
            {
                ItemDropped(sender, new DragDropEventArgs(content, target, e));
            }
        }

        private static void BeginDrag()
        {
            _isDragging = true;
            _dropTarget = null;
            _dragDropControl = GetDragDropControl(_dragSource);
            _adorner = GetDragDropAdorner(_dragSource);

            if (_dragDropControl != null && _adorner != null)
            {
                _dragDropControl.Children.Add(_adorner);
                _adorner.StateChangedHandler(DropState.CannotDrop);
            }

            _dragSource.CaptureMouse();
        }

        /// <summary>
        /// Takes the adorner off its canvas, gives the mouse capture back and forgets the drag.
        /// </summary>
        private static void EndDrag()
        {
            bool wasDragging = _isDragging;
            UIElement source = _dragSource;

            _isDragging = false;
            _dragSource = null;
            _dragContent = null;
            _dropTarget = null;

            if (_dragDropControl != null && _adorner != null)
            {
                _dragDropControl.Children.Remove(_adorner);
            }
            _dragDropControl = null;
            _adorner = null;

            if (wasDragging && source != null && source.IsMouseCaptured)
            {
                source.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The adorner's top left corner sits just below and right of the mouse.
        /// </summary>
        private static void MoveAdorner(MouseEventArgs e)
        {
            if (_dragDropControl == null || _adorner == null)
            {
                return;
            }

            Point position = e.GetPosition(_dragDropControl);
            Canvas.SetLeft(_adorner, position.X + 10);
            Canvas.SetTop(_adorner, position.Y + 10);
        }

        private static void SetDropTarget(UIElement target)
        {
            if (target == _dropTarget)
            {
                return;
            }
            _dropTarget = target;

            if (_adorner != null)
            {
                _adorner.StateChangedHandler(target != null ? DropState.CanDrop : DropState.CannotDrop);
            }
        }

        /// <summary>
        /// Hit-tests the window of the drag source at the mouse and returns the nearest element
        /// marked IsDropTarget that holds the element hit, or null.
        /// </summary>
        private static UIElement FindDropTarget(MouseEventArgs e)
        {
            UIElement root = Window.GetWindow(_dragSource);
            if (root == null)
            {
                DependencyObject top = _dragSource;
                while (VisualTreeHelper.GetParent(top) != null)
                {
                    top = VisualTreeHelper.GetParent(top);
                }
                root = top as UIElement;
            }
            if (root == null)
            {
                return null;
            }

            HitTestResult result = VisualTreeHelper.HitTest(root, e.GetPosition(root));
            DependencyObject obj = result != null ? result.VisualHit : null;
            while (obj != null)
            {
                UIElement element = obj as UIElement;
                if (element != null && GetIsDropTarget(element))
                {
                    return element;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }
    }
}
