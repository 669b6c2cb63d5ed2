/*
 * Overlay that shows a message for a set number of milliseconds, then hides itself and runs a
 * callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IrAnalysisTools
{
    /// <summary>
    /// 遮罩提示: 显示 ms 毫秒后隐藏, 再回调
    /// </summary>
    public partial class LoadingView : UserControl
    {
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private Action onHidden;

        public LoadingView()
        {
            InitializeComponent();
            timer.Tick += (s, e) =>
            {
                // The timer is stopped on its first tick, so each SetVisible call hides the
                // overlay and runs the callback only once.
                timer.Stop();
                Visibility = Visibility.Collapsed;
                onHidden?.Invoke();
            };
        }

        public void SetVisible(int milliseconds, string msg, Action onHidden)
        {
            // Calling again restarts the countdown and replaces the pending callback, so only the
            // latest one runs.
            timer.Stop();
            this.onHidden = onHidden;
            text.Text = msg;
            Visibility = Visibility.Visible;
            timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            timer.Start();
        }
    }
}
