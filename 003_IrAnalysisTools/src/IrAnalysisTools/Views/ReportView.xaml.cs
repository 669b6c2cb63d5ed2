/*
 * A WPF user control that shows a report: it binds a ReportViewModel as its DataContext, loads the
 * report file into ReportContentView, and can add an analysis through a callback given to that
 * load. The user can pick the folder of report items, and can drag the selected
 * ReportItemViewModel out of the image list with an adorner shown during the drag. When a save
 * event arrives, the page list is written to the report file as UTF-8 JSON. Callers should use a
 * SetDataContext overload so that reportVM and DataContext stay the same object.
 */
using DrawingLib;
using IrAnalysisTools.Controls;
using IrAnalysisTools.Models;
using Newtonsoft.Json;
using ReportingLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using IrAnalysisTools.ViewModel;
using mvvm;
using System.Windows.Threading;
namespace IrAnalysisTools.Views
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView : UserControl
    {
        /// <summary>
        /// The handlers read this field, so each SetDataContext overload replaces it together with
        /// DataContext.
        /// </summary>
        private ReportViewModel reportVM = new ReportViewModel();
        public ReportView()
        {
            InitializeComponent();
            this.DataContext = reportVM;
        }
        private void list_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = Utility.GetDependencyObject<ScrollViewer>((ItemsControl)sender);
            if (scrollViewer != null)
            {
                // The wheel becomes horizontal scrolling: a positive delta moves one line left, a
                // negative one moves one line right, and zero moves nothing.
                var move = e.Delta;
                if (move > 0)
                {
                    scrollViewer.LineLeft();
                }
                else if (move < 0)
                {
                    scrollViewer.LineRight();
                }
                // Each wheel step also resets the vertical offset, which keeps the list on its top
                // row.
                scrollViewer.ScrollToTop();
            }
        }
        public void SetDataContext(ReportViewModel context)
        {
            this.DataContext = context;
            reportVM = context;
            // The items folder defaults to the directory that holds the report file.
            reportVM.ItemsFilePath = Path.GetDirectoryName(context.ReportFilePath);
            ReportContentView.LoadFile(reportVM.ReportFilePath, null);
        }
        public void SetDataContext(ReportViewModel context,string lcrFilePath) 
        {
            this.DataContext = context;
            reportVM = context;
            reportVM.ItemsFilePath = Path.GetDirectoryName(context.ReportFilePath);
            // AddAnalysis is handed to LoadFile as a callback rather than called here, so when it
            // runs is up to LoadFile.
            ReportContentView.LoadFile(reportVM.ReportFilePath, () =>
             {
                 ReportContentView.AddAnalysis(lcrFilePath, true);
             });
        }
        public void SetDataContext(ReportViewModel context, AnalysisViewModel analysis) 
        {
            this.DataContext = context;
            reportVM = context;
            reportVM.ItemsFilePath = Path.GetDirectoryName(context.ReportFilePath);
            ReportContentView.LoadFile(reportVM.ReportFilePath, () =>
            {
                ReportContentView.AddAnalysis(analysis);
            });
        }
        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            WindowsHelper.FolderBrowserDialog fileDilog = new WindowsHelper.FolderBrowserDialog();
            fileDilog.DirectoryPath = reportVM.ItemsFilePath;
            // The main window's handle owns the dialog; the folder changes only on OK, so Cancel
            // keeps the old path.
            if (fileDilog.ShowDialog(new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle) == System.Windows.Forms.DialogResult.OK)
            {
                reportVM.ItemsFilePath = fileDilog.DirectoryPath;
            }
        }
        /// <summary>
        /// This is set only while DoDragDrop runs and is null afterwards; QueryContinueDrag, which
        /// fires during that call, relies on it.
        /// </summary>
        AdornerLayer mAdornerLayer;
        private void ListBox_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Redraws the adorner on each drag query so it follows the pointer.
            mAdornerLayer.Update();
        }
        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Get the current mouse position  
            if (System.Windows.Input.Mouse.LeftButton != MouseButtonState.Pressed)
                return;


            Point mousePos = e.GetPosition(imgLst);
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(imgLst, mousePos);
            if (hitTestResult == null)
                return;


            ListBoxItem listBoxItem = Utility.FindVisualParent<ListBoxItem>(hitTestResult.VisualHit);

            // A drag starts only when the item under the pointer is the selected item and that
            // item is a ReportItemViewModel.
            if (listBoxItem == null || listBoxItem.Content != imgLst.SelectedItem ||
                !(imgLst.SelectedItem is ReportItemViewModel))
                return;

            DragDropAdorner mAdorner = new DragDropAdorner(listBoxItem);
            // The adorner goes on gridBack's layer so it can move over the whole view, not only
            // the list.
            this.mAdornerLayer = AdornerLayer.GetAdornerLayer(gridBack);
            this.mAdornerLayer.Add(mAdorner);

            DataObject dragData = new DataObject(listBoxItem.Content as ReportItemViewModel);

            // Initialize the drag & drop operation  
            DragDrop.DoDragDrop(imgLst,
                                dragData, DragDropEffects.Copy);

            mStartHoverTime = DateTime.MinValue;
            // DoDragDrop blocks until the drop or the cancel, so the adorner is removed only once
            // the drag is over.
            this.mAdornerLayer.Remove(mAdorner);
            this.mAdornerLayer = null;
        }

        private void SaveReport_Click(object sender, RoutedPropertyChangedEventArgs<List<ReportPageModel>> e)
        {
            var ps = e.NewValue;
            // Nothing is written if either the page list or the report path is null.
            if (ps != null && reportVM.ReportFilePath != null)
            {
                var str = JsonConvert.SerializeObject(ps);
                // FileMode.Create truncates an existing file, so the whole report is replaced by
                // the new JSON.
                using (FileStream fs = new FileStream(reportVM.ReportFilePath, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
                    {
                        sw.Write(str);
                    }
                }
            }
        }
        private DateTime mStartHoverTime = DateTime.MinValue;
        private void this_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse-up anywhere in the view closes the template in the content view.
            ReportContentView.CloseTemplate();
        }
    }

}
