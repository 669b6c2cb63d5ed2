/*
 * Ellipse region inscribed in the normalized Bounds of its corner values; geometry, handles and
 * moving come from GraphicsRectangleBase.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 椭圆测温区域（内切于 Left/Top/Right/Bottom 矩形）
    /// </summary>
    public class GraphicsEllipse : GraphicsRectangleBase
    {
        public GraphicsEllipse(double left, double top, double right, double bottom, double lineWidth, Color objectColor, double actualScale)
            : base(left, top, right, bottom, lineWidth, objectColor, actualScale)
        {
            Draw();
        }

        public override GraphicsTypes GetGraphicsType() => GraphicsTypes.Ellipse;

        public override bool Contains(Point point)
        {
            Rect b = Bounds;
            double rx = b.Width / 2;
            double ry = b.Height / 2;
            // Maps the point into a unit circle. Example: Bounds 0,0 to 20,10 gives rx 10 and ry
            // 5, and point (15, 5) maps to (0.5, 0), inside because 0.25 ≤ 1. A zero width or
            // height yields infinity or NaN, and the test is false.
            double x = (point.X - b.Left - rx) / rx;
            double y = (point.Y - b.Top - ry) / ry;
            return x * x + y * y <= 1;
        }

        protected override void DrawShape(DrawingContext dc)
        {
            Rect b = Bounds;
            dc.DrawEllipse(null, Pen, new Point(b.Left + b.Width / 2, b.Top + b.Height / 2), b.Width / 2, b.Height / 2);
        }
    }
}
