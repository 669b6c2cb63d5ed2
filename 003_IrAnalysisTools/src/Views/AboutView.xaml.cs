/*
 * Code-behind for the about panel: shows the assembly version and hides the panel when its close
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace IrAnalysisTools.Views
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
            version.Text = typeof(AboutView).Assembly.GetName().Version.ToString();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
