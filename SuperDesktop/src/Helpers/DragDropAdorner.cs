/*
 * Adorner shown while a todo item is dragged to a new place in its day: it draws a copy of the
 * dragged item's container with its top-left corner at the mouse pointer. WPF raises no mouse
 * events while DoDragDrop runs, so the position is read from the Win32 cursor each time the
 * adorner is drawn; the view calls AdornerLayer.Update from QueryContinueDrag to redraw it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SuperDesktop.Interop;

namespace SuperDesktop.Helpers
{
    public class DragDropAdorner : Adorner
    {
        /// <summary>
        /// The container being dragged; the adorner paints it through a VisualBrush, so the copy
        /// shows its current look.
        /// </summary>
        private readonly FrameworkElement draggedElement;

        public DragDropAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The copy lies under the pointer, so it must not take the hit tests that find the
            // drop target.
            IsHitTestVisible = false;
            draggedElement = adornedElement as FrameworkElement;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (draggedElement == null || !User32.GetCursorPos(out POINT screenPos))
                return;

            // GetCursorPos gives screen pixels; PointFromScreen turns them into this adorner's
            // own coordinates.
            Point pos = PointFromScreen(new Point(screenPos.X, screenPos.Y));
            Rect rect = new Rect(pos.X, pos.Y, draggedElement.ActualWidth, draggedElement.ActualHeight);
            // Half transparent, so the items under the copy stay visible.
            drawingContext.PushOpacity(0.5);
            drawingContext.DrawRectangle(new VisualBrush(draggedElement), null, rect);
            drawingContext.Pop();
        }
    }
}
