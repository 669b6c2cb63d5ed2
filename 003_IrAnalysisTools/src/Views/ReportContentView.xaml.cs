/*
 * Runs the report editor. It manages a list of report pages shown as thumbnails that can be
 * reordered by dragging, the page being edited in rpe, and side controls for title, footer, icon,
 * arrow color and page size. Reports are stored in .lrp files as JSON lists of ReportPageModel,
 * and LoadFile, Save and Refresh all rebuild ReportPage objects from that model and wire each
 * page's canvas events back into this view. Analysis results, given as a file path or an
 * AnalysisViewModel, become canvas elements through AddIr, AddHd, AddPm and AddAr, placed at
 * rectangles fixed for each template type. Images embedded in a loaded report are written to a
 * "temp" folder under the application base directory, which DoTempClear empties before each
 * rebuild. Export and print render each page to a bitmap with its watermark stopped, and Saved
 * tracks whether edits happened since the last load or save.
 */
using DrawingLib;
using IrAnalysisTools.Controls;
using IrAnalysisTools.Helpers;
using IrAnalysisTools.Models;
using IrAnalysisTools.ViewModels;
using messenger;
using Microsoft.Win32;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ReportingLib;
using ReportingLib.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;


namespace IrAnalysisTools.Views
{
    /// <summary>
    /// ReportContentView.xaml 的交互逻辑
    /// </summary>
    public partial class ReportContentView : UserControl
    {
        /// <summary>
        /// Also the DataContext. Its PdfCollection is the one page list that load, save, refresh,
        /// export, print and the header, footer and icon handlers all iterate.
        /// </summary>
        ReportContentViewModel reportVM { get; set; } = new ReportContentViewModel();

        /// <summary>
        /// Dirty flag. Editing handlers set it to false. It becomes true after LoadFile builds
        /// pages from an existing file, and again on the worker thread after Save writes the file.
        /// Opening a path that does not exist leaves it unchanged.
        /// </summary>
        public bool Saved { get; set; }
        /// <summary>
        /// Reset to MinValue after each thumbnail drag ends in pdfs_PreviewMouseMove.
        /// </summary>
        DateTime mStartHoverTime = DateTime.MinValue;
        /// <summary>
        /// Layer that holds the drag adorner of the thumbnail being dragged. It is set to null once
        /// the adorner is removed, so later QueryContinueDrag and Drop calls skip it.
        /// </summary>
        private AdornerLayer mAdornerLayer;
        private DragDropAdorner dragAdorner;
        /// <summary>
        /// Width of the right panel saved by RightVis_Click when the panel collapses, and restored
        /// when it is shown again.
        /// </summary>
        private double currentWidth;

        /// <summary>
        /// Layer and adorner that highlight the drop target. pdfs_DragEnter adds them, and
        /// pdfs_DragLeave or grdItem_Drop removes them.
        /// </summary>
        private AdornerLayer mDropAdornerLayer;
        private DropAdorner adorner;
        /// <summary>
        /// Set to true by a mouse press on an item grid and to false at the end of pdfs_Drop.
        /// pdfs_PreviewMouseMove starts a drag only while it is true.
        /// </summary>
        private bool CanAdorner;

        /// <summary>
        /// Target units for analyses added by file path: temperatures are converted from Celsius
        /// into tUnit, and distances from metres into dUnit. The AnalysisViewModel overload of
        /// AddAnalysis overwrites both with that analysis's current units.
        /// </summary>
        public AnalysisViewModel.TemperatureUnit tUnit { get; set; } = AnalysisViewModel.TemperatureUnit.Celsius;

        public AnalysisViewModel.DistanceUnit dUnit { get; set; }

        /// <summary>
        /// Report file used by Save_Click. When it is empty, Save_Click asks for a path through
        /// SaveAs. LoadFile sets it even when the file does not exist yet, so the first save of a
        /// new report goes straight to that path.
        /// </summary>
        public string ReportFilePath { get; set; }

        /// <summary>最近一次保存的写文件任务（关闭程序前等它写完）</summary>
        public Task SaveTask { get; private set; }

        public ReportContentView()
        {
            InitializeComponent();
            DataContext = reportVM;

            // Messenger registration waits for Loaded and is undone in Unloaded, so the view
            // receives selection and icon messages only while it is in the visual tree.
            Loaded += ReportContentView_Loaded;
            Unloaded += ReportContentView_Unloaded;
        }

        private void ReportContentView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregisters the same token and handler pairs that were registered in
            // ReportContentView_Loaded.
            messenger.Messenger.Default.Unregister<object>(this, MessengerTokens.OnPageCanvasSelectionChanged, OnCanvasSelectionChanged);
            messenger.Messenger.Default.Unregister<object>(this, MessengerTokens.OnIconChanged, OnIconChanged);
        }

        private void ReportContentView_Loaded(object sender, RoutedEventArgs e)
        {
            messenger.Messenger.Default.Register<object>(this, MessengerTokens.OnPageCanvasSelectionChanged, OnCanvasSelectionChanged);
            messenger.Messenger.Default.Register<object>(this, MessengerTokens.OnIconChanged, OnIconChanged);
        }

        private void OnIconChanged(object obj)
        {
            // An icon-change message opens the same file dialog as the browse button.
            // browser_Click ignores its sender and event arguments, so passing null for both
            // works.
            browser_Click(null, null);
        }

