/*
 * Stores the two drag corners as raw Left/Top/Right/Bottom values and derives normalized Bounds
 * from them. A rectangle dragged past its opposite corner still measures and draws correctly.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 矩形与椭圆的共同部分：Left/Top 为起点，Right/Bottom 为终点（可以 Left > Right）
    /// </summary>
    public abstract class GraphicsRectangleBase : GraphicsBase
    {
        protected GraphicsRectangleBase(double left, double top, double right, double bottom, double lineWidth, Color objectColor, double actualScale)
            : base(lineWidth, objectColor, actualScale)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Right { get; private set; }

        public double Bottom { get; private set; }

        /// <summary>
        /// Example: Left 50 and Right 20 give X 20 and width 30.
        /// </summary>
        internal override Rect Bounds => new Rect(new Point(Left, Top), new Point(Right, Bottom));

        // 四角：左上、右上、右下、左下
        internal override Point[] Handles => new[] { new Point(Left, Top), new Point(Right, Top), new Point(Right, Bottom), new Point(Left, Bottom) };

        internal override void MoveHandle(int index, Point point)
        {
            // Index 0 or 3 edits Left and 1 or 2 edits Right; below 2 edits Top, otherwise Bottom.
            // Handle 2, used while drawing, therefore moves Right and Bottom. Indices follow the
            // raw values, so a handle dragged across the opposite side stays the same handle.
            if (index == 0 || index == 3)
            {
                Left = point.X;
            }
            else
            {
                Right = point.X;
            }
            if (index < 2)
            {
                Top = point.Y;
            }
            else
            {
                Bottom = point.Y;
            }
        }

        internal override void Shift(double dx, double dy)
        {
            Left += dx;
            Right += dx;
            Top += dy;
            Bottom += dy;
        }
    }
}
