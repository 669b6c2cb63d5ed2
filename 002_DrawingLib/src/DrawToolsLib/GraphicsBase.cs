/*
 * Base for every shape drawn on DrawingCanvas: a DrawingVisual that repaints its whole content in
 * Draw. Draw paints the subclass's DrawShape, then the optional name label, then the handles while
 * the shape is selected. Subclasses supply geometry through Bounds, Handles, MoveHandle and Shift.
 * The canvas writes ActualScale and the flip fields before calling Draw, and pen widths, font size
 * and handle sizes are divided by ActualScale so they stay the same size on screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 画布上图形的基类，坐标为画布坐标
    /// </summary>
    public abstract class GraphicsBase : DrawingVisual
    {
        public enum GraphicsTypes { Cross, Line, Rectangle, Ellipse, PolyLine, TextBlock, Triangle, Image }

        /// <summary>
        /// Shared counter: each construction takes the next value, so Ids start at 1 and are not
        /// reused after a shape is deleted.
        /// </summary>
        private static int _nextId;
        private bool _isSelected;
        private string _graphicsName;

        // 线宽与字号按屏幕像素计，除以缩放比例后画出
        internal double LineWidth = 1;
        internal double ActualScale = 1;
        internal Color ObjectColor = Colors.White;
        internal int FlipX = 1;
        internal int FlipY = 1;

        protected GraphicsBase()
        {
        }

        protected GraphicsBase(double lineWidth, Color objectColor, double actualScale)
        {
            LineWidth = lineWidth;
            ObjectColor = objectColor;
            ActualScale = actualScale;
        }

        public int Id { get; } = ++_nextId;

        public bool IsSelected
        {
            get { return _isSelected; }
            // Redraws on every assignment, even when the value is unchanged.
            set
            {
                _isSelected = value;
                Draw();
            }
        }

        /// <summary>
        /// 区域名称，画在图形旁
        /// </summary>
        public string GraphicsName
        {
            get { return _graphicsName; }
            set
            {
                _graphicsName = value;
                Draw();
            }
        }

        public abstract GraphicsTypes GetGraphicsType();

        /// <summary>
        /// 点是否属于测温区域
        /// </summary>
        public abstract bool Contains(Point point);

        internal abstract Rect Bounds { get; }

        internal abstract void Shift(double dx, double dy);

        // 调整大小的控制点
        internal virtual Point[] Handles => new Point[0];

        internal virtual void MoveHandle(int index, Point point)
        {
        }

        // 指针工具点选
        internal virtual bool IsHit(Point point) => Contains(point);

        internal int HandleAt(Point point)
        {
            Point[] handles = Handles;
            // Tolerance in canvas units for 5 screen pixels, e.g. 2.5 at scale 2. The first handle
            // in array order that lies within that square wins; -1 means none.
            double r = 5 / ActualScale;
            for (int i = 0; i < handles.Length; i++)
            {
                if (Math.Abs(point.X - handles[i].X) <= r && Math.Abs(point.Y - handles[i].Y) <= r)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A new pen is built on each access; at LineWidth 2 and scale 2 it is 1 canvas unit wide.
        /// </summary>
        protected Pen Pen => new Pen(new SolidColorBrush(ObjectColor), LineWidth / ActualScale);

        protected static StreamGeometry Polygon(IList<Point> points)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                // Builds a closed, filled figure starting at points[0], so the list needs at least
                // one point.
                ctx.BeginFigure(points[0], true, true);
                for (int i = 1; i < points.Count; i++)
                {
                    ctx.LineTo(points[i], true, false);
                }
            }
            return geometry;
        }

        protected abstract void DrawShape(DrawingContext dc);

        // 名称默认在外接矩形左上方，放不下时在下方
        protected virtual Point LabelPosition(Size size)
        {
            Rect b = Bounds;
            // Example: Bounds.Top 10 and a label 14 high gives 10 < 14, so the label goes under
            // Bottom instead of past the canvas top.
            return new Point(b.Left, b.Top >= size.Height ? b.Top - size.Height : b.Bottom);
        }

        internal void Draw()
        {
            // RenderOpen replaces the previous content, so each call paints shape, label and
            // handles from scratch, in that order, with the handles on top.
            using (DrawingContext dc = RenderOpen())
            {
                DrawShape(dc);
                if (!string.IsNullOrEmpty(_graphicsName))
                {
                    FormattedText text = new FormattedText(_graphicsName, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Arial"), 12 / ActualScale, new SolidColorBrush(ObjectColor), 1.0);
                    Point p = LabelPosition(new Size(text.Width, text.Height));
                    // 画布翻转时文字反向翻转，保持可读
                    dc.PushTransform(new ScaleTransform(FlipX, FlipY, p.X + text.Width / 2, p.Y + text.Height / 2));
                    dc.DrawText(text, p);
                    dc.Pop();
                }
                if (_isSelected)
                {
                    // Handle squares are 6 screen pixels across with a 1-pixel black outline.
                    double r = 3 / ActualScale;
                    Pen pen = new Pen(Brushes.Black, 1 / ActualScale);
                    foreach (Point h in Handles)
                    {
                        dc.DrawRectangle(Brushes.White, pen, new Rect(h.X - r, h.Y - r, 2 * r, 2 * r));
                    }
                }
            }
        }
    }
}
