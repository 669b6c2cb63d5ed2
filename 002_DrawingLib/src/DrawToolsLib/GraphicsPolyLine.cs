/*
 * Closed polygon region over a mutable Points list that DrawingCanvas edits directly while the
 * polygon is being drawn. Its handles are the vertices, so resizing moves one vertex at a time.
 * Containment uses an even-odd crossing count.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 多边形测温区域
    /// </summary>
    public class GraphicsPolyLine : GraphicsBase
    {
        /// <summary>
        /// Internal and mutable so the canvas can append and drop the trailing rubber-band point;
        /// the constructor copies the caller's array into a new list.
        /// </summary>
        internal readonly List<Point> Points;

        public GraphicsPolyLine(Point[] points, double lineWidth, Color objectColor, double actualScale)
            : base(lineWidth, objectColor, actualScale)
        {
            Points = new List<Point>(points);
            Draw();
        }

        public Point[] GetPoints() => Points.ToArray();

        public override GraphicsTypes GetGraphicsType() => GraphicsTypes.PolyLine;

        // 射线法（奇偶规则）
        public override bool Contains(Point point)
        {
            bool inside = false;
            // j trails i, so each pass tests edge (Points[j], Points[i]); the first pass closes
            // the polygon from the last vertex to the first.
            for (int i = 0, j = Points.Count - 1; i < Points.Count; j = i++)
            {
                Point a = Points[i];
                Point b = Points[j];
                // Counts edges that cross a ray running right from the point. The opposite-side Y
                // test skips horizontal edges, so b.Y - a.Y is never zero in the division.
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        internal override Rect Bounds
        {
            get
            {
                // Starts from the first vertex, so at least one vertex is required.
                Rect r = new Rect(Points[0], Points[0]);
                foreach (Point p in Points)
                {
                    r.Union(p);
                }
                return r;
            }
        }

        internal override Point[] Handles => Points.ToArray();

        internal override void MoveHandle(int index, Point point) => Points[index] = point;

        internal override void Shift(double dx, double dy)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Points[i] = new Point(Points[i].X + dx, Points[i].Y + dy);
            }
        }

        protected override void DrawShape(DrawingContext dc) => dc.DrawGeometry(null, Pen, Polygon(Points));
    }
}
