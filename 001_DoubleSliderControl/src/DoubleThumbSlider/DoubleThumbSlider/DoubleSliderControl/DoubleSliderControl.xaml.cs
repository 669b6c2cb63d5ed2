/*
 * A WPF range slider with two draggable thumbs that picks StartValue and EndValue inside
 * Minimum..Maximum. The dependency-property callbacks correct each new value, push the other thumb
 * so the two stay IntervalValue apart where the range allows, lay out the canvas elements, and
 * raise a bubbling routed event. Mouse handlers on the two thumbs and the middle bar turn pointer
 * X into values through PostionToValue and assign the properties, so every change goes back
 * through the same callbacks. The track bounds and the pixel gap (bgLeft, bgRight, space) are
 * cached by the load and size handlers, and dragging relies on them having run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DoubleThumbSlider
{
    /// <summary>
    /// DoubleSliderControl.xaml 的交互逻辑
    /// </summary>
    public partial class DoubleSliderControl : UserControl
    {
        /// <summary>
        /// Pointer X on bgCanvas at the previous move event while the middle bar is dragged; each
        /// move shifts the range by the difference from it and then stores the new X.
        /// </summary>
        double thumbcanvasX = 0;
        /// <summary>
        /// The start, end and bar flags are set on left-button down and cleared on button up, so
        /// each MouseMove handler acts only while its own part is being dragged.
        /// </summary>
        bool startflag = false;
        bool endflag = false;
        bool thumbflag = false;
        /// <summary>
        /// IntervalValue expressed in pixels. It starts at 30 and is recomputed by the load and
        /// size handlers as IntervalValue / (Maximum - Minimum) * track width, for example 10 / 100
        /// * 200 = 20.
        /// </summary>
        double space = 30;

        /// <summary>
        /// Cached left edge, right edge and width of bgRect, refreshed by the load and size
        /// handlers; until then they are 0, and the drag clamping and PostionToValue use these
        /// values.
        /// </summary>
        double bgLeft;//背景边界
        double bgRight;
        double bgWidth;


        #region MyRegion
        /// <summary>
        /// Track width in pixels. The size handler sets it to the control width minus
        /// bgCanvas.Height, never below 0; its change callback does nothing.
        /// </summary>
        public double SliderWidth
        {
            get { return (double)this.GetValue(DoubleSliderControl.SliderWidthProperty); }
            set { this.SetValue(DoubleSliderControl.SliderWidthProperty, value); }
        }
        public static readonly DependencyProperty SliderWidthProperty =
            DependencyProperty.Register("SliderWidth", typeof(double), typeof(DoubleSliderControl),
            new PropertyMetadata(new PropertyChangedCallback(OnSliderWidthPropertyChangedCallback)));

        private static void OnSliderWidthPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region MyRegion 最小值
        public double Minimum
        {
            get { return (double)this.GetValue(DoubleSliderControl.MinimumProperty); }
            set { this.SetValue(DoubleSliderControl.MinimumProperty, value); }
        }
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleSliderControl),
            new PropertyMetadata(new PropertyChangedCallback(OnMinimumPropertyChangedCallback)));

        /// <summary>
        /// Redraws both thumbs, the bar and the two side buttons for the new Minimum, then raises
        /// MinimumChanged. It only repositions and leaves StartValue and EndValue as they are, even
        /// if they now fall outside the range.
        /// </summary>
        private static void OnMinimumPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            double min = Convert.ToDouble(e.NewValue);
            DoubleSliderControl slider = dependencyObject as DoubleSliderControl;
            // If the new Minimum equals Maximum, total is 0 and the double divisions below give
            // infinity or NaN instead of throwing.
            double total = slider.Maximum - min;
            try
            {
                // Value-to-pixel mapping: (value - Minimum) / total * bgRect width + bgRect left.
                // For example, with range 0..100, bgRect at left 10 and width 200, a value of 25
                // maps to 25 / 100 * 200 + 10 = 60.
                double startPos = (slider.StartValue - slider.Minimum) / total * slider.bgRect.Width + Canvas.GetLeft(slider.bgRect);
                double endPos = (slider.EndValue - slider.Minimum) / total * slider.bgRect.Width + Canvas.GetLeft(slider.bgRect);
                // Subtracting half the thumb width centres each thumb on its position rather than
                // aligning its left edge there.
                Canvas.SetLeft(slider.startRect, startPos - slider.startRect.Width / 2);
                Canvas.SetLeft(slider.endRect, endPos - slider.endRect.Width / 2);
                // ThumbRect and ThumbRect1 get the same geometry, spanning startPos to endPos;
                // only ThumbRect1 receives the drag events.
                slider.ThumbRect.Width = endPos - startPos;
                Canvas.SetLeft(slider.ThumbRect, startPos);
                slider.ThumbRect1.Width = endPos - startPos;
                Canvas.SetLeft(slider.ThumbRect1, startPos);

                // The area left of the start thumb goes to DecreaseRepeatButton and the area right
                // of the end thumb goes to IncreaseRepeatButton; a negative result is clamped to
                // width 0.
                double decreaseWidth = startPos - Canvas.GetLeft(slider.bgRect);
                slider.DecreaseRepeatButton.Width = decreaseWidth < 0 ? 0 : decreaseWidth;
                Canvas.SetLeft(slider.DecreaseRepeatButton, Canvas.GetLeft(slider.bgRect));

                double increaseWidth = Canvas.GetLeft(slider.bgRect) + slider.bgRect.Width - endPos;
                slider.IncreaseRepeatButton.Width = increaseWidth < 0 ? 0 : increaseWidth;
                Canvas.SetLeft(slider.IncreaseRepeatButton, endPos);
            }
            catch (Exception)
            { }
            // Called after the try block, so the event is raised even when the layout step throws.
            slider.OnMinimumChanged(Convert.ToDouble(e.OldValue), Convert.ToDouble(e.NewValue));
        }
        #endregion

        #region MyRegion 最大值
        public double Maximum
        {
            get { return (double)this.GetValue(DoubleSliderControl.MaximumProperty); }
            set { this.SetValue(DoubleSliderControl.MaximumProperty, value); }
        }
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleSliderControl),
            new PropertyMetadata(new PropertyChangedCallback(OnMaximumPropertyChangedCallback)));

        /// <summary>
        /// Mirrors the Minimum callback: it repositions every element for the new Maximum without
        /// clamping StartValue or EndValue, then raises MaximumChanged.
        /// </summary>
        private static void OnMaximumPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            double max = Convert.ToDouble(e.NewValue);
            DoubleSliderControl slider = dependencyObject as DoubleSliderControl;
            double total = max - slider.Minimum;
            try
            {
                double startPos = (slider.StartValue - slider.Minimum) / total * slider.bgRect.Width + Canvas.GetLeft(slider.bgRect);
                double endPos = (slider.EndValue - slider.Minimum) / total * slider.bgRect.Width + Canvas.GetLeft(slider.bgRect);
                Canvas.SetLeft(slider.startRect, startPos - slider.startRect.Width / 2);
                Canvas.SetLeft(slider.endRect, endPos - slider.endRect.Width / 2);
                slider.ThumbRect.Width = endPos - startPos;
                Canvas.SetLeft(slider.ThumbRect, startPos);

                slider.ThumbRect1.Width = endPos - startPos;
                Canvas.SetLeft(slider.ThumbRect1, startPos);


                double decreaseWidth = startPos - Canvas.GetLeft(slider.bgRect);
                slider.DecreaseRepeatButton.Width = decreaseWidth < 0 ? 0 : decreaseWidth;
                Canvas.SetLeft(slider.DecreaseRepeatButton, Canvas.GetLeft(slider.bgRect));

                double increaseWidth = Canvas.GetLeft(slider.bgRect) + slider.bgRect.Width - endPos;
                slider.IncreaseRepeatButton.Width = increaseWidth < 0 ? 0 : increaseWidth;
                Canvas.SetLeft(slider.IncreaseRepeatButton, endPos);
            }
            catch (Exception)
            { }
            slider.OnMaximumChanged(Convert.ToDouble(e.OldValue), Convert.ToDouble(e.NewValue));
        }
        #endregion

        #region MyRegion 开
        /// <summary>
        /// Code that assigns through this wrapper gets an extra check here, while bindings and
        /// styles call SetValue directly and are corrected only by the change callback.
        /// </summary>
        public double StartValue
        {
            get { return (double)this.GetValue(DoubleSliderControl.StartValueProperty); }
            set
            {
                // A start above the current end is replaced by EndValue - IntervalValue, for
                // example 60 with end 50 and interval 10 becomes 40.
                if (value > this.EndValue)
                {
                    this.SetValue(DoubleSliderControl.StartValueProperty, this.EndValue - this.IntervalValue);
                    
                }
                else
                {
                    this.SetValue(DoubleSliderControl.StartValueProperty, value);
                }
            }
        }
        public static readonly DependencyProperty StartValueProperty =
            DependencyProperty.Register("StartValue", typeof(double), typeof(DoubleSliderControl),
            new PropertyMetadata(new PropertyChangedCallback(OnStartValuePropertyChangedCallback)));

        /// <summary>
        /// Corrects a new start, pushes EndValue when the gap gets smaller than IntervalValue, lays
        /// out the elements and raises StartValueChanged. A correction is written back with
        /// SetValue, and the nested callback that this triggers draws and raises the event, while
        /// the outer call returns without raising it.
        /// </summary>
        private static void OnStartValuePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            DoubleSliderControl slider = dependencyObject as DoubleSliderControl;
            double start = Convert.ToDouble(e.NewValue);
            double end = slider.EndValue;
            //开始值不能小于最小值
            if (start < slider.Minimum)
            {
                // A start below Minimum is raised to Minimum. In this branch the end is not
                // pushed, so the interval check is made by the nested callback after the
                // write-back.
                start = slider.Minimum;
            }
            //小于关-间隔 或 大于关
            //调试记录：  有重复监听并重写值 嵌套 ,造成无法将End改回去
            else if (start > slider.EndValue || start + slider.IntervalValue > slider.EndValue)
            {
                //大于大 或 大于关-间隔
                if (start + slider.IntervalValue > slider.Maximum)
                {
                    // When start plus interval would pass Maximum, the range is pinned to the top.
                    // With range 0..100 and interval 10, a start of 95 becomes 90 and the end
                    // becomes 100.
                    end = slider.Maximum;
                    start = slider.Maximum - slider.IntervalValue;
                }
                else
                {
                    // Otherwise the end is pushed ahead of the start. With end 50 and interval 10,
                    // a start of 45 makes end 55, and the start stays 45.
                    end = start + slider.IntervalValue;
                }
            }
            //修正后的开始值写回属性，由写回引起的这次回调绘制并发出事件（最大最小之间放不下间隔时不写回，免得来回修正）
            if (start != slider.StartValue && start >= slider.Minimum)
            {
                // The nested callback sees a start that already equals StartValue, so it skips
                // this branch and draws, which ends the recursion.
                slider.SetValue(DoubleSliderControl.StartValueProperty, start);
                return;
            }

            // Positions here use the corrected start and end, which may differ from e.NewValue.
            double total = slider.Maximum - slider.Minimum;
            try
            {
                double startPos = (start - slider.Minimum) / total * slider.bgRect.Width + Canvas.GetLeft(slider.bgRect);
                Canvas.SetLeft(slider.startRect, startPos - slider.startRect.Width / 2);

                double endPos = (end - slider.Minimum) / total * slider.bgRect.Width + Canvas.GetLeft(slider.bgRect);
                // Assigning EndValue runs its setter and callback, which draw the end thumb and
                // raise EndValueChanged before this method finishes its own layout. In the 45/55
                // example that callback sees 55 - 10 = 45, which is not below the start, so it
                // accepts 55 unchanged.
                if (end != slider.EndValue)
                {
                    slider.EndValue = end;
                }
                // The bar and the side buttons are sized from endPos, which was computed before
                // EndValue was assigned.
                slider.ThumbRect.Width = endPos - startPos;
                Canvas.SetLeft(slider.ThumbRect, startPos);

                slider.ThumbRect1.Width = endPos - startPos;
                Canvas.SetLeft(slider.ThumbRect1, startPos);

                double decreaseWidth = startPos - Canvas.GetLeft(slider.bgRect);
                slider.DecreaseRepeatButton.Width = decreaseWidth < 0 ? 0 : decreaseWidth;
                Canvas.SetLeft(slider.DecreaseRepeatButton, Canvas.GetLeft(slider.bgRect));

                double increaseWidth = Canvas.GetLeft(slider.bgRect) + slider.bgRect.Width - endPos;
                slider.IncreaseRepeatButton.Width = increaseWidth < 0 ? 0 : increaseWidth;
                Canvas.SetLeft(slider.IncreaseRepeatButton, endPos);
            }
            catch (Exception)
            {
            }
            // The event carries e.OldValue and e.NewValue, not the corrected local start.
            slider.OnStartValueChanged(Convert.ToDouble(e.OldValue), Convert.ToDouble(e.NewValue));
        }
        #endregion

        #region MyRegion 关
        /// <summary>
        /// The end value of the range; values below StartValue are handled by the setter and the
        /// change callback.
        /// </summary>
        public double EndValue
        {
            get { return (double)this.GetValue(DoubleSliderControl.EndValueProperty); }
            set
            {
                // An end below the current start is replaced by StartValue + IntervalValue, for
                // example 30 with start 40 and interval 10 becomes 50.
                if (value < this.StartValue)
                {

                    this.SetValue(DoubleSliderControl.EndValueProperty, this.StartValue + this.IntervalValue);

                }
                else
                {
                    this.SetValue(DoubleSliderControl.EndValueProperty, value);
                }
            }
        }
        public static readonly DependencyProperty EndValueProperty =
            DependencyProperty.Register("EndValue", typeof(double), typeof(DoubleSliderControl),
            new PropertyMetadata(new PropertyChangedCallback(OnEndValuePropertyChangedCallback)));

        /// <summary>
        /// The mirror of the start callback. It caps the end at Maximum, pulls StartValue down when
        /// the gap gets smaller than IntervalValue, writes any correction back so that the nested
        /// callback draws, and raises EndValueChanged.
        /// </summary>
        private static void OnEndValuePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            DoubleSliderControl slider = dependencyObject as DoubleSliderControl;
            double end = Convert.ToDouble(e.NewValue);
            double start = slider.StartValue;
            //关键值不能大于最大值
            if (end > slider.Maximum)
            {
                // A value above Maximum is cut to Maximum here, and the interval check follows in
                // the nested callback after the write-back.
                end = slider.Maximum;
            }//小于开 或 小于开-间隔 (小于开是为了在UI层限制间隔值无效)
            //调试记录：  有重复监听并重写值 嵌套 ,造成无法将Start改回去
            else if (end < slider.StartValue || end - slider.IntervalValue < slider.StartValue)
            {
                //小于小 或 小于关-间隔
                if (end - slider.IntervalValue < slider.Minimum)
                {
                    // Near the bottom the range is pinned to Minimum. With range 0..100 and
                    // interval 10, an end of 5 gives start 0 and end 10, and the end is then
                    // written back.
                    start = slider.Minimum;
                    end = slider.Minimum + slider.IntervalValue;
                }
                else
                {
                    // Otherwise the start is pulled behind the end. With start 40 and interval 10,
                    // an end of 45 makes start 35.
                    start = end - slider.IntervalValue;
                }
            }
            //修正后的结束值写回属性，由写回引起的这次回调绘制并发出事件（最大最小之间放不下间隔时不写回，免得来回修正）
            if (end != slider.EndValue && end <= slider.Maximum)
            {
                // The written-back value equals EndValue in the nested call, so that call skips
                // this branch and draws.
                slider.SetValue(DoubleSliderControl.EndValueProperty, end);
                return;
            }

            // startPos is computed from the local start before StartValue is assigned, and the
            // StartValue callback then draws the start thumb itself.
            double total = slider.Maximum - slider.Minimum;
            try
            {
                double startPos = (start - slider.Minimum) / total * slider.bgRect.Width + Canvas.GetLeft(slider.bgRect);
                if (start != slider.StartValue)
                {
                    slider.StartValue = start;
                }

                double endPos = (end - slider.Minimum) / total * slider.bgRect.Width + Canvas.GetLeft(slider.bgRect);
                Canvas.SetLeft(slider.endRect, endPos - slider.endRect.Width / 2);

                slider.ThumbRect.Width = endPos - startPos;
                Canvas.SetLeft(slider.ThumbRect, startPos);

                slider.ThumbRect1.Width = endPos - startPos;
                Canvas.SetLeft(slider.ThumbRect1, startPos);

                double decreaseWidth = startPos - Canvas.GetLeft(slider.bgRect);
                slider.DecreaseRepeatButton.Width = decreaseWidth < 0 ? 0 : decreaseWidth;
                Canvas.SetLeft(slider.DecreaseRepeatButton, Canvas.GetLeft(slider.bgRect));

                double increaseWidth = Canvas.GetLeft(slider.bgRect) + slider.bgRect.Width - endPos;
                slider.IncreaseRepeatButton.Width = increaseWidth < 0 ? 0 : increaseWidth;
                Canvas.SetLeft(slider.IncreaseRepeatButton, endPos);
            }
            catch (Exception)
            {
            }
            // Raised even when the layout step throws, because the exception is caught above.
            slider.OnEndValueChanged(Convert.ToDouble(e.OldValue), Convert.ToDouble(e.NewValue));
        }
        #endregion

        #region MyRegion 间隔值
        /// <summary>
        /// The minimum gap between StartValue and EndValue in value units. The start and end
        /// callbacks read it, and the pixel form in space is refreshed only by the load and size
        /// handlers.
        /// </summary>
        public double IntervalValue
        {
            get { return (double)this.GetValue(DoubleSliderControl.IntervalValueProperty); }
            set { this.SetValue(DoubleSliderControl.IntervalValueProperty, value); }
        }
        public static readonly DependencyProperty IntervalValueProperty =
            DependencyProperty.Register("IntervalValue", typeof(double), typeof(DoubleSliderControl),
            new PropertyMetadata(new PropertyChangedCallback(OnIntervalValuePropertyChangedCallback)));

        /// <summary>
        /// Empty, so a new interval does not move the thumbs until one of them changes or the
        /// control is resized or reloaded.
        /// </summary>
        private static void OnIntervalValuePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region TickFrequency 连续调节频率
        /// <summary>
        /// The step applied to both values on each DecreaseRepeatButton or IncreaseRepeatButton
        /// click; it defaults to 1.0.
        /// </summary>
        public double TickFrequency
        {
            get { return (double)this.GetValue(DoubleSliderControl.TickFrequencyProperty); }
            set { this.SetValue(DoubleSliderControl.TickFrequencyProperty, value); }
        }
        public static readonly DependencyProperty TickFrequencyProperty =
            DependencyProperty.Register("TickFrequency", typeof(double), typeof(DoubleSliderControl), new PropertyMetadata(1.0d));
        #endregion

        #region MyRegion StartValue值改变事件
        /// <summary>
        /// A bubbling routed event whose arguments carry the old and new start values; the add and
        /// remove accessors store handlers in the element's routed handler store.
        /// </summary>
        public static readonly RoutedEvent StartValueChangedEvent =
            EventManager.RegisterRoutedEvent("StartValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double>), typeof(DoubleSliderControl));
        public event RoutedPropertyChangedEventHandler<double> StartValueChanged
        {
            add { AddHandler(StartValueChangedEvent, value); }
            remove { RemoveHandler(StartValueChangedEvent, value); }
        }

        /// <summary>
        /// Called by the StartValue callback after layout; derived controls can override it to
        /// react before or instead of raising the event.
        /// </summary>
        protected virtual void OnStartValueChanged(double OldValue, double NewValue)
        {
            RoutedPropertyChangedEventArgs<double> routeArgs =
            new RoutedPropertyChangedEventArgs<double>(OldValue, NewValue, DoubleSliderControl.StartValueChangedEvent);
            base.RaiseEvent(routeArgs);
        }
        #endregion

        #region MyRegion EndValue值改变事件
        /// <summary>
        /// A bubbling routed event for EndValue changes, raised from the EndValue callback.
        /// </summary>
        public static readonly RoutedEvent EndValueChangedEvent =
            EventManager.RegisterRoutedEvent("EndValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double>), typeof(DoubleSliderControl));
        public event RoutedPropertyChangedEventHandler<double> EndValueChanged
        {
            add { AddHandler(EndValueChangedEvent, value); }
            remove { RemoveHandler(EndValueChangedEvent, value); }
        }

        protected virtual void OnEndValueChanged(double OldValue, double NewValue)
        {
            RoutedPropertyChangedEventArgs<double> routeArgs =
            new RoutedPropertyChangedEventArgs<double>(OldValue, NewValue, DoubleSliderControl.EndValueChangedEvent);
            base.RaiseEvent(routeArgs);
        }
        #endregion

        #region  MyRegion 间隔值改变事件
        /// <summary>
        /// A bubbling routed event for IntervalValue; OnIntervalValueChanged raises it with old and
        /// new values.
        /// </summary>
        public static readonly RoutedEvent IntervalValueChangedEvent =
            EventManager.RegisterRoutedEvent("IntervalValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double>), typeof(DoubleSliderControl));
        public event RoutedPropertyChangedEventHandler<double> IntervalValueChanged
        {
            add { AddHandler(IntervalValueChangedEvent, value); }
            remove { RemoveHandler(IntervalValueChangedEvent, value); }
        }

        protected virtual void OnIntervalValueChanged(double OldValue, double NewValue)
        {
            RoutedPropertyChangedEventArgs<double> routeArgs =
            new RoutedPropertyChangedEventArgs<double>(OldValue, NewValue, DoubleSliderControl.IntervalValueChangedEvent);
            base.RaiseEvent(routeArgs);
        }
        #endregion

        #region MyRegion Maximum事件
        /// <summary>
        /// A bubbling routed event for Maximum changes, raised at the end of the Maximum callback.
        /// </summary>
        public static readonly RoutedEvent MaximumChangedEvent =
            EventManager.RegisterRoutedEvent("MaximumChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double>), typeof(DoubleSliderControl));
        public event RoutedPropertyChangedEventHandler<double> MaximumChanged
        {
            add { AddHandler(MaximumChangedEvent, value); }
            remove { RemoveHandler(MaximumChangedEvent, value); }
        }

        protected virtual void OnMaximumChanged(double OldValue, double NewValue)
        {
            RoutedPropertyChangedEventArgs<double> routeArgs =
            new RoutedPropertyChangedEventArgs<double>(OldValue, NewValue, DoubleSliderControl.MaximumChangedEvent);
            base.RaiseEvent(routeArgs);
        }
        #endregion

        #region MyRegion Minimum事件
        /// <summary>
        /// A bubbling routed event for Minimum changes, raised at the end of the Minimum callback.
        /// </summary>
        public static readonly RoutedEvent MinimumChangedEvent =
            EventManager.RegisterRoutedEvent("MinimumChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double>), typeof(DoubleSliderControl));
        public event RoutedPropertyChangedEventHandler<double> MinimumChanged
        {
            add { AddHandler(MinimumChangedEvent, value); }
            remove { RemoveHandler(MinimumChangedEvent, value); }
        }

        protected virtual void OnMinimumChanged(double OldValue, double NewValue)
        {
            RoutedPropertyChangedEventArgs<double> routeArgs =
            new RoutedPropertyChangedEventArgs<double>(OldValue, NewValue, DoubleSliderControl.MinimumChangedEvent);
            base.RaiseEvent(routeArgs);
        }
        #endregion

        /// <summary>
        /// Wires mouse handlers for the two thumbs and the middle bar and click handlers for the
        /// two side buttons; the named elements exist only after InitializeComponent.
        /// </summary>
        public DoubleSliderControl()
        {
            InitializeComponent();
            this.startRect.MouseLeftButtonDown += new MouseButtonEventHandler(startRect_MouseLeftButtonDown);
            this.startRect.MouseLeftButtonUp += new MouseButtonEventHandler(startRect_MouseLeftButtonUp);
            this.startRect.MouseMove += new MouseEventHandler(startRect_MouseMove);
            this.endRect.MouseLeftButtonDown += new MouseButtonEventHandler(endRect_MouseLeftButtonDown);
            this.endRect.MouseLeftButtonUp += new MouseButtonEventHandler(endRect_MouseLeftButtonUp);
            this.endRect.MouseMove += new MouseEventHandler(endRect_MouseMove);
            // The bar handlers are attached to ThumbRect1, so pointer input on the bar goes
            // through it while ThumbRect is only sized and placed alongside.
            this.ThumbRect1.MouseLeftButtonDown += new MouseButtonEventHandler(ThumbRect_MouseLeftButtonDown);
            this.ThumbRect1.MouseLeftButtonUp += new MouseButtonEventHandler(ThumbRect_MouseLeftButtonUp);
            this.ThumbRect1.MouseMove += new MouseEventHandler(ThumbRect_MouseMove);
            DecreaseRepeatButton.Click += new RoutedEventHandler(DecreaseRepeatButton_Click);
            IncreaseRepeatButton.Click += new RoutedEventHandler(IncreaseRepeatButton_Click);
        }

        #region MyRegion 选择时计算界限
        /// <summary>
        /// Caches the track bounds and the pixel interval, then lays out every element from the
        /// current values.
        /// </summary>
        private void UC_Arrange_Loaded(object sender, RoutedEventArgs e)
        {

            // bgLeft, bgRight and bgWidth feed the drag clamping and PostionToValue, so dragging
            // maps pointer X to wrong values until this or the size handler has run.
            bgLeft = Canvas.GetLeft(this.bgRect);
            bgRight = bgLeft + bgRect.Width;
            this.bgWidth = bgRect.Width;

            double bgWidth = this.bgRect.Width;
            double canvasH = this.bgCanvas.Height;
            // Positions in this handler are offset by half the canvas height rather than by
            // bgRect's left. They agree with the callbacks and PostionToValue only when bgRect
            // sits at x = radius.
            double radius = canvasH / 2;   //圆的半径
            double total = this.Maximum - this.Minimum;
            space = this.IntervalValue / total * bgWidth;
            // With canvas height 20 (radius 10), track width 200 and range 0..100, a start of 25
            // lands at 25 / 100 * 200 + 10 = 60.
            double startPos = (this.StartValue - this.Minimum) / total * bgWidth + radius;
            double endPos = (this.EndValue - this.Minimum) / total * bgWidth + radius;
            Canvas.SetLeft(this.startRect, startPos - this.startRect.Width / 2);
            Canvas.SetLeft(this.endRect, endPos - this.endRect.Width / 2);
            ThumbRect.Width = endPos - startPos;
            Canvas.SetLeft(this.ThumbRect, startPos);

            ThumbRect1.Width = endPos - startPos;
            Canvas.SetLeft(this.ThumbRect1, startPos);

            DecreaseRepeatButton.Width = startPos - Canvas.GetLeft(this.bgRect) < 0 ? 0 : startPos - Canvas.GetLeft(this.bgRect);
            Canvas.SetLeft(DecreaseRepeatButton, Canvas.GetLeft(this.bgRect));

            // The increase button spans from the end thumb to the track's right end at radius +
            // width; with the numbers above, an end of 75 gives 10 + 200 - 160 = 50.
            double value = radius + bgWidth - endPos;
            IncreaseRepeatButton.Width = value < 0 ? 0 : value;
            Canvas.SetLeft(IncreaseRepeatButton, endPos);
        }

        #endregion

        #region MyRegion 选择变化时重新计算界限
        /// <summary>
        /// Recomputes the track width from the new control width, refreshes the cached bounds and
        /// the pixel interval, and redraws every element.
        /// </summary>
        private void UC_Arrange_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 轨道宽度随控件宽度 (两端各留一个半径)
            SliderWidth = Math.Max(0, e.NewSize.Width - this.bgCanvas.Height);
            // Read after SliderWidth is assigned, so the cache reflects bgRect as it stands at
            // this point.
            bgLeft = Canvas.GetLeft(this.bgRect);
            bgRight = bgLeft + bgRect.Width;
            this.bgWidth = bgRect.Width;

            // Values are mapped with SliderWidth here, while space and the drag mapping use
            // bgRect.Width; both agree only when bgRect's width follows SliderWidth.
            double bgWidth = this.SliderWidth;
            double canvasH = this.bgCanvas.Height;
            double radius = canvasH / 2;   //圆的半径
            double total = this.Maximum - this.Minimum;
            // For example, interval 10 in range 0..100 on a 200-pixel track gives space = 20.
            space = this.IntervalValue / total * this.bgRect.Width;
            double startPos = (this.StartValue - this.Minimum) / total * bgWidth + radius;
            double endPos = (this.EndValue - this.Minimum) / total * bgWidth + radius;
            Canvas.SetLeft(this.startRect, startPos - this.startRect.Width / 2);
            Canvas.SetLeft(this.endRect, endPos - this.endRect.Width / 2);
            ThumbRect.Width = endPos - startPos;
            Canvas.SetLeft(this.ThumbRect, startPos);


            ThumbRect1.Width = endPos - startPos;
            Canvas.SetLeft(this.ThumbRect1, startPos);



            DecreaseRepeatButton.Width = startPos - Canvas.GetLeft(this.bgRect) < 0 ? 0 : startPos - Canvas.GetLeft(this.bgRect);
            Canvas.SetLeft(DecreaseRepeatButton, Canvas.GetLeft(this.bgRect));

            // Same right-side calculation as the load handler, using SliderWidth as the track
            // width.
            double value = radius + bgWidth - endPos;
            IncreaseRepeatButton.Width = value < 0 ? 0 : value;
            Canvas.SetLeft(IncreaseRepeatButton, endPos);

        }
        #endregion

        #region 开始按钮
        /// <summary>
        /// Starts a start-thumb drag and captures the mouse so that move events keep coming to
        /// startRect when the pointer leaves it.
        /// </summary>
        private void startRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.startflag = true;
                this.startRect.CaptureMouse();//捕获Mouse,它会把鼠标在按下返回前发生的一切发送给 this.start 而不是发送给 e.OriginalSource，
                //CaptureMouse方法使控件锁定鼠标输入。
                this.stCenter.Fill = new SolidColorBrush(Colors.Red);
            }
        }
        /// <summary>
        /// Runs on any left-button release over startRect without checking the flag; it ends the
        /// drag and restores the grey centre.
        /// </summary>
        private void startRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.startRect.ReleaseMouseCapture();//释放Mouse。调用 ReleaseMouseCapture 方法可允许正常的鼠标处理恢复。
            this.startflag = false;
            this.stCenter.Fill = new SolidColorBrush(Color.FromArgb(255, 117, 117, 117));
        }
        /// <summary>
        /// Moves the start thumb to the pointer and pushes the end thumb right when the pixel gap
        /// to it would fall below space.
        /// </summary>
        private void startRect_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.startflag && e.LeftButton == MouseButtonState.Pressed)
            {
                // X relative to bgCanvas, the same frame as bgLeft, bgRight and the Canvas.Left
                // values read below.
                double canvasX = e.GetPosition(this.bgCanvas).X;

                // Only the left edge is clamped here; movement past the end is handled by the
                // StartValue setter and callback.
                if (canvasX < bgLeft)
                {
                    canvasX = bgLeft;
                }

                // The thumb centre is its Canvas.Left plus half its width, the inverse of how the
                // callbacks place it.
                double startPointX = Canvas.GetLeft(this.startRect) + this.startRect.Width / 2;
                if (startPointX != canvasX)
                {
                    startPointX = canvasX;
                    // The StartValue callback may itself change EndValue and move endRect, so
                    // endPointX is read only after this assignment.
                    this.StartValue = PostionToValue(startPointX);
                    if (this.StartValue < this.Minimum)
                    {
                        this.StartValue = this.Minimum;
                    }
                }
                else
                {
                    return;
                }

                // The end centre is compared with pointer X plus the pixel gap. With space 20 and
                // the pointer at 150, an end centre at 160 is pushed to 170 unless that passes
                // bgRight, in which case it is set to bgRight.
                double endPointX = Canvas.GetLeft(this.endRect) + this.endRect.Width / 2;

                double oldEndPointX = endPointX;

                if (canvasX + space > bgRight)
                {
                    endPointX = bgRight;
                }
                else if (canvasX + space > endPointX)
                {
                    endPointX = canvasX + space;
                }

                // EndValue is assigned only when the end centre actually moved, to avoid a
                // redundant property write on each move.
                if (endPointX != oldEndPointX)
                {
                    this.EndValue = PostionToValue(endPointX);
                    if (this.EndValue > this.Maximum)
                    {
                        this.EndValue = this.Maximum;
                    }
                }
            }
        }
        #endregion

        #region 结束按钮
        /// <summary>
        /// Starts an end-thumb drag, capturing the mouse on endRect and highlighting its centre.
        /// </summary>
        private void endRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.endRect.CaptureMouse();
                this.endflag = true;
                this.edCenter.Fill = new SolidColorBrush(Colors.Red);
            }
        }
        private void endRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.endRect.ReleaseMouseCapture();
            this.endflag = false;
            this.edCenter.Fill = new SolidColorBrush(Color.FromArgb(255, 117, 117, 117));
        }
        /// <summary>
        /// The mirror of the start drag: it moves the end thumb to the pointer, clamped only at
        /// bgRight, and pulls the start thumb left when the pixel gap would fall below space.
        /// </summary>
        private void endRect_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.endflag && e.LeftButton == MouseButtonState.Pressed)
            {
                double canvasX = e.GetPosition(this.bgCanvas).X;
                // Motion past the left side is left to the EndValue setter, which replaces an end
                // below StartValue by StartValue + IntervalValue.
                if (canvasX > bgRight)
                {
                    canvasX = bgRight;
                }

                double endPointX = Canvas.GetLeft(this.endRect) + this.endRect.Width / 2;
                if (endPointX != canvasX)
                {
                    endPointX = canvasX;
                    this.EndValue = PostionToValue(endPointX);
                    if (this.EndValue > this.Maximum)
                    {
                        this.EndValue = this.Maximum;
                    }
                }
                else
                {
                    return;
                }

                // Read after EndValue is assigned, because that callback may already have moved
                // the start thumb.
                double startPointX = Canvas.GetLeft(this.startRect) + this.startRect.Width / 2;

                double oldStartPointX = startPointX;

                // With space 20 and the pointer at 50, a start centre at 40 is pulled to 30, but
                // never left of bgLeft.
                if (canvasX - space < bgLeft)
                {
                    startPointX = bgLeft;
                }
                else if (canvasX - space < startPointX)
                {
                    startPointX = canvasX - space;
                }

                // StartValue is written only when the start centre really moved.
                if (startPointX != oldStartPointX)
                {
                    this.StartValue = PostionToValue(startPointX);
                    if (this.StartValue < this.Minimum)
                    {
                        this.StartValue = this.Minimum;
                    }
                }
            }
        }
        #endregion

        #region 中间的连线
        /// <summary>
        /// Starts dragging the whole range: it captures the mouse on ThumbRect1, records the
        /// pointer X as the reference, and highlights both thumb centres.
        /// </summary>
        private void ThumbRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ThumbRect1.CaptureMouse();
            // The first move measures its offset from this X.
            this.thumbcanvasX = e.GetPosition(this.bgCanvas).X;
            this.thumbflag = true;
            this.stCenter.Fill = new SolidColorBrush(Colors.Red);
            this.edCenter.Fill = new SolidColorBrush(Colors.Red);
        }
        private void ThumbRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ThumbRect1.ReleaseMouseCapture();
            this.thumbflag = false;
            this.stCenter.Fill = new SolidColorBrush(Color.FromArgb(255, 117, 117, 117));
            this.edCenter.Fill = new SolidColorBrush(Color.FromArgb(255, 117, 117, 117));
        }
        /// <summary>
        /// Shifts both thumbs by the pointer movement since the previous event and keeps the pixel
        /// span unchanged at the track edges.
        /// </summary>
        private void ThumbRect_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.thumbflag && e.LeftButton == MouseButtonState.Pressed)
            {
                double canvasX = e.GetPosition(bgCanvas).X;
                // The offset is incremental: it is measured from the last handled position, not
                // from where the drag began.
                double offsetX = canvasX - this.thumbcanvasX;
                double startX = Canvas.GetLeft(this.startRect) + this.startRect.Width / 2;
                double endX = Canvas.GetLeft(this.endRect) + this.endRect.Width / 2;

                // At the left edge the range is pinned to bgLeft and the end is placed one bar
                // width to the right, so the span stays the same; for example, with a 40-pixel bar
                // the end goes to bgLeft + 40.
                if (startX + offsetX < bgLeft)
                {
                    startX = bgLeft;
                    endX = startX + ThumbRect1.Width;
                }
                else if (endX + offsetX > bgRight)
                {
                    // At the right edge the range is pinned to bgRight in the same way.
                    endX = bgRight;
                    startX = endX - ThumbRect1.Width;
                }
                else
                {
                    startX += offsetX;
                    endX += offsetX;
                }

                // Start is assigned before end, so each assignment runs its setter and callback
                // against the other's current value.
                this.StartValue = this.PostionToValue(startX);
                this.EndValue = this.PostionToValue(endX);
                // Storing the current X makes the next move apply only the new delta.
                this.thumbcanvasX = canvasX;
            }
        }
        #endregion

        #region 向前按钮
        /// <summary>
        /// Steps the range down by TickFrequency. When the start would drop below Minimum, the
        /// start is pinned there and the end is kept at least IntervalValue above it.
        /// </summary>
        private void DecreaseRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            // Example: Minimum 0, start 0.5 and tick 1 fall into this branch. With end 10 and
            // interval 10, the check 9 < 10 sets the end to 10.
            if (this.StartValue - this.TickFrequency < Minimum)
            {
                this.StartValue = Minimum;
                if (this.EndValue - this.TickFrequency < this.StartValue + this.IntervalValue)
                {
                    this.EndValue = this.StartValue + this.IntervalValue;
                }
            }
            else
            {
                // Lowering the start first keeps the gap from triggering a pull: with start 40,
                // end 50, interval 10 and tick 1, the start becomes 39, then the end becomes 49,
                // and 49 - 10 is not below 39.
                this.StartValue -= this.TickFrequency;
                this.EndValue -= this.TickFrequency;
            }
        }

        #endregion

        #region 向后按钮
        /// <summary>
        /// Steps the range up by TickFrequency, pinning the end at Maximum and keeping the start at
        /// least IntervalValue below it.
        /// </summary>
        private void IncreaseRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            // Example: Maximum 100, end 99.5 and tick 1 land here; the end becomes 100, and a
            // start that would rise past 90 is set to 90.
            if (this.EndValue + this.TickFrequency > Maximum)
            {
                this.EndValue = Maximum;
                // The start is checked after its would-be step, against the end that was just
                // pinned.
                if (this.StartValue + this.TickFrequency > this.EndValue - this.IntervalValue)
                {
                    this.StartValue = this.EndValue - this.IntervalValue;
                }
            }
            else
            {
                // Raising the end first keeps the start's step from triggering a push, mirroring
                // the order used in the decrease handler.
                EndValue += this.TickFrequency;
                this.StartValue += this.TickFrequency;
            }
   
        }
        #endregion

        #region  方法区
        //设置缩略块位置
        private void SetThumbPostion(double startPos, double endPos)
        {
            // Centres both thumbs on the given pixel positions and stretches the two bars between
            // them, with the same geometry as the callbacks use.
            Canvas.SetLeft(this.startRect, startPos - this.startRect.Width / 2);
            Canvas.SetLeft(this.endRect, endPos - this.endRect.Width / 2);
            ThumbRect.Width = endPos - startPos;
            Canvas.SetLeft(this.ThumbRect, startPos);
            ThumbRect1.Width = endPos - startPos;
            Canvas.SetLeft(this.ThumbRect1, startPos);
        }

        //根据位置标志，换算val
        private double PostionToValue(double position)
        {
            // Inverse of ValueToPostion: (position - bgLeft) / bgRect width * total + Minimum.
            // With bgLeft 10, width 200 and range 0..100, position 60 gives 25, and positions
            // outside the track give values outside the range.
            double total = this.Maximum - this.Minimum;
            return (position - bgLeft) / bgRect.Width * total + this.Minimum;
        }

        private double ValueToPostion(double value)
        {
            // With the same numbers, 25 maps back to 60; it relies on bgLeft having been cached.
            double total = this.Maximum - this.Minimum;
            return (value - this.Minimum) / total * bgRect.Width + bgLeft;
        }

        private double InterValToSpace(double interval)
        {
            // Converts a value span to pixels without offset, the same way space is computed, for
            // example 10 gives 20.
            double total = this.Maximum - this.Minimum;
            return (interval) / total * bgRect.Width;
        }

        #endregion

        #region 结束按钮颜色变化
        /// <summary>
        /// Hover highlight for the end thumb centre; leaving restores the grey fill used after a
        /// release.
        /// </summary>
        private void endRect_MouseEnter(object sender, MouseEventArgs e)
        {
            this.edCenter.Fill = new SolidColorBrush(Colors.Red);
        }
        private void endRect_MouseLeave(object sender, MouseEventArgs e)
        {
            this.edCenter.Fill = new SolidColorBrush(Color.FromArgb(255, 117, 117, 117));
        }
        #endregion

        #region 开始按钮颜色变化
        /// <summary>
        /// Hover highlight for the start thumb centre, using the same red and grey as the start
        /// drag handlers.
        /// </summary>
        private void startRect_MouseEnter(object sender, MouseEventArgs e)
        {
            this.stCenter.Fill = new SolidColorBrush(Colors.Red);
        }
        private void startRect_MouseLeave(object sender, MouseEventArgs e)
        {
            this.stCenter.Fill = new SolidColorBrush(Color.FromArgb(255, 117, 117, 117));
        }
        #endregion


    }
}
