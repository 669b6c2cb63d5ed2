/*
 * Shows one file in the analysis view and manages this window's size, dragging and closing. The
 * constructor binds the view to a single AnalysisViewModel and hooks key, render, load and close
 * events, plus a messenger request that only hides the window. Once content renders, the file goes
 * through the view model's PreloadLcr/TryloadLcr path, or, when PreloadLcr returns false, is
 * opened as a bitmap with its size and timestamps copied into PicInfo. Maximize and restore are
 * tracked in currentState and done by setting bounds directly, not through WindowState.
 */
using IrAnalysisTools.Helpers;
using IrAnalysisTools.Models;
using messenger;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace IrAnalysisTools
{
    /// <summary>
    /// AnalysisWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisWindow : Window
    {
        private string fileName { get; set; }

        private WindowState currentState { get; set; }
        /// <summary>
        /// Centers a 1280x720 window in the work area, e.g. a 1920x1040 area gives (320, 160);
        /// SetMin restores to this point until a drag replaces it.
        /// </summary>
        private Point currentPoint { get; set; } = new Point(SystemParameters.WorkArea.Width / 2 - 1280 / 2, SystemParameters.WorkArea.Height / 2 - 720 / 2);
        /// <summary>
        /// Set only when the file was opened as a plain image, which lets the canvas handler close
        /// without a save prompt.
        /// </summary>
        private bool IsNormal;
        private AnalysisViewModel avm = new AnalysisViewModel();
        public AnalysisWindow()
        {
            InitializeComponent();
            analysisview.DataContext = avm;

            // Starting file from the application; ShowFile or SetContextFromFile can replace it
            // before ContentRendered reads it.
            fileName = ((App)App.Current).StartFileName;
            this.KeyDown += new KeyEventHandler(AnalysisWindow_KeyDown);
            this.ContentRendered += AnalysisWindow_ContentRendered;
            this.Loaded += AnalysisWindow_Loaded;
            this.Closed += AnalysisWindow_Closed;

            Messenger.Default.Register<object>(this, MessengerTokens.OnAnalysisWindowCollapased, OnCollapased);
        }

        private void OnCollapased(object obj)
        {
            this.Hide();
        }

        private void AnalysisWindow_Closed(object sender, EventArgs e)
        {
            SystemHelper.ClearMemory();
            // When WinType is 1, closing this window ends the whole process.
            if (((App)App.Current).WinType == 1)
            {
                System.Environment.Exit(0);
            }
        }

        public void SetContextFromFile(string fileName, Action<ImageSource> saveCallBack = null)
        {
            this.fileName = fileName;
            // Adds another subscriber on each call, so calling twice with the same callback runs
            // it twice per save; a null callback adds nothing.
            this.avm.OnSaved += saveCallBack;
        }
        public void ShowFile(string filename)
        {
            this.fileName = filename;
            // Only rebinds the view when PreloadLcr succeeds; ContentRendered calls PreloadLcr
            // again on the same file.
            if (avm.PreloadLcr(filename))
            {
                this.analysisview.DataContext = avm;
            }
            this.Show();
        }
        private void AnalysisWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetMax();
            SystemHelper.ClearMemory();
            if (((App)App.Current).WinType == 1)
            {
                App.UpdateCulture(((App)App.Current).WinLang);
            }
        }
        /// <summary>
        /// 键盘Esc键退出窗口全屏方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnalysisWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Checks currentState rather than WindowState, because SetMax changes only position
            // and size.
            if (e.Key == Key.Escape && currentState == WindowState.Maximized)
            {
                SetMin();
            }
        }
        private void AnalysisWindow_ContentRendered(object sender, EventArgs e)
        {
            if (avm.PreloadLcr(this.fileName))
            {
                avm.TryloadLcr();
            }
            else
            {
                this.analysisview.SetVisible();
                IsNormal = true;
                // new Uri needs an absolute path, so a relative file name throws here.
                this.avm.ImageSource = new WriteableBitmap(new BitmapImage(new Uri(this.fileName)));
                FileInfo info = new FileInfo(this.fileName);
                // Bytes to KB, then to MB at 1024 KB or more: 2,621,440 bytes gives 2560 KB, then
                // "2.50" MB; 512,000 bytes stays "500.00" KB.
                double size = info.Length / 1024.0;
                avm.PicInfo.SizeUnit = "KB";
                if (size / 1024 >= 1)
                {
                    size = size / 1024;
                    avm.PicInfo.SizeUnit = "MB";
                }
                avm.PicInfo.FileSize = size.ToString("0.00");
                avm.PicInfo.CreationTime = info.CreationTime;
                avm.PicInfo.LastWriteTime = info.LastWriteTime;
                avm.PicInfo.PictureName = info.Name;
                avm.PicInfo.PicturePath = info.DirectoryName;
            }
            this.analysisview.SetLanguage();
        }
        private void AnalysisView_Drag(object sender, RoutedPropertyChangedEventArgs<Point> e)
        {
            // Dragging is ignored while maximized; the new screen position of the top-left corner
            // is remembered for SetMin.
            if (this.currentState != WindowState.Maximized)
            {
                DragMove();
                currentPoint = this.PointToScreen(new Point(0, 0));
            }
        }
        #region 窗口大小变更
        private void FullScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var name = ((FrameworkElement)sender).Name;
            if (name.Equals("max"))
            {
                SetMax();
            }
            else if (name.Equals("min"))
            {
                SetMin();
            }
        }

        private void canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This local shadows the field and reads whatever view model the view is bound to now.
            var avm = analysisview.DataContext as AnalysisViewModel;
            if (avm != null)
            {
                // Nothing unsaved, or a plain image: close at once and ask the main window to
                // show.
                if (avm.Saved || IsNormal)
                {
                    Close();
                    Messenger.Default.Send(true, MessengerTokens.OnMainWindowShow);
                    return;
                }
                else
                {
                    var msgbox = new FlatSaveMessageBox("", Application.Current.FindResource("notSaved").ToString());
                    // A false or null dialog result keeps the window open; a true result closes
                    // it, saving first if ToSaveFirst is set.
                    if (msgbox.ShowDialog() == true)
                    {
                        if (msgbox.ToSaveFirst)
                        {
                            avm.SaveLCR(analysisview.imageGrid, avm._fileName, false);
                            // If the save did not succeed, the window stays open so no work is
                            // lost.
                            if (!avm.Saved)
                            {
                                return;
                            }
                        }
                        Close();
                        Messenger.Default.Send(true, MessengerTokens.OnMainWindowShow);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the work area from its top-left, swaps the max/min buttons and adds a 5-pixel
        /// margin around the grid.
        /// </summary>
        private void SetMax()
        {
            min.Visibility = Visibility.Visible;
            max.Visibility = Visibility.Collapsed;
            grid.Margin = new Thickness(5);
            currentState = WindowState.Maximized;
            this.Left = 0;
            this.Top = 0;
            this.Height = SystemParameters.WorkArea.Height;
            this.Width = SystemParameters.WorkArea.Width;
        }

        /// <summary>
        /// Restores 1280x720 at the last remembered point and removes the margin.
        /// </summary>
        private void SetMin()
        {
            min.Visibility = Visibility.Collapsed;
            max.Visibility = Visibility.Visible;
            grid.Margin = new Thickness(0);
            currentState = WindowState.Normal;
            this.Left = currentPoint.X;
            this.Top = currentPoint.Y;
            this.Height = 720;
            this.Width = 1280;
        }
        #endregion
        private void col_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This is the real WindowState, separate from currentState, so restoring from the
            // taskbar keeps the previous bounds.
            this.WindowState = WindowState.Minimized;
        }
    }
}
