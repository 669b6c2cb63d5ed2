/*
 * Draws a see-through copy of the dragged element at the mouse cursor during drag and drop, taking
 * the cursor position from screen coordinates through a native call.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IrAnalysisTools.Views
{
    /// <summary>
    /// 拖拽时跟随鼠标的半透明影像 (拖拽中 Mouse.GetPosition 不更新, 用 GetCursorPos)
    /// </summary>
    public class DragDropAdorner : Adorner
    {
        private readonly FrameworkElement dragged;

        public DragDropAdorner(UIElement adornedElement) : base(adornedElement)
        {
            dragged = adornedElement as FrameworkElement;
            // Not hit-testable, so drag events reach the elements under the cursor rather than
            // this copy.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Win32.POINT cursor = new Win32.POINT();
            // Nothing is drawn when the element is not a FrameworkElement or the cursor query
            // fails.
            if (dragged == null || !Win32.GetCursorPos(ref cursor))
                return;
            // Screen coordinates are changed into this adorner's space, and the copy's top-left
            // corner sits at the cursor.
            Point pos = PointFromScreen(new Point(cursor.X, cursor.Y));
            // Opacity 0.6 applies to the drawing until the matching Pop.
            drawingContext.PushOpacity(0.6);
            drawingContext.DrawRectangle(new VisualBrush(dragged), null, new Rect(pos.X, pos.Y, dragged.ActualWidth, dragged.ActualHeight));
            drawingContext.Pop();
        }
    }
}
