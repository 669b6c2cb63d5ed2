/*
 * Text-only shape: it draws no outline of its own. The LabelPosition override places its
 * GraphicsName label at Left/Top, and Bounds from the four edges serves for hit testing and
 * moving; it has no handles, so it can be moved but not resized.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 区域名称文字块：文字为 GraphicsName，位于 Left/Top
    /// </summary>
    public class GraphicsTextBlock : GraphicsBase
    {
        /// <summary>
        /// 所属区域图形的 Id
        /// </summary>
        public int RelateId { get; set; }

        /// <summary>
        /// Only Move changes the edges; all four start at 0.
        /// </summary>
        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Right { get; private set; }

        public double Bottom { get; private set; }

        /// <summary>
        /// 平移（相对偏移）
        /// </summary>
        public void Move(double dx, double dy)
        {
            Left += dx;
            Right += dx;
            Top += dy;
            Bottom += dy;
            Draw();
        }

        public override GraphicsTypes GetGraphicsType() => GraphicsTypes.TextBlock;

        public override bool Contains(Point point) => Bounds.Contains(point);

        internal override Rect Bounds => new Rect(new Point(Left, Top), new Point(Right, Bottom));

        /// <summary>
        /// Moves made by the canvas go through Move, so they redraw as well.
        /// </summary>
        internal override void Shift(double dx, double dy) => Move(dx, dy);

        protected override Point LabelPosition(Size size) => new Point(Left, Top);

        protected override void DrawShape(DrawingContext dc)
        {
        }
    }
}
