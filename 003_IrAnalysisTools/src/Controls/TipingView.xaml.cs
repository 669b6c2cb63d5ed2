/*
 * Tip bar whose SetVisible call decides how long the message stays on screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IrAnalysisTools.Controls
{
    /// <summary>
    /// 提示条: time &gt; 0 显示后自动隐藏, -1 一直显示, 0 隐藏
    /// </summary>
    public partial class TipingView : UserControl
    {
        private readonly DispatcherTimer timer = new DispatcherTimer();

        public TipingView()
        {
            InitializeComponent();
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Visibility = Visibility.Collapsed;
            };
        }

        public void SetVisible(int time, string msg)
        {
            // Any running countdown is cancelled first, so a new message is not hidden early by an
            // old timer.
            timer.Stop();
            text.Text = msg;
            // A time of 0 hides the bar. Any negative time keeps it shown until the next call,
            // with no timer.
            Visibility = time == 0 ? Visibility.Collapsed : Visibility.Visible;
            if (time > 0)
            {
                timer.Interval = TimeSpan.FromMilliseconds(time);
                timer.Start();
            }
        }
    }
}
