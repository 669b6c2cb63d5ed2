/*
 * Code-behind for the main window that forwards user actions to the MainViewModel held in
 * DataContext and keeps the rest in the view. Folder tree expansion and selection, search typing
 * and F5 or menu refresh call into the view model. A history of up to 20 search terms feeds a
 * popup under the search box. Dropping a file on a tree node copies it into that node's folder and
 * sends OnFileCopyed, which this window also handles to show a tip. Language is read from app
 * settings on load, and language and folders are saved on close before the process ends.
 */
namespace IrAnalysisTools
{
    using IrAnalysisTools.Helpers;
    using IrAnalysisTools.Models;
    using IrAnalysisTools.ViewModel;
    using messenger;
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;

    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
            base.Loaded += new RoutedEventHandler(this.MainWindow_Loaded);
            base.KeyDown += new KeyEventHandler(this.MainWindow_KeyDown);
            base.Closed += new EventHandler(this.MainWindow_Closed);
            // Other components can show or hide this window by sending a bool with
            // OnMainWindowShow.
            Messenger.Default.Register<bool>(this, MessengerTokens.OnMainWindowShow, new Action<bool>(this.ShowWindow));
            Messenger.Default.Register<object>(this, MessengerTokens.OnFileCopyed, new Action<object>(this.FileCopyed));
        }

        private void addFolder_Click(object sender, RoutedEventArgs e)
        {
            WindowsHelper.FolderBrowserDialog dialog = new WindowsHelper.FolderBrowserDialog();
            // The chosen path is passed on through the menu item's CommandParameter. On cancel it
            // is reset to null, so an earlier path is not reused.
            if (dialog.ShowDialog(new WindowInteropHelper(this).Handle) == System.Windows.Forms.DialogResult.OK)
            {
                (sender as MenuItem).CommandParameter = dialog.DirectoryPath;
            }
            else
            {
                (sender as MenuItem).CommandParameter = null;
            }
        }

        private void aboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.about.Visibility = Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateSearchHistory();
        }

        private void cancelSearch_Click(object sender, RoutedEventArgs e)
        {
            // The current term goes into history before the box is cleared. Clearing the box also
            // raises TextChanged, which runs the same empty search once more.
            MainViewModel dataContext = (MainViewModel) base.DataContext;
            if (dataContext != null)
            {
                this.UpdateSearchHistory();
                this.txtSearch.Text = "";
                dataContext.SearchSelectFolder(null, string.Empty);
            }
        }

        /// <summary>
        /// OriginalSource is the item that was actually expanded, so its DataContext is the node
        /// whose children are loaded on demand.
        /// </summary>
        private void folderTree_Expanded(object sender, RoutedEventArgs e)
        {
            ((TreeNodeViewModel)((FrameworkElement)e.OriginalSource).DataContext).GetChildrenCmd.Execute(null);
        }

        private void folderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((MainViewModel)base.DataContext).SelectFolderChangedCmd.Execute(e.NewValue);
        }

        /// <summary>
        /// 从文件列表拖来的文件复制到放下处的文件夹
        /// </summary>
        private void folderTree_Drop(object sender, DragEventArgs e)
        {
            // Only a string payload naming an existing file, dropped on an element whose
            // DataContext is a tree node, is handled. Anything else is ignored.
            TreeNodeViewModel node = (e.OriginalSource as FrameworkElement)?.DataContext as TreeNodeViewModel;
            string file = e.Data.GetData(typeof(string)) as string;
            if (node != null && File.Exists(file))
            {
                // NodeTag is used as the folder path and the file keeps its name. Dropping a file
                // that is already present there does nothing, so nothing is overwritten.
                string target = Path.Combine(node.NodeTag.ToString(), Path.GetFileName(file));
                if (!File.Exists(target))
                {
                    try
                    {
                        File.Copy(file, target);
                        Messenger.Default.Send<object>(target, MessengerTokens.OnFileCopyed);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // Copy failures from IO or access rights are shown in the tip view. Other
                        // exceptions are not caught here.
                        this.tipingView.SetVisible(200, ex.Message);
                    }
                }
            }
        }

        private void FileCopyed(object obj)
        {
            // The payload is not used; only the localized success text is shown.
            this.tipingView.SetVisible(200, Application.Current.FindResource("operateOK").ToString());
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Settings are saved only when a view model is present. Kill comes last because it
            // ends the process at once.
            MainViewModel dataContext = (MainViewModel) base.DataContext;
            if (dataContext != null)
            {
                UpdateAppConfig("lang", App.Culture);
                XmlHelper.AppConfig().SavePathSet(dataContext.Folders);
                Process.GetCurrentProcess().Kill();
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                MainViewModel dataContext = (MainViewModel) base.DataContext;
                if (dataContext != null)
                {
                    // The view model reports through the callback whether a refresh can run, and
                    // only then is the loading overlay shown. The Refresh menu item does the same.
                    dataContext.RefreshSelectFolder(delegate (bool cando) {
                        if (cando)
                        {
                            this.loadingView.SetVisible(500, Application.Current.FindResource("loading").ToString(), null);
                        }
                        return;
                    });
                }
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // RootLayout is null until the window has loaded.
            this.RootLayout = this.rootLayout;
            // The saved language is applied first. The menu check marks are set only for zh-CN or
            // en-US, so any other value leaves both unchecked.
            string str = ConfigurationManager.AppSettings["lang"];
            App.UpdateCulture(str);
            if (str == "zh-CN")
            {
                this.ch.IsChecked = true;
            }
            else if (str == "en-US")
            {
                this.en.IsChecked = true;
            }
        }

        public static void UpdateAppConfig(string newKey, string newValue)
        {
            // The key must already exist in appSettings. RefreshSection makes later
            // ConfigurationManager reads return the saved value instead of the cached one.
            System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings[newKey].Value = newValue;
            configuration.Save(ConfigurationSaveMode.Modified, true);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private void OnLanguageChanged(object sender, RoutedEventArgs e)
        {
            // Both language items are unchecked and then the clicked one is checked, so exactly
            // one stays marked. Any header other than 中文 selects English.
            this.ch.IsChecked = false;
            this.en.IsChecked = false;
            (sender as MenuItem).IsChecked = true;
            if ((sender as MenuItem).Header.Equals("中文"))
            {
                App.UpdateCulture("zh-CN");
            }
            else
            {
                App.UpdateCulture("en-US");
            }
            this.preview2.SetRgtLblContent("", "");
        }

        private void refreshMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel dataContext = (MainViewModel) base.DataContext;
            if (dataContext != null)
            {
                dataContext.RefreshSelectFolder(delegate (bool cando) {
                    if (cando)
                    {
                        this.loadingView.SetVisible(500, Application.Current.FindResource("loading").ToString(), null);
                    }
                    return;
                });
            }
        }

        private void searchList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Setting the text starts a search through TextChanged, and the search then runs
                // once more below.
                string text = this.searchList.SelectedItem.ToString();
                this.txtSearch.Text = text;
                MainViewModel dataContext = (MainViewModel) base.DataContext;
                if (dataContext != null)
                {
                    dataContext.SearchSelectFolder(null, this.txtSearch.Text);
                }
                // Clearing the selection raises this handler again with no selected item. ToString
                // then throws and the empty catch absorbs it, so the same term can be picked
                // again.
                this.searchList.SelectedIndex = -1;
            }
            catch (Exception)
            {
            }
        }

        private void ShowWindow(bool isShow)
        {
            if (isShow)
            {
                base.Show();
            }
            else
            {
                base.Hide();
            }
        }

        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // The history popup opens only when at least one term has been saved.
            if (this.searchList.HasItems)
            {
                this.searchPop.IsOpen = true;
            }
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter searches again even though TextChanged already did, and then records the
                // term in history.
                MainViewModel dataContext = (MainViewModel) base.DataContext;
                if (dataContext != null)
                {
                    dataContext.SearchSelectFolder(null, this.txtSearch.Text);
                }
                this.UpdateSearchHistory();
            }
        }

        private void txtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            this.searchPop.IsOpen = false;
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            MainViewModel dataContext = (MainViewModel) base.DataContext;
            if (dataContext != null)
            {
                // Each text change searches at once, so the results filter while the user types.
                dataContext.SearchSelectFolder(null, this.txtSearch.Text);
            }
        }

        private void UpdateSearchHistory()
        {
            // Blank terms are ignored. New terms go to index 0, and exact duplicates are neither
            // added nor moved.
            if (!string.IsNullOrWhiteSpace(this.txtSearch.Text))
            {
                if (!this.searchList.HasItems)
                {
                    this.searchList.Items.Insert(0, this.txtSearch.Text);
                }
                else if (!this.searchList.Items.Contains(this.txtSearch.Text))
                {
                    this.searchList.Items.Insert(0, this.txtSearch.Text);
                }
                // Only one item is dropped per call, which is enough since at most one is added.
                // With 20 terms, a new one makes 21 and the oldest, at the end, is removed.
                if (this.searchList.Items.Count > 20)
                {
                    this.searchList.Items.RemoveAt(this.searchList.Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Exposes the rootLayout element as a Visual. It is set in MainWindow_Loaded.
        /// </summary>
        public System.Windows.Media.Visual RootLayout { get; set; }
    }
}
