/*
 * Adorner that marks a page-list item as the drop target with a faint fill and a blue line along
 * its top edge.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IrAnalysisTools.Controls
{
    /// <summary>
    /// 页面列表中拖放目标的标记
    /// </summary>
    public class DropAdorner : Adorner
    {
        public DropAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The marker does not take hit tests, so drag events still reach the item under it.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = AdornedElement.RenderSize;
            drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, 30, 144, 255)), null, new Rect(size));
            // The line is drawn at y = 1 so the 2-pixel pen stays inside the item.
            drawingContext.DrawLine(new Pen(Brushes.DodgerBlue, 2), new Point(0, 1), new Point(size.Width, 1));
        }
    }
}
