/*
 * Hosts the report editor in a window that handles its own maximize, restore, drag and close
 * behaviour instead of relying on WindowState. Callers construct the window and then call one of
 * the Show overloads. Each overload stores the report view model plus either a source file path or
 * an analysis view model, hides the main window and opens modally. Once the content renders,
 * whichever source was stored is passed to the report control. Closing asks about unsaved changes,
 * then either exits the process or hands control back to the main or analysis window.
 */
using IrAnalysisTools.Models;
using IrAnalysisTools.ViewModel;
using mvvm;
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls.Primitives;
using IrAnalysisTools.Views;
using System.ComponentModel;
using System.Windows.Media.Animation;
using DrawingLib;
using IrAnalysisTools.Controls;

namespace IrAnalysisTools.Views
{
    /// <summary>
    /// ReportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// Chooses where closing returns to: true shows the main window, false asks the analysis
        /// window to reload.
        /// </summary>
        public bool CloseToMain { get; set; }
        /// <summary>
        /// Tracks the window's self-managed maximized or normal mode; SetMax and SetMin set it
        /// without touching WindowState, and the Escape and drag checks read this field.
        /// </summary>
        private WindowState currentState;
        /// <summary>
        /// Position used when restoring: centres a 1280 by 720 window in the work area, so a 1920
        /// by 1040 work area gives 320, 160. Dragging overwrites it.
        /// </summary>
        private Point currentPoint { set; get; } = new Point(SystemParameters.WorkArea.Width / 2 - 640, SystemParameters.WorkArea.Height / 2 - 360);
        private ReportViewModel rpvm;
        private string LCRFilePath = "";
        private AnalysisViewModel Analysis;
        public ReportWindow()
        {
            InitializeComponent();
            currentState = this.WindowState;
            CloseToMain = true;
            this.ContentRendered += ReportWindow_ContentRendered;
            Loaded += ReportWindow_Loaded;
            KeyDown += ReportWindow_KeyDown;
            Closing += ReportWindow_Closing;
        }

        private void ReportWindow_Closing(object sender, CancelEventArgs e)
        {
            // 关闭按钮和窗口自己的关闭都走这里：未保存先问，再回到主窗口或分析窗口
            if (!ctrReport.ReportContentView.Saved)
            {
                var fmb = new FlatSaveMessageBox("", App.Current.FindResource("notSaved").ToString());
                // Any result other than true cancels the close, keeping the window and its unsaved
                // report.
                if (fmb.ShowDialog() != true)
                {
                    e.Cancel = true;
                    return;
                }
                if (fmb.ToSaveFirst)
                {
                    // Reuses the Save button handler, passing null for both sender and event args.
                    ctrReport.ReportContentView.Save_Click(null, null);
                }
            }
            // When WinType is 1, closing ends the whole process, so the return messages below are
            // never sent.
            if (((App)System.Windows.Application.Current).WinType == 1)
            {
                // 保存在后台写文件，写完再退出
                if (ctrReport.ReportContentView.SaveTask != null)
                {
                    // Blocks until the background save finishes so Environment.Exit does not cut
                    // the file write short.
                    System.Threading.Tasks.Task.WaitAny(ctrReport.ReportContentView.SaveTask);
                }
                Environment.Exit(0);
            }
            if (CloseToMain)
            {
                messenger.Messenger.Default.Send(true, MessengerTokens.OnMainWindowShow);
            }
            else
            {
                messenger.Messenger.Default.Send<string>(Analysis._fileName, MessengerTokens.OnAnalysisWindowReload);
            }
            IrAnalysisTools.Helpers.SystemHelper.ClearMemory();
        }

        /// <summary>
        /// Same wiring as the parameterless constructor, but lets the caller choose CloseToMain.
        /// </summary>
        public ReportWindow(bool close)
        {
            InitializeComponent();
            currentState = this.WindowState;
            CloseToMain = close;
            this.ContentRendered += ReportWindow_ContentRendered;
            Loaded += ReportWindow_Loaded;
            KeyDown += ReportWindow_KeyDown;
            Closing += ReportWindow_Closing;
        }

        private void ReportWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape only restores from the self-managed maximized state; at normal size it does
            // nothing.
            if (e.Key == Key.Escape && currentState == WindowState.Maximized)
            {
                SetMin();
            }
            // Delete is forwarded only when the report editor has a current page, going to that
            // page's drawing canvas.
            if (e.Key == Key.Delete && ctrReport.ReportContentView.rpe.CurrentPage != null)
            {
                ctrReport.ReportContentView.rpe.CurrentPage.drawingCanvas.DeleteInfos(true);
            }
        }

        private void ReportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window always opens filling the work area.
            SetMax();
            IrAnalysisTools.Helpers.SystemHelper.ClearMemory();
        }
        public void Show(ReportViewModel rpvm, string lcrPath)
        {
            this.rpvm = rpvm;
            LCRFilePath = lcrPath;
            // False tells the main window to hide. ShowDialog then blocks until this window
            // closes, and Closing sends the message that brings the main window back.
            messenger.Messenger.Default.Send(false, MessengerTokens.OnMainWindowShow);
            ShowDialog();
        }
        public void Show(ReportViewModel rpvm, AnalysisViewModel analysis)
        {
            this.rpvm = rpvm;
            Analysis = analysis;
            messenger.Messenger.Default.Send(false, MessengerTokens.OnMainWindowShow);
            ShowDialog();
        }
        private void ReportWindow_ContentRendered(object sender, EventArgs e)
        {
            // A non-blank file path takes precedence over an analysis model; with neither, the
            // control receives only the report view model.
            if (!string.IsNullOrWhiteSpace(LCRFilePath))
            {
                ctrReport.SetDataContext(rpvm, LCRFilePath);
            }
            else if (Analysis != null)
                ctrReport.SetDataContext(rpvm, Analysis);
            else
            {

                ctrReport.SetDataContext(rpvm);
            }
        }
        private void FullScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Dispatches on the element's name, so the max and min elements in XAML must keep
            // those names.
            string name = ((FrameworkElement)sender).Name;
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
            // Goes through Closing, so the unsaved-changes prompt still applies.
            this.Close();
        }
        private void Drag_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging is disabled while maximized so the window stays pinned to the work area.
            if (currentState != WindowState.Maximized)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                    // Records the screen position of the top-left corner after the drag so SetMin
                    // restores the window where it was left.
                    currentPoint = PointToScreen(new Point(0, 0));

                }
            }

        }
        private void SetMax()
        {
            min.Visibility = Visibility.Visible;
            max.Visibility = Visibility.Hidden;
            grid.Margin = new Thickness(1);
            currentState = System.Windows.WindowState.Maximized;
            // Rather than using WindowState.Maximized, the window is placed at the origin and
            // sized to the work area, which excludes the taskbar.
            this.Left = 0;
            this.Top = 0;
            Height = SystemParameters.WorkArea.Height;
            Width = SystemParameters.WorkArea.Width;
        }
        private void SetMin()
        {
            min.Visibility = Visibility.Hidden;
            max.Visibility = Visibility.Visible;
            grid.Margin = new Thickness(0);
            currentState = System.Windows.WindowState.Normal;

            // Returns to the last dragged position, or the centred default, always at a fixed 1280
            // by 720.
            Left = currentPoint.X;
            Top = currentPoint.Y;
            Height = 720;
            Width = 1280;
        }

        private void col_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Minimizing uses the real WindowState and leaves currentState alone, so the window
            // still knows its prior mode afterwards.
            this.WindowState = WindowState.Minimized;
        }
    }
}
