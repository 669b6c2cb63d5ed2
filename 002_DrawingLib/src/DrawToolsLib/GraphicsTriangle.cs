/*
 * Filled triangle marker centred on _position with a fixed _size: apex up for isMax, down
 * otherwise. DrawingCanvas leaves this type out of pointer selection, so its place changes only
 * through Move or Shift.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 最高温（尖朝上）/最低温（尖朝下）位置标记
    /// </summary>
    public class GraphicsTriangle : GraphicsBase
    {
        private Point _position;
        private readonly double _size;
        private readonly bool _isMax;

        public GraphicsTriangle(Point position, double size, bool isMax, double lineWidth, Color objectColor, double actualScale)
            : base(lineWidth, objectColor, actualScale)
        {
            _position = position;
            _size = size;
            _isMax = isMax;
            Draw();
        }

        /// <summary>
        /// 所属区域图形的 Id
        /// </summary>
        public int RelateId { get; set; }

        public Color TriangleColor => ObjectColor;

        /// <summary>
        /// 移到新位置（绝对坐标）
        /// </summary>
        public void Move(double x, double y)
        {
            _position = new Point(x, y);
            Draw();
        }

        public override GraphicsTypes GetGraphicsType() => GraphicsTypes.Triangle;

        /// <summary>
        /// Hit area is a square of side _size around the position.
        /// </summary>
        public override bool Contains(Point point) => Math.Abs(point.X - _position.X) <= _size / 2 && Math.Abs(point.Y - _position.Y) <= _size / 2;

        /// <summary>
        /// Zero-size bounds at the marker point.
        /// </summary>
        internal override Rect Bounds => new Rect(_position, _position);

        internal override void Shift(double dx, double dy) => Move(_position.X + dx, _position.Y + dy);

        protected override void DrawShape(DrawingContext dc)
        {
            // 中心在标记点；垂直翻转时反向，使尖的方向在屏幕上不变
            double h = _size * Math.Sqrt(3) / 2 * (_isMax ? -1 : 1) * FlipY;
            // Vertices sit 2/3 of h from the centre to the apex and 1/3 to the base, which puts
            // the centroid on _position. Example: size 10, isMax, FlipY 1 gives h ≈ -8.66, apex
            // 5.77 above and base 2.89 below, since y grows downward.
            Point apex = new Point(_position.X, _position.Y + h * 2 / 3);
            Point left = new Point(_position.X - _size / 2, _position.Y - h / 3);
            Point right = new Point(_position.X + _size / 2, _position.Y - h / 3);
            dc.DrawGeometry(new SolidColorBrush(ObjectColor), null, Polygon(new[] { apex, left, right }));
        }
    }
}
