/*
 * Code-behind for an image analysis view. It creates its own AnalysisViewModel as DataContext and
 * connects toolbar buttons, the two range text boxes and a DrawingCanvas of area shapes to it.
 * Deleting a shape on the canvas also updates the view model's area lists, and a mouse release
 * after a press on the canvas turns the drawn shape into an area and shifts its name label. Manual
 * range edits are queued, and a 20 ms DispatcherTimer applies only the newest of them; losing
 * focus in either box applies both boxes at once. Panning and wheel zoom change the TfGroup
 * transform resource, flips change IgGroup, and several handlers reset both to identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DrawToolsLib;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Threading;
using IrAnalysisTools.Models;
using IrAnalysisTools.Views;
using messenger;

namespace IrAnalysisTools
{
    public partial class AnalysisView : UserControl
    {
        /************draw**************/
        /// <summary>
        /// 区域拖动 开关
        /// </summary>
        private bool mov = false;

        /// <summary>
        /// 区域拖动 起始坐标
        /// </summary>
        /// <remarks> 用于计算坐标点 </remarks>
        Point ptn = new Point();

        // 自定义路由事件
        public static readonly RoutedEvent DragEvent = EventManager.RegisterRoutedEvent("Drag", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Point>), typeof(AnalysisView));

        /// <summary>
        /// CLR wrapper for DragEvent, a bubbling routed event, so a parent element can attach
        /// AnalysisView.Drag handlers. titleMouseMove raises it.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<Point> Drag
        {
            add { AddHandler(DragEvent, value); }
            remove { RemoveHandler(DragEvent, value); }
        }


        /// <summary>
        /// Supplied as the OldValue of each Drag event that titleMouseMove raises.
        /// </summary>
        private Point CurrentPointToScreen
        {
            get;
            set;
        }

        // 主窗口 拖动
        private void titleMouseMove(object sender, MouseEventArgs e)
        {
            // Raises Drag only while the left button is held. The new value is the mouse position
            // over menu converted to screen coordinates, so handlers get an absolute point that
            // does not depend on this control's layout.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var p = this.menu.PointToScreen(e.GetPosition(menu));

                RoutedPropertyChangedEventArgs<Point> e2 = new RoutedPropertyChangedEventArgs<Point>(CurrentPointToScreen, p);
                e2.RoutedEvent = AnalysisView.DragEvent;
                this.RaiseEvent(e2);
            }
        }

        /// <summary>
        /// Set by ContentControl_MouseLeftButtonDown only in hand mode and cleared on button up.
        /// ContentControl_MouseMove pans only while it is true.
        /// </summary>
        private bool mouseDown = false;
        /// <summary>
        /// Last mouse position relative to the ContentControl during a pan. Domousemove applies the
        /// difference and then stores the new position, so each event adds only the step since the
        /// previous one.
        /// </summary>
        private Point mouseXY;

        #region 区域属性错误修复
        /// <summary>
        /// One pending range request: the auto flag and the min and max bounds parsed from
        /// lowerText and upperText.
        /// </summary>
        private struct tWide
        {
            public bool auto;
            public double min;
            public double max;
        }
        /// <summary>
        /// Filled by the TextChanged handlers, drained by Timer_Tick (which applies only the newest
        /// entry) and emptied outright by the LostFocus handlers. A burst of text changes therefore
        /// applies one range instead of many.
        /// </summary>
        private Queue<tWide> values = new Queue<tWide>();

        #endregion

        #region 缩放

        /// <summary>
        /// Bounds for the absolute zoom scale. A wheel step that would leave [0.2, 5] is ignored,
        /// not clamped.
        /// </summary>
        private double mind = 0.2;
        private double maxd = 5;
        #endregion

        /// <summary>
        /// Each instance gets its own AnalysisViewModel as DataContext. Every handler below
        /// re-reads it with an as-cast and skips its view-model work when the cast gives null. The
        /// five drawing-tool buttons share buttonTooItem_Click, which picks the tool from each
        /// button's Tag.
        /// </summary>
        public AnalysisView()
        {
            this.InitializeComponent();

            this.DataContext = new AnalysisViewModel();

            drawingCanvas.ObjectDeleted += new DrawingCanvas.ObjectDeletedEventHandler(drawingCanvas_ObjectDeleted);

            buttonToolPointer.Click += new RoutedEventHandler(buttonTooItem_Click);
            buttonToolCross.Click += new RoutedEventHandler(buttonTooItem_Click);
            buttonToolRectangle.Click += new RoutedEventHandler(buttonTooItem_Click);
            buttonToolEllipse.Click += new RoutedEventHandler(buttonTooItem_Click);
            buttonToolLine.Click += new RoutedEventHandler(buttonTooItem_Click);

            buttonToolDelete.Click += new RoutedEventHandler(buttonToolDelete_Click);
            buttonToolAllDelete.Click += new RoutedEventHandler(buttonToolAllDelete_Click);

            #region 扩温范围
            wideCheckBox.Click += new RoutedEventHandler(wideCheckBox_Click);

            // Both range boxes get the same three handlers: KeyDown filters keys, TextChanged
            // queues a throttled update, and LostFocus applies the final values immediately.
            lowerText.KeyDown += new KeyEventHandler(lowerText_KeyDown);
            lowerText.LostFocus += new RoutedEventHandler(LowerText_LostFocus);
            lowerText.TextChanged += new TextChangedEventHandler(lowerText_TextChanged);

            upperText.KeyDown += new KeyEventHandler(upperText_KeyDown);
            upperText.LostFocus += new RoutedEventHandler(UpperText_LostFocus);
            upperText.TextChanged += new TextChangedEventHandler(upperText_TextChanged);
            #endregion
            // Any mouse press inside the view closes the zoom popup. Delete pressed anywhere in
            // the view asks the canvas to delete.
            this.MouseDown += new MouseButtonEventHandler(AnalysisView_MouseDown);
            this.KeyDown += new KeyEventHandler(AnalysisView_KeyDown);
        }
        #region 删除区域

        void AnalysisView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                try
                {
                    // Any exception from the canvas delete is swallowed, and the key press then
                    // has no further effect.
                    drawingCanvas.Delete();
                }
                catch (Exception)
                {
                }
            }
        }

        void AnalysisView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            zoom.IsChecked = false;
            zoompopup.IsOpen = false;
        }
        /// <summary>
        /// Runs after the canvas deletes a shape. In instantaneous mode (pulRaw checked) with a
        /// single instantaneous area, that area is dropped, the mode is switched off and automatic
        /// range is restored. Otherwise the AreaList entry with this graphics id is unsubscribed
        /// and removed, and CascadeDelete removes whatever else the view model ties to that id.
        /// </summary>
        void drawingCanvas_ObjectDeleted(int objectId)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel == null)
                return;

            // 瞬时模式 辅助判断是否能扩温
            if (pulRaw.IsChecked == true)
            {
                // Acts only when exactly one instantaneous area exists. With zero or several areas
                // the deletion leaves the lists untouched.
                if (viewModel.AreaVMList.Count == 1)
                {
                    viewModel.AreaVMList.Clear();
                    pulRaw.IsChecked = false;

                    // Null sender and args are acceptable because wideCheckBox_Click reads
                    // neither. pulRaw is already unchecked at this point, so that handler skips
                    // its own instantaneous-removal branch.
                    wideCheckBox_Click(null, null);
                }
            }
            else
            {
                // drawingCanvas中删除区域时，将还有其他附属控件一并删除 
                for (int i = viewModel.AreaList.Count - 1; i > -1; i--)
                {
                    // Walks backwards so that RemoveAt cannot shift entries still to be visited.
                    // The loop stops at the first match, so at most one area per graphics id is
                    // removed.
                    if (viewModel.AreaList[i].GraphicsId == objectId)
                    {
                        // Unsubscribes before removal so the removed area stops calling
                        // OnSetAreaName.
                        viewModel.AreaList[i].SetNameEventHandler -= viewModel.OnSetAreaName;
                        viewModel.AreaList.RemoveAt(i);
                        break;
                    }
                }

                viewModel.CascadeDelete(drawingCanvas, objectId);
            }
        }
        #endregion
        /// <summary>
        /// Records the press point in canvas coordinates; the label offset on button up is measured
        /// from it. Also marks that the press started on the canvas.
        /// </summary>
        private void drawingCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ptn = e.GetPosition(sender as DrawingCanvas);//在画布上左击时，记录点击的坐标
            mov = true;
        }

        // 区域移动 暂时废弃

        private void drawingCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (mov)
            {
            }
        }
        /// <summary>
        /// 区域拖动 结束
        /// </summary>
        private void drawingCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // On release, a press that began on the canvas makes the view model turn the drawn or
            // moved shape into an area. Then the first selected shape's name label, the
            // GraphicsTextBlock whose RelateId equals the shape's Id, is shifted by the
            // press-to-release offset, kept inside the canvas.
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                // 画完或移动完的图形 -> 区域 (按下在画布上才算)
                if (mov)
                {
                    viewModel.CanvasMouseLeftButtonUpCommand.Execute(drawingCanvas);
                }
                mov = false;
                // 点击的坐标，与区域比较，判断在哪个区域内
                foreach (GraphicsBase graphics in drawingCanvas.graphicsList)
                {
                    if (graphics.IsSelected)
                    {
                        // 循环
                        GraphicsTextBlock gtb = null;
                        try
                        {
                            //已知 name 在graphicslist中定位 GraphicsTextBlock
                            var av = viewModel.AreaList.Where(a => a.GraphicsId == graphics.Id).First();

                            for (int i = 0; i < drawingCanvas.graphicsList.Count; i++)
                            {
                                try
                                {
                                    // Entries that are not GraphicsTextBlock make gt null. The
                                    // exception from reading RelateId is caught and the loop goes
                                    // on to the next entry.
                                    GraphicsTextBlock gt = drawingCanvas.graphicsList[i] as GraphicsTextBlock;
                                    if (gt.RelateId == graphics.Id)
                                    {
                                        gtb = gt;
                                        break;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // dx is clamped so the label stays within the canvas width. Example:
                            // width 640, label Left 10 and Right 100, pointer moved by -30: 10 -
                            // 30 < 0, so dx becomes -10 and the label ends at Left 0.
                            double dx = e.GetPosition(drawingCanvas).X - ptn.X;
                            // 移动坐标越界 控制
                            if (gtb.Left + dx < 0)
                            {
                                dx = -gtb.Left;
                            }
                            if (gtb.Right + dx > drawingCanvas.Width)
                            {
                                dx = drawingCanvas.Width - gtb.Right;
                            }

                            // Same clamp vertically. Example: Height 480, label Bottom 470, dy 20:
                            // 470 + 20 > 480, so dy becomes 10 and Bottom lands on 480.
                            double dy = e.GetPosition(drawingCanvas).Y - ptn.Y;
                            if (gtb.Top + dy < 0)
                            {
                                dy = -gtb.Top;
                            }
                            if (gtb.Bottom + dy > drawingCanvas.Height)
                            {
                                dy = drawingCanvas.Height - gtb.Bottom;
                            }

                            // If no label matched, gtb is still null here and the outer catch
                            // skips the move.
                            gtb.Move(dx, dy);
                        }
                        catch (Exception)
                        {
                        }
                        // Only the first selected shape is handled, whether or not its label
                        // moved.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the file's areas through UpdateImageCommand after the canvas is resized, for
        /// example once the image has been laid out.
        /// </summary>
        private void drawingCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                Size newsize = e.NewSize;
                Size oldsize = e.PreviousSize;

                double scaleX = 1;
                try
                {
                    scaleX = newsize.Width / oldsize.Width;
                }
                catch
                {
                }

                double scaleY = 1;
                try
                {
                    scaleY = newsize.Height / oldsize.Height;
                }
                catch
                {
                }

                // Double division does not throw. An old width of 0 on first layout gives positive
                // infinity, and 0/0 gives NaN; both differ from 0, so the command runs. Only
                // shrinking from a nonzero width to 0 gives exactly 0 and skips the redraw.
                if (scaleX != 0)
                {
                    // 图像显示后绘制文件中的区域
                    (this.DataContext as AnalysisViewModel)?.UpdateImageCommand.Execute(drawingCanvas);
                }
            }
            catch { }
        }
        #region 绘制工具区
        /// <summary>
        /// Pointer tool with the canvas enabled for selecting shapes. Unchecks hand mode, which is
        /// the counterpart that disables the canvas.
        /// </summary>
        private void buttonToolPointer_Checked(object sender, RoutedEventArgs e)
        {
            drawingCanvas.Tool = ToolType.Pointer;
            drawingCanvas.IsEnabled = true;
            buttonHand.IsChecked = false;
        }

        private void buttonTooItem_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = sender as ToggleButton;
            // Each tool button's Tag must be the exact name of a ToolType member, or Enum.Parse
            // throws. Any tool choice marks the analysis unsaved.
            drawingCanvas.Tool = (ToolType)Enum.Parse(typeof(ToolType), toggleButton.Tag.ToString());
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                viewModel.Saved = false;
            }
        }

        /// <summary>
        /// Resets the toggle so the delete button does not stay pressed after a click.
        /// </summary>
        private void buttonToolDelete_Click(object sender, RoutedEventArgs e)
        {
            if (buttonToolDelete.IsChecked == true)
            {
                buttonToolDelete.IsChecked = false;
            }
        }

        /// <summary>
        /// Same reset for the delete-all button.
        /// </summary>
        private void buttonToolAllDelete_Click(object sender, RoutedEventArgs e)
        {
            if (buttonToolAllDelete.IsChecked == true)
            {
                buttonToolAllDelete.IsChecked = false;
            }
        }

        //手形
        private void buttonHand_Checked(object sender, RoutedEventArgs e)
        {
            // Hand mode keeps the pointer tool but disables the canvas, so shapes cannot be
            // selected or drawn. ContentControl_MouseLeftButtonDown starts a pan only while this
            // button is checked.
            drawingCanvas.Tool = ToolType.Pointer;
            drawingCanvas.IsEnabled = false;
            buttonToolPointer.IsChecked = false;
        }



        /// <summary>
        /// Mirrors the image horizontally by negating ScaleX of the first child of IgGroup. The
        /// button is unchecked, so it acts as a one-shot action. The int cast passes the resulting
        /// ±1 signs, and the canvas mirrors its shapes to match.
        /// </summary>
        private void fliph_Click(object sender, RoutedEventArgs e)
        {
            (sender as ToggleButton).IsChecked = false;
            TransformGroup imgTransformGroup = (TransformGroup)igrid.FindResource("IgGroup");
            ScaleTransform sl = (ScaleTransform)imgTransformGroup.Children[0];
            sl.ScaleX *= -1;
            drawingCanvas.FlipGraphics((int)sl.ScaleX, (int)sl.ScaleY);
        }
        /// <summary>
        /// Vertical counterpart of fliph_Click: negates ScaleY and passes both signs to the canvas.
        /// </summary>
        private void flipv_Click(object sender, RoutedEventArgs e)
        {
            (sender as ToggleButton).IsChecked = false;
            TransformGroup imgTransformGroup = (TransformGroup)igrid.FindResource("IgGroup");
            ScaleTransform sl = (ScaleTransform)imgTransformGroup.Children[0];
            sl.ScaleY *= -1;
            drawingCanvas.FlipGraphics((int)sl.ScaleX, (int)sl.ScaleY);
        }
        #endregion
        #region 绘制标准图形
        /// <summary>
        /// Caps the number of areas at 20. Below the cap it leaves hand mode and checks the pointer
        /// button. At 20 or more it unchecks this button, checks the pointer, and shows a
        /// one-second notice with a callback that sets the Pointer tool. In both cases the analysis
        /// is marked unsaved.
        /// </summary>
        private void buttonToolCross_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                if (viewModel.AreaList.Count < 20)
                {
                    buttonHand.IsChecked = false;
                    buttonToolPointer.IsChecked = true;
                }
                else
                {
                    (sender as ToggleButton).IsChecked = false;
                    buttonToolPointer.IsChecked = true;

                    loading.SetVisible(1000, "已达到最大区域数量(20个)", () => { drawingCanvas.Tool = ToolType.Pointer; });
                }
                viewModel.Saved = false;
            }
        }
        #endregion

        #region 区域调温
        /// <summary>
        /// Pressing the range slider turns automatic range off and marks the analysis unsaved. The
        /// TextChanged handlers queue updates only while WideTempAuto is false.
        /// </summary>
        private void SLA_V_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                viewModel.WideTempAuto = false;
                viewModel.Saved = false;
            }
        }

        // 自动扩温
        private void wideCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Switches to automatic range, recomputes it and refreshes the AGC info. In
            // instantaneous mode with one area, that area's shape is also removed straight from
            // graphicsList, the list is cleared and the mode is switched off.
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                viewModel.WideTempAuto = true;
                viewModel.SetTempuratureWideRange();
                viewModel.GetAGCInfo();
                viewModel.Saved = false;

                // 瞬时模式 移除瞬时区域
                if (pulRaw.IsChecked == true && viewModel.AreaVMList.Count == 1)
                {
                    // index stays -1 when no shape carries the area's GraphicsId. The list is
                    // still cleared and the mode switched off.
                    int index = -1;
                    for (int i = 0; i < drawingCanvas.graphicsList.Count; i++)
                    {
                        if ((drawingCanvas.graphicsList[i] as GraphicsBase).Id == viewModel.AreaVMList[0].GraphicsId)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        drawingCanvas.graphicsList.RemoveAt(index);
                    }
                    viewModel.AreaVMList.Clear();
                    pulRaw.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Switches the view to a reduced layout. The save, create and tool menus, drawing and
        /// delete tools, palette, raw and instantaneous toggles, visible-light toggle, range panel
        /// and all expander panels are collapsed, and path gets a 20-unit left margin. Nothing in
        /// this class makes them visible again.
        /// </summary>
        public void SetVisible()
        {
            saveMenu.Visibility = System.Windows.Visibility.Collapsed;
            saveAsMenu.Visibility = System.Windows.Visibility.Collapsed;
            createMenu.Visibility = System.Windows.Visibility.Collapsed;
            toolMenu.Visibility = System.Windows.Visibility.Collapsed;

            path.Margin = new System.Windows.Thickness(20, 0, 0, 0);

            buttonToolCross.Visibility = System.Windows.Visibility.Collapsed;
            buttonToolLine.Visibility = System.Windows.Visibility.Collapsed;
            buttonToolEllipse.Visibility = System.Windows.Visibility.Collapsed;
            buttonToolRectangle.Visibility = System.Windows.Visibility.Collapsed;
            buttonToolPolyLine.Visibility = System.Windows.Visibility.Collapsed;

            buttonToolDelete.Visibility = System.Windows.Visibility.Collapsed;
            buttonToolAllDelete.Visibility = System.Windows.Visibility.Collapsed;
            sep2.Visibility = System.Windows.Visibility.Collapsed;
            buttonToolPalette.Visibility = System.Windows.Visibility.Collapsed;
            pulRaw.Visibility = System.Windows.Visibility.Collapsed;
            belRaw.Visibility = System.Windows.Visibility.Collapsed;

            vis.Visibility = System.Windows.Visibility.Collapsed;
            rangeBdr.Visibility = System.Windows.Visibility.Collapsed;
            paletteGrid.Visibility = System.Windows.Visibility.Collapsed;

            decExp.Visibility = System.Windows.Visibility.Collapsed;
            pamExp.Visibility = System.Windows.Visibility.Collapsed;
            areExp.Visibility = System.Windows.Visibility.Collapsed;
            strExp.Visibility = System.Windows.Visibility.Collapsed;
            almExp.Visibility = System.Windows.Visibility.Collapsed;
            gpsExp.Visibility = System.Windows.Visibility.Collapsed;
            camExp.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Reloads localized text: the palette view model's strings and the two delete texts handed
        /// to the canvas, looked up by key in application resources. FindResource throws if a key
        /// is missing.
        /// </summary>
        public void SetLanguage()
        {
            var mview = this.DataContext as AnalysisViewModel;
            if (mview != null)
            {
                mview.PaletteViewModel.SetLanguage();
            }
            drawingCanvas.SetLanguage(new string[] { Application.Current.FindResource("pre_Delete").ToString(), Application.Current.FindResource("DeleteAll").ToString() });

        }
        /// <summary>
        /// Created by StartTimer on first use and reused after that. Timer_Tick stops it once a
        /// tick finds the queue empty.
        /// </summary>
        private DispatcherTimer timer
        {
            get;
            set;
        }
        /// <summary>
        /// Creates the timer with a 20 ms interval on the first call and starts it; later calls
        /// only start it again.
        /// </summary>
        private void StartTimer()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(20);
                timer.Tick += new EventHandler(Timer_Tick);
            }

            timer.Start();
        }

        /// <summary>
        /// 仅仅更新处理队列中最后一条记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Example: with three queued edits, count is 3, the loop dequeues two and the third
            // (newest) is applied. With one queued edit the loop does nothing. A tick on an empty
            // queue stops the timer, so it runs only while edits keep arriving.
            if (values.Count > 0)
            {
                // 清空处理队列  仅保留当前值
                int count = values.Count;
                for (int i = count; i > 1; i--)
                {
                    values.Dequeue();
                }

                var temp = values.Dequeue();

                Trace.WriteLine(temp.auto + "--" + temp.min + "--" + temp.max);

                AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
                if (viewModel != null)
                {
                    // Applied with auto false, since the TextChanged handlers build every entry
                    // with auto false.
                    viewModel.SetTempuratureWideRange(temp.auto, temp.min, temp.max);
                }
            }
            else
            {
                timer.Stop();
            }
        }


        #region text palettes 绑定
        /// <summary>
        /// Key filter. Top-row digits, period and minus without Shift stay unhandled; so do numpad
        /// digits, decimal and subtract without Shift. Enter moves focus on. Every other key, Enter
        /// included, is marked handled.
        /// </summary>
        private void lowerText_KeyDown(object sender, KeyEventArgs e)
        {
            if (((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key == Key.OemPeriod || e.Key == Key.OemMinus)) && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {
                e.Handled = false;
                return;
            }
            else if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal || e.Key == Key.Subtract))
            {
                if (e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                {
                    e.Handled = false;
                    return;
                }
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Moving focus onward raises LostFocus, which applies both boxes at once.
                lowerText.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Queues a range update only when auto range is off and the text changes while the box
        /// lacks focus, so typing in the box queues nothing. Typed values are applied on LostFocus
        /// instead.
        /// </summary>
        private void lowerText_TextChanged(object sender, TextChangedEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                if (viewModel.WideTempAuto)
                    return;

                if (lowerText.IsFocused)
                    return;
                try
                {
                    // The timer starts before parsing. If parsing then fails, nothing is queued
                    // and the first tick stops the timer again.
                    StartTimer();
                    tWide tempinfo;
                    tempinfo.auto = false;
                    // Both boxes are parsed every time. If either is not a number, such as empty
                    // text or a lone minus, Parse throws and the update is dropped.
                    tempinfo.min = double.Parse(lowerText.Text);
                    tempinfo.max = double.Parse(upperText.Text);
                    values.Enqueue(tempinfo);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Discards queued updates so a later tick cannot overwrite the value applied here. Then
        /// applies both boxes with auto off and refreshes the AGC info. A parse failure leaves the
        /// range as it was.
        /// </summary>
        private void UpperText_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                while (values.Count > 0)
                {
                    values.Dequeue();
                }
                AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
                if (viewModel != null)
                {
                    double min = double.Parse(lowerText.Text);
                    double max = double.Parse(upperText.Text);
                    viewModel.SetTempuratureWideRange(false, min, max);
                    viewModel.GetAGCInfo();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as UpperText_LostFocus, triggered by the lower box.
        /// </summary>
        private void LowerText_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                while (values.Count > 0)
                {
                    values.Dequeue();
                }
                AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
                if (viewModel != null)
                {
                    double min = double.Parse(lowerText.Text);
                    double max = double.Parse(upperText.Text);
                    viewModel.SetTempuratureWideRange(false, min, max);
                    viewModel.GetAGCInfo();
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Same key filter as lowerText_KeyDown, applied to the upper box.
        /// </summary>
        private void upperText_KeyDown(object sender, KeyEventArgs e)
        {
            if (((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key == Key.OemPeriod || e.Key == Key.OemMinus)) && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {
                e.Handled = false;
                return;
            }

            else if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal || e.Key == Key.Subtract))
            {
                if (e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                {
                    e.Handled = false;
                    return;
                }
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                upperText.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            e.Handled = true;

        }

        /// <summary>
        /// Same queuing rules as lowerText_TextChanged, keyed on upperText's focus.
        /// </summary>
        private void upperText_TextChanged(object sender, TextChangedEventArgs e)
        {

            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                if (viewModel.WideTempAuto)
                    return;

                if (upperText.IsFocused)
                    return;
                try
                {
                    StartTimer();
                    tWide tempinfo;
                    tempinfo.auto = false;
                    tempinfo.min = double.Parse(lowerText.Text);
                    tempinfo.max = double.Parse(upperText.Text);

                    values.Enqueue(tempinfo);

                }
                catch (Exception) { }
            }
        }

        #endregion

        // 红外原始图
        private void belRaw_Checked(object sender, RoutedEventArgs e)
        {
            // Raw view and instantaneous mode exclude each other, so checking raw unchecks pulRaw.
            // It also disables manual range editing.
            if (pulRaw.IsChecked == true)
            {
                pulRaw.IsChecked = false;
            }

            // 扩温范围 手动微调 功能禁用
            widegrid.IsEnabled = false;
        }

        // 使用红外原始图 撤销操作 启用 扩温
        private void belRaw_Unchecked(object sender, RoutedEventArgs e)
        {
            // Builds the magnified infrared image on first need from fusionData.zoomFactor and
            // caches it. Then notifies the binding, re-enables the range grid and recomputes the
            // range.
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                if (viewModel.MagnificalInfraredSource == null)
                    viewModel.MagnificalInfraredSource = viewModel.GetRawImage(viewModel.fusionData.zoomFactor);

                viewModel.OnPropertyChanged("MagnificalInfraredSource");

                widegrid.IsEnabled = true;

                viewModel.SetTempuratureWideRange();
            }
        }

        #region 瞬时
        /// <summary>
        /// Enters instantaneous mode. With exactly one instantaneous area, its min and max
        /// temperatures become the manual range. Otherwise the canvas tool switches to Rect so one
        /// box can be drawn. Raw view is turned off and all manual range inputs are disabled.
        /// </summary>
        private void pulRaw_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            viewModel.PulRawChked = true;

            // 已一个瞬时 计算温度范围
            if (viewModel.AreaVMList.Count == 1)
            {
                viewModel.WideTempAuto = false;
                viewModel.WideLowerTemp = viewModel.AreaVMList[0].MinTemp;
                viewModel.WideUpperTemp = viewModel.AreaVMList[0].MaxTemp;

                viewModel.SetTempuratureWideRange();
            }
            else
            {
                // 允许绘制一个红框
                drawingCanvas.Tool = ToolType.Rect;
            }

            // 瞬时模式  禁用 避光
            if (belRaw.IsChecked == true)
            {
                belRaw.IsChecked = false;
            }

            // 禁用手动微调
            lowerText.IsEnabled = false;
            upperText.IsEnabled = false;
            SLA_V.IsEnabled = false;

        }
        /// <summary>
        /// Leaves instantaneous mode. Selects the pointer tool, deletes the GPulRect shape together
        /// with its linked name shape through DeleteShapeByID, and recomputes the range. The manual
        /// inputs are re-enabled even when the DataContext is not an AnalysisViewModel.
        /// </summary>
        private void pulRaw_Unchecked(object sender, RoutedEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                viewModel.PulRawChked = false;

                // 绘制工具 切换为 鼠标
                drawingCanvas.Tool = ToolType.Pointer;

                // 清除  瞬时杠 区域
                // 删除图形，同时删除关联名称图形
                if (viewModel.GPulRect != null)
                {
                    viewModel.DeleteShapeByID(drawingCanvas, viewModel.GPulRect.Id);
                }

                // 扩温
                viewModel.SetTempuratureWideRange();
            }

            // 启用手动微调
            lowerText.IsEnabled = true;
            upperText.IsEnabled = true;

            SLA_V.IsEnabled = true;
        }

        #endregion

        #region 可见光开关
        /// <summary>
        /// Shows the visible-light image, loading it once and caching it in OriginalVisibleSource.
        /// The canvas is hidden, so areas are not drawn over it.
        /// </summary>
        private void vis_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                if (viewModel.OriginalVisibleSource == null)
                    viewModel.OriginalVisibleSource = viewModel.GetVisibleImage();

                viewModel.ImageSource = viewModel.OriginalVisibleSource;
                viewModel.OnPropertyChanged("ImageSource");
                viewModel.OnPropertyChanged("OriginalVisibleSource");
            }
            drawingCanvas.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// Restores the magnified infrared image, built once from fusionData.zoomFactor and cached,
        /// and shows the canvas again.
        /// </summary>
        private void vis_Unchecked(object sender, RoutedEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                if (viewModel.MagnificalInfraredSource == null)
                    viewModel.MagnificalInfraredSource = viewModel.GetRawImage(viewModel.fusionData.zoomFactor);

                viewModel.ImageSource = viewModel.MagnificalInfraredSource;
                viewModel.OnPropertyChanged("ImageSource");

                viewModel.OnPropertyChanged("MagnificalInfraredSource");
            }
            drawingCanvas.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Whenever IsVisible changes and Visibility is Visible, the view scrolls to the top,
        /// selects the pointer tool and gives the view model this canvas. Both transform groups are
        /// reset to no pan and scale 1, which also clears any flip held in IgGroup.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == System.Windows.Visibility.Visible)
                {
                    //move scrollview offset to topleft ,to avoid jump when showing the page
                    scroll.ScrollToTop();
                    drawingCanvas.Tool = ToolType.Pointer;
                    buttonToolPointer.IsChecked = true;

                    AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
                    if (viewModel != null)
                    {
                        viewModel.drawingCanvas = this.drawingCanvas;
                    }

                    #region reset image zoom factor

                    TransformGroup imgTransformGroup = (TransformGroup)imageGrid.FindResource("TfGroup");
                    TranslateTransform trans = (TranslateTransform)imgTransformGroup.Children[1];
                    trans.X = 0;
                    trans.Y = 0;
                    ScaleTransform sl = (ScaleTransform)imgTransformGroup.Children[0];
                    sl.ScaleX = 1;
                    sl.ScaleY = 1;

                    TransformGroup imgTransformGroup2 = (TransformGroup)imageGrid.FindResource("IgGroup");
                    TranslateTransform trans2 = (TranslateTransform)imgTransformGroup2.Children[1];
                    trans2.X = 0;
                    trans2.Y = 0;
                    ScaleTransform sl2 = (ScaleTransform)imgTransformGroup2.Children[0];
                    sl2.ScaleX = 1;
                    sl2.ScaleY = 1;
                    zoomPercent.Text = "100%";
                    #endregion
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 图片缩略 当前名称切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageThumbnailView_ThumbNailClick(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Thumbnail switch. The pseudocolor infrared choice clears the raw and visible toggles
            // and shows the canvas. The visible choice checks vis and hides the canvas. Other
            // picture types change nothing. NewValue must be a PictureType, or the cast throws.
            if ((IrAnalysisTools.Models.PictureType)e.NewValue == PictureType.PseudocolorInfrared)
            {
                belRaw.IsChecked = false;
                vis.IsChecked = false;
                drawingCanvas.Visibility = System.Windows.Visibility.Visible;
            }
            else if ((PictureType)e.NewValue == PictureType.Visible)
            {
                belRaw.IsChecked = false;
                vis.IsChecked = true;
                drawingCanvas.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        #region 调色板


        /// <summary>
        /// Hovering a palette item previews it by applying its Index. Failures, such as content
        /// that is not a PaletteMode, are only traced.
        /// </summary>
        private void ListBoxItem_MouseMove(object sender, RoutedEventArgs e)
        {
            try
            {
                var palette = (sender as ListBoxItem).Content as WpfAppTest.Model.PaletteMode;
                AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
                if (viewModel != null)
                {
                    viewModel.SetColorPaleteIndex(palette.Index);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Leaving the list reapplies the stored PaletteIndex, which undoes any hover preview. It
        /// also turns raw view off and collapses the list through a visual state.
        /// </summary>
        private void PaletteListBox_MouseLeave(object sender, MouseEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                viewModel.SetColorPaleteIndex(viewModel.PaletteIndex);
                belRaw.IsChecked = false;
            }
            VisualStateManager.GoToElementState(mainGrid, "PaletteListBoxCollapsed", false);
        }

        /// <summary>
        /// Opens the palette list by moving mainGrid to its visible state.
        /// </summary>
        private void buttonToolPalette_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(mainGrid, "PaletteListBoxVisible", false);
        }
        #endregion

        /// <summary>
        /// Set by uni_Click. Cleared by zoom_Click, fit_Click and by the first wheel step after it,
        /// which re-centres the translation before zooming.
        /// </summary>
        private bool IsUniform
        {
            get;
            set;
        }
        /// <summary>
        /// Pans by the pointer's movement since the last event. Example: mouseXY.X is 100 and the
        /// new X is 130, so trans.X grows by 30 and mouseXY.X becomes 130.
        /// </summary>
        private void Domousemove(ContentControl img, MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return;

            TransformGroup imgTransformGroup = (TransformGroup)imageGrid.FindResource("TfGroup");
            TranslateTransform trans = (TranslateTransform)imgTransformGroup.Children[1];
            Point newxy = e.GetPosition(img);
            //水平方向
            trans.X -= (mouseXY.X - newxy.X);
            mouseXY.X = newxy.X;
            //垂直方向
            trans.Y -= (mouseXY.Y - newxy.Y);
            mouseXY.Y = newxy.Y;
        }

        /// <summary>
        /// Zooms about the mouse. p is the point in untransformed coordinates, and after scaling
        /// the translation is chosen so that p*scale + trans equals point again. Example: point
        /// (200,100), scale 1, no pan, delta 0.12: scale becomes 1.12, trans.X = -(224 - 200) =
        /// -24, and the text shows 112%.
        /// </summary>
        private void DowheelZoom(TransformGroup group, Point point, double delta)
        {
            Point p = group.Inverse.Transform(point);
            ScaleTransform sl = (ScaleTransform)group.Children[0];
            if (Math.Abs(sl.ScaleX) + delta < mind)
            {
                return;
            }
            if (Math.Abs(sl.ScaleX) + delta > maxd)
            {
                return;
            }
            sl.ScaleX += delta;
            sl.ScaleY += delta;
            TranslateTransform trans = (TranslateTransform)group.Children[1];
            trans.X = -1 * ((p.X * sl.ScaleX) - point.X);
            trans.Y = -1 * ((p.Y * sl.ScaleY) - point.Y);
            zoomPercent.Text = ((int)(sl.ScaleX * 100)) + "%";
        }
        /// <summary>
        /// 鼠标左键按下时获取鼠标的在Canvas中的位置并捕获鼠标，下面的MouseMove可以实现拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContentControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A pan starts only in hand mode. The mouse is captured so moves and the release still
            // reach this control after the pointer leaves it.
            if (buttonHand.IsChecked == true)
            {
                ContentControl img = sender as ContentControl;
                if (img == null)
                    return;
                /*获得鼠标左键按下时的坐标,这里设为相对Canvas控件的坐标*/
                img.CaptureMouse();
                mouseDown = true;
                mouseXY = e.GetPosition(img);
            }

        }
        private void ContentControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContentControl img = sender as ContentControl;
            if (img == null)
                return;
            // Release always clears the pan state, even when no pan was started.
            img.ReleaseMouseCapture();
            mouseDown = false;
        }
        private void ContentControl_MouseMove(object sender, MouseEventArgs e)
        {
            ContentControl img = sender as ContentControl;
            if (img == null)
                return;
            if (mouseDown)
            {
                TransformGroup imgTransformGroup = (TransformGroup)imageGrid.FindResource("TfGroup");
                ScaleTransform sl = (ScaleTransform)imgTransformGroup.Children[0];
                // Panning applies only while zoomed beyond 100%, with the render origin at the
                // top-left.
                if (sl.ScaleX > 1)
                {
                    imageGrid.RenderTransformOrigin = new Point(0, 0);
                    Domousemove(img, e);
                }
            }
        }
        /// <summary>
        /// Wheel zoom with a step of e.Delta × 0.001, which is 0.12 per standard notch of 120.
        /// After a 1:1 view the first step re-centres the image in the scroll viewer. Below 100%
        /// the image zooms about its centre with no pan; at 100% and above it zooms about the mouse
        /// through DowheelZoom.
        /// </summary>
        private void ContentControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ContentControl img = sender as ContentControl;
            if (img == null)
                return;
            Point point = e.GetPosition(img);
            TransformGroup group = (TransformGroup)imageGrid.FindResource("TfGroup");
            //往远处滚了
            double delta = e.Delta * 0.001;
            imageGrid.RenderTransformOrigin = new Point(0, 0);
            if (IsUniform)
            {
                IsUniform = false;
                TranslateTransform trans = (TranslateTransform)((TransformGroup)imageGrid.FindResource("TfGroup")).Children[1];
                trans.X = mainScrollv.ActualWidth / 2 - imageGrid.RenderSize.Width / 2;
                trans.Y = mainScrollv.ActualHeight / 2 - imageGrid.RenderSize.Height / 2;
            }
            ScaleTransform sl = (ScaleTransform)group.Children[0];
            if (sl.ScaleX < 1)
            {
                imageGrid.RenderTransformOrigin = new Point(0.5, 0.5);
                TranslateTransform trans = (TranslateTransform)((TransformGroup)imageGrid.FindResource("TfGroup")).Children[1];
                trans.X = 0;
                trans.Y = 0;
                //获得当前鼠标位置所在的坐标
                group.Inverse.Transform(point);
                ScaleTransform sl1 = (ScaleTransform)group.Children[0];
                // Same bounds check as DowheelZoom. Example: at scale 0.25, a step of -0.12 would
                // give 0.13, which is below 0.2, so the step is ignored.
                if (Math.Abs(sl1.ScaleX) + delta < mind)
                {
                    return;
                }
                if (Math.Abs(sl1.ScaleX) + delta > maxd)
                {
                    return;
                }
                sl1.ScaleX += delta;
                sl1.ScaleY += delta;
                zoomPercent.Text = ((int)(sl1.ScaleX * 100)) + "%";
            }
            else
            {
                imageGrid.RenderTransformOrigin = new Point(0, 0);
                DowheelZoom(group, point, delta);
            }
        }
        /// <summary>
        /// Closes the zoom popup and restores 100% with no pan in both transform groups, which also
        /// undoes any flip.
        /// </summary>
        private void zoom_Click(object sender, RoutedEventArgs e)
        {
            zoom.IsChecked = false;
            zoompopup.IsOpen = false;
            IsUniform = false;
            TransformGroup imgTransformGroup = (TransformGroup)imageGrid.FindResource("TfGroup");
            TranslateTransform trans = (TranslateTransform)imgTransformGroup.Children[1];
            trans.X = 0;
            trans.Y = 0;
            ScaleTransform sl = (ScaleTransform)imgTransformGroup.Children[0];
            sl.ScaleX = 1;
            sl.ScaleY = 1;

            TransformGroup imgTransformGroup2 = (TransformGroup)imageGrid.FindResource("IgGroup");
            TranslateTransform trans2 = (TranslateTransform)imgTransformGroup2.Children[1];
            trans2.X = 0;
            trans2.Y = 0;
            ScaleTransform sl2 = (ScaleTransform)imgTransformGroup2.Children[0];
            sl2.ScaleX = 1;
            sl2.ScaleY = 1;
            zoomPercent.Text = "100%";
        }
        /// <summary>
        /// A right click on the zoom button opens its popup and keeps the button checked.
        /// </summary>
        private void zoom_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            zoompopup.IsOpen = true;
            zoom.IsChecked = true;
        }
        /// <summary>
        /// Hovering the grid opens the zoom popup too.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            zoompopup.IsOpen = true;
            zoom.IsChecked = true;
        }
        /// <summary>
        /// Entering the rectangle closes the popup. Any mouse press on the view also closes it,
        /// through AnalysisView_MouseDown.
        /// </summary>
        private void Rectangle_MouseEnter(object sender, MouseEventArgs e)
        {
            zoompopup.IsOpen = false;
            zoom.IsChecked = false;
        }
        /// <summary>
        /// Sets a 1:1 view about the centre: the scale becomes imageGrid's actual width divided by
        /// the scroll viewer's actual width. Example: a 1280-wide grid in a 640-wide viewer gives
        /// scale 2, shown as "1:1". IsUniform makes the next wheel step re-centre first, and
        /// mouseXY is set to the viewer's centre.
        /// </summary>
        private void uni_Click(object sender, RoutedEventArgs e)
        {
            zoom.IsChecked = false;
            zoompopup.IsOpen = false;
            IsUniform = true;
            if (this.DataContext is AnalysisViewModel)
            {
                imageGrid.RenderTransformOrigin = new Point(0.5, 0.5);
                TransformGroup imgTransformGroup = (TransformGroup)imageGrid.FindResource("TfGroup");
                TranslateTransform trans = (TranslateTransform)imgTransformGroup.Children[1];
                trans.X = 0;
                trans.Y = 0;
                ScaleTransform sl = (ScaleTransform)imgTransformGroup.Children[0];
                sl.ScaleX = 1;
                sl.ScaleY = 1;
                var imageFactor = imageGrid.ActualWidth / mainScrollv.ActualWidth;
                sl.ScaleX = imageFactor;
                sl.ScaleY = imageFactor;
                mouseXY = new Point(mainScrollv.ActualWidth / 2, mainScrollv.ActualHeight / 2);
                zoomPercent.Text = "1:1";
            }
        }
        /// <summary>
        /// Same reset as zoom_Click.
        /// </summary>
        private void fit_Click(object sender, RoutedEventArgs e)
        {
            zoom.IsChecked = false;
            zoompopup.IsOpen = false;
            IsUniform = false;
            TransformGroup imgTransformGroup = (TransformGroup)imageGrid.FindResource("TfGroup");
            TranslateTransform trans = (TranslateTransform)imgTransformGroup.Children[1];
            trans.X = 0;
            trans.Y = 0;
            ScaleTransform sl = (ScaleTransform)imgTransformGroup.Children[0];
            sl.ScaleX = 1;
            sl.ScaleY = 1;

            TransformGroup imgTransformGroup2 = (TransformGroup)imageGrid.FindResource("IgGroup");
            TranslateTransform trans2 = (TranslateTransform)imgTransformGroup2.Children[1];
            trans2.X = 0;
            trans2.Y = 0;
            ScaleTransform sl2 = (ScaleTransform)imgTransformGroup2.Children[0];
            sl2.ScaleX = 1;
            sl2.ScaleY = 1;
            zoomPercent.Text = "100%";
        }
        #endregion
        // 画中画: 先按 Tag 改数值, 按钮的 Command (FusionVMChanged) 随后通知
        private void fusion_Click(object sender, RoutedEventArgs e)
        {
            // Runs ValueChange on the button's FusionViewModel with the button's Tag as parameter.
            // The cast throws if the DataContext is another type.
            FrameworkElement button = (FrameworkElement)sender;
            ((IrAnalysisTools.ViewModels.FusionViewModel)button.DataContext).ValueChange.Execute(button.Tag);
        }

        // 查看导出的温度 TIFF
        private void viewTiff_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user pick a .tiff or .tif file, loads it into tifViewer and shows it.
            // Cancelling the dialog changes nothing.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "tiff file (*.tiff)|*.tiff;*.tif" };
            if (dialog.ShowDialog() == true)
            {
                tifViewer.TiffPath = dialog.FileName;
                tifViewer.ReLoadData();
                tifViewer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds a report. Stores extended image info taken from imageGrid, then broadcasts
        /// OnAnalysisWindowCollapased with an empty payload. Finally opens a ReportWindow for the
        /// report file named after the analysed file with an .lrp extension, so img.jpg becomes
        /// img.lrp.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            AnalysisViewModel viewModel = this.DataContext as AnalysisViewModel;
            if (viewModel != null)
            {
                viewModel.SetExtImageInfo(imageGrid);
                // 将 Lcr  alm数据文件写入分析图片对应的目录中
                viewModel.SaveLCR(imageGrid, viewModel._fileName, false);

                ReportViewModel reportViewModel = new ReportViewModel();
                reportViewModel.ReportFilePath = System.IO.Path.ChangeExtension(viewModel._fileName, ".lrp");
                messenger.Messenger.Default.Send<object>("", MessengerTokens.OnAnalysisWindowCollapased);
                ReportWindow win = new ReportWindow(false);
                win.Show(reportViewModel, viewModel);
            }
        }
    }
}
