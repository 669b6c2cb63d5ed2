/*
 * Previews the selected file and opens viewer windows on a double-click, driven by messenger
 * messages that are registered on Loaded and unregistered on Unloaded. A selection message calls
 * SetSelect, which fills one of three panels. It shows report details for .lrp files, an analysis
 * preview for files that PreloadLcr accepts, and plain file details for other files. It records in
 * CanLoad whether the file loaded. A click message calls SetClick, which detects a double-click by
 * time and distance and opens a ReportWindow or an AnalysisWindow. A save in an analysis window
 * calls PreviewView_OnSaved, which updates the clicked item's thumbnail and sends the item out as
 * selected again.
 */
namespace IrAnalysisTools.Views
{
    using IrAnalysisTools.ViewModel;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using messenger;
    using System.Windows.Media;
    using IrAnalysisTools.ViewModels;
    using IrAnalysisTools.Models;
    using IrAnalysisTools.Helpers;

    public partial class PreviewView2 : UserControl
    {
        /// <summary>
        /// The AnalysisWindow opened most recently; ReloadWindow closes it before it opens a
        /// replacement.
        /// </summary>
        private AnalysisWindow cacheWindow;
        /// <summary>
        /// Lets OnFileSelect skip a repeated selection of the same item.
        /// </summary>
        private ListItemViewModel selectedFile;
        /// <summary>
        /// Holds 1 after a first click; a second click either resets it to 0 (a double-click) or
        /// keeps it at 1 as a new first click.
        /// </summary>
        private int mouseClickCount;
        private DateTime Up1MS;
        private DateTime Up2MS;
        private Point Up1Ptn;
        private Point Up2Ptn;
        /// <summary>
        /// The item whose thumbnail PreviewView_OnSaved replaces; OnFileClick sets it.
        /// </summary>
        private ListItemViewModel ClickedFile { get; set; }

        /// <summary>
        /// Records whether SetSelect loaded the selected file; SetClick uses it to choose which
        /// window to open.
        /// </summary>
        private Boolean CanLoad = true;
        public PreviewView2()
        {
            InitializeComponent();
            Loaded += PreviewView2_Loaded;
            Unloaded += PreviewView2_Unloaded;
        }

        /// <summary>
        /// Removes the same three registrations that Loaded adds, so loading the view again does
        /// not register the handlers twice.
        /// </summary>
        private void PreviewView2_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<String>(this, MessengerTokens.OnAnalysisWindowReload, ReloadWindow);
            Messenger.Default.Unregister<ListItemViewModel>(this, MessengerTokens.OnFileSelected, OnFileSelect);
            Messenger.Default.Unregister<ListItemViewModel>(this, MessengerTokens.OnFileClicked, OnFileClick);
        }

