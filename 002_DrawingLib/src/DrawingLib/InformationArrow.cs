/*
 * Arrow shape on a canvas, built as one closed outline from StartPoint and EndPoint and filled
 * with its own stroke colour. A left press selects it unless the parent drawing canvas reports
 * IsDrawable. Its four Thumb handles are separate children of the parent canvas: AddThumb creates
 * them once, PlaceThumbs repositions them whenever a point or IsSelected changes, and they are
 * visible only while the arrow is selected. Dragging a thumb edits the points, which triggers
 * placement again through the property callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DrawingLib
{
    /// <summary>
    /// 箭头（画布坐标）。选中时在画布上显示四个手柄：起点、终点、移动、删除。
    /// </summary>
    public class InformationArrow : Shape
    {
        /// <summary>
        /// Sibling children of the parent canvas; null until AddThumb runs.
        /// </summary>
        public Thumb dtStart, dtEnd, dtMove, dtDelete;
        private bool isSelected;

        public InformationArrow()
        {
            // Fill follows Stroke, so changing the stroke recolours the shaft and head together.
            SetBinding(FillProperty, new Binding("Stroke") { Source = this });
        }

        /// <summary>
        /// A change remeasures and rerenders the shape and calls OnPointChanged to move the thumbs
        /// with it.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty =
            DependencyProperty.Register("StartPoint", typeof(Point), typeof(InformationArrow),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPointChanged));

        public static readonly DependencyProperty EndPointProperty =
            DependencyProperty.Register("EndPoint", typeof(Point), typeof(InformationArrow),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPointChanged));

        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        private static void OnPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InformationArrow)d).PlaceThumbs();
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Each assignment refreshes thumb visibility; false collapses all four thumbs.
                isSelected = value;
                PlaceThumbs();
            }
        }

        public event EventHandler OnMouseDownSelected;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DrawingCanvas canvas = Parent as DrawingCanvas;
            // When the canvas reports IsDrawable, the press is left unhandled and bubbles on to
            // the canvas.
            if (canvas != null && canvas.IsDrawable)
                return;
            IsSelected = true;
            // Raised after IsSelected is set, so listeners see the arrow as selected.
            if (OnMouseDownSelected != null)
                OnMouseDownSelected(this, e);
            // Marking the press handled keeps it from reaching the canvas underneath.
            e.Handled = true;
        }

        // 细长的闭合箭身加三角箭头：有面积，框选的 FillContainsWithDetail 才能命中
        protected override Geometry DefiningGeometry
        {
            get
            {
                Vector v = EndPoint - StartPoint;
                double len = v.Length;
                // Arrows shorter than 1 unit produce no geometry.
                if (len < 1)
                    return Geometry.Empty;
                v /= len;
                Vector n = new Vector(-v.Y, v.X);
                // Head length l is 5·StrokeThickness + 5, capped at the arrow length; head
                // half-width w is 0.4·l and shaft half-width h is 0.5. StrokeThickness 2 on an
                // arrow 100 long gives l 15 and w 6.
                double l = Math.Min(len, 5 * StrokeThickness + 5), w = l * 0.4, h = 0.5;
                // b is where the head meets the shaft. With Start (0,0), End (100,0) and the
                // values above, the outline runs (0,0.5), (85,0.5), (85,6), (100,0), (85,-6),
                // (85,-0.5), (0,-0.5).
                Point b = EndPoint - v * l;
                StreamGeometry g = new StreamGeometry();
                using (StreamGeometryContext c = g.Open())
                {
                    c.BeginFigure(StartPoint + n * h, true, true);
                    c.PolyLineTo(new[] { b + n * h, b + n * w, EndPoint, b - n * w, b - n * h, StartPoint - n * h }, true, true);
                }
                // A new frozen, immutable geometry is built on every read of this property.
                g.Freeze();
                return g;
            }
        }

        /// <summary>
        /// 把四个手柄放到箭头所在的画布上（可重复调用）。
        /// </summary>
        public void AddThumb()
        {
            // Thumbs are placed on the parent canvas, so without a Canvas parent nothing happens.
            Canvas canvas = Parent as Canvas;
            if (canvas == null)
                return;
            // Thumbs are built only once; later calls re-add any that are missing from the canvas
            // and reposition all of them.
            if (dtStart == null)
            {
                // Drag deltas are added to the point, moving that end; dtMove adds the same delta
                // to both ends.
                dtStart = NewThumb(Brushes.White, Cursors.Cross, (x, y) => StartPoint += new Vector(x, y));
                dtEnd = NewThumb(Brushes.White, Cursors.Cross, (x, y) => EndPoint += new Vector(x, y));
                dtMove = NewThumb(Brushes.DodgerBlue, Cursors.SizeAll, (x, y) =>
                {
                    StartPoint += new Vector(x, y);
                    EndPoint += new Vector(x, y);
                });
                dtDelete = NewThumb(Brushes.Red, Cursors.Hand, null);
                // Delete fires when a drag starts, that is on press, through the parent's
                // DeleteArrow; this thumb has no drag action.
                dtDelete.DragStarted += (s, e) => (Parent as DrawingCanvas)?.DeleteArrow(this);
            }
            foreach (Thumb t in new[] { dtStart, dtEnd, dtMove, dtDelete })
            {
                if (!canvas.Children.Contains(t))
                    canvas.Children.Add(t);
            }
            PlaceThumbs();
        }

        private static Thumb NewThumb(Brush brush, Cursor cursor, Action<double, double> drag)
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            // The template is a bordered box whose background template-binds to Thumb.Background,
            // so the brush argument sets its colour.
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, Brushes.Black);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            Thumb t = new Thumb()
            {
                Width = 9,
                Height = 9,
                Background = brush,
                Cursor = cursor,
                Template = new ControlTemplate(typeof(Thumb)) { VisualTree = border }
            };
            if (drag != null)
                t.DragDelta += (s, e) => drag(e.HorizontalChange, e.VerticalChange);
            return t;
        }

        private void PlaceThumbs()
        {
            // Before AddThumb there are no thumbs to place.
            if (dtStart == null)
                return;
            Point mid = StartPoint + (EndPoint - StartPoint) / 2;
            Place(dtStart, StartPoint);
            Place(dtEnd, EndPoint);
            Place(dtMove, mid);
            // The delete thumb sits 14 units right of and 14 units above the midpoint.
            Place(dtDelete, mid + new Vector(14, -14));
        }

        private void Place(Thumb t, Point p)
        {
            // Centres the 9×9 thumb on p, e.g. its left edge goes to p.X − 4.5.
            Canvas.SetLeft(t, p.X - t.Width / 2);
            Canvas.SetTop(t, p.Y - t.Height / 2);
            // Visibility follows isSelected, so all four thumbs appear and disappear together.
            t.Visibility = isSelected ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
