/*
 * Hosts the measurement shapes as visual children of a Canvas and turns left-button mouse input
 * into drawing, selecting, moving and resizing them, according to the current Tool. A press
 * records the clamped point. It then either selects through Select or adds a new shape through
 * Add, which sets _active and _handle. Mouse moves then drive MoveHandle or Shift on _active, or
 * on the trailing vertex of _polyLine, and the release clears _active. Every shape gets its clip,
 * scale and flip from Refresh, so RefreshClip must run after any size, zoom or flip change.
 * Removal goes through Remove, which raises ObjectDeleted for each shape only after all of them
 * are gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// 分析画布：显示 graphicsList 中的图形，按 Tool 处理鼠标（绘制、选择、移动、调整大小）
    /// </summary>
    public class DrawingCanvas : Canvas
    {
        public delegate void ObjectDeletedEventHandler(int objectId);

        /// <summary>
        /// 每删除一个图形触发一次
        /// </summary>
        public event ObjectDeletedEventHandler ObjectDeleted;

        /// <summary>
        /// Backing store for the visual children: VisualChildrenCount and GetVisualChild read it,
        /// so a shape renders only while it is in this list. List order is paint order, so the last
        /// item is drawn on top and Select tests it first.
        /// </summary>
        public readonly VisualCollection graphicsList;

        private readonly MenuItem _deleteItem = new MenuItem { Header = "Delete" };
        private readonly MenuItem _deleteAllItem = new MenuItem { Header = "Delete All" };
        private ToolType _tool;
        private GraphicsBase _active;       // 正在绘制、移动或调整的图形
        private int _handle = -1;           // 拖动的控制点，-1 为整体移动
        /// <summary>
        /// Pointer position at the press; during a whole-shape move it advances only by the shift
        /// actually applied.
        /// </summary>
        private Point _last;
        private GraphicsPolyLine _polyLine; // 正在绘制的多边形，最后一点随鼠标移动
        private bool _discarded;            // 双击结束时点数不足，多边形已丢弃
        /// <summary>
        /// Values set by FlipGraphics and copied onto each shape by Refresh; both start at 1,
        /// meaning no flip.
        /// </summary>
        private int _flipX = 1;
        private int _flipY = 1;

        public DrawingCanvas()
        {
            // The collection is owned by this canvas, so adding a shape to it makes that shape a
            // visual child of the canvas.
            graphicsList = new VisualCollection(this);
            Focusable = true; // 点击后取得焦点，视图的 Delete 键可以删除选中图形
            _deleteItem.Click += (s, e) => Delete();
            _deleteAllItem.Click += (s, e) => DeleteAll();
            ContextMenu = new ContextMenu { Items = { _deleteItem, _deleteAllItem } };
        }

        public ToolType Tool
        {
            get { return _tool; }
            set
            {
                // 换工具时丢弃未完成的多边形
                if (_polyLine != null)
                {
                    // The unfinished polygon disappears without raising ObjectDeleted, unlike
                    // removal through Delete or DeleteAll.
                    graphicsList.Remove(_polyLine);
                    _polyLine = null;
                }
                _tool = value;
            }
        }

        public double LineWidth { get; } = 2;

        public Color ObjectColor { get; } = Colors.White;

        /// <summary>
        /// 画布到窗口的缩放比例（Viewbox 与缩放变换），线宽、字号除以它后在屏幕上不变
        /// </summary>
        public double ActualScale
        {
            get
            {
                Visual root = PresentationSource.FromVisual(this)?.RootVisual;
                // Maps a 1×1 canvas square to the root visual and takes its width as the scale.
                // For example, a Viewbox that doubles the canvas gives 2, so a LineWidth of 2
                // becomes 1 canvas unit and still shows 2 pixels wide.
                double scale = root == null ? 1 : TransformToAncestor(root).TransformBounds(new Rect(0, 0, 1, 1)).Width;
                // Falls back to 1 when the canvas is not attached or the width is 0, which keeps
                // the divisions by ActualScale in the shapes finite.
                return scale > 0 ? scale : 1;
            }
        }

        /// <summary>
        /// 按画布大小重新裁剪并重画全部图形
        /// </summary>
        public void RefreshClip()
        {
            // One clip geometry covering the whole canvas is shared by every shape.
            RectangleGeometry clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
            double scale = ActualScale;
            foreach (GraphicsBase g in graphicsList)
            {
                Refresh(g, clip, scale);
            }
        }

        /// <summary>
        /// The selection is copied to a list first, so removal does not change the collection while
        /// it is being enumerated.
        /// </summary>
        public void Delete() => Remove(graphicsList.Cast<GraphicsBase>().Where(g => g.IsSelected).ToList());

        public void DeleteAll() => Remove(graphicsList.Cast<GraphicsBase>().ToList());

        /// <summary>
        /// 图像翻转后调用（画布随图像翻转），文字与标记反向翻转
        /// </summary>
        public void FlipGraphics(int scaleX, int scaleY)
        {
            _flipX = scaleX;
            _flipY = scaleY;
            RefreshClip();
        }

        /// <summary>
        /// 右键菜单文字：删除、全部删除
        /// </summary>
        public void SetLanguage(string[] texts)
        {
            _deleteItem.Header = texts[0];
            _deleteAllItem.Header = texts[1];
        }

        protected override int VisualChildrenCount => graphicsList.Count;

        protected override Visual GetVisualChild(int index) => graphicsList[index];

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A resize changes the clip rectangle, so every shape is clipped again and redrawn.
            RefreshClip();
        }

        // 在视图的 MouseLeftButtonDown/Up 处理之前执行：抬起时新图形已是 graphicsList 的最后一项
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            Point p = Clamp(e.GetPosition(this));
            _last = p;
            // Clears the state of the previous gesture. Tools that add no draggable shape leave
            // _active null, so nothing is captured.
            _active = null;
            _handle = -1;
            switch (Tool)
            {
                case ToolType.Pointer:
                    Select(p);
                    break;
                case ToolType.Cross:
                    // A cross is complete after one click and is not dragged, so _active stays
                    // null.
                    Add(new GraphicsCross(p, 12, LineWidth, ObjectColor, ActualScale));
                    break;
                case ToolType.Line:
                    // Starts as a zero-length line with both ends at p. Handle 1 is End, so the
                    // drag moves End.
                    _active = Add(new GraphicsLine(p, p, LineWidth, ObjectColor, ActualScale));
                    _handle = 1;
                    break;
                case ToolType.Rect:
                    // Starts as a zero-size rectangle; handle 2 is the (Right, Bottom) corner.
                    // Dragging it left or up still works because Bounds normalizes the corners.
                    _active = Add(new GraphicsRectangle(p.X, p.Y, p.X, p.Y, LineWidth, ObjectColor, ActualScale));
                    _handle = 2;
                    break;
                case ToolType.Ellipse:
                    _active = Add(new GraphicsEllipse(p.X, p.Y, p.X, p.Y, LineWidth, ObjectColor, ActualScale));
                    _handle = 2;
                    break;
                case ToolType.PolyLine:
                    // ClickCount lets AddVertex tell a single click, which adds a vertex, from the
                    // second press of a double-click, which finishes the polygon.
                    AddVertex(p, e.ClickCount);
                    break;
            }
            if (_active != null)
            {
                // Capture keeps move and release events coming while the pointer leaves the canvas
                // during a drag.
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = Clamp(e.GetPosition(this));
            // The trailing polygon point follows the mouse whether or not a button is pressed.
            if (_polyLine != null)
            {
                _polyLine.MoveHandle(_polyLine.Points.Count - 1, p);
                _polyLine.Draw();
            }
            else if (_active != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // A handle index means a resize; -1 means the whole shape moves.
                if (_handle >= 0)
                {
                    _active.MoveHandle(_handle, p);
                }
                else
                {
                    // 整体移动，不移出画布
                    Rect b = _active.Bounds;
                    // Clamps the step so the bounds stay inside the canvas. Example: width 640,
                    // Bounds Left 10 and Right 100, pointer 30 left of _last: dx = max(-10,
                    // min(-30, 539)) = -10, so the shape stops at x 0.
                    double dx = Math.Max(-b.Left, Math.Min(p.X - _last.X, ActualWidth - 1 - b.Right));
                    double dy = Math.Max(-b.Top, Math.Min(p.Y - _last.Y, ActualHeight - 1 - b.Bottom));
                    _active.Shift(dx, dy);
                    // _last moves by the applied dx, not to p. Once a shape is stopped at an edge,
                    // the pointer must travel back the clipped distance before the shape follows
                    // again.
                    _last.Offset(dx, dy);
                }
                _active.Draw();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // 多边形未完成（或已丢弃）时不让视图把最后一项当作新图形
            if (_polyLine != null || _discarded)
            {
                e.Handled = true;
            }
            // _discarded lasts only for the release that follows the discarding double-click.
            _discarded = false;
            _active = null;
            // Runs on every release, including presses that never captured the mouse.
            ReleaseMouseCapture();
        }

        /// <summary>
        /// Keeps p within [0, ActualWidth-1] × [0, ActualHeight-1]. For example, x 700 on a
        /// 640-wide canvas becomes 639 and x -3 becomes 0.
        /// </summary>
        private Point Clamp(Point p) => new Point(Math.Max(0, Math.Min(p.X, ActualWidth - 1)), Math.Max(0, Math.Min(p.Y, ActualHeight - 1)));

        private GraphicsBase Add(GraphicsBase g)
        {
            // Sets clip, scale and flip before the shape joins graphicsList, so its first visible
            // frame already uses the current settings.
            Refresh(g, new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight)), ActualScale);
            graphicsList.Add(g);
            return g;
        }

        private void Refresh(GraphicsBase g, Geometry clip, double scale)
        {
            g.Clip = clip;
            g.ActualScale = scale;
            g.FlipX = _flipX;
            g.FlipY = _flipY;
            g.Draw();
        }

        // 先找已选图形的控制点，再找最上面被点中的图形（最高/最低温标记不可选）
        private void Select(Point p)
        {
            // Reversed so the shape added last, which is drawn on top, is checked first. Triangles
            // are left out of both the hit test and the deselect loop, so their IsSelected never
            // changes here.
            List<GraphicsBase> list = graphicsList.Cast<GraphicsBase>()
                .Where(g => g.GetGraphicsType() != GraphicsBase.GraphicsTypes.Triangle).Reverse().ToList();
            // A handle on an already selected shape wins first: the selection stays as it is and
            // the drag resizes that shape.
            _active = list.FirstOrDefault(g => g.IsSelected && g.HandleAt(p) >= 0);
            if (_active != null)
            {
                _handle = _active.HandleAt(p);
                return;
            }
            // Null when nothing is hit, in which case the loop below deselects everything.
            _active = list.FirstOrDefault(g => g.IsHit(p));
            foreach (GraphicsBase g in list)
            {
                // Assigns only when the value changes, because the IsSelected setter redraws the
                // shape every time.
                if (g.IsSelected != (g == _active))
                {
                    g.IsSelected = g == _active;
                }
            }
        }

        // 单击加顶点，双击结束；少于 3 个顶点则丢弃
        private void AddVertex(Point p, int clickCount)
        {
            if (_polyLine == null)
            {
                // Starts with [p, p]: the first vertex plus a trailing point that follows the
                // mouse.
                _polyLine = (GraphicsPolyLine)Add(new GraphicsPolyLine(new[] { p, p }, LineWidth, ObjectColor, ActualScale));
                return;
            }
            GraphicsPolyLine polyLine = _polyLine;
            // Drops the trailing point; a single click then adds p as a fixed vertex and a fresh
            // trailing point.
            polyLine.Points.RemoveAt(polyLine.Points.Count - 1);
            if (clickCount == 1)
            {
                polyLine.Points.Add(p);
                polyLine.Points.Add(p);
            }
            else
            {
                // A double-click arrives as a ClickCount 1 press followed by a ClickCount 2 press.
                // Clicking A and B, then double-clicking C, gives [A,A], [A,B,B], [A,B,C,C], then
                // [A,B,C], which is kept. Double-clicking at B instead ends with [A,B], which is
                // discarded.
                _polyLine = null;
                if (polyLine.Points.Count < 3)
                {
                    graphicsList.Remove(polyLine);
                    // Flags the following release so it is marked handled.
                    _discarded = true;
                }
            }
            polyLine.Draw();
        }

        private void Remove(List<GraphicsBase> list)
        {
            foreach (GraphicsBase g in list)
            {
                graphicsList.Remove(g);
            }
            // Clears _polyLine when the unfinished polygon was deleted, so later moves and clicks
            // do not edit a shape that is no longer shown.
            if (list.Contains(_polyLine))
            {
                _polyLine = null;
            }
            foreach (GraphicsBase g in list)
            {
                // Raised only after every removal, so handlers see the final graphicsList.
                ObjectDeleted?.Invoke(g.Id);
            }
        }
    }
}