        /// <summary>
        /// Shows the arrow color panel only when the selection is one InformationArrow, passed
        /// either directly or as a list with exactly one element. Any other payload hides the
        /// panel, including an empty list, a list of several elements, or null.
        /// </summary>
        private void OnCanvasSelectionChanged(object obj)
        {
            if(obj is InformationArrow)
            {
                var arrow = obj as InformationArrow;
                setArrowGrid.Visibility = Visibility.Visible;
                this.SetArrowColorIndex(arrow);
            }
            else if(obj is List<FrameworkElement>)
            {
                var sels = obj as List<FrameworkElement>;
                if(sels.Count == 1 && sels[0] is InformationArrow)
                {
                    var arrow = sels[0] as InformationArrow;
                    setArrowGrid.Visibility = Visibility.Visible;
                    this.SetArrowColorIndex(arrow);
                }
                else
                {
                    setArrowGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                setArrowGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies an arrow's stroke into arrowCombo. Exact matches of Red, Blue, Green, Orange,
        /// Yellow, Gray and Black map to indexes 0 to 6, and any other color clears the selection
        /// to -1. The guard is lowered while the index is set, so the SelectionChanged this
        /// triggers does not write a color back to an arrow.
        /// </summary>
        private void SetArrowColorIndex(InformationArrow arrow)
        {
            if(arrowComboIdle == false)
            {
                return;
            }

            arrowComboIdle = false;
            // Reads Color from the stroke as a SolidColorBrush. The comparisons below use exact
            // Color equality, so a slightly different shade of red gives index -1.
            var stroke = (arrow.Stroke as SolidColorBrush).Color;
            if(stroke == Colors.Red)
            {
                arrowCombo.SelectedIndex = 0;
            }
            else if(stroke == Colors.Blue)
            {
                arrowCombo.SelectedIndex = 1;
            }
            else if(stroke == Colors.Green)
            {
                arrowCombo.SelectedIndex = 2;
            }
            else if(stroke == Colors.Orange)
            {
                arrowCombo.SelectedIndex = 3;
            }
            else if(stroke == Colors.Yellow)
            {
                arrowCombo.SelectedIndex = 4;
            }
            else if(stroke == Colors.Gray)
            {
                arrowCombo.SelectedIndex = 5;
            }
            else if(stroke == Colors.Black)
            {
                arrowCombo.SelectedIndex = 6;
            }
            else
            {
                arrowCombo.SelectedIndex = -1;
            }

            // The arrow is stored in Tag only after the index is set. It becomes the target of
            // later user choices in arrowCombo_SelectionChanged.
            arrowCombo.Tag = arrow;
            arrowComboIdle = true;
        }

        /// <summary>
        /// Guard shared by SetArrowColorIndex and arrowCombo_SelectionChanged. While it is false,
        /// each method returns at once, so neither one triggers the other.
        /// </summary>
        bool arrowComboIdle = true;
        /// <summary>
        /// Applies the Background of the chosen Border item as the stroke of the arrow held in Tag,
        /// then marks the report unsaved. The index mapping in SetArrowColorIndex expects the items
        /// in the order Red, Blue, Green, Orange, Yellow, Gray, Black.
        /// </summary>
        private void arrowCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(arrowComboIdle == false)
            {
                return;
            }

            arrowComboIdle = false;
            if(arrowCombo.Tag is InformationArrow)
            {
                (arrowCombo.Tag as InformationArrow).Stroke = (arrowCombo.SelectedItem as Border).Background;
                Saved = false;
            }
            arrowComboIdle = true;
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            // With no pages, the NoReport tip is shown at once on the calling thread and nothing
            // is written.
            if(reportVM.PdfCollection.Count == 0)
            {
                SetTipVisible(200, "NoReport", false);
                return;
            }
            SaveAs();
        }

        private void loadClick(object sender, RoutedEventArgs e)
        {
            new OpenFileDialog
            {
                Filter = "lrp|*.lrp"
            }.ShowDialog();
        }

        /// <summary>
        /// Reads the file on a worker task as UTF-8 JSON, deserializes it there, then builds the
        /// ReportPage controls inside a dispatcher delegate on the UI thread. A missing file
        /// produces one blank page titled with the "titlepart" resource plus the file name. An
        /// existing file whose text is empty or whitespace adds no pages and does not invoke
        /// action. Otherwise action runs on the UI thread after the pages are built.
        /// </summary>
        public void LoadFile(string reportFilePath, Action action = null)
        {
            Task.Factory.StartNew(() =>
            {
                // Tip calls on this path use the asynchronous form because this code runs off the
                // UI thread. The final call is queued after the page-building delegate, so it runs
                // once the pages exist.
                SetTipVisible(-1, "LoadingReport");
                if(File.Exists(reportFilePath))
                {
                    var json = string.Empty;
                    using(FileStream fs = new FileStream(reportFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using(var sr = new StreamReader(fs, Encoding.UTF8))
                        {
                            json = sr.ReadToEnd();
                        }
                    }
                    if(!string.IsNullOrWhiteSpace(json))
                    {
                        // Empties the temp image folder before the pages are rebuilt, so
                        // DoImageAction writes fresh files. Without this, a name such as "1-0.jpg"
                        // left by an earlier report would be reused.
                        DoTempClear();
                        List<ReportPageModel> _rps = JsonConvert.DeserializeObject<List<ReportPageModel>>(json);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            reportVM.PdfCollection.Clear();
                            ReportFilePath = reportFilePath;
                            foreach(var item in _rps)
                            {
                                var page = new ReportPage();
                                // Every page built from a model, whether here, in Refresh or in
                                // the new-file branch, subscribes to the same two canvas events. A
                                // page built without them would not report selections or restore
                                // placeholders after deletions.
                                page.drawingCanvas.OnSelectionChanged += DrawingCanvas_OnSelectionChanged;
                                page.drawingCanvas.OnDeleteRect += DrawingCanvas_OnDeleteRect;

                                page._type = item.TemplateType;
                                page.IconVisible = item.IconVisible ? Visibility.Visible : Visibility.Collapsed;
                                page.SetIconByBytes(item.IconData, item.IconType);
                                page.Title = item.Title;
                                page.CurrentPage = item.PageIndex;
                                page.Footer = item.Tail;

                                // SetInfoTiles calls back for image tiles with the element, the
                                // page model and the tile. DoImageAction then fills the element's
                                // background from the image bytes stored in the model.
                                page.SetInfoTiles(item, (image, p, tile) =>
                                {
                                    DoImageAction(image, p, tile);
                                });

                                reportVM.PdfCollection.Add(new PDFItemViewModel()
                                {
                                    Index = page.CurrentPage,
                                    Page = page
                                });
                                // The selection follows each page as it is added. After the loop
                                // it is set to 0, so the first page ends up selected.
                                reportVM.SelectedIndex = page.CurrentPage - 1;
                            }
                            reportVM.SelectedIndex = 0;
                            // Copies the title, footer and icon of the page now in rpe into the
                            // side panel controls.
                            SetSetting();
                            Saved = true;
                            action?.Invoke();
                        }));
                    }
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ReportFilePath = reportFilePath;
                        var page = new ReportPage();
                        page.drawingCanvas.OnSelectionChanged += DrawingCanvas_OnSelectionChanged;
                        page.drawingCanvas.OnDeleteRect += DrawingCanvas_OnDeleteRect;
                        // The title is the resource prefix followed by the file name without
                        // extension. For example, a path ending in "site.lrp" gives the prefix
                        // plus "site".
                        page.Title = Application.Current.FindResource("titlepart").ToString() + Path.GetFileNameWithoutExtension(reportFilePath);
                        page.CurrentPage = 1;
                        page.Footer = "Copyright ©2019 by IrAnalysis";
                        reportVM.PdfCollection.Add(new PDFItemViewModel()
                        {
                            Index = page.CurrentPage,
                            Page = page
                        });
                        // Index 1 is then replaced by 0, so the single new page ends up selected.
                        reportVM.SelectedIndex = page.CurrentPage;
                        reportVM.SelectedIndex = 0;
                        SetSetting();
                        action?.Invoke();
                    }));
                }
                SetTipVisible(0, "LoadReport");
            });
        }

        /// <summary>
        /// Rebuilds every page from a list of models on the UI thread. Save and browser_Click use
        /// it after taking a snapshot of the pages. The zero-based index of the page in rpe is
        /// remembered before the collection is cleared and selected again at the end; if page 3 was
        /// being edited, index 2 is selected afterwards.
        /// </summary>
        private void Refresh(List<ReportPageModel> _rps)
        {
            DoTempClear();
            // Read before Clear, while rpe still shows the page being edited.
            var idx = rpe.CurrentPage.CurrentPage - 1;
            reportVM.PdfCollection.Clear();
            foreach(var item in _rps)
            {
                var page = new ReportPage();
                page.drawingCanvas.OnSelectionChanged += DrawingCanvas_OnSelectionChanged;
                page.drawingCanvas.OnDeleteRect += DrawingCanvas_OnDeleteRect;

                page._type = item.TemplateType;
                page.IconVisible = item.IconVisible ? Visibility.Visible : Visibility.Collapsed;
                page.SetIconByBytes(item.IconData, item.IconType);
                page.Title = item.Title;
                page.CurrentPage = item.PageIndex;
                page.Footer = item.Tail;

                page.SetInfoTiles(item, (image, p, tile) =>
                {
                    DoImageAction(image, p, tile);
                });

                reportVM.PdfCollection.Add(new PDFItemViewModel()
                {
                    Index = page.CurrentPage,
                    Page = page
                });
                reportVM.SelectedIndex = page.CurrentPage;
            }
            // Setting 0 first means that the final assignment changes the value, unless the saved
            // index is itself 0.
            reportVM.SelectedIndex = 0;
            reportVM.SelectedIndex = idx;
            SetSetting();
            // Called once the old pages have been dropped from the collection.
            SystemHelper.ClearMemory();
        }

        /// <summary>
        /// When an image is deleted from a page whose template is not A, puts a placeholder back in
        /// its slot. A Tag ending in " --ex" (set by AddIr and AddPaletteImage) restores the
        /// infrared placeholder at that template's infrared rectangle. A Tag ending in " --hd"
        /// restores the visible-light placeholder for C and D only, since B has no visible slot.
        /// Tags ending in " --ir", or tags with no suffix, restore nothing.
        /// </summary>
        private void DrawingCanvas_OnDeleteRect(object sender, EventArgs e)
        {
            var type = reportVM.CurrentPage._type;
            // Placeholder texts from application resources, in the order infrared, visible,
            // parameters, areas. Only the first two are used here.
            var tags = new string[]
            {
                Application.Current.FindResource("IrTag").ToString(),
                Application.Current.FindResource("HdTag").ToString(),
                Application.Current.FindResource("PmTag").ToString(),
                Application.Current.FindResource("ArTag").ToString()
            };

            if(type != TemplateType.A && sender is InformationImage)
            {
                var tag = (sender as InformationImage).Tag.ToString();
                if(tag.EndsWith(" --ex"))
                {
                    // The default rectangle matches template B's infrared slot. C uses 560 by 390
                    // and D uses 350 by 260, all at (20, 20).
                    Rect position = new Rect(20, 20, 710, 502.5);
                    if(type == TemplateType.B)
                    {
                        position = new Rect(20, 20, 710, 502.5);
                    }
                    else if(type == TemplateType.C)
                    {
                        position = new Rect(20, 20, 560, 390);
                    }
                    else if(type == TemplateType.D)
                    {
                        position = new Rect(20, 20, 350, 260);
                    }
                    reportVM.CurrentPage.AddIrTag(position, tags[0]);
                    return;
                }
                if(tag.EndsWith(" --hd") && type != TemplateType.B)
                {
                    if(type == TemplateType.C)
                    {
                        // In C the visible slot sits below the infrared one, at y 430. In D it
                        // sits to the right, at x 380.
                        Rect position = new Rect(20, 430, 560, 390);
                        reportVM.CurrentPage.AddHdTag(position, tags[1]);
                    }
                    else if(type == TemplateType.D)
                    {
                        Rect position = new Rect(380, 20, 350, 260);
                        reportVM.CurrentPage.AddHdTag(position, tags[1]);
                    }
                }
            }
        }

        private void DrawingCanvas_OnSelectionChanged(object sender, EventArgs e)
        {
            // Forwards canvas selections to every subscriber, including this view's
            // OnCanvasSelectionChanged through the messenger.
            Messenger.Default.Send(sender, MessengerTokens.OnPageCanvasSelectionChanged);
        }

        /// <summary>
        /// Makes sure the "temp" folder under the base directory exists and contains no files. Only
        /// top-level files are deleted; subfolders are left as they are.
        /// </summary>
        private void DoTempClear()
        {
            var path = AppDomain.CurrentDomain.BaseDirectory + "temp";
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            else
            {
                DirectoryInfo dyInfo = new DirectoryInfo(path);
                foreach(FileInfo feInfo in dyInfo.GetFiles())
                {
                    feInfo.Delete();
                }
            }
        }

        /// <summary>
        /// Calls to DoImageAction run one at a time under this lock, so the exists-check and the
        /// write of a temp file are never interleaved between threads.
        /// </summary>
        object actionLocker = new object();
        /// <summary>
        /// ImageRelativeData[0] is an index into page.Images; a negative value returns and leaves
        /// the element untouched. ImageRelativeData[1] is a JpgFilePart value. The bytes are
        /// written once to temp under the name "{PageIndex}-{index}.jpg". For every part except
        /// PmContent, that file is loaded through an AnalysisViewModel, and the part decides which
        /// image is shown. PmContent loads the file as an ordinary bitmap.
        /// </summary>
        private void DoImageAction(InformationImage image, ReportPageModel page, InformationTile tile)
        {
            lock(actionLocker)
            {
                if(tile.ImageRelativeData != null)
                {
                    if(tile.ImageRelativeData[0] < 0)
                    {
                        return;
                    }

                    var bytes = page.Images[tile.ImageRelativeData[0]].imgData;
                    var path = AppDomain.CurrentDomain.BaseDirectory + "temp";
                    if(!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // For example, page 2 with image index 1 gives "2-1.jpg". Images shared by
                    // several tiles on one page are written only once.
                    var imageName = page.PageIndex + "-" + tile.ImageRelativeData[0] + ".jpg";
                    var fileName = path + "\\" + imageName;
                    // An existing file is reused. DoTempClear, called before every rebuild, is
                    // what keeps files from another report out of the folder.
                    if(!File.Exists(fileName))
                    {
                        FileStream fs = new FileStream(fileName, FileMode.Create);
                        fs.Write(bytes, 0, bytes.Length);
                        fs.Close();
                    }

                    var jpgFilePart = (JpgFilePart)tile.ImageRelativeData[1];

                    if(jpgFilePart != JpgFilePart.PmContent)
                    {
                        var vm = new AnalysisViewModel();
                        // The file is preloaded and then loaded fully; ClearLcr after the branch
                        // releases it.
                        vm.PreloadLcr(fileName);
                        vm.TryloadLcr();

                        if(jpgFilePart == JpgFilePart.RawImage)
                        {
                            // The raw image is tagged " --ir". DrawingCanvas_OnDeleteRect checks
                            // only " --ex" and " --hd", so deleting this element restores no
                            // placeholder.
                            var bmp = vm.GetRawImage(1f);
                            if(bmp != null)
                            {
                                image.Background = new ImageBrush(bmp);
                                image.Tag = fileName + " --ir";
                            }
                        }
                        else if(jpgFilePart == JpgFilePart.VisibleImage)
                        {
                            var bmp = vm.GetVisibleImage();
                            if(bmp != null)
                            {
                                image.Background = new ImageBrush(bmp);
                                image.Tag = fileName + " --hd";
                            }
                            else
                            {
                                // When the file has no visible image, a translucent text
                                // placeholder is shown instead. It is still tagged " --hd", so
                                // deleting it restores the visible placeholder.
                                image.Background = new VisualBrush(new TextBlock()
                                {
                                    Text = Application.Current.FindResource("HdTag").ToString(),
                                    FontSize = 20
                                })
                                {
                                    Stretch = Stretch.None,
                                    AlignmentX = AlignmentX.Center,
                                    AlignmentY = AlignmentY.Center
                                };
                                image.Opacity = 0.35;
                                image.Tag = fileName + " --hd";
                            }
                        }
                        else if(jpgFilePart == JpgFilePart.ReportContent)
                        {
                            // The extended image is shown first. AddPaletteImage then replaces it
                            // with the labelled composite sized to the element, and tags the
                            // element " --ex".
                            var bmp = vm.GetExtImage();
                            if(bmp != null)
                            {
                                image.Background = new ImageBrush(bmp);
                            }

                            AddPaletteImage(vm, image);
                        }
                        else
                        {
                            image.Background = null;
                        }

                        vm.ClearLcr();
                    }
                    else
                    {
                        var source = fileName;

                        // PmContent loads the temp file as a plain picture. Its Tag is the bare
                        // path with no suffix.
                        var bmp = new WriteableBitmap(new BitmapImage(new Uri(source)));
                        image.Background = new ImageBrush(bmp);
                        image.Tag = source;
                    }
                }
            }
        }

        /// <summary>
        /// Loads an analysis file and lays it out on rpe's current page. If PreloadLcr fails, the
        /// path is treated as an ordinary picture, placed full size only on a template A page;
        /// other templates show the notTemplatLCR tip. With changeT set, the template follows image
        /// availability: both images give C, only infrared gives B, neither gives A. rpe_Drop
        /// passes false so the page keeps its template.
        /// </summary>
        public void AddAnalysis(string lcrFilePath, bool changeT = true)
        {
            if(string.IsNullOrWhiteSpace(lcrFilePath))
            {
                return;
            }

            AnalysisViewModel analysis = new AnalysisViewModel();

            if(analysis.PreloadLcr(lcrFilePath))
            {
                analysis.TryloadLcr();
                analysis.LoadTemperatureToArea();
                // Units are converted before any image or parameter panel reads the values, so
                // labels, temperatures and distances use tUnit and dUnit.
                analysis.DUnitChanged(AnalysisViewModel.DistanceUnit.Metre, dUnit);
                analysis.UnitChanged(AnalysisViewModel.TemperatureUnit.Celsius, tUnit);

                var irBmp = analysis.GetExtImage();
                var hdBmp = analysis.GetVisibleImage();

                if(changeT)
                {
                    if(irBmp != null && hdBmp != null)
                    {
                        rpe.CurrentPage._type = TemplateType.C;
                    }
                    else if(irBmp != null)
                    {
                        rpe.CurrentPage._type = TemplateType.B;
                    }
                    else
                    {
                        rpe.CurrentPage._type = TemplateType.A;
                    }
                    reportVM.CurrentTemplateType = rpe.CurrentPage._type;
                }

                // Nothing is laid out when there are no pages. Pages with a template other than A
                // are cleared first, so the new analysis replaces their contents; A pages keep
                // what they already show.
                if(reportVM.PdfCollection.Count > 0)
                {
                    if(rpe.CurrentPage._type != TemplateType.A)
                    {
                        rpe.CurrentPage.drawingCanvas.Children.Clear();
                    }

                    // Layout for B: infrared at (20, 20) sized 710 by 502.5, the parameter box
                    // under it at (20, 540), and the area panels starting at (170, 530).
                    if(rpe.CurrentPage._type == TemplateType.B)
                    {
                        var position = new Rect(20, 20, 710, 502.5);
                        AddIr(analysis, irBmp, position);

                        position = new Rect(20, 540, 130, 110);
                        AddPm(analysis, position);

                        position = new Rect(170, 530, 120, 0);
                        AddAr(analysis, position);
                    }
                    else if(rpe.CurrentPage._type == TemplateType.C)
                    {
                        // Layout for C: infrared at the top left, visible below it at y 430, and
                        // parameters and areas in a right-hand column at x 600.
                        var position = new Rect(20, 20, 560, 390);
                        AddIr(analysis, irBmp, position);

                        position = new Rect(20, 430, 520, 390);
                        AddHd(analysis, hdBmp, position);

                        position = new Rect(600, 20, 130, 110);
                        AddPm(analysis, position);

                        position = new Rect(600, 130, 120, 0);
                        AddAr(analysis, position);
                    }
                    else if(rpe.CurrentPage._type == TemplateType.D)
                    {
                        // Layout for D: infrared and visible side by side, both 243.75 high, with
                        // parameters and areas below them from y 290 and 300.
                        var position = new Rect(20, 20, 365, 243.75);
                        AddIr(analysis, irBmp, position);

                        position = new Rect(395, 20, 325, 243.75);
                        AddHd(analysis, hdBmp, position);

                        position = new Rect(20, 300, 130, 110);
                        AddPm(analysis, position);

                        position = new Rect(170, 290, 120, 0);
                        AddAr(analysis, position);
                    }
                    else
                    {
                        // Template A cascades the elements. Each added analysis is offset by the
                        // page's Left and Top, which then grow by 10 and 20. From (0, 0), six
                        // additions land at offsets (0, 0), (10, 20) and so on up to (50, 100).
                        // The sixth pushes Left to 60, which is over 50, so the next addition
                        // starts again at (0, 0).
                        double left = rpe.CurrentPage.Left;
                        double top = rpe.CurrentPage.Top;
                        var position = new Rect(left + 20, top + 20, 560, 390);
                        AddIr(analysis, irBmp, position);

                        position = new Rect(left + 20, top + 430, 520, 390);
                        AddHd(analysis, hdBmp, position);

                        position = new Rect(left + 600, top + 20, 130, 110);
                        AddPm(analysis, position);

                        position = new Rect(left + 600, top + 130, 120, 0);
                        AddAr(analysis, position);

                        rpe.CurrentPage.Top += 20;
                        rpe.CurrentPage.Left += 10;
                        if(rpe.CurrentPage.Left > 50)
                        {
                            rpe.CurrentPage.Top = 0;
                            rpe.CurrentPage.Left = 0;
                        }
                    }
                }
            }
            else
            {
                if(rpe.CurrentPage._type == TemplateType.A)
                {
                    Rect position = new Rect(20, 20, 710, 502.5);
                    AddNormal(lcrFilePath, position);
                }
                else
                {
                    SetTipVisible(200, "notTemplatLCR", false);
                }
            }

            // Releases the loaded file after layout. Saved is cleared on both branches, including
            // the one that only shows a tip.
            analysis.ClearLcr();
            Saved = false;
        }

        /// <summary>
        /// Lays out an analysis that the caller has already loaded. The template is always chosen
        /// again from the images, and the units are taken from the analysis. The canvas is cleared
        /// according to the template the page had before, so an A page keeps its earlier elements
        /// even when it becomes B or C. The caller's analysis is released with ClearLcr at the end.
        /// </summary>
        public void AddAnalysis(AnalysisViewModel analysis)
        {
            tUnit = analysis.currentUnit;
            dUnit = analysis.currentDUnit;

            if(reportVM.PdfCollection.Count > 0)
            {
                if(rpe.CurrentPage._type != TemplateType.A)
                {
                    rpe.CurrentPage.drawingCanvas.Children.Clear();
                }

                var irBmp = analysis.GetExtImage();
                var hdBmp = analysis.GetVisibleImage();

                if(irBmp != null && hdBmp != null)
                {
                    rpe.CurrentPage._type = TemplateType.C;
                }
                else if(irBmp != null)
                {
                    rpe.CurrentPage._type = TemplateType.B;
                }
                else
                {
                    rpe.CurrentPage._type = TemplateType.A;
                }
                reportVM.CurrentTemplateType = rpe.CurrentPage._type;

                if(rpe.CurrentPage._type == TemplateType.B)
                {
                    var position = new Rect(20, 20, 710, 502.5);
                    AddIr(analysis, irBmp, position);

                    position = new Rect(20, 540, 130, 110);
                    AddPm(analysis, position);

                    position = new Rect(170, 530, 120, 0);
                    AddAr(analysis, position);
                }
                else if(rpe.CurrentPage._type == TemplateType.C)
                {
                    var position = new Rect(20, 20, 560, 390);
                    AddIr(analysis, irBmp, position);

                    position = new Rect(20, 430, 520, 390);
                    AddHd(analysis, hdBmp, position);

                    position = new Rect(600, 20, 130, 110);
                    AddPm(analysis, position);

                    position = new Rect(600, 130, 120, 0);
                    AddAr(analysis, position);
                }
                else if(rpe.CurrentPage._type == TemplateType.D)
                {
                    var position = new Rect(20, 20, 365, 243.75);
                    AddIr(analysis, irBmp, position);

                    position = new Rect(395, 20, 325, 243.75);
                    AddHd(analysis, hdBmp, position);

                    position = new Rect(20, 300, 130, 110);
                    AddPm(analysis, position);

                    position = new Rect(170, 290, 120, 0);
                    AddAr(analysis, position);
                }
                else
                {
                    double left = rpe.CurrentPage.Left;
                    double top = rpe.CurrentPage.Top;
                    var position = new Rect(left + 20, top + 20, 560, 390);
                    AddIr(analysis, irBmp, position);

                    position = new Rect(left + 20, top + 430, 520, 390);
                    AddHd(analysis, hdBmp, position);

                    position = new Rect(left + 600, top + 20, 130, 110);
                    AddPm(analysis, position);

                    position = new Rect(left + 600, top + 130, 120, 0);
                    AddAr(analysis, position);

                    rpe.CurrentPage.Top += 20;
                    rpe.CurrentPage.Left += 10;
                    if(rpe.CurrentPage.Left > 50)
                    {
                        rpe.CurrentPage.Top = 0;
                        rpe.CurrentPage.Left = 0;
                    }
                }
            }
            analysis.ClearLcr();
            Saved = false;
        }

        /// <summary>
        /// 添加图片
        /// </summary>
        /// <param name="path"></param>
        private void AddNormal(string path, Rect position)
        {
            // Loads the file as an ordinary bitmap through a Uri built from the path. The Tag is
            // the bare path, which no delete handler acts on.
            WriteableBitmap normalbmp = new WriteableBitmap(new BitmapImage(new Uri(path)));

            var image = new InformationImage();
            image.Background = new ImageBrush(normalbmp);
            image.Tag = path;

            Canvas.SetLeft(image, position.X);
            Canvas.SetTop(image, position.Y);
            image.Width = position.Width;
            image.Height = position.Height;
            rpe.CurrentPage.drawingCanvas.AddRect(image);
        }

        /// <summary>
        /// Builds a white composite the size of the slot: the infrared image fills it except for a
        /// 40 px strip on the right and a 16 px strip at the bottom. The maximum and minimum
        /// temperatures go on the right, the name, time and camera model along the bottom, and a
        /// palette bar from PaletteImgs\{PaletteIndex}.bmp if that file exists. A null image adds
        /// nothing.
        /// </summary>
        private void AddIr(AnalysisViewModel analysis, WriteableBitmap irbmp, Rect position)
        {
            if(irbmp != null)
            {
                string path = $"PaletteImgs\\{analysis.PaletteIndex}.bmp";
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                BitmapSource bmp = null;
                if(File.Exists(dir + path))
                {
                    bmp = new BitmapImage(new Uri(dir + path, UriKind.Absolute));
                }

                // The bitmap size is truncated to whole pixels; for example, a height of 502.5
                // gives 502.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)position.Width, (int)position.Height, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual dv = new DrawingVisual();
                DrawingContext drawingContext = dv.RenderOpen();
                drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, position.Width, position.Height));
                drawingContext.DrawImage(irbmp, new Rect(0, 0, position.Width - 40, position.Height - 16));

                Typeface type = new Typeface(new System.Windows.Media.FontFamily("Microsoft YaHei UI"), new System.Windows.FontStyle(), new System.Windows.FontWeight(), new System.Windows.FontStretch());
                FormattedText formatMax = new FormattedText(analysis.WideMaxTemp.ToString("0.#") + analysis.TemperatureUnitString, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 11, new SolidColorBrush(Colors.Black));
                FormattedText formatMin = new FormattedText(analysis.WideMinTemp.ToString("0.#") + analysis.TemperatureUnitString, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 11, new SolidColorBrush(Colors.Black));
                FormattedText formatTime = new FormattedText(analysis.PicInfo.CreationTime.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 12, new SolidColorBrush(Colors.Black));
                FormattedText formatModel = new FormattedText(analysis.CameraInfo.CameraModel, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 12, new SolidColorBrush(Colors.Black));

                string Name = analysis.PicInfo.PictureName;
                // Estimates the number of characters that fit, at 10 px each, in the space left of
                // the model text. With a width of 710, a time 110 wide and a model 60 wide, the
                // limit is (710-75-110-60)/10 = 46.5, so a 50-character name becomes its first 44
                // characters plus "...".
                double maxNameLength = (position.Width - 75 - formatTime.Width - formatModel.Width) / 10;
                if(Name.Length > maxNameLength)
                {
                    Name = Name.Substring(0, (int)maxNameLength - 2) + "...";
                }
                FormattedText formatName = new FormattedText(Name, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 12, new SolidColorBrush(Colors.Black));

                // Maximum at the top right and minimum at the bottom right, both inside the 40 px
                // strip beside the image.
                drawingContext.DrawText(formatMax, new Point(position.Width - 35, 5));
                drawingContext.DrawText(formatMin, new Point(position.Width - 35, position.Height - 15));

                drawingContext.DrawText(formatName, new Point(5, position.Height - 16));
                // The time text ends 50 px from the right edge. The model text ends 25 px before
                // the time begins.
                drawingContext.DrawText(formatTime, new Point(position.Width - 50 - formatTime.Width, position.Height - 16));
                drawingContext.DrawText(formatModel, new Point(position.Width - 75 - formatTime.Width - formatModel.Width, position.Height - 16));
                if(bmp != null)
                {
                    // The palette bar is 20 px wide at x Width-30 and runs from y 20 to Height-20.
                    drawingContext.DrawImage(bmp, new Rect(position.Width - 30, 20, 20, position.Height - 40));
                }
                drawingContext.Close();
                rtb.Render(dv);

                FormatConvertedBitmap hBmp = null;
                hBmp = new FormatConvertedBitmap(rtb, PixelFormats.Pbgra32, irbmp.Palette, 0);

                var image = new InformationImage();
                // The " --ex" suffix tells DrawingCanvas_OnDeleteRect to restore the infrared
                // placeholder if this element is deleted.
                image.Tag = analysis._fileName + " --ex";
                image.Background = new ImageBrush(hBmp);

                Canvas.SetLeft(image, position.X);
                Canvas.SetTop(image, position.Y);
                image.Width = position.Width;
                image.Height = position.Height;
                rpe.CurrentPage.drawingCanvas.AddRect(image);
            }
        }

        /// <summary>
        /// 添加可见光图像
        /// </summary>
        private void AddHd(AnalysisViewModel analysis, ImageSource hdbmp, Rect position)
        {
            // Pages with a template other than A always get a visible-light element, showing a
            // translucent placeholder at 35% opacity when there is no image. Template A adds one
            // only when an image exists.
            if(rpe.CurrentPage._type != TemplateType.A)
            {
                var image = new InformationImage();
                image.Tag = analysis._fileName + " --hd";
                if(hdbmp != null)
                {
                    image.Background = new ImageBrush(hdbmp);
                }
                else
                {
                    image.Background = new VisualBrush(new TextBlock()
                    {
                        Text = Application.Current.FindResource("HdTag").ToString(),
                        FontSize = 20
                    })
                    {
                        Stretch = Stretch.None,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };
                    image.Opacity = 0.35;
                }

                Canvas.SetLeft(image, position.X);
                Canvas.SetTop(image, position.Y);
                image.Width = position.Width;
                image.Height = position.Height;
                rpe.CurrentPage.drawingCanvas.AddRect(image);
            }
            else
            {
                if(hdbmp != null)
                {
                    var image = new InformationImage();
                    image.Tag = analysis._fileName + " --hd";
                    image.Background = new ImageBrush(hdbmp);

                    Canvas.SetLeft(image, position.X);
                    Canvas.SetTop(image, position.Y);
                    image.Width = position.Width;
                    image.Height = position.Height;
                    rpe.CurrentPage.drawingCanvas.AddRect(image);
                }
            }
        }

        /// <summary>
        /// Adds one parameter panel with distance, background temperature and emissivity, in the
        /// units the analysis currently reports.
        /// </summary>
        private void AddPm(AnalysisViewModel analysis, Rect position)
        {
            var content = new InformationContent();
            var pm = new IrAnalysisTools.Controls.ParamView1()
            {
                Margin = new Thickness(1),
                Distance = analysis.Distance,
                DistanceUnit = analysis.DistanceUnitString,
                BackTemperature = analysis.BkgTemp,
                BackUnit = analysis.TemperatureUnitString,
                RadioRate = analysis.Emissivity
            };
            content.Content = pm;

            Canvas.SetLeft(content, position.X);
            Canvas.SetTop(content, position.Y);
            content.Width = position.Width;
            content.Height = position.Height;
            rpe.CurrentPage.drawingCanvas.AddRect(content);
        }

        /// <summary>
        /// Stacks one panel per area downward, starting 10 px below position.Y with 10 px gaps;
        /// spot areas are 50 high and the rest 110. Starting from y 530, a first spot is placed at
        /// 540 and the next starts from 590. Once the running top passes the canvas DefaultHeight,
        /// stacking moves one column right (width plus 10) and starts again at position.Y. The loop
        /// stops, without adding the current panel, when a column would pass DefaultWidth. The
        /// height in position is not used.
        /// </summary>
        private void AddAr(AnalysisViewModel analysis, Rect position)
        {
            if(analysis.AreaList.Count > 0)
            {
                double _top = position.Y;
                double _left = position.X;

                for(int i = 0; i < analysis.AreaList.Count; i++)
                {
                    var item = analysis.AreaList[i];
                    var content = new InformationContent();
                    content.Content = new IrAnalysisTools.Controls.ParamView2()
                    {
                        Margin = new Thickness(1),
                        AreaName = item.Name,
                        TemperatureUnit = item.TemperatureUnitString,
                        MaxValue = item.MaxTemp,
                        MinValue = item.MinTemp,
                        AvgValue = item.AvgTemp,
                        AreaType = item.Type
                    };

                    Canvas.SetLeft(content, _left);
                    Canvas.SetTop(content, _top + 10);
                    content.Width = position.Width;
                    content.Height = item.Type == SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT ? 50 : 110;
                    _top += content.Height + 10;
                    if(_top > rpe.CurrentPage.drawingCanvas.DefaultHeight)
                    {
                        _left += position.Width + 10;
                        _top = position.Y;
                    }

                    // A panel that would cross the bottom edge is moved to the running position,
                    // which is the new column's top if the column just changed.
                    if(Canvas.GetTop(content) + content.Height > rpe.CurrentPage.drawingCanvas.DefaultHeight)
                    {
                        Canvas.SetLeft(content, _left);
                        Canvas.SetTop(content, _top + 10);
                        _top += content.Height + 10;
                    }

                    // Checked after any column change, so the panel that would start outside the
                    // page is not added.
                    if(_left + position.Width > rpe.CurrentPage.drawingCanvas.DefaultWidth)
                    {
                        break;
                    }
                    rpe.CurrentPage.drawingCanvas.AddRect(content);
                }
            }
        }

        /// <summary>
        /// Rebuilds the same labelled composite as AddIr, sized to the existing element's Width and
        /// Height, and applies it as that element's background with a " --ex" tag. Nothing changes
        /// when the analysis has no extended image.
        /// </summary>
        private void AddPaletteImage(AnalysisViewModel analysis, InformationImage iimage)
        {
            var position = new Rect(0, 0, iimage.Width, iimage.Height);

            var irbmp = analysis.GetExtImage();
            if(irbmp != null)
            {
                string path = $"PaletteImgs\\{analysis.PaletteIndex}.bmp";
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                BitmapSource bmp = null;
                if(File.Exists(dir + path))
                {
                    bmp = new BitmapImage(new Uri(dir + path, UriKind.Absolute));
                }

                RenderTargetBitmap rtb = new RenderTargetBitmap((int)position.Width, (int)position.Height, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual dv = new DrawingVisual();
                DrawingContext drawingContext = dv.RenderOpen();
                drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, position.Width, position.Height));
                drawingContext.DrawImage(irbmp, new Rect(0, 0, position.Width - 40, position.Height - 16));

                Typeface type = new Typeface(new System.Windows.Media.FontFamily("Microsoft YaHei UI"), new System.Windows.FontStyle(), new System.Windows.FontWeight(), new System.Windows.FontStretch());
                FormattedText formatMax = new FormattedText(analysis.WideMaxTemp.ToString("0.#") + analysis.TemperatureUnitString, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 11, new SolidColorBrush(Colors.Black));
                FormattedText formatMin = new FormattedText(analysis.WideMinTemp.ToString("0.#") + analysis.TemperatureUnitString, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 11, new SolidColorBrush(Colors.Black));
                FormattedText formatTime = new FormattedText(analysis.PicInfo.CreationTime.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 12, new SolidColorBrush(Colors.Black));
                FormattedText formatModel = new FormattedText(analysis.CameraInfo.CameraModel, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 12, new SolidColorBrush(Colors.Black));

                string Name = analysis.PicInfo.PictureName;
                double maxNameLength = (position.Width - 75 - formatTime.Width - formatModel.Width) / 10;
                if(Name.Length > maxNameLength)
                {
                    Name = Name.Substring(0, (int)maxNameLength - 2) + "...";
                }
                FormattedText formatName = new FormattedText(Name, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 12, new SolidColorBrush(Colors.Black));

                drawingContext.DrawText(formatMax, new Point(position.Width - 35, 5));
                drawingContext.DrawText(formatMin, new Point(position.Width - 35, position.Height - 15));
                drawingContext.DrawText(formatName, new Point(5, position.Height - 16));
                drawingContext.DrawText(formatTime, new Point(position.Width - 50 - formatTime.Width, position.Height - 16));
                drawingContext.DrawText(formatModel, new Point(position.Width - 75 - formatTime.Width - formatModel.Width, position.Height - 16));
                if(bmp != null)
                {
                    drawingContext.DrawImage(bmp, new Rect(position.Width - 30, 20, 20, position.Height - 40));
                }
                drawingContext.Close();
                rtb.Render(dv);

                FormatConvertedBitmap hBmp = null;
                hBmp = new FormatConvertedBitmap(rtb, PixelFormats.Pbgra32, irbmp.Palette, 0);

                iimage.Tag = analysis._fileName + " --ex";
                iimage.Background = new ImageBrush(hBmp);
            }
        }

        /// <summary>
        /// Public entry for saving. With no pages it shows a tip. With no report path it asks for
        /// one through SaveAs; otherwise it writes straight to ReportFilePath.
        /// </summary>
        public void Save_Click(object sender, RoutedEventArgs e)
        {
            if(reportVM.PdfCollection.Count == 0)
            {
                SetTipVisible(200, "NoReport", false);
                return;
            }
            else
            {
                if(string.IsNullOrWhiteSpace(ReportFilePath))
                {
                    SaveAs();
                }
                else
                {
                    Save(ReportFilePath);
                }
            }
        }

        /// <summary>
        /// The text is looked up as the resource with key tag. The asynchronous form queues the
        /// call on the dispatcher and is needed from worker threads. The synchronous form must be
        /// called on the UI thread.
        /// </summary>
        private void SetTipVisible(int time, string tag, bool async = true)
        {
            if(async)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    tip.SetVisible(time, Application.Current.FindResource(tag).ToString());
                }));
            }
            else
            {
                tip.SetVisible(time, Application.Current.FindResource(tag).ToString());
            }
        }

        /// <summary>
        /// Each page is rendered at its ActualWidth and ActualHeight at 96 dpi, encoded as PNG, and
        /// drawn over a whole PDF page of the same size. The sizes are given in Presentation units,
        /// which are 1/96 inch, so the PDF page matches the on-screen pixel size. The saved file is
        /// then opened with the shell.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "pdf|*.pdf",
                FileName = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-ffff")
            };

            if(dlg.ShowDialog() == true)
            {
                PdfDocument document = new PdfDocument();

                document.Info.Title = "Created with PDFsharp";

                for(int i = 0; i < reportVM.PdfCollection.Count; i++)
                {
                    var item = reportVM.PdfCollection[i];
                    var page = item.Page;
                    // The watermark is stopped before rendering and started again afterwards, with
                    // the icon check box state.
                    page.StopWaterMark();
                    // Layout is forced first so that ActualWidth and ActualHeight reflect the
                    // page's current content.
                    page.EnsureLayout();
                    PdfPage p = document.AddPage();
                    p.Width = new XUnit(page.ActualWidth, XGraphicsUnit.Presentation);
                    p.Height = new XUnit(page.ActualHeight, XGraphicsUnit.Presentation);

                    var g = XGraphics.FromPdfPage(p);

                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)page.ActualWidth, (int)page.ActualHeight, 96, 96, PixelFormats.Default);
                    bmp.Render(page);

                    var png = new PngBitmapEncoder();
                    png.Frames.Add(BitmapFrame.Create(bmp));
                    var ms = new MemoryStream();
                    png.Save(ms);
                    ms.Position = 0;
                    g.DrawImage(XImage.FromStream(ms), new XRect(0, 0, p.Width, p.Height), new XRect(), XGraphicsUnit.Presentation);

                    page.StartWaterMark(iconChk.IsChecked == true);
                }

                document.Save(dlg.FileName);
                Process.Start(new ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Renders each page to a bitmap as in export, wraps the bitmaps in Image controls, and
        /// prints them through PdfPaginator. The paginator's page size is taken from the page
        /// currently shown in rpe.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog pd = new PrintDialog();
            pd.UserPageRangeEnabled = true;
            if(pd.ShowDialog() == true)
            {
                var imgs = new List<Image>();
                for(int i = 0; i < reportVM.PdfCollection.Count; i++)
                {
                    var item = reportVM.PdfCollection[i];
                    var page = item.Page;
                    page.StopWaterMark();
                    page.EnsureLayout();

                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)page.ActualWidth, (int)page.ActualHeight, 96, 96, PixelFormats.Default);
                    bmp.Render(page);

                    var img = new Image()
                    {
                        Width = page.ActualWidth,
                        Height = page.ActualHeight,
                        Stretch = Stretch.UniformToFill //图像等比拉伸填充用户控件区域
                    };
                    img.Source = bmp;

                    imgs.Add(img);
                    page.StartWaterMark(iconChk.IsChecked == true);
                }

                PdfPaginator paginator = new PdfPaginator(imgs)
                {
                    PageSize = new Size(rpe.CurrentPage.ActualWidth, rpe.CurrentPage.ActualHeight)
                };
                pd.PrintDocument(paginator, "");
            }
        }

        /// <summary>
        /// Starts dragging a thumbnail only when the left button is held, CanAdorner is set, and
        /// the item under the pointer holds the selected PDFItemViewModel. DoDragDrop blocks until
        /// the drop or cancel, so the code after it runs once the drag has ended and removes the
        /// adorner.
        /// </summary>
        private void pdfs_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if(Mouse.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if(!CanAdorner)
            {
                return;
            }

            Point position = e.GetPosition(pdfs);
            HitTestResult result = VisualTreeHelper.HitTest(pdfs, position);
            if(result == null)
            {
                return;
            }
            ListBoxItem listBoxItem =
                  Utility.FindVisualParent<ListBoxItem>(result.VisualHit);

            if(listBoxItem == null
                  || listBoxItem.Content != pdfs.SelectedItem
                  || !(pdfs.SelectedItem is PDFItemViewModel))
            {
                return;
            }

            dragAdorner = new DragDropAdorner(listBoxItem);
            mAdornerLayer = AdornerLayer.GetAdornerLayer(gridLst);
            if(mAdornerLayer != null)
            {
                mAdornerLayer.Add(dragAdorner);
                DataObject dragData = new DataObject(listBoxItem.Content as PDFItemViewModel);
                DragDrop.DoDragDrop(pdfs, dragData, DragDropEffects.Copy);

                mStartHoverTime = DateTime.MinValue;

                if(mAdornerLayer != null)
                {
                    mAdornerLayer.Remove(dragAdorner);
                    mAdornerLayer = null;
                }
            }
        }

        /// <summary>
        /// Refreshes the adorner layer on each drag query, so the drag adorner is redrawn while the
        /// pointer moves.
        /// </summary>
        private void pdfs_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if(mAdornerLayer != null)
            {
                mAdornerLayer.Update();
            }
        }

        private void pdfs_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left press with a click count of 4 is marked handled, so the list does not process
            // it.
            if(e.ClickCount == 4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the selected page to the slot of the page it is dropped on. The target index is
        /// found before removal. With pages A, B, C and D, dropping A on C (index 2) gives B, C, A,
        /// D, and dropping D on B (index 1) gives A, D, B, C. UpdateItemsIndex then renumbers the
        /// pages. Exceptions are ignored, and CanAdorner is always reset at the end.
        /// </summary>
        private void pdfs_Drop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            Point position = e.GetPosition(pdfs);
            HitTestResult result = VisualTreeHelper.HitTest(pdfs, position);
            if(result == null)
            {
                return;
            }
            try
            {
                var sourceItem = pdfs.SelectedItem as PDFItemViewModel;

                ListBoxItem listBoxItem =
                      Utility.FindVisualParent<ListBoxItem>(result.VisualHit);
                if(listBoxItem != null)
                {
                    var targitItem = listBoxItem.Content as PDFItemViewModel;

                    int targetIndex = reportVM.PdfCollection.IndexOf(targitItem);
                    reportVM.PdfCollection.Remove(sourceItem);
                    reportVM.PdfCollection.Insert(targetIndex, sourceItem);

                    reportVM.UpdateItemsIndex();
                    pdfs.SelectedIndex = targetIndex;

                    if(mAdornerLayer != null)
                    {
                        mAdornerLayer.Remove(dragAdorner);
                        mAdornerLayer = null;
                    }
                }
            }
            catch { }

            CanAdorner = false;
        }

        /// <summary>
        /// Collapsing the panel remembers its width and removes the column minimum so the column
        /// can shrink. Showing it restores that width with a minimum of 150.
        /// </summary>
        private void RightVis_Click(object sender, RoutedEventArgs e)
        {
            if(gridRigt.Visibility == Visibility.Visible)
            {
                gridOut.ColumnDefinitions[1].MinWidth = 0;
                currentWidth = gridRigt.ActualWidth;
                gridOut.ColumnDefinitions[1].Width = GridLength.Auto;
                gridRigt.Visibility = Visibility.Collapsed;
                splitter.Visibility = Visibility.Collapsed;
            }
            else
            {
                gridOut.ColumnDefinitions[1].Width = new GridLength(currentWidth);
                gridOut.ColumnDefinitions[1].MinWidth = 150;
                gridRigt.Visibility = Visibility.Visible;
                splitter.Visibility = Visibility.Visible;
            }
        }

        private void add_Click(object sender, RoutedEventArgs e)
        {
            Saved = false;
        }

        private void addTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the popup of page templates. Border_MouseUp closes it after a choice.
            template.IsOpen = !template.IsOpen;
        }

        public void CloseTemplate()
        {
            if(template.IsOpen)
            {
                template.IsOpen = false;
            }
        }

        /// <summary>
        /// Accepts a ReportItemViewModel dragged onto the current page's canvas and lays out its
        /// file with changeT false, so the page keeps its template. Drops that do not hit the
        /// canvas are ignored. Saved is cleared even when the data held no report item.
        /// </summary>
        private void rpe_Drop(object sender, DragEventArgs e)
        {
            if(rpe.CurrentPage == null)
            {
                return;
            }
            e.Effects = DragDropEffects.None;
            Point position = e.GetPosition(rpe.CurrentPage.drawingCanvas);
            HitTestResult result = VisualTreeHelper.HitTest(rpe.CurrentPage.drawingCanvas, position);

            if(result == null)
            {
                return;
            }

            try
            {
                var reportItem = e.Data.GetData(typeof(ReportItemViewModel)) as ReportItemViewModel;
                if(reportItem != null)
                {
                    AddAnalysis(reportItem.FilePath, false);
                }
            }
            catch { }

            Saved = false;
        }

        private void splitter_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The dialog starts in the current report's folder, with a timestamp as the default name.
        /// The chosen path is rebuilt so it always ends in .lrp; for example, "a.txt" in a folder
        /// "r" becomes "r\a.lrp".
        /// </summary>
        private void SaveAs()
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                InitialDirectory = ReportFilePath == null ? "" : Path.GetDirectoryName(ReportFilePath),
                FileName = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ffff"),
                Filter = "lrp|*.lrp"
            };
            if(dlg.ShowDialog() == true)
            {
                var _path = Path.GetDirectoryName(dlg.FileName);
                var _fileName = Path.GetFileNameWithoutExtension(dlg.FileName);
                var saveFilePath = _path + @"\" + _fileName + ".lrp";
                Save(saveFilePath);
            }
        }

        /// <summary>
        /// Runs in three phases. On the UI thread, each page is turned into a ReportPageModel. A
        /// worker task then writes the JSON as UTF-8, sets Saved, and empties the temp folder. Back
        /// on the UI thread, Refresh rebuilds the pages from those same models, the tip closes, and
        /// OnReportSaved is sent with the path. SaveTask holds the worker task so callers can wait
        /// for the write.
        /// </summary>
        private void Save(string path)
        {
            // The saving tip is shown before the empty check; the empty branch replaces it with
            // NoReport.
            SetTipVisible(-1, "SavingReport", false);
            var rPages = new List<ReportPageModel>();
            if(reportVM.PdfCollection.Count == 0)
            {
                SetTipVisible(200, "NoReport", false);
                return;
            }

            foreach(var item in reportVM.PdfCollection)
            {
                ReportPageModel _rp = new ReportPageModel();
                _rp.TemplateType = item.Page._type;
                _rp.IconData = item.Page.IconBytes;
                _rp.IconType = item.Page.IconType;
                _rp.IconVisible = item.Page.IconVisible == Visibility.Visible;
                _rp.PageIndex = item.Page.CurrentPage;

                // Only the page numbered 1 stores a thumbnail. Its layout is forced first, and
                // FromVisual shrinks it to a fifth of its size.
                if(_rp.PageIndex == 1)
                {
                    int width = 0;
                    int height = 0;
                    item.Page.EnsureLayout();
                    _rp.ShortcutData = FromVisual(item.Page, ref width, ref height);
                    _rp.ShortcutWidth = width;
                    _rp.ShortcutHeight = height;
                }

                _rp.Title = item.Page.Title;
                _rp.Tail = item.Page.Footer;
                _rp.Images = new List<TempImageModel>();
                // GetInfoTiles receives the model whose Images list has just been created empty.
                _rp.InfoTiles = item.Page.GetInfoTiles(_rp);
                rPages.Add(_rp);
            }
            SaveTask = Task.Factory.StartNew(() =>
            {
                var json = JsonConvert.SerializeObject(rPages);

                using(FileStream fs = new FileStream(path, FileMode.Create))
                {
                    using(var sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        sw.Write(json);
                    }
                }

                Saved = true;

                // Emptied after the write and before Refresh, so images are extracted again from
                // the models that were just saved.
                DoTempClear();

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        Refresh(rPages);
                    }
                    catch(Exception)
                    {
                    }
                    SetTipVisible(0, "SaveReport", false);//文件已保存，页面重建失败也关掉提示

                    // Sent only after Refresh is attempted, whether or not it succeeded.
                    Messenger.Default.Send<object>(path, MessengerTokens.OnReportSaved);
                }));
            });
        }

        /// <summary>
        /// 获取缩略图数据
        /// </summary>
        /// <param name="visual">指定视觉图形数据源</param>
        /// <param name="width">输出计算后的图像宽度</param>
        /// <param name="height">输出计算后的图像高度</param>
        /// <returns>大小已经转换为原来1/5的缩略图字节集数据</returns>
        public byte[] FromVisual(Visual visual, ref int width, ref int height)
        {
            // Captures the visual's descendant bounds. An empty result returns null and leaves
            // width and height as they were.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);

            if(bounds == Rect.Empty)
            {
                return null;
            }

            const double dpi = 96d;
            // width and height are set to the full-size bounds inside this call; they are
            // overwritten with the reduced size further down.
            RenderTargetBitmap rtb = new RenderTargetBitmap(width = (int)bounds.Width, height = (int)bounds.Height, dpi, dpi, PixelFormats.Pbgra32);
            DrawingVisual dv = new DrawingVisual();
            using(DrawingContext ctx = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(visual);
                ctx.DrawRectangle(vb, null, bounds);
            }

            rtb.Render(dv);

            var bmp = new BitmapImage();
            using(MemoryStream stream = new MemoryStream())
            {
                BmpBitmapEncoder encoder = new BmpBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(rtb));
                encoder.Save(stream);

                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // The image is decoded at a fifth of each dimension; for example, 794 by 1123
                // becomes 158 by 224.
                bmp.DecodePixelWidth = width / 5;
                bmp.DecodePixelHeight = height / 5;
                // The encoded bytes are copied into a new stream. OnLoad decodes them during
                // EndInit, so the outer stream can then be disposed.
                bmp.StreamSource = new MemoryStream(stream.ToArray());
                bmp.EndInit();
                bmp.Freeze();
            }
            width = bmp.PixelWidth;
            height = bmp.PixelHeight;

            // The pixels are copied as 4 bytes each, row by row, so the array length is PixelWidth
            // × PixelHeight × 4.
            var picInfo = new byte[bmp.PixelWidth * bmp.PixelHeight * 4];
            bmp.CopyPixels(picInfo, bmp.PixelWidth * 4, 0);
            return picInfo;
        }

        private void del_Click(object sender, RoutedEventArgs e)
        {
            Saved = false;
        }

        private void rpe_PdfContentChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Saved = false;
        }

        /// <summary>
        /// Applies a chosen image file as the icon of every page. The type comes from the
        /// extension, case-insensitively: .jpg and .jpeg give Jpg, .png gives Png, anything else
        /// gives Ico. The pages are then turned into models the same way as in Save, without
        /// writing a file, and a worker task queues Refresh on the dispatcher so the pages are
        /// rebuilt with the new icon.
        /// </summary>
        private void browser_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "(image file)|*.ico;*.jpg;*.jpeg;*.png";
            if(dialog.ShowDialog() == true)
            {
                var file = dialog.FileName;
                var bts = File.ReadAllBytes(file);

                var extension = Path.GetExtension(file);
                var iconType = IconType.Ico;
                if(extension.ToUpper() == ".JPG" || extension.ToUpper() == ".JPEG")
                {
                    iconType = IconType.Jpg;
                }
                else if(extension.ToUpper() == ".PNG")
                {
                    iconType = IconType.Png;
                }

                var idx = reportVM.CurrentPage.CurrentPage;
                foreach(var item in reportVM.PdfCollection)
                {
                    item.Page.SetIconByBytes(bts, iconType);
                }

                reportVM.IconBytes = bts;
                reportVM.IconType = iconType;
                Saved = false;
                image.Source = new BitmapImage(new Uri(file));
                SetTipVisible(-1, "applyIcon", false);
                var rPages = new List<ReportPageModel>();

                foreach(var item in reportVM.PdfCollection)
                {
                    ReportPageModel _rp = new ReportPageModel();
                    _rp.TemplateType = item.Page._type;
                    _rp.IconData = item.Page.IconBytes;
                    _rp.IconType = item.Page.IconType;
                    _rp.IconVisible = item.Page.IconVisible == Visibility.Visible;
                    _rp.PageIndex = item.Page.CurrentPage;

                    if(_rp.PageIndex == 1)
                    {
                        int width = 0;
                        int height = 0;
                        _rp.ShortcutData = FromVisual(item.Page, ref width, ref height);
                        _rp.ShortcutWidth = width;
                        _rp.ShortcutHeight = height;
                    }

                    _rp.Title = item.Page.Title;
                    _rp.Tail = item.Page.Footer;
                    _rp.Images = new List<TempImageModel>();
                    _rp.InfoTiles = item.Page.GetInfoTiles(_rp);
                    rPages.Add(_rp);
                }
                // The task only shows the tip and queues Refresh. The page rebuild itself runs on
                // the UI thread.
                Task.Factory.StartNew(() =>
                {
                    SetTipVisible(500, "applyIcon");
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Refresh(rPages);
                    }));
                });
            }
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        private void SetSetting()
        {
            try
            {
                reportVM.Title = textHeader.Text = rpe.CurrentPage.Title;
                reportVM.Footer = textFooter.Text = rpe.CurrentPage.Footer;
                reportVM.IconBytes = rpe.CurrentPage.IconBytes;
                reportVM.IconType = rpe.CurrentPage.IconType;
                reportVM.IconVisible = rpe.CurrentPage.IconVisible == Visibility.Visible;
                // When this value changes, the Checked or Unchecked handler runs, applies the icon
                // visibility to every page, and clears Saved. LoadFile sets Saved only after this
                // call.
                iconChk.IsChecked = reportVM.IconVisible;
                image.Source = rpe.CurrentPage.GetIcon();
            }
            catch(Exception)
            {

            }
        }

        private void default_Click(object sender, RoutedEventArgs e)
        {
            // 默认：不用自定义图标
            foreach(var item in reportVM.PdfCollection)
            {
                // Clears the icon bytes on every page and in the view model. IconType is kept only
                // on the pages.
                item.Page.SetIconByBytes(null, IconType.Ico);
            }
            reportVM.IconBytes = null;
            image.Source = null;
            Saved = false;
        }

        private void textHeader_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the header text to every page, the same as btnHeader_Click.
            if(e.Key == Key.Return)
            {
                foreach(var item in reportVM.PdfCollection)
                {
                    item.Page.SetTitle(textHeader.Text);
                }
                reportVM.Title = textHeader.Text;
                Saved = false;
            }
        }

        private void btnHeader_Click(object sender, RoutedEventArgs e)
        {
            foreach(var item in reportVM.PdfCollection)
            {
                item.Page.SetTitle(textHeader.Text);
            }
            reportVM.Title = textHeader.Text;
            Saved = false;
        }

        private void textFooter_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the footer text to every page, the same as btnFooter_Click.
            if(e.Key == Key.Return)
            {
                foreach(var item in reportVM.PdfCollection)
                {
                    item.Page.SetFooter(textFooter.Text);
                }
                reportVM.Footer = textFooter.Text;
                Saved = false;
            }
        }

        private void btnFooter_Click(object sender, RoutedEventArgs e)
        {
            foreach(var item in reportVM.PdfCollection)
            {
                item.Page.SetFooter(textFooter.Text);
            }
            reportVM.Footer = textFooter.Text;
            Saved = false;
        }

        /// <summary>
        /// Hover highlight for the template choices, which are Border elements.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = new SolidColorBrush(Color.FromRgb(128, 128, 128));
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Brushes.Transparent;
        }

        /// <summary>
        /// The Border's Tag selects the template: "0" gives A, "1" gives B, "2" gives C, and any
        /// other number gives D. A Tag that is not a number makes Convert.ToInt32 throw.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var item = sender as Border;
            if(item != null)
            {
                Saved = false;
                template.IsOpen = false;
                reportVM.AddTemplatedPage(Convert.ToInt32(item.Tag.ToString()) == 0 ? TemplateType.A : Convert.ToInt32(item.Tag.ToString()) == 1 ? TemplateType.B : Convert.ToInt32(item.Tag.ToString()) == 2 ? TemplateType.C : TemplateType.D);
            }
        }

        /// <summary>
        /// Adds a drop highlight to the Grid that raised the event. pdfs_DragLeave and grdItem_Drop
        /// remove it.
        /// </summary>
        private void pdfs_DragEnter(object sender, DragEventArgs e)
        {
            var grdItem = sender as Grid;
            adorner = new DropAdorner(grdItem);
            mDropAdornerLayer = AdornerLayer.GetAdornerLayer(grdItem);
            mDropAdornerLayer.Add(adorner);
        }

        private void pdfs_DragLeave(object sender, DragEventArgs e)
        {
            mDropAdornerLayer?.Remove(adorner);
            mDropAdornerLayer = null;
        }

        private void grdItem_Drop(object sender, DragEventArgs e)
        {
            mDropAdornerLayer?.Remove(adorner);
            mDropAdornerLayer = null;
        }

        private void iconChk_Checked(object sender, RoutedEventArgs e)
        {
            foreach(var item in reportVM.PdfCollection)
            {
                item.Page.IconVisible = Visibility.Visible;
            }
            reportVM.IconVisible = true;
            Saved = false;
        }

        private void iconChk_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach(var item in reportVM.PdfCollection)
            {
                item.Page.IconVisible = Visibility.Collapsed;
            }
            reportVM.IconVisible = false;
            Saved = false;
        }

        /// <summary>
        /// Tags "0" and "1" select one of the two page sizes in rpe. Any other tag leaves the size
        /// unchanged.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var select = (sender as ComboBox).SelectedItem as ComboBoxItem;
            var tag = select.Tag.ToString();
            if(tag == "0")
            {
                rpe.SetPageSize(0);
            }
            else if(tag == "1")
            {
                rpe.SetPageSize(1);
            }
        }

        private void grdItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Enables the next mouse move with the left button held to start a thumbnail drag.
            CanAdorner = true;
        }
    }
}