        private void PreviewView2_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<String>(this, MessengerTokens.OnAnalysisWindowReload, ReloadWindow);
            Messenger.Default.Register<ListItemViewModel>(this, MessengerTokens.OnFileSelected, OnFileSelect);
            Messenger.Default.Register<ListItemViewModel>(this, MessengerTokens.OnFileClicked, OnFileClick);
        }
        /// <summary>
        /// Replaces the cached window with a new one for the path, with the same save callback and
        /// main-window message as a double-click.
        /// </summary>
        private void ReloadWindow(string path)
        {
            if (cacheWindow != null)
            {
                cacheWindow.Close();
            }
            var nAW = new AnalysisWindow();
            cacheWindow = nAW;
            nAW.SetContextFromFile(path, PreviewView_OnSaved);
            nAW.Show();
            Messenger.Default.Send<bool>(false, MessengerTokens.OnMainWindowShow);
        }

        /// <summary>
        /// Sending the item as selected again makes the preview rebuild with the new thumbnail when
        /// OnFileSelect treats it as a new selection.
        /// </summary>
        private void PreviewView_OnSaved(ImageSource igs)
        {
            ClickedFile.ThumbNail = igs;
            Messenger.Default.Send<ListItemViewModel>(ClickedFile, MessengerTokens.OnFileSelected);
        }

        /// <summary>
        /// Selecting the current item again does not rebuild the preview or load the file again.
        /// </summary>
        private void OnFileSelect(ListItemViewModel obj)
        {
            if (selectedFile == null || selectedFile != obj)
            {
                selectedFile = obj;
                SetSelect(obj.ItemPath, obj.ThumbNail);
            }
        }

        private void OnFileClick(ListItemViewModel obj)
        {
            ClickedFile = obj;
            SetClick(obj.ItemPath);
        }
        private void SetSelect(String path, ImageSource nail)
        {
            // For a missing file the tip shows the message text followed by the path, and CanLoad
            // becomes false, so a double-click opens a window without a save callback.
            if (!File.Exists(path))
            {
                SetRgtLblContent("FileNotExist", path);
                tipGrid.Visibility = Visibility.Visible;
                CanLoad = false;
                return;
            }
            if (path.ToLower().EndsWith(".lrp"))
            {
                CanLoad = true;
                tipGrid.Visibility = Visibility.Collapsed;
                preInfo.Visibility = Visibility.Collapsed;
                preImageInfo.Visibility = Visibility.Collapsed;
                preImageInfo.DataContext = null;
                preReportInfo.Visibility = Visibility.Visible;
                preReportInfo.DataContext = null;
                FilePreviewViewModel fpvm = new FilePreviewViewModel();
                fpvm.ThumbnailSource = nail;
                System.IO.FileInfo fInfo = new FileInfo(path);
                // Example: 3,145,728 bytes is 3072 KB, which is at least 1024, so it is shown as
                // "3.00 MB"; 512,000 bytes is shown as "500.00 KB".
                double fileLength = fInfo.Length / 1024.0;
                String fileResult = "KB";
                if ((fileLength / 1024.0) >= 1)
                {
                    fileLength = (fileLength / 1024.0);
                    fileResult = "MB";
                }
                fpvm.FileSize = fileLength.ToString("0.00") + " " + fileResult;
                fpvm.CreationTime = fInfo.CreationTime;
                fpvm.LastWriteTime = fInfo.LastWriteTime;
                fpvm.FileName = fInfo.Name;
                preReportInfo.DataContext = fpvm;
            }
            else
            {

                preInfo.Visibility = Visibility.Visible;
                preImageInfo.Visibility = Visibility.Collapsed;
                preReportInfo.Visibility = Visibility.Collapsed;
                // The native handle of the previous analysis model is released before a new model
                // replaces it; the handle is set to zero only when the call returns 0.
                var outLast = preInfo.DataContext as AnalysisViewModel;
                if (outLast != null)
                {
                    if (outLast._lffHandle != IntPtr.Zero)
                    {
                        int ret = IrAnalysisSDKHelper.IR_SDK_Detory(ref outLast._lffHandle);
                        if (ret == 0)
                        {
                            outLast._lffHandle = IntPtr.Zero;
                        }
                    }
                }
                var analysisVM = new AnalysisViewModel();
                if (!File.Exists(path))
                {
                    SetRgtLblContent("FileNotExist", "");
                    tipGrid.Visibility = Visibility.Visible;
                    CanLoad = false;
                    return;
                }
                // PreloadLcr decides whether the file can be analysed; if it can, the infrared
                // image at scale 1.0 and the visible image are loaded before the model is bound.
                CanLoad = analysisVM.PreloadLcr(path);
                if (CanLoad)
                {
                    analysisVM.GetRawImageInfo();
                    analysisVM.MagnificalInfraredSource = analysisVM.GetRawImage(1.0f);
                    analysisVM.OriginalVisibleSource = analysisVM.GetVisibleImage();

                    preInfo.DataContext = analysisVM;
                    tipGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // On failure the label text is set but the tip is hidden, and the file-details
                    // panel is shown instead, sized the same way as in the report branch.
                    SetRgtLblContent("ImageFormatError", "");

                    tipGrid.Visibility = Visibility.Collapsed;
                    preInfo.Visibility = Visibility.Collapsed;
                    preImageInfo.Visibility = Visibility.Visible;
                    preImageInfo.DataContext = null;
                    preReportInfo.Visibility = Visibility.Collapsed;
                    preReportInfo.DataContext = null;

                    FilePreviewViewModel fpvm = new FilePreviewViewModel();
                    fpvm.ThumbnailSource = nail;
                    System.IO.FileInfo fInfo = new FileInfo(path);
                    double fileLength = fInfo.Length / 1024.0;
                    String fileResult = "KB";
                    if ((fileLength / 1024.0) >= 1)
                    {
                        fileLength = (fileLength / 1024.0);
                        fileResult = "MB";
                    }
                    fpvm.FileSize = fileLength.ToString("0.00") + " " + fileResult;
                    fpvm.CreationTime = fInfo.CreationTime;
                    fpvm.LastWriteTime = fInfo.LastWriteTime;
                    fpvm.FileName = fInfo.Name;
                    preImageInfo.DataContext = fpvm;
                }
            }
        }

        /// <summary>
        /// Two clicks count as a double-click when the time between them is within the system
        /// double-click time and the mouse has moved no more than 4 units on each axis. A second
        /// click that fails this becomes the new first click.
        /// </summary>
        private void SetClick(String path)
        {
            mouseClickCount++;
            if (mouseClickCount == 1)
            {
                Up1MS = DateTime.Now;
                Up1Ptn = Mouse.GetPosition(this);
            }
            else
            {
                Up2MS = DateTime.Now;
                Up2Ptn = Mouse.GetPosition(this);
                int doubleClickTime = SystemHelper.GetDoubleClickTime();
                if ((Up2MS - Up1MS).TotalMilliseconds <= doubleClickTime &&
                    Math.Abs(Up2Ptn.X - Up1Ptn.X) <= 4 &&
                    Math.Abs(Up2Ptn.Y - Up1Ptn.Y) <= 4)
                {
                    mouseClickCount = 0;

                    // The report window opens for .lrp files; other files open an analysis window
                    // with the save callback only when the file loaded and has an analysis model.
                    if ((path.ToLower().EndsWith(".lrp") || preInfo.DataContext != null) && CanLoad == true)
                    {
                        if (path.ToLower().EndsWith(".lrp"))
                        {
                            ReportViewModel rvm = new ReportViewModel();
                            rvm.ReportFilePath = path;
                            ReportWindow rw = new ReportWindow();
                            rw.Show(rvm, "");
                        }
                        else
                        {
                            try
                            {
                                var nAW = new AnalysisWindow();
                                cacheWindow = nAW;
                                nAW.SetContextFromFile(path, PreviewView_OnSaved);
                                nAW.Show();
                                Messenger.Default.Send<bool>(false, MessengerTokens.OnMainWindowShow);
                                // Records the opened path in the application config.
                                XmlHelper.AppConfig().AttachPath(1, -1, path);
                            }
                            catch (Exception ex)
                            {
                                FlatMessageBox.Show(ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // Files that did not load still open an analysis window, but without a
                        // save callback, so a save from that window does not update a thumbnail.
                        try
                        {
                            var nAW = new AnalysisWindow();
                            cacheWindow = nAW;
                            nAW.SetContextFromFile(path, null);
                            nAW.Show();
                            Messenger.Default.Send<bool>(false, MessengerTokens.OnMainWindowShow);
                        }
                        catch (Exception ex)
                        {
                            FlatMessageBox.Show(ex.Message);
                        }
                    }
                }
                else
                {
                    mouseClickCount = 1;
                    Up1MS = Up2MS;
                    Up1Ptn = Up2Ptn;
                }
            }
        }

        #region UI界面告示方法
        /// <summary>
        /// 设置过滤显示信息文本
        /// </summary>
        /// <param name="key">资源字典的键</param>
        public void SetRgtLblContent(string key, string msg = "")
        {
            // An empty key reuses the key stored in the label's Tag, so the message can be changed
            // without changing the text; if no key has been stored, nothing happens.
            if (string.IsNullOrWhiteSpace(key))
            {
                if (rgtLbl.Tag == null)
                {
                    return;
                }
                key = rgtLbl.Tag.ToString();
            }
            else
            {
                rgtLbl.Tag = key;
            }

            // The resource text comes first and msg follows it; FindResource throws if the key is
            // not found in the resources.
            rgtLbl.Text = Application.Current.FindResource(key) + msg;

        }

        #endregion
    }
}
