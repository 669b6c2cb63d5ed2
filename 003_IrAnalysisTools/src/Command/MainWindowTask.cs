/*
 * Scans a folder tree on the calling thread into a shared queue of path entries, and a background
 * task drains that queue to build list items for the view model's FolderListFiles. AddTask raises
 * a generation counter, rebuilds the queue and clears the list under _addingLock, then signals
 * MyResetEvent to wake the worker. The worker takes one entry per pass under the same lock and
 * sends thumbnail and list updates to the UI dispatcher. Items whose captured generation no longer
 * matches are not added, so results from an older scan do not land in the list after a new scan
 * starts. StopRun cancels and joins both tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using IrAnalysisTools.Models;
using IrAnalysisTools.ViewModel;

namespace IrAnalysisTools
{
    public class MainWindowTask
    {
        /// <summary>
        /// A type of 0 marks a folder heading entry and a type of 1 marks a matching file inside
        /// that folder.
        /// </summary>
        public struct PathInfo
        {
            public string path;
            public byte type;
        }

        MainViewModel mwm { get; set; }
        Queue<PathInfo> pathes = new Queue<PathInfo>();
        AutoResetEvent _myResetEvent;
        Task _task;
        object _cancelLock;
        CancellationTokenSource _cts;
        AutoResetEvent _myResetEventAdd;
        Task _taskAdd;
        object _cancelLockAdd;
        CancellationTokenSource _ctsAdd;
        bool _addNewTask;
        /// <summary>
        /// Incremented by every AddTask call; the worker captures it per item, and the UI-thread
        /// add is skipped if it has changed since.
        /// </summary>
        int _addGeneration;


        /// <summary>
        /// The tasks start at once, and the worker blocks on MyResetEvent until the first AddTask
        /// fills the queue.
        /// </summary>
        public MainWindowTask(MainViewModel mwm)
        {
            this.mwm = mwm;
            InitTask();
            this.StartRun();
        }
        object _addingLock = new object();
        public void AddTask(string folderPath,Action action = null)
        {
            // Set before taking the lock, so a worker at the top of its loop blocks on the event
            // instead of competing for the lock.
            _addNewTask = true;
            lock (_addingLock)
            {
                _addGeneration++;
                if(action!=null)
                {
                    // The callback runs while the lock is held and before the queue is cleared, so
                    // the worker cannot dequeue during it.
                    action.Invoke();
                }
                pathes.Clear();
                
                Stopwatch stw = new Stopwatch();
                stw.Start();
                getPathes(ref pathes, folderPath);
                stw.Stop();
                Trace.WriteLine("run " + stw.ElapsedMilliseconds + "ms");

                // Cleared after the new queue is built; pending dispatched adds from the previous
                // scan see the raised generation and are dropped.
                mwm.FolderListFiles.Clear();
                _addNewTask = false;
                // An auto-reset event releases a single waiting thread, here the worker.
                MyResetEvent.Set();
            }
        }

        /// <summary>
        /// Depth-first and pre-order: a folder's own files are queued before its subfolders. A
        /// folder entry is queued only when the folder has a matching file, just ahead of its first
        /// one. Extensions are matched case-insensitively. For example, a root holding A.JPG, b.txt
        /// and subfolder S with c.lrp gives (root,0), (A.JPG,1), (S,0), (c.lrp,1).
        /// </summary>
        static void getPathes(ref Queue<PathInfo> pathes, string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                return;
            }
            if(!Directory.Exists(folderPath))
            {
                return;
            }

         
            string[] folders;
            string[] files;
            try
            {
                folders = Directory.GetDirectories(folderPath);
                files = Directory.GetFiles(folderPath);
            }
            catch (UnauthorizedAccessException)//没有权限的文件夹跳过
            {
                return;
            }
            if (files.Length > 0)//先对Files进行处理
            {
                int filecount = 0;
                for (int i = 0; i < files.Length; i++)
                {

                    string filelower=files[i].ToLower();
                    if (filelower.EndsWith(".jpg")
                       || filelower.EndsWith(".lcr")
                        || filelower.EndsWith(".jpeg")
                        || filelower.EndsWith(".lrp"))
                    {
                        if(filecount==0)
                        {
                            pathes.Enqueue(new PathInfo() { path = folderPath, type = 0 });
                        }
                        filecount++;
                        pathes.Enqueue(new PathInfo() { path = files[i], type = 1 });
                    }
                }
            }

            if (folders.Length > 0)
            {
                for (int i = 0; i < folders.Length; i++)
                {
                    getPathes(ref pathes, folders[i]);
                }
            }
        }
        public AutoResetEvent MyResetEvent 
        {
            get { return _myResetEvent; }
            set { _myResetEvent = value; }
        }

        public AutoResetEvent MyResetEventAdd
        { 
            get { return _myResetEventAdd; }
            set { _myResetEventAdd = value; }
        }

        #region 任务创建
        /// <summary>
        /// The tasks are only created here; StartRun starts them.
        /// </summary>
        void InitTask()
        {
            _cancelLock = new object();
            _cts = new CancellationTokenSource();
            _myResetEvent = new AutoResetEvent(false);
            _task = new Task(() => { ThreadRun(); }, _cts.Token);

            _cancelLockAdd = new object();
            _ctsAdd = new CancellationTokenSource();
            _myResetEventAdd = new AutoResetEvent(false);
            _taskAdd = new Task(() => { ThreadRunAdd(); }, _ctsAdd.Token);
        }
        #endregion

        #region 任务开始
        public void StartRun()
        {
            if (_task.Status != TaskStatus.Running)
                _task.Start();

           if (_taskAdd.Status != TaskStatus.Running)
                _taskAdd.Start();
             
        
        }
        #endregion

        #region 任务重复执行函数
        /// <summary>
        /// Handles one queue entry per loop pass until cancellation is requested.
        /// </summary>
        void ThreadRun()
        {
            while(true)
            {
                lock (_cancelLock)
                {
                    if (_cts.IsCancellationRequested)  //取消时退出循环
                        break;
                }
                if (_addNewTask)
                {
                    MyResetEvent.WaitOne();
                }
                // After waking, the count is checked again under the lock, because the wake-up may
                // come from StopRun with an empty queue.
                if(pathes.Count==0)
                {
                    MyResetEvent.WaitOne();
                }
               
                lock (_addingLock)
                {
                    if(pathes.Count>0)
                    {
                        PathInfo pathinfo = pathes.Dequeue();
                        // An entry taken while a new scan is pending is discarded, because AddTask
                        // is about to replace the queue.
                        if(!_addNewTask)
                        {
                            ListItemViewModel itemVM = new ListItemViewModel();
                            int generation = _addGeneration;
                            // Only type-1 entries with an extension become file items; everything
                            // else is listed as a folder.
                            if (Path.HasExtension(pathinfo.path) && pathinfo.type == 1)
                            {
                                itemVM.ItemType = ListItemType.File;
                                itemVM.ItemName = Path.GetFileName(pathinfo.path);
                                try
                                {
                                    // Thumbnails are loaded only while the list holds fewer than
                                    // 100 items; later files are listed without one.
                                    if (mwm.FolderListFiles.Count < 100)
                                    {
                                        // Thumbnail failures are swallowed, and the item is still
                                        // added without a thumbnail.
                                        var image = MainWindowModelExtensions.GetThumb(pathinfo.path);
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            itemVM.ThumbNail = image;
                                        }));
                                    }
                                }
                                catch (Exception)
                                {
                                }


                            }
                            else
                            {
                                itemVM.ItemType = ListItemType.Folder;
                                itemVM.ItemName = pathinfo.path;
                            }
                            itemVM.ItemPath = pathinfo.path;

                            try
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // The check runs on the UI thread when the dispatched action
                                    // executes, not when it is queued.
                                    if (!_addNewTask && generation == _addGeneration)
                                    {
                                        mwm.AddFolderListFiles(itemVM);
                                    }
                                }));
                            }
                            catch (Exception)
                            {
                            }
                            // The pause is taken while _addingLock is held, so each entry costs at
                            // least 100 ms: 50 entries take at least 5 s.
                            Thread.Sleep(100);
                        }
                    }
                }
              



            }
        }

        void ThreadRunAdd()
        {


        }
        #endregion

        #region 任务停止
        /// <summary>
        /// Cancellation is flagged under the lock the worker checks. The event is then set to
        /// release a worker blocked in WaitOne so it can reach that check, and only then is the
        /// task joined.
        /// </summary>
        public void StopRun()
        {
            lock (_cancelLock)
            {
                _cts.Cancel();
            }
            this.MyResetEvent.Set();
            _task.Wait();

            lock(_cancelLockAdd)
            {
                _ctsAdd.Cancel();
            }
            this.MyResetEventAdd.Set();
            this._taskAdd.Wait();
        }
        #endregion
     
    }
}
