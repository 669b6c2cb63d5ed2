/*
 * A top bar control that forwards clicks on three named elements to a bindable callback. The
 * constructor attaches one shared mouse-up handler to each element. The handler checks that the
 * release point lies inside the label, then passes the label's Name to LabelClick, so the consumer
 * tells the elements apart by name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IrAnalysisTools.Controls
{
    /// <summary>
    /// TopBar.xaml 的交互逻辑
    /// </summary>
    public partial class TopBar : UserControl
    {
        public TopBar()
        {
            InitializeComponent();
            option.MouseLeftButtonUp += OnMouseLeftButtonUp;
            help.MouseLeftButtonUp += OnMouseLeftButtonUp;
            full.MouseLeftButtonUp += OnMouseLeftButtonUp;
        }

        /// <summary>
        /// 标签点击事件
        /// </summary>
        public static readonly DependencyProperty LabelClickProperty =
            DependencyProperty.Register("LabelClick", typeof(Action<String>), typeof(TopBar), new PropertyMetadata());

        public Action<String> LabelClick
        {
            get { return (Action<String>)GetValue(LabelClickProperty); }
            set { SetValue(LabelClickProperty, value); }
        }
        public static readonly DependencyProperty Label1ContentProperty =
            DependencyProperty.Register("Label1Content", typeof(string), typeof(TopBar), new PropertyMetadata(""));

        public string Label1Content
        {
            get { return (string)GetValue(Label1ContentProperty); }
            set { SetValue(Label1ContentProperty, value); }
        }


        /// <summary>
        /// 标签点击后响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var lbl = sender as Label;
            Point point = e.GetPosition(lbl);
            // The point is relative to the label's top-left corner. A release after dragging off a
            // label 40 wide, at X=45, fails this check, and nothing is invoked.
            if (point.X >= 0 && point.Y >= 0
                && point.X <= lbl.ActualWidth && point.Y <= lbl.ActualHeight)
            {
                // Nothing happens while no action is bound, since the property's default is null.
                LabelClick?.Invoke(lbl.Name);
            }
        }
    }
}
