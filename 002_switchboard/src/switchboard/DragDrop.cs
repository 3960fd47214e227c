/*
 * Runs drag and drop between lists on top of WPF's DoDragDrop, with its state in static fields, so
 * only one drag runs at a time. MouseDown records the candidate: the IDragHelper under the mouse,
 * its visual, its data and the start point. MouseMove starts the drag past the system distance,
 * shows a DragDropAdorner in a DragWindow that follows the mouse, and blocks in DoDragDrop.
 * Targets route their drag events here, where the IDropHelper decides acceptance, text and drop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace switchboard
{
    /// <summary>
    /// What is dragged: a list entry (a CallEntry) taken from an IDragHelper.
    /// </summary>
    public class DragDropData
    {
        public object data;

        public DragDropData(object data)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// The picture shown beside the mouse while dragging (in the DragWindow): the dragged item and the drag text.
    /// </summary>
    public class DragDropAdorner : Border
    {
        private readonly TextBlock dragText = new TextBlock();

        public DragDropAdorner(UIElement visual)
        {
            StackPanel panel = new StackPanel();
            AddPicture(panel, visual);
            dragText.Visibility = Visibility.Collapsed;
            dragText.Margin = new Thickness(2);
            panel.Children.Add(dragText);
            Child = panel;
            BorderBrush = SystemColors.ActiveBorderBrush;
            BorderThickness = new Thickness(1);
            Background = SystemColors.InfoBrush;
        }

        /// <summary>
        /// Shows the item as a rectangle painted with a VisualBrush of the element at its laid-out
        /// size. An element that is not a FrameworkElement, or has no width or height yet, adds no
        /// picture and leaves only the text.
        /// </summary>
        private static void AddPicture(Panel panel, UIElement visual)
        {
            FrameworkElement fe = visual as FrameworkElement;
            if (fe == null || fe.ActualWidth <= 0 || fe.ActualHeight <= 0) return;
            panel.Children.Add(new System.Windows.Shapes.Rectangle { Width = fe.ActualWidth, Height = fe.ActualHeight, Fill = new VisualBrush(fe) });
        }

        internal void SetDragText(string text)
        {
            dragText.Text = text;
            dragText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        internal void ClearDragText()
        {
            SetDragText(null);
        }
    }

    /// <summary>
    /// Drag and drop between the lists: a drag starts on an entry of an IDragHelper (Window1 hands on its mouse
    /// events), the IDropHelper under the mouse tells whether it takes the data and with which text, and performs the drop.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>
        /// Shared state of the one drag. currentDragEvent keeps the last drag event, which
        /// HitTestHelper_FindAncestor uses for the mouse position while a drag runs.
        /// </summary>
        private static IDragHelper dragSource;
        private static object dragData;
        private static UIElement dragVisual;
        private static Point dragStart;
        private static bool isDragging;
        private static DragEventArgs currentDragEvent;
        private static DragWindow dragWindow;

        public static bool IsDragging()
        {
            return isDragging;
        }

        // mouse down: the entry of the list under the mouse, if any, is the candidate of a drag
        internal static void MouseDown(object sender, MouseButtonEventArgs e)
        {
            dragSource = null;
            // Walks from the clicked element up the visual tree. The first IDragHelper found
            // decides, even when it gives no visual or data. The walk also ends at an element that
            // is not a Visual, such as a text element, because VisualTreeHelper.GetParent works
            // only on visual objects.
            for (DependencyObject d = e.OriginalSource as DependencyObject; d != null; d = VisualTreeHelper.GetParent(d))
            {
                IDragHelper helper = d as IDragHelper;
                if (helper != null)
                {
                    dragData = null;
                    dragVisual = helper.DragDrop_GetVisual(e, ref dragData);
                    if (dragVisual != null && dragData != null)
                    {
                        dragSource = helper;
                        dragStart = e.GetPosition(null);
                    }
                    return;
                }
                if (!(d is Visual)) return;
            }
        }

        // mouse move with the button down, beyond the system's drag distance: the drag runs until the drop
        internal static void MouseMove(object sender, MouseEventArgs e)
        {
            // isDragging keeps a move that arrives while the drag runs from starting a second one.
            if (dragSource == null || isDragging || e.LeftButton != MouseButtonState.Pressed) return;

            Vector moved = e.GetPosition(null) - dragStart;
            // It returns only while both axes stay under the system minimum. With minimums of 4, a
            // move of (3, 2) waits, while (5, 0) starts the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            isDragging = true;
            try
            {
                // Created once and reused. It is owned by the main window, kept out of the taskbar
                // and not activated when shown.
                if (dragWindow == null) dragWindow = new DragWindow { SizeToContent = SizeToContent.WidthAndHeight, ShowInTaskbar = false, ShowActivated = false, Owner = Application.Current.MainWindow };
                dragWindow.ShowAdorner(new DragDropAdorner(dragVisual));
                dragWindow.SetPos(MouseScreenPosition());
                // GiveFeedback is raised on the source repeatedly during DoDragDrop, and each time
                // it moves the window to the mouse's screen position.
                dragVisual.GiveFeedback += DragVisual_GiveFeedback;
                // The data is stored under the DragDropData type, so GetData finds it and data
                // from other drags reads as null. DoDragDrop returns only when the drag ends.
                System.Windows.DragDrop.DoDragDrop(dragVisual, new DataObject(typeof(DragDropData), new DragDropData(dragData)), DragDropEffects.Move);
            }
            finally
            {
                // Runs after a drop, a cancel or an exception. dragSource is cleared too, so the
                // next drag needs a new MouseDown.
                dragVisual.GiveFeedback -= DragVisual_GiveFeedback;
                dragWindow.HideAdorner();
                isDragging = false;
                dragSource = null;
                currentDragEvent = null;
            }
        }

        private static Point MouseScreenPosition()
        {
            System.Drawing.Point pt = System.Windows.Forms.Control.MousePosition;
            return new Point(pt.X, pt.Y);
        }

        private static void DragVisual_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            dragWindow.SetPos(MouseScreenPosition());
        }

        private static DragDropData GetData(DragEventArgs e)
        {
            return e.Data.GetData(typeof(DragDropData)) as DragDropData;
        }

        public static void DragEnter(object sender, DragEventArgs e)
        {
            DragEnter(sender as IDropHelper, sender, e);
        }

        /// <summary>
        /// Treats entering like moving over, so the same check sets the effect and the text; the
        /// sender argument is not used.
        /// </summary>
        public static void DragEnter(IDropHelper target, object sender, DragEventArgs e)
        {
            DragOver(target, e);
        }

        public static void DragOver(object sender, DragEventArgs e)
        {
            currentDragEvent = e;
            IDropHelper target = sender as IDropHelper;
            DragDropData data = GetData(e);
            string dragTip = null;

            // Data without a DragDropData is refused. The target fills dragTip only when it wants
            // text shown, and Move or None sets the cursor.
            bool droppable = target != null && data != null && target.DragDrop_IsDroppable(data, ref dragTip);
            e.Effects = droppable ? DragDropEffects.Move : DragDropEffects.None;
            if (droppable) SetDragText(dragTip);
            else ClearDragText();
            e.Handled = true;
        }

        public static void DragLeave(object sender, DragEventArgs e)
        {
            ClearDragText();
            e.Handled = true;
        }

        public static void Drop(object sender, DragEventArgs e)
        {
            currentDragEvent = e;
            IDropHelper target = sender as IDropHelper;
            DragDropData data = GetData(e);
            string dragTip = null;

            // Checked again at the drop, so PerformDrop is called only with data the target
            // accepts at that moment.
            if (target != null && data != null && target.DragDrop_IsDroppable(data, ref dragTip))
            {
                target.DragDrop_PerformDrop(data);
            }
            ClearDragText();
            e.Handled = true;
        }

        public static void SetDragText(string text)
        {
            if (dragWindow != null && isDragging) dragWindow.SetDragText(text);
        }

        public static void ClearDragText()
        {
            if (dragWindow != null && isDragging) dragWindow.ClearDragText();
        }

        /// <summary>
        /// The element of the given type that holds the point under the mouse (of e, of the running drag, or now) in reference.
        /// </summary>
        public static UIElement HitTestHelper_FindAncestor(UIElement reference, Type type, MouseButtonEventArgs e)
        {
            if (reference == null) return null;

            // Takes the position from e first; otherwise, during a drag, from the last DragOver or
            // Drop event; otherwise from the current mouse. All positions are relative to
            // reference.
            Point pt = (e != null) ? e.GetPosition(reference) : (isDragging && currentDragEvent != null ? currentDragEvent.GetPosition(reference) : Mouse.GetPosition(reference));
            HitTestResult hit = VisualTreeHelper.HitTest(reference, pt);
            for (DependencyObject d = (hit != null) ? hit.VisualHit : null; d != null; d = VisualTreeHelper.GetParent(d))
            {
                // The hit visual itself counts, and a match that is not a UIElement yields null.
                if (type.IsInstanceOfType(d)) return d as UIElement;
            }
            return null;
        }
    }
}
