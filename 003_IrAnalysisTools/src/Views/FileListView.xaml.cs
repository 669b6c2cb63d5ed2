/*
 * Loads thumbnails on a background task for the files near the visible part of the list, and lets
 * list items be dragged out as file paths. Each scroll event queues a snapshot of the scroll
 * position, extent height and view model, then signals an AutoResetEvent. The task started on
 * Loaded waits on that event and keeps only the three newest snapshots. It turns the oldest of
 * those into a window of 100 list indexes and gives a thumbnail to each file there that has none,
 * with the assignment marshalled to the UI dispatcher. StopRun cancels the task, wakes it and
 * waits for it to finish.
 */
namespace IrAnalysisTools.Views
{
    using IrAnalysisTools.Models;
    using IrAnalysisTools.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using IrAnalysisTools.Helpers;
    using System.Windows.Media.Effects;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;

    public partial class FileListView : UserControl
    {
        /// <summary>
        /// Snapshot of one scroll event, passed from the UI thread to the thumbnail task through
        /// the infos queue.
        /// </summary>
        public struct ScrollInfo
        {
            public double position;
            public double exHeight;
            public MainViewModel mwm;
        }

        /// <summary>
        /// Wakes the thumbnail task when scroll snapshots arrive or when StopRun runs; it is null
        /// until InitTask runs on Loaded.
        /// </summary>
        private AutoResetEvent _myResetEvent;
        public AutoResetEvent MyResetEvent {
            get { return _myResetEvent; }
            set { _myResetEvent = value; }
        }

        /// <summary>
        /// Shared between the UI thread, which enqueues, and the task, which trims and dequeues;
        /// every enqueue and dequeue holds locker.
        /// </summary>
        Queue<ScrollInfo> infos = new Queue<ScrollInfo>();
        Task _task;
        /// <summary>
        /// Makes the cancellation check in ThreadRun and the Cancel call in StopRun take turns.
        /// </summary>
        object _cancelLock;
        object locker = new Object();
        CancellationTokenSource _cts;
        /// <summary>
        /// Held by ThreadRun for the whole time it processes one snapshot.
        /// </summary>
        object _addingLock = new Object();

        public FileListView()
        {
            InitializeComponent();
            Loaded += FileListView_Loaded;
        }

        

        private void FileListView_Loaded(object sender, RoutedEventArgs e)
        {
            InitTask();
            StartRun();
        }
        /// <summary>
        /// Cleared while an item's context menu is open, so a mouse move with the button held does
        /// not start a drag.
        /// </summary>
        private bool CanAdorner = true;
        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scroll events raised before Loaded has created the event are dropped.
            if (MyResetEvent == null)
                return;
            MainViewModel mwm = DataContext as MainViewModel;
            double positionList = (e.OriginalSource as ScrollViewer).ContentVerticalOffset;
            double exHeightList = e.ExtentHeight;
            ScrollInfo info;
            info = new ScrollInfo();
            info.mwm = mwm;
            info.position = positionList;
            info.exHeight = exHeightList;
            lock (locker)
                infos.Enqueue(info);
            // Only the event is signalled here; the task reads the snapshot from the queue.
            MyResetEvent.Set();
        }

        #region imginfo


        private void InitTask()
        {
            _cancelLock = new object();
            _cts = new CancellationTokenSource();
            _myResetEvent = new AutoResetEvent(false);
            // The task is created unstarted, and StartRun starts it.
            _task = new Task(() =>
            {
                this.ThreadRun();
            }, _cts.Token);
        }

        public void StartRun()
        {
            if (_task.Status != TaskStatus.Running)
                _task.Start();
        }

