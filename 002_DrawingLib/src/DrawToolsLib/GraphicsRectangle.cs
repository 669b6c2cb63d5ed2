/*
 * Rectangle region whose area test and outline both use the normalized Bounds from
 * GraphicsRectangleBase.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 矩形测温区域
    /// </summary>
    public class GraphicsRectangle : GraphicsRectangleBase
    {
        public GraphicsRectangle(double left, double top, double right, double bottom, double lineWidth, Color objectColor, double actualScale)
            : base(left, top, right, bottom, lineWidth, objectColor, actualScale)
        {
            Draw();
        }

        public override GraphicsTypes GetGraphicsType() => GraphicsTypes.Rectangle;

        /// <summary>
        /// Rect.Contains includes the edges, so points on the border count as inside.
        /// </summary>
        public override bool Contains(Point point) => Bounds.Contains(point);

        protected override void DrawShape(DrawingContext dc) => dc.DrawRectangle(null, Pen, Bounds);
    }
}
