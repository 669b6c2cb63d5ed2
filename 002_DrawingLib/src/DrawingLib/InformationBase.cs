/*
 * Base control for boxes on a canvas. A selection frame (Chrome) is added to the item's adorner
 * layer the first time one is available, and it is shown only while IsSelected is true. Chrome
 * turns mouse presses into three gestures: drag the inside to move, drag an edge or corner to
 * resize, or press and release on the top-right box to close. Moves and resizes are written back
 * through Canvas.Left/Top and Width/Height, kept inside HorizontalScope by VerticalScope. Progress
 * is reported through the MoveRect, MoveCompeleted, CloseSelf and ToEdit events.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DrawingLib
{
    /// <summary>
    /// 画布上所有信息框的基类。选中时显示一个装饰层（chrome）：拖动内部移动，拖动边缘缩放，右上角关闭，双击编辑。
    /// </summary>
    public class InformationBase : Control
    {
        private readonly Chrome chrome;
        /// <summary>
        /// Time of the last mouse-up counted by SetMouseTime. MinValue means no first click is
        /// waiting for a second.
        /// </summary>
        private DateTime lastUp = DateTime.MinValue;

        static InformationBase()
        {
            // Makes the control look up a default style keyed by its own type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InformationBase), new FrameworkPropertyMetadata(typeof(InformationBase)));
        }

        public InformationBase()
        {
            chrome = new Chrome(this);
            chrome.PreviewMouseLeftButtonUp += Chrome_PreviewMouseLeftButtonUp;
            // Right-clicking the selection frame opens the item's own context menu.
            chrome.SetBinding(ContextMenuProperty, new Binding("ContextMenu") { Source = this });
            // The adorner layer is usually only reachable once the item is loaded, so the chrome
            // is attached and its visibility set again at that point.
            Loaded += (s, e) => RefreshChrome();
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(InformationBase), new PropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InformationBase item = (InformationBase)d;
            // Each selection change shows or hides the chrome, and attaches it first if that has
            // not happened yet.
            item.RefreshChrome();
            // 取消选中时结束框内的文字编辑（焦点离开编辑框）
            if (!item.IsSelected && item.IsKeyboardFocusWithin)
                item.Focus();
        }

        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(InformationBase), new PropertyMetadata(false));

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        // 编辑中 chrome 的内部让开，框内的控件可用
        private bool Editing
        {
            // True when IsEditing is set, or when keyboard focus is on a descendant such as an
            // inner text box rather than on the item itself.
            get { return IsEditing || IsKeyboardFocusWithin && !IsKeyboardFocused; }
        }

        /// <summary>
        /// Size of the area the box may occupy. Moves and resizes keep the box within
        /// 0..HorizontalScope by 0..VerticalScope.
        /// </summary>
        public double HorizontalScope { get; set; }
        public double VerticalScope { get; set; }

        /// <summary>
        /// All four events are raised through Raise with a null old value and this item as the new
        /// value.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> MoveCompeleted;
        public event RoutedPropertyChangedEventHandler<object> MoveRect;
        public event RoutedPropertyChangedEventHandler<object> CloseSelf;
        public event RoutedPropertyChangedEventHandler<object> ToEdit;

        private void Raise(RoutedPropertyChangedEventHandler<object> handler)
        {
            if (handler != null)
                handler(this, new RoutedPropertyChangedEventArgs<object>(null, this));
        }

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        /// <summary>
        /// 记录本次抬起；若距上次抬起在系统双击时间内则返回 true。
        /// </summary>
        protected bool SetMouseTime()
        {
            DateTime now = DateTime.Now;
            // With a 500 ms double-click time, ups at 0 ms and 300 ms return false and then true.
            // After true, lastUp is reset, so a third up at 600 ms returns false instead of
            // counting as another double click.
            bool twice = (now - lastUp).TotalMilliseconds <= GetDoubleClickTime();
            lastUp = twice ? DateTime.MinValue : now;
            return twice;
        }

        /// <summary>
        /// Derived boxes can override this. The base version releases the chrome's mouse capture
        /// and raises the end-of-drag events.
        /// </summary>
        public virtual void Chrome_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            chrome.EndDrag(e);
        }

        public void RefreshChrome()
        {
            // The chrome has no visual parent until it is placed in a layer. If there is no layer
            // yet, it stays detached until a later refresh.
            if (VisualTreeHelper.GetParent(chrome) == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                    layer.Add(chrome);
            }
            chrome.Visibility = IsSelected ? Visibility.Visible : Visibility.Collapsed;
            chrome.InvalidateVisual();
        }

        private class Chrome : Adorner
        {
            /// <summary>
            /// S is both the width of the edge band and the handle size. MIN is the smallest width
            /// or height a resize may leave. CLOSE is the zone code for the close box.
            /// </summary>
            private const double S = 6, MIN = 30;
            private const int CLOSE = 16;
            private readonly InformationBase item;
            private int zone;
            private bool moved;
            private Point start;
            private Rect from;

            public Chrome(InformationBase item) : base(item)
            {
                this.item = item;
            }

            private Rect CloseBox
            {
                // A 14 by 14 square placed S from the top and right edges. For a box 200 wide it
                // spans x 180 to 194 and y 6 to 20.
                get { return new Rect(item.RenderSize.Width - S - 14, S, 14, 14); }
            }

            // 0 内部（移动），1 左 2 上 4 右 8 下（缩放），16 关闭
            private int Zone(Point p)
            {
                if (CloseBox.Contains(p))
                    return CLOSE;
                Size s = item.RenderSize;
                // Bits combine at corners. In a 200 by 100 box, point (2,3) gives 1|2 = 3
                // (top-left) and point (198,50) gives 4. The close box is tested first, so it wins
                // over the edge band.
                return (p.X < S ? 1 : 0) | (p.Y < S ? 2 : 0) | (p.X > s.Width - S ? 4 : 0) | (p.Y > s.Height - S ? 8 : 0);
            }

            protected override void OnRender(DrawingContext dc)
            {
                Rect r = new Rect(item.RenderSize);
                Pen pen = new Pen(Brushes.DodgerBlue, 1);
                dc.DrawRectangle(Brushes.Transparent, pen, r);
                // Eight handles sit on a 3 by 3 grid of corners and edge midpoints. i % 3 picks
                // the column and i / 3 the row, and index 4, the centre, is skipped.
                for (int i = 0; i < 9; i++)
                {
                    if (i != 4)
                        dc.DrawRectangle(Brushes.White, pen, new Rect(r.Width * (i % 3) / 2 - S / 2, r.Height * (i / 3) / 2 - S / 2, S, S));
                }
                Rect c = CloseBox;
                Pen red = new Pen(Brushes.Red, 1.5);
                dc.DrawRectangle(Brushes.White, pen, c);
                dc.DrawLine(red, new Point(c.Left + 3, c.Top + 3), new Point(c.Right - 3, c.Bottom - 3));
                dc.DrawLine(red, new Point(c.Right - 3, c.Top + 3), new Point(c.Left + 3, c.Bottom - 3));
            }

            protected override HitTestResult HitTestCore(PointHitTestParameters p)
            {
                // While editing, the inside gives no hit, so clicks reach the controls in the box.
                // The edges and the close box still respond.
                return item.Editing && Zone(p.HitPoint) == 0 ? null : base.HitTestCore(p);
            }

            protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                e.Handled = true;
                if (e.ClickCount == 2)
                {
                    item.Raise(item.ToEdit);
                    return;
                }
                zone = Zone(e.GetPosition(this));
                // Positions are measured against the parent, which does not move with the item, so
                // the offset stays valid while the box moves.
                start = e.GetPosition(VisualTreeHelper.GetParent(item) as UIElement);
                from = new Rect(Canvas.GetLeft(item), Canvas.GetTop(item), item.ActualWidth, item.ActualHeight);
                moved = false;
                CaptureMouse();
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                if (!IsMouseCaptured)
                {
                    int z = Zone(e.GetPosition(this));
                    // 3 and 12 are the top-left and bottom-right corners, 6 and 9 the other two
                    // corners, 1 and 4 the side edges, and anything else is the top or bottom
                    // edge.
                    Cursor = z == CLOSE ? Cursors.Hand : z == 0 ? Cursors.SizeAll : z == 3 || z == 12 ? Cursors.SizeNWSE
                        : z == 6 || z == 9 ? Cursors.SizeNESW : z == 1 || z == 4 ? Cursors.SizeWE : Cursors.SizeNS;
                    return;
                }
                if (zone == CLOSE)
                    return;
                // Each step recomputes from the press rectangle and the total offset, so small
                // errors do not add up.
                Vector d = e.GetPosition(VisualTreeHelper.GetParent(item) as UIElement) - start;
                double x1 = from.Left, y1 = from.Top, x2 = from.Right, y2 = from.Bottom;
                double w = item.HorizontalScope, h = item.VerticalScope;
                if (zone == 0)
                {
                    // With x1 = 10, x2 = 110, w = 200 and d.X = -30, max(-10, min(-30, 90)) gives
                    // -10, so the box stops at x1 = 0.
                    d.X = Math.Max(-x1, Math.Min(d.X, w - x2));
                    d.Y = Math.Max(-y1, Math.Min(d.Y, h - y2));
                    x1 += d.X; x2 += d.X; y1 += d.Y; y2 += d.Y;
                }
                // Each edge stays inside the area and at least MIN from the opposite edge. With x2
                // = 110, dragging the left edge to 95 gives min(95, 80) = 80, so the width is 30.
                if ((zone & 1) != 0) x1 = Math.Max(0, Math.Min(x1 + d.X, x2 - MIN));
                if ((zone & 2) != 0) y1 = Math.Max(0, Math.Min(y1 + d.Y, y2 - MIN));
                if ((zone & 4) != 0) x2 = Math.Min(w, Math.Max(x2 + d.X, x1 + MIN));
                if ((zone & 8) != 0) y2 = Math.Min(h, Math.Max(y2 + d.Y, y1 + MIN));
                Canvas.SetLeft(item, x1);
                Canvas.SetTop(item, y1);
                item.Width = x2 - x1;
                item.Height = y2 - y1;
                moved = true;
                item.Raise(item.MoveRect);
            }

            public void EndDrag(MouseButtonEventArgs e)
            {
                if (!IsMouseCaptured)
                    return;
                ReleaseMouseCapture();
                // Close is raised only when both the press and the release fall on the close box.
                // A drag that moved raises MoveCompeleted, and a click with no movement raises
                // nothing.
                if (zone == CLOSE && Zone(e.GetPosition(this)) == CLOSE)
                    item.Raise(item.CloseSelf);
                else if (moved)
                    item.Raise(item.MoveCompeleted);
            }
        }
    }
}
