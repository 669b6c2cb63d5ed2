/*
 * Modal save prompt. The result is true for Save or Don't Save, with ToSaveFirst telling them
 * apart, and false for Cancel.
 */
using System.Linq;
using System.Windows;

namespace IrAnalysisTools
{
    /// <summary>
    /// 保存 (true, ToSaveFirst) / 不保存 (true) / 取消 (false)
    /// </summary>
    public partial class FlatSaveMessageBox : Window
    {
        public FlatSaveMessageBox(string title, string msg)
        {
            InitializeComponent();
            Title = title;
            message.Text = msg;
            Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }

        /// <summary>
        /// Each prompt is a new instance, so this starts false and becomes true only after Save.
        /// </summary>
        public bool ToSaveFirst { get; private set; }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ToSaveFirst = true;
            DialogResult = true;
        }

        private void DontSave_Click(object sender, RoutedEventArgs e)
        {
            // Closes with true but leaves ToSaveFirst false.
            DialogResult = true;
        }
    }
}
