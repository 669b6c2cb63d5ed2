/*
 * Modal OK/Cancel message box owned by the active window.
 */
using System.Linq;
using System.Windows;

namespace IrAnalysisTools
{
    /// <summary>
    /// 确定/取消 消息框
    /// </summary>
    public partial class FlatMessageBox : Window
    {
        private FlatMessageBox(string title, string msg)
        {
            InitializeComponent();
            Title = title;
            message.Text = msg;
            // If no window is active, the owner stays null and the box has no owner.
            Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }

        /// <summary>
        /// 确定返回 true
        /// </summary>
        public static bool? Show(string msg)
        {
            // Shows the box with an empty title.
            return Show("", msg);
        }

        public static bool? Show(string title, string msg)
        {
            return new FlatMessageBox(title, msg).ShowDialog();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Only the OK button sets true. If the box closes any other way, ShowDialog returns
            // false.
            DialogResult = true;
        }
    }
}
