/*
 * View model for a main window that shows a tree of root folders, saved in the app config, and a
 * file list for the folder selected in that tree, and keeps both in step with the disk. Each root
 * gets a FileSystemWatcher that reacts to directory changes and updates the tree; the selected
 * folder gets one more watcher that reacts to file name changes and updates the list. Messenger
 * messages from other views drive file selection, thumbnail refresh after a report is saved,
 * folder rename and removal, and pausing a root watcher while a folder is being created. A text
 * filter hides non-matching files, and any folder with no matching file, both while items stream
 * in and over an already loaded list. Watcher callbacks run off the UI thread, take a lock per
 * watcher kind and change bound collections through the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IrAnalysisTools.Controls;
using IrAnalysisTools.Helpers;
using IrAnalysisTools.Models;
using IrAnalysisTools.ViewModel;
using messenger;
using mvvm;

namespace IrAnalysisTools
{
    /// <summary>
    /// 主窗口视图模型
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// 当前工作线程
        /// </summary>
        private MainWindowTask mwTask{ get; set; }
        /// <summary>
        /// 文件状态监视器
        /// </summary>
        FileSystemWatcher fileWatcher { get; set; }
        /// <summary>
        /// 文件处理同步锁
        /// </summary>
        private object fileLocker = new object();
        /// <summary>
        /// 文件夹监视目录列表
        /// </summary>
        Dictionary<string, FileSystemWatcher> folderWatcherDictionary { get; set; } = new Dictionary<string, FileSystemWatcher>();
        /// <summary>
        /// 文件夹处理同步锁
        /// </summary>
        private object folderLocker = new object();
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainViewModel()
        {
            // All three collections exist before any handler or history load can run, because
            // those paths call Clear, Add and Insert on them without null checks.
            Folders = new ObservableCollection<TreeNodeViewModel>();
            FolderTreeFiles = new ObservableCollection<TreeItemViewModel>();
            FolderListFiles = new ObservableCollection<ListItemViewModel>();
            // The task object gets this view model, so it can reach back into this instance while
            // it works on folders handed to AddTask.
            mwTask = new MainWindowTask(this);

            //注册命令
            Messenger.Default.Register<ListItemViewModel>(this, MessengerTokens.OnFileSelected, OnFileSelect);
            // Each handler is tied to this instance and its token; the finalizer removes these
            // same six registrations.
            Messenger.Default.Register<TreeNodeViewModel>(this, MessengerTokens.OnFolderRenamed, OnFolderRename);
            Messenger.Default.Register<object>(this, MessengerTokens.OnReportSaved, OnReportSaved);
            Messenger.Default.Register<TreeNodeViewModel>(this, MessengerTokens.OnFolderRemoved, OnFolderRemoved);
            Messenger.Default.Register<string>(this, MessengerTokens.OnFolderCreateStart, OnFolderCreateStart);
            Messenger.Default.Register<string>(this, MessengerTokens.OnFolderCreateStop, OnFolderreateStop);

            //加载历史文件夹
            LoadHistoryFolder();
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the instance; it stops the task first and
        /// then drops the messenger registrations made in the constructor.
        /// </summary>
        ~MainViewModel()
        {
            mwTask.StopRun();

            //取消注册命令
            Messenger.Default.Unregister<ListItemViewModel>(this, MessengerTokens.OnFileSelected);
            Messenger.Default.Unregister<TreeNodeViewModel>(this, MessengerTokens.OnFolderRenamed);
            Messenger.Default.Unregister<object>(this, MessengerTokens.OnReportSaved);
            Messenger.Default.Unregister<TreeNodeViewModel>(this, MessengerTokens.OnFolderRemoved);
            Messenger.Default.Unregister<string>(this, MessengerTokens.OnFolderCreateStart);
            Messenger.Default.Unregister<string>(this, MessengerTokens.OnFolderCreateStop);
        }

        /// <summary>
        /// 加载历史文件夹
        /// </summary>
        void LoadHistoryFolder()
        {
            try
            {
                // Gets the saved root paths from the app config; each one becomes a tree root and
                // gets a directory watcher.
                var strings = XmlHelper.AppConfig().SplitPath();
                // Any exception ends the loop silently, so the paths after the failing one are not
                // loaded.
                foreach (var str in strings)
                {
                    this.AddRootFolder(str);
                    // AddFolderWatcher returns early for a directory that no longer exists, so
                    // such a root stays in the tree without change notifications.
                    AddFolderWatcher(str);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 文件夹列表属性
        /// </summary>
        private ObservableCollection<TreeNodeViewModel> folders;
        public ObservableCollection<TreeNodeViewModel> Folders
        {
            get { return folders; }
            set
            {
                if (folders != value)
                {
                    folders = value;
                    OnPropertyChanged("Folders");
                }
            }
        }

        /// <summary>
        /// 添加文件夹
        /// </summary>
        private RelayCommand addFolderCmd;
        public RelayCommand AddFolderCmd
        {
            get
            {
                return addFolderCmd ?? (addFolderCmd = new RelayCommand(pathObj =>
                {
                    // The command parameter must be a string path; any other value does nothing.
                    if (!(pathObj is string)) return;
                    string path = (string)pathObj;
                    string[] paths = XmlHelper.AppConfig().SplitPath();
                    if (paths != null)
                    {
                        // The duplicate check is an exact, case-sensitive string match against the
                        // saved paths, so "C:\\Data" and "c:\\data" both pass.
                        if (Array.IndexOf(paths, path) >= 0)
                        {
                            // The message text comes from the "FolderExists" application resource.
                            FlatMessageBox.Show(System.Windows.Application.Current.FindResource("FolderExists").ToString());
                            return;
                        }
                    }
                    // The tree node is added first, then the path is stored in the config and
                    // saved, and only then is the root watched.
                    this.AddRootFolder(path);
                    XmlHelper.AppConfig().AttachPath(0, -1, path);
                    XmlHelper.AppConfig().SavePathSet();
                    AddFolderWatcher(path);
                }));
            }
        }

        /// <summary>
        /// 文件夹树所有文件
        /// </summary>
        private ObservableCollection<TreeItemViewModel> folderTreeFiles;
        public ObservableCollection<TreeItemViewModel> FolderTreeFiles
        {
            get { return folderTreeFiles; }

            set
            {
                if (folderTreeFiles != value)
                {
                    folderTreeFiles = value;
                    OnPropertyChanged("FolderTreeFiles");
                }
            }
        }

        /// <summary>
        /// 当前文件夹文件列表
        /// </summary>
        private ObservableCollection<ListItemViewModel> folderListFiles;

        public ObservableCollection<ListItemViewModel> FolderListFiles
        {
            get { return folderListFiles; }

            set
            {
                if (folderListFiles != value)
                {
                    folderListFiles = value;
                    OnPropertyChanged("FolderListFiles");
                }
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// 当前选中的对象
        /// </summary>
        ListItemViewModel _lastSelectFile { get; set; }
        private void OnFileSelect(ListItemViewModel obj)
        {
            // Keeps a single selection: the previous item is cleared before the new one is marked.
            // When the same item arrives twice it is cleared and then set again, so it stays
            // selected.
            if (_lastSelectFile != null)
                _lastSelectFile.IsSelected = false;
            obj.IsSelected = true;
            _lastSelectFile = obj;
        }
        /// <summary>
        /// 当前选中报告保存后，更新缩略图
        /// </summary>
        /// <param name="obj"></param>
        private void OnReportSaved(object obj)
        {
            // Acts only when the saved report is the file that is currently selected; the message
            // value is compared by its string form.
            if (_lastSelectFile != null && _lastSelectFile.ItemPath == obj.ToString())
            {
                // Rebuilds the thumbnail from the saved report.
                _lastSelectFile.ThumbNail = MainWindowModelExtensions.GetReportThumbnail(_lastSelectFile.ItemPath);
                // Re-sending the selected item on the selection token tells other listeners to
                // refresh. It also reaches OnFileSelect here, which keeps the item selected.
                Messenger.Default.Send(_lastSelectFile, MessengerTokens.OnFileSelected);
            }
        }
        private void OnFolderRename(TreeNodeViewModel obj)
        {
            try
            {
                // Only a rename of the folder being shown needs the list reloaded; other renames
                // leave it as it is.
                if (_currentFolder == obj)
                {
                    RefreshSelectFolder(null);
                }
            }
            catch (Exception)
            {
            }
        }
        private void OnFolderRemoved(TreeNodeViewModel obj)
        {
            // Watchers exist only for root paths. For any other node the dictionary lookup inside
            // RemoveFolderWatcher throws, the exception is swallowed, and nothing changes.
            RemoveFolderWatcher(obj.NodeTag.ToString());
        }
        /// <summary>
        /// 当前选择的文件夹节点对象
        /// </summary>
        private TreeNodeViewModel _currentFolder { get; set; }
        /// <summary>
        /// 激活文件夹列表显示
        /// </summary>
        private RelayCommand selectFolderChangedCmd;
        public RelayCommand SelectFolderChangedCmd
        {
            get
            {
                return selectFolderChangedCmd ?? (selectFolderChangedCmd = new RelayCommand(itemObj =>
                {
                    // The list is cleared before the type check, so a parameter that is not a
                    // folder node still leaves the list empty.
                    FolderListFiles.Clear();
                    if (!(itemObj is TreeNodeViewModel)) return;

                    // Records the folder whose files are shown; AddFolderListFiles, the filter and
                    // the watcher handlers all compare against it.
                    TreeNodeViewModel nodeVM = this._currentFolder = itemObj as TreeNodeViewModel;
                    // Hands the folder path to the work task; the list was emptied just above, so
                    // whatever is loaded for this path starts from an empty list.
                    mwTask.AddTask(nodeVM.NodeTag.ToString());

                    //New FileWatcher
                    StartFileWatcher(nodeVM.NodeTag.ToString());
                }));
            }
        }
        /// <summary>
        /// 刷现当前选中的文件夹，先cando一下，create中需要判断是否重命名名字，如果重命名名字需要先让folder的watcher停止监视。
        /// </summary>
        /// <param name="cando"></param>
        public void RefreshSelectFolder(Action<bool> cando)
        {
            if (_currentFolder != null)
            {
                // The callback gets true before anything is cleared or reloaded, so the caller can
                // prepare, for example by pausing a watcher, before the reload starts.
                if(cando!=null)
                    cando(true);
                FolderListFiles.Clear();
                mwTask.AddTask(_currentFolder.NodeTag.ToString());
            }
            else
            {
                // With no selected folder there is nothing to reload, so the list is only emptied.
                FolderListFiles.Clear();
            }
        }

        /// <summary>
        /// 过滤时当前的文件夹项
        /// </summary>
        private ListItemViewModel _folder;
        /// <summary>
        /// 当前文件夹中符合过滤条件的文件数
        /// </summary>
        private int _filterCount;

        /// <summary>
        /// 当前加载的列表内容
        /// </summary>
        /// <param name="item"></param>
        public void AddFolderListFiles(ListItemViewModel item)
        {
            //添加到目录里面来
            if (item.ItemPath.IndexOf(this._currentFolder.NodeTag.ToString()) > -1)
                this.FolderListFiles.Add(item);

            //如果有过滤内容条件
            if (!string.IsNullOrWhiteSpace(_filter))
            {
                // Items are expected in list order: a folder entry, then its files. A folder entry
                // starts a new group, and the previous group's folder becomes visible only if that
                // group had a match. Example with filter "ir": Folder A, "IR1.jpg", "x.png",
                // Folder B, "y.jpg" leaves A visible (count 1) and B hidden (count 0).
                if (item.ItemType == ListItemType.Folder)
                {
                    //如果对象不相等，并且不是第一个对象锁
                    if (_folder != null && _folder != item)
                    {
                        // This closes the previous group. The count carried in the fields is never
                        // reset between loads, so a new load's first folder closes whatever group
                        // was last open.
                        _folder.IsVisible = this._filterCount > 0;
                        _filterCount = 0;
                    }
                    _folder = item;
                    // A folder entry is never matched against the filter text itself; its
                    // visibility depends only on its files.
                    return;
                }

                // Matching is a case-insensitive substring test on the file name. The filter step
                // runs whether or not the item was added to the list above.
                bool vis = item.ItemName.ToLower().IndexOf(_filter.ToLower()) > -1;
                item.IsVisible = vis;
                if (vis) this._filterCount++;
                // The open folder is updated after every file, so it turns visible as soon as its
                // first matching file arrives, without waiting for the group to close.
                if (_folder != null) _folder.IsVisible = this._filterCount > 0;
            }
        }
        /// <summary>
        /// 当前过滤内容
        /// </summary>
        private string _filter { get; set; }
        /// <summary>
        /// 执行过滤操作
        /// </summary>
        /// <param name="cando"></param>
        /// <param name="filter"></param>
        public void SearchSelectFolder(Action<bool> cando,string filter)
        {
            // The filter is stored before the checks below, so items that stream in later through
            // AddFolderListFiles use it even when the list is empty now.
            _filter = filter;
            if (_currentFolder != null && FolderListFiles.Count > 0)
            {
                // The callback runs only when there is a loaded list to filter.
                if (cando != null)
                    cando(true);

                // The scan runs on a background task and returns at once; it repeats the grouping
                // of AddFolderListFiles with local variables, so the _folder and _filterCount
                // fields are left unchanged.
                Task.Factory.StartNew(() =>
                {
                    int total = FolderListFiles.Count;
                    ListItemViewModel _folder = null;
                    int filterCount = 0;
                    for (var i = 0; i < total; i++)
                    {
                        // The list can shrink while the scan runs, for example when a new folder
                        // selection clears it, so the bound is checked again against the live
                        // count.
                        if (i >= FolderListFiles.Count) break;
                        var item = FolderListFiles[i];
                        if (item.ItemType == ListItemType.Folder)
                        {
                            //如果对象不相等，并且不是第一个对象锁
                            if (_folder != null && _folder != item)
                            {
                                _folder.IsVisible = filterCount > 0;
                                filterCount = 0;
                            }
                            _folder = item;
                        }
                        else
                        {
                            // An empty filter matches every name, because IndexOf of an empty
                            // string returns 0. Clearing the search therefore shows every file,
                            // and every folder that has at least one file.
                            bool vis = item.ItemName.ToLower().IndexOf(filter.ToLower()) > -1;
                            item.IsVisible = vis;
                            if (vis) filterCount++;
                        }
                    }

                    // The last group has no following folder to close it, so it is settled after
                    // the loop.
                    if (_folder != null)
                    {
                        _folder.IsVisible = filterCount > 0;
                    }
                }
                );
            }
        }

        /// <summary>
        /// 过滤
        /// </summary>
        private RelayCommand searchFolderFilesCmd;
        public RelayCommand SearchFolderFilesCmd
        {
            get
            {
                return searchFolderFilesCmd ?? (searchFolderFilesCmd = new RelayCommand(flt =>
                {
                    // Applies the filter with no callback; the parameter's string form is the
                    // filter text.
                    SearchSelectFolder(null,flt.ToString());
                }));
            }
        }


        /// <summary>
        /// 恢复watch的文件夹修改通知
        /// </summary>
        /// <param name="obj"></param>
        private void OnFolderreateStop(string obj)
        {
            // Resumes the root watcher that OnFolderCreateStart paused. The string must be the
            // exact root path used as the dictionary key; any other value is ignored.
            StartWatch(obj);
        }

        /// <summary>
        /// 停止watch的文件夹修改通知，如果创建文件夹，会修改当前选中的节点结构，此时新加的节点会收到watcher的通知。
        /// </summary>
        /// <param name="obj"></param>
        private void OnFolderCreateStart(string obj)
        {
            // Pauses the root watcher for the path. The watcher is kept, not disposed, so
            // StartWatch can turn it on again.
            StopWatch(obj);
        }

        /// <summary>
        /// 启动当前选中文件夹的文件通知
        /// </summary>
        /// <param name="path"></param>
        private void StartFileWatcher(string path)
        {
            try
            {
                // An empty or missing path returns before the old watcher is touched, so the
                // previous folder stays watched.
                if (string.IsNullOrWhiteSpace(path) || (!Directory.Exists(path)))
                    return;
                if(fileWatcher!=null)
                {
                    // The old watcher stops raising events and is disposed before it is replaced,
                    // so it cannot deliver changes for a folder that is no longer shown.
                    fileWatcher.EnableRaisingEvents = false;
                    fileWatcher.Dispose();
                }
                fileWatcher = new FileSystemWatcher();
                // Subfolders are watched too, because the list holds the files of nested folders
                // under the selected folder.
                fileWatcher.IncludeSubdirectories = true;
                fileWatcher.Path = path;
                // Only file and directory name changes are reported; content writes are not, so
                // the empty Changed handler gets no work from this filter.
                fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
                fileWatcher.Filter = "*.*";

                fileWatcher.Changed += new FileSystemEventHandler(FileWatcher_Changed);
                fileWatcher.Created += new FileSystemEventHandler(FileWatcher_Created);
                fileWatcher.Deleted += new FileSystemEventHandler(FileWatcher_Deleted);
                fileWatcher.Renamed += new RenamedEventHandler(FileWatcher_Renamed);

                // Events start only after every handler is attached.
                fileWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void FileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Watcher events arrive on thread-pool threads; this lock handles one file event at a
            // time across the three file handlers.
            lock (fileLocker)
            {
                var ext = System.IO.Path.GetExtension(e.FullPath).ToUpper();
                // Only the five listed extensions are shown in the list, compared after
                // upper-casing. For a rename, the extension tested is the one of the new name.
                if (ext == ".JPG" || ext == ".PNG" || ext == ".LCR" || ext == ".JPEG" || ext == ".LRP")
                {
                    // A copy of the list is taken on the UI thread, so this loop does not run into
                    // changes that the UI makes to the live collection.
                    foreach (var item in System.Windows.Application.Current.Dispatcher.Invoke(() => FolderListFiles.ToArray()))
                    {
                        // Only file entries are matched, by their full old path; folder entries
                        // are left alone.
                        if (item.ItemType == ListItemType.File && e.OldFullPath == item.ItemPath)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                // Path and name change on the UI thread because list items are
                                // bound to the view.
                                item.ItemPath = e.FullPath;
                                item.ItemName = System.IO.Path.GetFileName(e.FullPath);
                            }));

                            // Only the first matching entry is updated.
                            break;
                        }
                    }
                }
            }
        }
        private void FileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            lock (fileLocker)
            {
                var ext =  System.IO.Path.GetExtension(e.FullPath).ToUpper();
                if (ext == ".JPG" || ext == ".PNG" || ext == ".LCR" || ext == ".JPEG" || ext == ".LRP")
                {
                    // The same snapshot is taken on the UI thread as in the rename handler.
                    foreach (var item in System.Windows.Application.Current.Dispatcher.Invoke(() => FolderListFiles.ToArray()))
                    {
                        if (item.ItemType == ListItemType.File && e.FullPath == item.ItemPath)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                // Removal goes through the dispatcher because the collection is
                                // bound to the view.
                                FolderListFiles.Remove(item);
                            }));

                            break;
                        }
                    }
                }
            }
        }
        private void FileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            lock (fileLocker)
            {
                var ext = System.IO.Path.GetExtension(e.FullPath).ToUpper();
                if (ext == ".JPG" || ext == ".PNG" || ext == ".LCR" || ext == ".JPEG" || ext == ".LRP")
                {
                    // Waits 200 ms before the thumbnail is built from the new file; this holds the
                    // lock, so other file events wait as well.
                    Thread.Sleep(200);
                    foreach (var item in System.Windows.Application.Current.Dispatcher.Invoke(() => FolderListFiles.ToArray()))
                    {
                        // The new file is placed under the folder entry whose path equals the
                        // file's parent directory. If no folder entry in the list has that exact
                        // path, the file is not shown.
                        if (item.ItemType == ListItemType.Folder && System.IO.Path.GetDirectoryName(e.FullPath) == item.ItemPath)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                var itemVM = new ListItemViewModel();
                                itemVM.ItemName = System.IO.Path.GetFileName(e.FullPath);
                                itemVM.ItemPath = e.FullPath;
                                itemVM.ItemType = ListItemType.File;
                                // Report files get a thumbnail from the report; images get one
                                // from the image itself.
                                if(ext == ".LRP")
                                {
                                    //尝试加载报告缩略图
                                    itemVM.ThumbNail = MainWindowModelExtensions.GetReportThumbnail(e.FullPath);
                                }
                                else
                                {
                                    itemVM.ThumbNail = MainWindowModelExtensions.GetThumb(e.FullPath);
                                }
                                
                                // Inserting right after the folder entry puts the new file at the
                                // top of that folder's group, which keeps the folder-then-files
                                // order that the filter relies on.
                                this.FolderListFiles.Insert(this.FolderListFiles.IndexOf(item) + 1, itemVM);
                            }));

                            // Only the first matching folder entry gets the new item.
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// No action is taken for content changes.
        /// </summary>
        private void FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            
        }




        /// <summary>
        /// 添加文件夹修改监视器
        /// </summary>
        /// <param name="path"></param>
        private void AddFolderWatcher(string path)
        {
            // Adds no watcher for a path that no longer exists on disk.
            if (!Directory.Exists(path))
                return;
            try
            {
                FileSystemWatcher fileWatcher = new FileSystemWatcher();
                fileWatcher.EnableRaisingEvents = false;

                fileWatcher = new FileSystemWatcher();
                // Only directory name events are reported, across the whole subtree, because this
                // watcher keeps the folder tree current, not the file list.
                fileWatcher.IncludeSubdirectories = true;
                fileWatcher.Path = path;
                fileWatcher.NotifyFilter = NotifyFilters.DirectoryName;
                fileWatcher.Filter = "*.*";

                fileWatcher.Changed += new FileSystemEventHandler(FolderWatcher_Changed);
                fileWatcher.Created += new FileSystemEventHandler(FolderWatcher_Created);
                fileWatcher.Deleted += new FileSystemEventHandler(FolderWatcher_Deleted);
                fileWatcher.Renamed += new RenamedEventHandler(FolderWatcher_Renamed);
                // Events are turned on before the watcher is stored. A path already in the
                // dictionary makes Add throw, and the catch swallows that exception.
                fileWatcher.EnableRaisingEvents = true;

                //Add
                this.folderWatcherDictionary.Add(path, fileWatcher);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 当删除一个root文件夹的时候，将这个文件夹watcher停止。
        /// </summary>
        /// <param name="path"></param>
        private void RemoveFolderWatcher(string path)
        {
            try
            {
                // The dictionary indexer throws for a path that is not a root key; the catch turns
                // that into a no-op.
                FileSystemWatcher fileWatcher = this.folderWatcherDictionary[path];
                if (fileWatcher != null)
                {
                    // The watcher is stopped and disposed before its key is removed, so it raises
                    // no further events.
                    fileWatcher.EnableRaisingEvents = false;
                    fileWatcher.Dispose();
                    folderWatcherDictionary.Remove(path);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// 当需要对文件夹进行修改的时候，停止watcher
        /// </summary>
        /// <param name="path"></param>
        public void StopWatch(string path)
        {
            try
            {
                // Like RemoveFolderWatcher, an unknown path throws in the indexer and is ignored.
                FileSystemWatcher fileWatcher = this.folderWatcherDictionary[path];
                if (fileWatcher != null)
                {
                    // Turning off events without disposing keeps the watcher and its handlers
                    // ready for StartWatch.
                    fileWatcher.EnableRaisingEvents = false;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 当文件夹需要进一步修改的时候，恢复watcher
        /// </summary>
        /// <param name="path"></param>
        public void StartWatch(string path)
        {
            try
            {
                FileSystemWatcher fileWatcher = this.folderWatcherDictionary[path];
                if (fileWatcher != null)
                {
                    // Events raised while the watcher was off are not delivered afterwards, so a
                    // folder created during the pause causes no tree update.
                    fileWatcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// 通过当前路径找到对应的文件夹
        /// </summary>
        /// <param name="items"></param>
        /// <param name="folders"></param>
        /// <param name="path"></param>
        void getNodes(ref List<TreeNodeViewModel> items, ObservableCollection<TreeNodeViewModel> folders,string path)
        {
            // Depth-first search over the whole tree that collects every node whose tag equals the
            // path exactly. It keeps searching after a match, so a folder that appears under two
            // roots, such as a root added inside another root, yields two nodes.
            foreach (var item in folders)
            {
                if (path == item.NodeTag.ToString())
                {
                    items.Add(item);
                }
                // Leaf nodes and nodes with an empty child collection are not searched further.
                if (item.Children != null && item.Children.Count > 0)
                    getNodes(ref items, item.Children, path);
            }
        }
        /// <summary>
        /// 文件夹重命名事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Serializes directory events from all root watchers, so the tree is updated by one
            // event at a time.
            lock (folderLocker)
            {
                try
                {
                    List<TreeNodeViewModel> items = new List<TreeNodeViewModel>();
                    // Nodes are found by the path they had before the rename.
                    getNodes(ref items, this.Folders, e.OldFullPath);
                    if (items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            // Tag and name are set on the watcher thread; only the list reload is
                            // sent to the UI thread.
                            item.NodeTag = e.FullPath;
                            item.NodeName = e.Name;
                            // If the renamed node is the one being shown, the list is reloaded
                            // from the node's new path, because the old path no longer exists.
                            if (item == this._currentFolder)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    //旧目录不存在了，此时列表视图中的数据没有什么意义，所以需要打开当前选中文件夹，来显示新目录或者其他目录的文件
                                    RefreshSelectFolder(null);
                                }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// 文件夹删除事件
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sender"></param>
        private void FolderWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            lock (folderLocker)
            {
                try
                {
                    List<TreeNodeViewModel> items = new List<TreeNodeViewModel>();
                    // Every node showing the deleted path is removed, which covers the case where
                    // one folder appears under more than one root.
                    getNodes(ref items, this.Folders, e.FullPath);
                    if (items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                // A root node's parent is the top-level collection itself; a
                                // nested node's parent is another node whose Children list holds
                                // it.
                                if (item.Parent is ObservableCollection<TreeNodeViewModel>)
                                {
                                    (item.Parent as ObservableCollection<TreeNodeViewModel>).Remove(item);
                                }
                                else if (item.Parent is TreeNodeViewModel)
                                {
                                    (item.Parent as TreeNodeViewModel).Children.Remove(item);
                                }

                                if (item == this._currentFolder)
                                {
                                    // The current folder is cleared before the refresh, so
                                    // RefreshSelectFolder takes its clear-only branch and does not
                                    // ask the task to load a path that is gone.
                                    _currentFolder = null;
                                    RefreshSelectFolder(null);
                                }
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// 文件夹创建事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderWatcher_Created(object sender, FileSystemEventArgs e)
        {
            lock (folderLocker)
            {
                try
                {
                    // New nodes are not built here; the parent node is found by its full path and
                    // reloads its own children.
                    var itemFolder = new DirectoryInfo(e.FullPath);
                    string pf = itemFolder.Parent.FullName;
                    List<TreeNodeViewModel> items = new List<TreeNodeViewModel>();
                    // If the parent is not in the tree, nothing is refreshed.
                    getNodes(ref items, this.Folders, pf);
                    if (items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                // The refresh runs on the UI thread because the node's children
                                // are bound to the tree view.
                                item.RefreshNode();
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// No action is taken for directory attribute changes.
        /// </summary>
        private void FolderWatcher_Changed(object sender, FileSystemEventArgs e)
        {

        }
        #endregion
    }
}
