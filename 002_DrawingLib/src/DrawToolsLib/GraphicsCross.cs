/*
 * Point-measurement cross: two strokes of length Size through Center. The pointer picks it
 * anywhere in a Size×Size square, but the cross contains only the pixel under Center; its single
 * handle moves the centre.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 点测温：十字
    /// </summary>
    public class GraphicsCross : GraphicsBase
    {
        private double _size;

        public GraphicsCross(Point center, double size, double lineWidth, Color objectColor, double actualScale)
            : base(lineWidth, objectColor, actualScale)
        {
            Center = center;
            _size = size;
            Draw();
        }

        public Point Center { get; private set; }

        public double Size
        {
            get { return _size; }
            set
            {
                _size = value;
                Draw();
            }
        }

        public override GraphicsTypes GetGraphicsType() => GraphicsTypes.Cross;

        // 测温点为中心所在的像素
        public override bool Contains(Point point) => (int)point.X == (int)Center.X && (int)point.Y == (int)Center.Y;

        /// <summary>
        /// Size 12 accepts points up to 6 units from Center on each axis.
        /// </summary>
        internal override bool IsHit(Point point) => Math.Abs(point.X - Center.X) <= _size / 2 && Math.Abs(point.Y - Center.Y) <= _size / 2;

        /// <summary>
        /// Zero-size bounds, so whole-move clamping in the canvas keeps just Center inside the
        /// canvas.
        /// </summary>
        internal override Rect Bounds => new Rect(Center, Center);

        internal override Point[] Handles => new[] { Center };

        /// <summary>
        /// There is only one handle, so index is ignored.
        /// </summary>
        internal override void MoveHandle(int index, Point point) => Center = point;

        internal override void Shift(double dx, double dy) => Center = new Point(Center.X + dx, Center.Y + dy);

        /// <summary>
        /// The label sits to the right of and above the cross, with its top clamped to y 0.
        /// </summary>
        protected override Point LabelPosition(Size size) => new Point(Center.X + _size / 2, Math.Max(0, Center.Y - _size / 2 - size.Height));

        protected override void DrawShape(DrawingContext dc)
        {
            double r = _size / 2;
            dc.DrawLine(Pen, new Point(Center.X - r, Center.Y), new Point(Center.X + r, Center.Y));
            dc.DrawLine(Pen, new Point(Center.X, Center.Y - r), new Point(Center.X, Center.Y + r));
        }
    }
}