        private void ThreadRun()
        {
            // The loop ends only when cancellation is seen at the top of an iteration.
            while (true)
            {
                lock (_cancelLock)
                {
                    if (_cts.IsCancellationRequested)
                        break;
                }
                // Blocks only when nothing is queued, so snapshots that arrive while a batch is
                // running are handled without waiting again.
                if (infos.Count == 0)
                    MyResetEvent.WaitOne();
                lock (locker)
                {
                    // Snapshots that pile up during fast scrolling are dropped from the old end,
                    // so at most three remain.
                    while (infos.Count > 3)
                    {
                        infos.Dequeue();
                    }
                }
                lock (_addingLock)
                {
                    if (infos.Count > 0)
                    {
                        ScrollInfo info;
                        lock (locker)
                            info = infos.Dequeue();
                        // Example: 1000 files, offset 500 and extent 1000 give ratio 0.5 and start
                        // 500, which shifts to 480 with fetch 580. With start 50, start becomes 0
                        // but fetch stays 150, so indexes 0 to 149 are covered.
                        double scrollRatio = (info.position / (info.exHeight));
                        int start = (int)(info.mwm.FolderListFiles.Count * scrollRatio);
                        int fetch = start + 100;
                        if (start < 100)
                        {
                            start = 0;
                        }
                        else
                        {
                            start -= 20;
                            fetch = start + 100;
                        }
                        for (int i = start; i < fetch; i++)
                        {
                            // Indexes past the end of the list are skipped, so a window near the
                            // bottom simply covers fewer files.
                            if (i < info.mwm.FolderListFiles.Count)
                            {
                                ListItemViewModel ffile = info.mwm.FolderListFiles[i];

                                // Paths without an extension, and files that already have a
                                // thumbnail, are skipped, so scrolling back over loaded items does
                                // no new work.
                                if (
                                  Path.HasExtension(ffile.ItemPath)
                               && ffile.ThumbNail == null)
                                {
                                    // An exception for one file is caught and ignored, and the
                                    // loop goes on to the next index.
                                    try
                                    {
                                        ImageSource image = null;
                                        // The report thumbnail is built inside the dispatcher
                                        // call, on the UI thread; other thumbnails are built on
                                        // this task and only the assignment runs on the UI thread.
                                        if (ffile.ItemPath.ToLower().EndsWith(".lrp"))
                                        {
                                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                image = MainWindowModelExtensions.GetReportThumbnail(ffile.ItemPath);
                                                ffile.ThumbNail = image;
                                            }));
                                        }
                                        else
                                        {
                                            image = MainWindowModelExtensions.GetThumb(ffile.ItemPath);
                                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                ffile.ThumbNail = image;
                                            }));
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: cancel under the lock, set the event so a task blocked in WaitOne
        /// wakes up and sees the cancellation, then wait for it to exit.
        /// </summary>
        public void StopRun()
        {
            lock (_cancelLock)
            {
                _cts.Cancel();
            }

            MyResetEvent.Set();
            _task.Wait();
        }


        #endregion 获取图片信息线程

        #region 拖拽
        private AdornerLayer mAdornerLayer;

        /// <summary>
        /// Refreshes the adorner layer while the drag is in progress.
        /// </summary>
        private void ItemsControl_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            mAdornerLayer?.Update();
        }

        /// <summary>
        /// Starts a drag only when the left button is held, dragging is allowed, and the hit visual
        /// sits inside a Border bound to a ListItemViewModel.
        /// </summary>
        private void ItemsControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            if (!CanAdorner)
            {
                return;
            }

            Point p = e.GetPosition(imgLst);
            HitTestResult result = VisualTreeHelper.HitTest(imgLst, p);
            if (result == null)
            {
                return;
            }
            Border bdr = Utility.FindVisualParent<Border>(result.VisualHit);
            if (bdr == null || !(bdr.DataContext is ListItemViewModel)) { return; }

            var dda = new DragDropAdorner(bdr);
            var visual = ((MainWindow)Application.Current.MainWindow).RootLayout;
            // The adorner goes on the layer of the main window's RootLayout rather than the list.
            mAdornerLayer = AdornerLayer.GetAdornerLayer(visual);
            mAdornerLayer.Add(dda);

            DataObject data = new DataObject((bdr.DataContext as ListItemViewModel).ItemPath);
            // DoDragDrop blocks until the drop ends, so the adorner is removed only after that.
            DragDrop.DoDragDrop(this.imgLst, data, DragDropEffects.Copy);
            mAdornerLayer.Remove(dda);
            mAdornerLayer = null;
        }
        #endregion

        /// <summary>
        /// Disables dragging while the menu is open; the first two menu items are always shown, and
        /// the third only for paths that end in .jpg, in any letter case.
        /// </summary>
        private void bdr_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CanAdorner = false;
            Border bdr = sender as Border;
            if ((bdr.DataContext as ListItemViewModel).ItemPath.ToLower().EndsWith(".jpg"))
            {
                (bdr.ContextMenu.Items[0] as MenuItem).Visibility = Visibility.Visible;
                (bdr.ContextMenu.Items[1] as MenuItem).Visibility = Visibility.Visible;
                (bdr.ContextMenu.Items[2] as MenuItem).Visibility = Visibility.Visible;
            }
            else
            {
                (bdr.ContextMenu.Items[0] as MenuItem).Visibility = Visibility.Visible;
                (bdr.ContextMenu.Items[1] as MenuItem).Visibility = Visibility.Visible;
                (bdr.ContextMenu.Items[2] as MenuItem).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Pressing the left button on an item runs that item's ClickCmd.
        /// </summary>
        private void bdr_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((sender as Border).DataContext as ListItemViewModel).ClickCmd.Execute(null);
        }

        private void bdr_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            CanAdorner = true;
        }
    }
}
