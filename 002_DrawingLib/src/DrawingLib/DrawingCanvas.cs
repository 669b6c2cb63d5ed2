/*
 * Turns a WPF Canvas into an editor that runs in drawing mode or selection mode, chosen by
 * IsDrawable. In drawing mode a left press creates an arrow or a box according to
 * DrawingGraphicType. Mouse moves stretch it from the shared startPoint, and release fixes its
 * size and raises OnDrawUp. In selection mode the same three handlers instead clear the selection,
 * drag a dashed rubber band and mark each arrow or box it touches. Boxes added through AddRect
 * report move, close, click and edit back to the canvas, which forwards them as its own public
 * events.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Collections.Generic;
namespace DrawingLib
{
    public class DrawingCanvas : Canvas
    {
        /// <summary>
        /// True only between a drawing-mode press that created a shape and the matching release;
        /// move and release do no drawing work while it is false.
        /// </summary>
        private bool isDrawing = false;
        /// <summary>
        /// Press position in canvas coordinates, shared by both modes: the fixed corner that a new
        /// shape or the rubber band grows from.
        /// </summary>
        private Point startPoint;
        private Point movePoint;
        /// <summary>
        /// Box being drawn; each drawing press that makes a box replaces it, and it stays
        /// referenced after release.
        /// </summary>
        private InformationBase infoRect;
        /// <summary>
        /// Box last clicked in selection mode; cleared on each empty-canvas press and passed as the
        /// sender of OnDragMove.
        /// </summary>
        private InformationBase selectRect = null;
        private InformationArrow infoArr;
        /// <summary>
        /// Dashed rubber-band rectangle, non-null only while a selection drag is in progress;
        /// release removes it from Children and resets it to null.
        /// </summary>
        private Rectangle selectBorder = null;
        /// <summary>
        /// True selects drawing mode, false selection mode; the handlers read it on every mouse
        /// event, so a switch takes effect on the next press.
        /// </summary>
        public bool IsDrawable
        {
            get { return (bool)GetValue(IsDrawableProperty); }
            set { SetValue(IsDrawableProperty, value); }
        }
        /// <summary>
        /// Swaps the cursor to a pen for drawing mode and an arrow for selection mode. WPF does not
        /// call this callback for the default value, so the pen cursor appears only after the
        /// property has actually changed.
        /// </summary>
        private static void IsDrawableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingCanvas g = d as DrawingCanvas;
            if (g != null)
            {
                if ((bool)e.NewValue)
                {
                    g.Cursor = Cursors.Pen;
                }
                else
                {
                    g.Cursor = Cursors.Arrow;
                }

            }
        }
        /// <summary>
        /// When true, each finished shape switches the canvas back to selection mode, so drawing
        /// another shape needs IsDrawable set to true again.
        /// </summary>
        public bool IsDrawOnce
        {
            get { return (bool)GetValue(IsDrawOnceProperty); }
            set { SetValue(IsDrawOnceProperty, value); }
        }
        /// <summary>
        /// Decides which element a drawing press creates; with the default NONE, or any value other
        /// than the four handled, a press draws nothing.
        /// </summary>
        public GrapicsTypes DrawingGraphicType
        {
            get { return (GrapicsTypes)GetValue(DrawingGraphicTypeProperty); }
            set { SetValue(DrawingGraphicTypeProperty, value); }
        }

        /// <summary>
        /// Override the prototype.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e) 
        {
            // Builds a 4 by 4 square around the pointer; if it overlaps any box's bounds, the
            // canvas menu is suppressed so only the box's own menu, opened by
            // Rect_MouseRightButtonDown, shows.
            Point screenPos = Mouse.GetPosition(this);
            Vector offset = new Vector(2, 2);
            RectangleGeometry screenRectGeo = new RectangleGeometry(new Rect(screenPos - offset, screenPos + offset));
             
            foreach (var x in this.Children)
            {
                if (x is InformationBase)
                {
                    InformationBase child = (InformationBase)x;
                    // Box bounds are its Canvas.Left and Top plus its rendered size, the same test
                    // the rubber band uses on release.
                    Geometry tempGeo = new RectangleGeometry(new Rect(new Point(Canvas.GetLeft(child), Canvas.GetTop(child)), child.RenderSize));
                    if (screenRectGeo.FillContainsWithDetail(tempGeo) != IntersectionDetail.Empty)
                    {
                        e.Handled = true;
                        break;
                    }
                }
            }
            base.OnContextMenuOpening(e);
        }

        /// <summary>
        /// 初始化对象
        /// </summary>
        int MINWIDTH = 30;
        /// <summary>
        /// Drawn boxes smaller than these on either axis are enlarged on release; for example, a 10
        /// by 5 drag becomes 30 by 30.
        /// </summary>
        int MINHEIGHT = 30;
        /// <summary>
        /// Applied only in the constructor body, so setting these afterwards, even in an object
        /// initializer, does not resize the canvas.
        /// </summary>
        public int DefaultHeight = 945;
        public int DefaultWidth = 765;
        public DrawingCanvas()
        {
            // Move and release use tunneling Preview events, so they arrive even over children
            // that handle the mouse. The press uses the bubbling event, so a box that marks it
            // handled stops the canvas from clearing the selection.
            base.MouseLeftButtonDown += new MouseButtonEventHandler(this.Canvas_MouseLeftButtonDown);
            base.PreviewMouseMove += new MouseEventHandler(this.Canvas_PreviewMouseMove);
            base.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(this.Canvas_PreviewMouseLeftButtonUp);
            this.Height = DefaultHeight;
            this.Width = DefaultWidth;
            // A transparent rather than null background makes empty areas hit-testable, so presses
            // on blank canvas reach these handlers.
            this.Background = Brushes.Transparent;
        }
        /// <summary>
        /// 鼠标左键按下时，开始绘图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

           
            // Selection mode: clear every arrow and box, then start a rubber band.
            if (!this.IsDrawable)
            {
                
                try
                {
                    // Children are first copied into typed lists and their state is changed
                    // afterwards; any exception during clearing is caught so the rubber band still
                    // starts.
                    Canvas ntemp = (sender as Canvas);
                    List<InformationArrow> aList = new List<InformationArrow>();
                    List<InformationBase> bList = new List<InformationBase>();
                    for (int i = 0; i < ntemp.Children.Count; ++i)
                    {
                        if (ntemp.Children[i] is InformationArrow)
                        {
                            aList.Add((InformationArrow)ntemp.Children[i]);
                        }
                        else if (ntemp.Children[i] is InformationBase)
                        {
                            bList.Add((InformationBase)ntemp.Children[i]);
                        }
                    }
                    foreach (InformationArrow tmpArrow in aList)
                        tmpArrow.IsSelected = false;

                    foreach (InformationBase tmpRect in bList)
                    {
                            tmpRect.IsSelected = false;
                            // IsEditing is also cleared here, which ends in-place editing;
                            // UnSelectAll does not clear it.
                            tmpRect.IsEditing = false;
                    }
                    // A null sender tells OnSelectionChanged listeners that the selection is now
                    // empty.
                    this.SelectionChanged(null, null);
                }
                catch (Exception) { }
                selectRect = null;

                // Only one rubber band may exist; a border still in Children from an unfinished
                // drag is kept along with its old start point.
                if (selectBorder == null || !(sender as Canvas).Children.Contains(selectBorder))
                {
                    startPoint = e.GetPosition(sender as Canvas);//events elements in canvas

                    selectBorder = new Rectangle()
                    {
                        StrokeThickness = 1,
                        Stroke = Brushes.Red,
                        StrokeDashArray = new DoubleCollection() { 2, 3 }//dot line
                    };
                    // The band starts with zero size at the press point, and mouse moves give it
                    // its size.
                    Canvas.SetLeft(selectBorder, startPoint.X);
                    Canvas.SetTop(selectBorder, startPoint.Y);
                    this.Children.Add(selectBorder);
                }
                return;

            }
            else  if (e.ClickCount < 2)
            {
                // Drawing mode: the second press of a double click starts nothing, while a first
                // press records the start point and creates the shape.
                isDrawing = true;
                startPoint = e.GetPosition(sender as Canvas);
                if (DrawingGraphicType == GrapicsTypes.ARROW)
                {
                    // The arrow starts as a zero-length line and moves drag only its EndPoint. It
                    // is added directly rather than through AddArrow, and its thumbs are added on
                    // release.
                    infoArr = new InformationArrow()
                    {
                        StartPoint = startPoint,
                        EndPoint = startPoint,
                        Stroke = Brushes.Red,
                        StrokeThickness = 2
                    };
                    infoArr.OnMouseDownSelected += new EventHandler(InfoArr_OnMouseDownSelected);
                    this.Children.Add(infoArr);
                    return;
                }
                else if (DrawingGraphicType == GrapicsTypes.IMAGE)
                {
                    infoRect = new InformationImage();
                }
                else if (DrawingGraphicType == GrapicsTypes.TEXTAREA)
                {
                    infoRect = new InformationTextArea();
                }
                else if (DrawingGraphicType == GrapicsTypes.CONTENT)
                {
                    infoRect = new InformationContent()
                    {
                        BorderBrush = Brushes.Gray,
                        BorderThickness = new Thickness(1)
                    };
                }
                else
                {
                    // This type has no shape to draw, so isDrawing stays false and the drag is
                    // ignored.
                    isDrawing = false;
                    return;
                }
                // AddRect wires the box's events and adds it to Children before it is positioned
                // at the press point.
                AddRect(infoRect);
                Canvas.SetLeft(infoRect, startPoint.X);
                Canvas.SetTop(infoRect, startPoint.Y);
            }
        }
        private void Canvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            if (!this.IsDrawable)
            {
               
                // The band is normalized so its top-left is the smaller of the press and current
                // coordinates; press (100,80) and pointer (40,120) give Left 40, Top 80, and a
                // size of 60 by 40.
                movePoint = e.GetPosition(sender as Canvas);
                if (selectBorder != null)
                {
                    Canvas.SetLeft(selectBorder, movePoint.X > startPoint.X ? startPoint.X : movePoint.X);
                    Canvas.SetTop(selectBorder, movePoint.Y > startPoint.Y ? startPoint.Y : movePoint.Y);
                    selectBorder.Width = Math.Abs(movePoint.X - startPoint.X);
                    selectBorder.Height = Math.Abs(movePoint.Y - startPoint.Y);
                }
                return;
            }
          
            else if (isDrawing)
            {
                movePoint = e.GetPosition(sender as Canvas);
                if (DrawingGraphicType == GrapicsTypes.ARROW)
                {
                    // Arrows keep their start fixed and follow the pointer with the end point, so
                    // direction is kept instead of normalized.
                    infoArr.EndPoint = movePoint;
                    return;
                }
                // Same normalization as the rubber band, so a box can be dragged out upward or
                // leftward.
                Canvas.SetLeft(infoRect, (movePoint.X > startPoint.X ? startPoint.X : movePoint.X));
                Canvas.SetTop(infoRect, (movePoint.Y > startPoint.Y ? startPoint.Y : movePoint.Y));
                infoRect.Width = Math.Abs(movePoint.X - startPoint.X);
                infoRect.Height = Math.Abs(movePoint.Y - startPoint.Y);
            }
        }
        private void Canvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            if (!this.IsDrawable)
            {
                
                // Finishes a rubber band by hit-testing arrows and boxes against the dragged area,
                // then raises OnSelectionChanged with the hits.
                if (selectBorder != null)
                {
                    List<FrameworkElement> selectItems = new List<FrameworkElement>();
                    // Rect(Point, Point) normalizes any drag direction itself; the release
                    // position, not the last move, defines the area.
                    RectangleGeometry selectGeo = new RectangleGeometry(new Rect(startPoint, e.GetPosition(this)));

                    List<FrameworkElement> tmpItems = new List<FrameworkElement>();

                    for (int i = 0; i < this.Children.Count; ++i)
                    {
                        if (this.Children[i] is InformationArrow)
                        {
                            tmpItems.Add((InformationArrow)this.Children[i]);
                        }
                        else if (this.Children[i] is InformationBase && !(this.Children[i] is InformationTag))
                        {
                            // InformationTag boxes are left out of rubber-band selection.
                            tmpItems.Add((InformationBase)this.Children[i]);
                        }
                    }
                    foreach (FrameworkElement item in tmpItems)
                    {
                        Geometry tempGeo;
                        if (item is InformationArrow) 
                        {
                            // Arrows are tested by their rendered line geometry, so the band must
                            // touch the stroke itself rather than a bounding box.
                            tempGeo = ((InformationArrow)item).RenderedGeometry;
                            // Any overlap counts, because Empty means the two geometries do not
                            // meet at all; partial coverage selects.
                            if (selectGeo.FillContainsWithDetail(tempGeo) != IntersectionDetail.Empty)
                            {
                                ((InformationArrow)item).IsSelected = true;
                                selectItems.Add(item);
                            }
                        }
                        else if (item is InformationBase)
                        {
                            InformationBase child = (InformationBase)item;
                            tempGeo= new RectangleGeometry(new Rect(new Point(Canvas.GetLeft(child),Canvas.GetTop(child)), child.RenderSize));
                            if (selectGeo.FillContainsWithDetail(tempGeo) != IntersectionDetail.Empty)
                            {
                                ((InformationBase)item).IsSelected = true;
                                selectItems.Add(item);
                            }
                        }
                        
                    }
                    // The sender here is the list of hit elements, possibly empty, unlike the
                    // single element or null sent elsewhere.
                    SelectionChanged(selectItems, null);

                    this.Children.Remove(selectBorder);
                    selectBorder = null;
                }

                return;
            }
            if (isDrawing)
            {
                if (DrawingGraphicType == GrapicsTypes.ARROW)
                {
                    // On release the arrow gets its thumbs, then OnDrawUp reports the finished
                    // arrow.
                    infoArr.AddThumb();
                    DrawUp(infoArr);
                }
                else
                {
                    // Enforce the minimum size, then pull the box back inside the canvas; with
                    // ActualWidth 765, Left 750 and Width 30, Left becomes 735.
                    infoRect.Width = infoRect.Width < MINWIDTH ? MINWIDTH : infoRect.Width;
                    infoRect.Height = infoRect.Height < MINHEIGHT ? MINHEIGHT : infoRect.Height;
                    if (Canvas.GetLeft(infoRect) + infoRect.Width > this.ActualWidth)
                        Canvas.SetLeft(infoRect, this.ActualWidth - infoRect.Width);
                    if (Canvas.GetTop(infoRect) + infoRect.Height > this.ActualHeight)
                        Canvas.SetTop(infoRect, this.ActualHeight - infoRect.Height);
                    // The chrome is refreshed once the final size is known, then OnDrawUp is
                    // raised.
                    infoRect.RefreshChrome();
                    DrawUp(infoRect);

                }
                if (this.IsDrawOnce == true)
                {
                    // Leaving drawing mode fires IsDrawableChanged, which restores the arrow
                    // cursor.
                    this.IsDrawable = false;
                }
                isDrawing = false;
            }
        }

        #region doing for each rectangle
        /// <summary>
        /// fill in move about reference
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoRect_MoveCompeleted(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Reports selectRect, the last clicked box, rather than the sender; it is null if the
            // empty canvas was pressed since then.
            DragMove(selectRect);
        }
        private void InfoRect_MoveRect(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            return;
        }
        /// <summary>
        /// 关闭自身，并删除对应参考线的内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoRect_CloseSelf(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The box is removed first, then OnDeleteRect is raised so listeners can drop data
            // tied to it.
            InformationBase temp = sender as InformationBase;
            this.Children.Remove(temp);
            DeleteRect(temp);
        }
        /// <summary>
        /// 触碰到矩形后，矩形的是否已经选中，如果选择了是的话就把当前的矩形标记为已选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InformationRectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ignored in drawing mode, so the press bubbles to the canvas and starts a new shape
            // over the box.
            if (IsDrawable)
                return;
            InformationBase temp = sender as InformationBase;

            // Marks only this box and leaves other selections as they are. Handling the event
            // keeps the canvas press handler from clearing them and starting a rubber band.
            temp.IsSelected = true;
            temp.RefreshChrome();
            selectRect = temp;
            SelectionChanged(sender, e);
            e.Handled = true;
        }

        private void InfoArr_OnMouseDownSelected(object sender, EventArgs e)
        {
            // Forwards an arrow's own selection event to OnSelectionChanged with the arrow as
            // sender.
            SelectionChanged(sender, e);
        }


        /// <summary>
        /// 表示参考线的内容更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InformationRectangle_ToEdit(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            ToEdit(sender);
        }

        /// <summary>
        /// 添加箭头
        /// </summary>
        /// <param name="arrow"></param>
        public void AddArrow(InformationArrow arrow)
        {
            // Subscribes to the arrow's selection event, adds the arrow, then calls AddThumb once
            // the arrow is in Children.
            arrow.OnMouseDownSelected += new EventHandler(InfoArr_OnMouseDownSelected);
            this.Children.Add(arrow);
            arrow.AddThumb();//add the four points
        }
        /// <summary>
        /// Standard way to add a box: wires its move, close, click, edit, right-click and
        /// double-click events to this canvas and gives it the shared InformationMenu.
        /// </summary>
        public void AddRect(InformationBase rect)
        {
            rect.MoveCompeleted += new RoutedPropertyChangedEventHandler<object>(InfoRect_MoveCompeleted);
            rect.MoveRect += new RoutedPropertyChangedEventHandler<object>(InfoRect_MoveRect);
            rect.CloseSelf += new RoutedPropertyChangedEventHandler<object>(InfoRect_CloseSelf);
            rect.MouseLeftButtonDown += new MouseButtonEventHandler(InformationRectangle_MouseDown);
            rect.ToEdit += new RoutedPropertyChangedEventHandler<object>(InformationRectangle_ToEdit);
            rect.ContextMenu = InformationMenu;
            rect.MouseRightButtonDown += new MouseButtonEventHandler(Rect_MouseRightButtonDown);
            // Scopes use the declared Width and Height, 765 by 945 by default, not the rendered
            // size.
            rect.HorizontalScope = this.Width;
            rect.VerticalScope = this.Height;
            rect.MouseDoubleClick += new MouseButtonEventHandler(Rect_MouseDoubleClick);
            this.Children.Add(rect);
        }
        /// <summary>
        /// Opens the ContextMenu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Gives the box the shared menu if it has none, then opens that menu directly on right
            // press.
            InformationBase rect = sender as InformationBase;
            if (rect.ContextMenu == null)
            {
                rect.ContextMenu = InformationMenu;
            }
            rect.ContextMenu.IsOpen = true;
        }
        private void Rect_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// With stand true, the box is added with no handlers or menu, so this canvas does not
        /// report its clicks, moves or closes. With false it gets the same wiring as AddRect except
        /// the double-click handler.
        /// </summary>
        public void AddRect(InformationBase rect, bool stand) 
        {
           if (stand == false)
           {
               rect.MoveCompeleted += new RoutedPropertyChangedEventHandler<object>(InfoRect_MoveCompeleted);
               rect.MoveRect += new RoutedPropertyChangedEventHandler<object>(InfoRect_MoveRect);
               rect.CloseSelf += new RoutedPropertyChangedEventHandler<object>(InfoRect_CloseSelf);
               rect.MouseLeftButtonDown += new MouseButtonEventHandler(InformationRectangle_MouseDown);
               rect.ToEdit += new RoutedPropertyChangedEventHandler<object>(InformationRectangle_ToEdit);
               rect.ContextMenu = InformationMenu;
               rect.MouseRightButtonDown += new MouseButtonEventHandler(Rect_MouseRightButtonDown);
           }
            rect.HorizontalScope = this.Width;
            rect.VerticalScope = this.Height;
            this.Children.Add(rect);
        }
        /// <summary>
        /// remove rect after child methods of text remove
        /// </summary>
        /// <param name="rectangle"></param>
        public void RemoveRect(InformationImage rectangle)
        {
            // Removes the given image, then every InformationImage whose IsUsable is false; the
            // index steps back after each removal because later children shift down.
            this.Children.Remove(rectangle);
            for (int i = 0; i < this.Children.Count; i++)
                if (this.Children[i] is InformationImage && !(this.Children[i] as InformationImage).IsUsable)
                {
                    this.Children.Remove(this.Children[i]);
                    i--;
                }
        }
        #endregion



        #region About Events
        public event EventHandler OnDrawUp;
        /// <summary>
        /// Each raiser skips the call when no handler is attached and passes the given element as
        /// the sender.
        /// </summary>
        private void DrawUp(object obj)
        {
            if (OnDrawUp != null)
                OnDrawUp(obj, new EventArgs());
        }
        public event EventHandler OnDragMove;
        private void DragMove(object obj)
        {
            if (OnDragMove != null)
                OnDragMove(obj, new EventArgs());
        }
        public event EventHandler OnDeleteRect;
        public void DeleteRect(object obj)
        {
            if (OnDeleteRect != null)
                OnDeleteRect(obj, new EventArgs());
        }
        public event EventHandler OnToEdit;
        public void ToEdit(object obj)
        {
            if (OnToEdit != null)
                OnToEdit(obj, new EventArgs());
        }
        public event EventHandler OnSelectionChanged;
        /// <summary>
        /// Passes the caller's args through; the sender may be null, a List&lt;FrameworkElement&gt;
        /// or a single element, depending on the caller.
        /// </summary>
        private void SelectionChanged(object obj, EventArgs e)
        {
            if (OnSelectionChanged != null)
                OnSelectionChanged(obj, e);
        }
        /// <summary>
        /// Shared context menu given to every box wired by AddRect, and to any box that has no menu
        /// when it is right-pressed.
        /// </summary>
        public ContextMenu InformationMenu { get; set; }
        /// <summary>
        /// unselect all
        /// </summary>
        public void UnSelectAll()
        {
            // Clears IsSelected on every arrow and box without raising OnSelectionChanged and
            // without ending editing.
            for (int i = 0; i < this.Children.Count; ++i)
            {
                if (this.Children[i] is InformationArrow)
                    (this.Children[i] as InformationArrow).IsSelected = false;

                else if (this.Children[i] is InformationBase)
                    (this.Children[i] as InformationBase).IsSelected = false;

            }
        }
        #endregion

        #region Graphic Dependency Properties
        /// <summary>
        /// Defaults are drawing mode on, one shape per activation and no shape type, so a new
        /// canvas takes presses but draws nothing until DrawingGraphicType is set.
        /// </summary>
        public static readonly DependencyProperty IsDrawableProperty =
          DependencyProperty.Register("IsDrawable", typeof(bool), typeof(DrawingCanvas), new PropertyMetadata(true, new PropertyChangedCallback(IsDrawableChanged)));
        public static readonly DependencyProperty IsDrawOnceProperty =
          DependencyProperty.Register("IsDrawOnce", typeof(bool), typeof(DrawingCanvas), new PropertyMetadata(true));
        public static readonly DependencyProperty DrawingGraphicTypeProperty =
         DependencyProperty.Register("DrawingGraphicType", typeof(GrapicsTypes), typeof(DrawingCanvas), new PropertyMetadata(GrapicsTypes.NONE));
        #endregion
    }

}
