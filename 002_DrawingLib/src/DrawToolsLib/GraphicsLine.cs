/*
 * Line measurement between Start and End, exposed as handles 0 and 1. Both containment and picking
 * use the distance to the segment from Near, with different tolerances.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 线测温
    /// </summary>
    public class GraphicsLine : GraphicsBase
    {
        public GraphicsLine(Point start, Point end, double lineWidth, Color objectColor, double actualScale)
            : base(lineWidth, objectColor, actualScale)
        {
            Start = start;
            End = end;
            Draw();
        }

        public Point Start { get; private set; }

        public Point End { get; private set; }

        public override GraphicsTypes GetGraphicsType() => GraphicsTypes.Line;

        /// <summary>
        /// Points within half a canvas unit of the segment.
        /// </summary>
        public override bool Contains(Point point) => Near(point, 0.5);

        /// <summary>
        /// Picking tolerance of 4 screen pixels, e.g. 2 canvas units at scale 2.
        /// </summary>
        internal override bool IsHit(Point point) => Near(point, 4 / ActualScale);

        // 点到线段的距离不超过 distance
        private bool Near(Point point, double distance)
        {
            Vector d = End - Start;
            // Projects the point onto the segment with t clamped to [0, 1]. Example: Start (0,0),
            // End (10,0) and point (15,3) give t 1.5 → 1, nearest point (10,0), distance about
            // 5.83. A zero-length line measures the distance to Start.
            double t = d.LengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, (point - Start) * d / d.LengthSquared));
            return (point - (Start + t * d)).Length <= distance;
        }

        /// <summary>
        /// Rect built from two points takes their minimum and maximum, so the bounds are valid in
        /// any drag direction.
        /// </summary>
        internal override Rect Bounds => new Rect(Start, End);

        internal override Point[] Handles => new[] { Start, End };

        internal override void MoveHandle(int index, Point point)
        {
            // Index 0 moves Start; any other index moves End.
            if (index == 0)
            {
                Start = point;
            }
            else
            {
                End = point;
            }
        }

        internal override void Shift(double dx, double dy)
        {
            Start = new Point(Start.X + dx, Start.Y + dy);
            End = new Point(End.X + dx, End.Y + dy);
        }

        protected override void DrawShape(DrawingContext dc) => dc.DrawLine(Pen, Start, End);
    }
}
