/*
 * Backs a WPF thermal-image analysis view. It opens a radiometric image through the native handle
 * `_lffHandle`, reads the file's records (environment, palette, AGC range, fusion, display, GPS,
 * camera and measurement shapes) and renders the infrared bitmap. It also keeps a per-pixel
 * temperature array, `afTemp`, that area measurement, alarm overlays and TIFF export all read.
 * Shapes drawn on a DrawToolsLib canvas are paired with AreaViewModel entries through AreaList and
 * `_areaGraphicsDic`. Each shape's pixels are looked up in `afTemp` for max, min and average, and
 * red and blue triangles mark the extremes. Opening goes PreloadLcr then TryloadLcr, and saving
 * writes every edited record back through the handle before the file is written. SDK temperatures
 * are treated as Celsius or Kelvin and converted to the selected unit with a linear k·x+b mapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using mvvm;
using DrawToolsLib;
using IrAnalysisTools.Controls;
using IrAnalysisTools.Helpers;
using IrAnalysisTools.ViewModels;
using WpfAppTest.ViewModel;

namespace IrAnalysisTools
{
    /// <summary>
    /// Holds all state for the opened image in instance fields; ViewModelBase supplies the
    /// OnPropertyChanged used by every notifying setter below.
    /// </summary>
    public class AnalysisViewModel : ViewModelBase
    {
        /// <summary>
        /// Cleared by edits such as area changes, deletions and environment updates, and set back
        /// to true only after SaveLCR's file write reports success.
        /// </summary>
        public bool Saved { get; set; } = true;
        #region Fields

        /// <summary>
        /// Links each measurement shape on the canvas to its AreaViewModel. Deletion, renaming and
        /// canvas rebuilds use it to keep AreaList and the drawn shapes in step. Keys are the shape
        /// objects themselves, so a shape recreated by LoadGraphicsToCanvas is added as a new key.
        /// </summary>
        private Dictionary<GraphicsBase, AreaViewModel> _areaGraphicsDic;
        // HANDLE
        public IntPtr _lffHandle;
        // 图片路径
        public String _fileName;
        /// <summary>
        /// Used as a one-shot delay. OnUpdateImageCommandExecute starts it with the canvas in Tag,
        /// and the tick stops it before rebuilding shapes. The constructor replaces this
        /// initializer's instance with the one that has the Tick handler.
        /// </summary>
        private DispatcherTimer _refreshCanvasTimer = new DispatcherTimer();
        // 图片基本信息
        private PictureViewModel _picInfo;
        // 划线区域数据
        public ObservableCollection<AreaViewModel> _areaList;
        // 图元列表
        private VisualCollection _graphicsList;
        // 发射率
        private Double _emissivity;
        // 湿度
        private Single _humidity;
        // 距离
        private Single _distance;
        // 窗口温度
        private Single _winTemp;
        // 窗口透射率
        private Single _winTrans;
        // 周边温度
        private Single _atmTemp;
        // 背景温度
        private Single _bkgTemp;
        // 大气透射率
        private Single _atmTrans;
        // 选择调色盘
        private Int32 _paletteIndex;
        // 宽温域
        private Boolean _wideTempAuto;
        /// <summary>
        /// Whole-image maximum and minimum in currentUnit, set by GetPictureMaxMinTempPoints. The
        /// percentage sliders map 0 % to the minimum and 100 % to the maximum.
        /// </summary>
        private Double _wideMaxTemp;
        private Double _wideMinTemp;
        /// <summary>
        /// Lower and upper AGC display limits in currentUnit. Setting them only notifies the view;
        /// SetAGCInfo is what sends them to the SDK.
        /// </summary>
        private Double _wideLowerTemp;
        /// <summary>
        /// Raw-grid cells of the hottest and coldest values. A value of -100 on both axes means no
        /// position, and DrawPictureMaxMinTempTriangles draws only when both coordinates are above
        /// -1.
        /// </summary>
        private Point _maxPos;
        private Point _minPos;
        private Double _wideUpperTemp;
        /// <summary>
        /// Size of the radiometric grid read by GetRawImageInfo. `afTemp` holds `_rawWidth` ×
        /// `_rawHeight` values in row-major order, so cell (col,row) is at row × `_rawWidth` + col.
        /// </summary>
        private UInt16 _rawWidth;
        private UInt16 _rawHeight;
        private UInt16 _rawStride;
        /// <summary>
        /// Pixel size of the displayed infrared bitmap, i.e. the raw size times the integer zoom
        /// factor. Area point coordinates live in this space and are divided by `_imgWidth` /
        /// `_rawWidth` to reach raw cells.
        /// </summary>
        public UInt16 _imgWidth;
        public UInt16 _imgHeight;
        private IntPtr _rawIntPtr;
        /// <summary>
        /// True until the first timer tick has rebuilt the canvas from AreaList; afterwards update
        /// commands no longer schedule a rebuild.
        /// </summary>
        private Boolean _isLoadPic = true;
        private int zoom = 100;
        /// <summary>
        /// Sizes applied to newly drawn spot crosses and to the extreme-value triangles attached to
        /// areas.
        /// </summary>
        public int CrossSize = 12;
        public int AreaTriangleSize = 10;
        private string temperatureUnitString = "℃";
        private string distanceUnitString = "M";
        /// <summary>
        /// Unit in which every temperature property, area value and alarm limit is currently
        /// expressed; reads from and writes to the SDK convert to and from it.
        /// </summary>
        public TemperatureUnit currentUnit { get; set; } = TemperatureUnit.Celsius;
        private Visibility isOriginalVisibleSourceVisible = Visibility.Collapsed;
        private GPSInfoViewModel _GpsInfoVM = new GPSInfoViewModel();
        /// <summary>
        /// Serialises calls to GetAlertSource, so only one overlay buffer is built at a time.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Number of slices temp2Gray splits the pixel array into, one Task per slice; for example
        /// 8 processors give 9 tasks.
        /// </summary>
        int taskCount = Environment.ProcessorCount + 1;
        /// <summary>
        /// Gate checked by both SetTempuratureWideRange overloads. It is false from PreloadLcr
        /// until TryloadLcr finishes, and UnitChanged clears it while rewriting WideUpperTemp and
        /// WideLowerTemp.
        /// </summary>
        private Boolean CanSetAgc;
        /// <summary>
        /// Mode flags combined as (IsJoin &lt;&lt; 1) + IsFusion. The value is 2 when IsJoin is
        /// set, 1 when only IsFusion is set and 0 for neither; fvm_OnFusionChanged and
        /// IsJoinOrFusionToVisibility branch on it.
        /// </summary>
        private Byte IsJoin;
        private Byte IsFusion;
        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an automatic AGC range of -20 to 200, used both as the display limits and as
        /// the whole-image extremes. Extreme positions start at -100, so no image-wide triangle is
        /// drawn before data exists. The refresh timer is set to fire 10 ms after it is started.
        /// </summary>
        public AnalysisViewModel()
        {
            _picInfo = new PictureViewModel();
            _areaGraphicsDic = new Dictionary<GraphicsBase, AreaViewModel>();

            // 宽温域赋值
            WideTempAuto = true;
            WideLowerTemp = -20;
            WideUpperTemp = 200;
            WideMinTemp = -20;
            WideMaxTemp = 200;
            _maxPos.X = -100;
            _maxPos.Y = -100;
            _minPos.X = -100;
            _minPos.Y = -100;
            _isLoadPic = true;


            // Replaces the field initializer's timer; only this instance gets the Tick handler
            // below.
            _refreshCanvasTimer = new DispatcherTimer();
            _refreshCanvasTimer.Interval = TimeSpan.FromMilliseconds(10);
            _refreshCanvasTimer.Tick += _refreshCanvasTimer_Tick;
        }

        /// <summary>
        /// Runs once per start. Stopping first keeps the timer one-shot; then the canvas kept in
        /// Tag is rebuilt from AreaList and `_isLoadPic` is cleared, so later update commands
        /// return early.
        /// </summary>
        void _refreshCanvasTimer_Tick(object sender, EventArgs e)
        {
            _refreshCanvasTimer.Stop();
            DrawingCanvas drawingCanvas = _refreshCanvasTimer.Tag as DrawingCanvas;
            this.LoadGraphicsToCanvas(drawingCanvas);
            _isLoadPic = false;
        }

        #endregion

        #region Properties
        public DrawToolsLib.DrawingCanvas drawingCanvas { get; set; }
        /// <summary>
        /// Notifies on every assignment, including the same instance.
        /// </summary>
        public PictureViewModel PicInfo
        {
            get { return _picInfo; }
            set
            {
                _picInfo = value;
                this.OnPropertyChanged("PicInfo");
            }
        }

        // 分析数据列表
        public ObservableCollection<AreaViewModel> AreaList
        {
            get
            {
                if (_areaList == null)
                {
                    _areaList = new ObservableCollection<AreaViewModel>();
                }
                return _areaList;
            }
        }

        public Boolean IsLoadPic
        {
            get { return _isLoadPic; }
            set
            {
                _isLoadPic = value;
                OnPropertyChanged("IsLoadPic");
            }
        }

        /// <summary>
        /// 发射率
        /// </summary>
        public Double Emissivity
        {
            get { return _emissivity; }
            set
            {
                // Each of these setters returns early on an equal value, so PropertyChanged is
                // raised only on real changes and bound controls do not loop.
                if (_emissivity == value)
                {
                    return;
                }
                _emissivity = value;
                this.OnPropertyChanged("Emissivity");
            }
        }

        /// <summary>
        /// 距离
        /// </summary>
        public Single Distance
        {
            // Held in currentDUnit. GetPictureBasicData converts from metres on read and
            // SetPictureBasicData converts back to metres on write.
            get { return _distance; }
            set
            {
                if (_distance == value)
                {
                    return;
                }
                _distance = value;
                this.OnPropertyChanged("Distance");
            }
        }

        /// <summary>
        /// 湿度
        /// </summary>
        public Single Humidity
        {
            get { return _humidity; }
            set
            {
                if (_humidity == value)
                {
                    return;
                }
                _humidity = value;
                this.OnPropertyChanged("Humidity");
            }
        }

        /// <summary>
        /// 窗口温度
        /// </summary>
        public Single WinTemp
        {
            // Held in currentUnit while the SDK environment record stores Kelvin; the conversion
            // happens in GetPictureBasicData and SetPictureBasicData.
            get { return _winTemp; }
            set
            {
                if (_winTemp == value)
                {
                    return;
                }
                _winTemp = value;
                this.OnPropertyChanged("WinTemp");
            }
        }

        /// <summary>
        /// Symbol shown next to temperatures; UnitChanged sets it from the chosen enum member's
        /// Description, e.g. "℃" for Celsius.
        /// </summary>
        public string TemperatureUnitString
        {
            get { return temperatureUnitString; }
            set
            {
                if (temperatureUnitString == value)
                {
                    return;
                }
                temperatureUnitString = value;
                this.OnPropertyChanged("TemperatureUnitString");
            }
        }

        /// <summary>
        /// Symbol shown next to distances; DUnitChanged sets it from the DistanceUnit Description,
        /// "M" or "Ft".
        /// </summary>
        public string DistanceUnitString
        {
            get { return distanceUnitString; }
            set
            {
                if (distanceUnitString == value)
                {
                    return;
                }
                distanceUnitString = value;
                this.OnPropertyChanged("DistanceUnitString");
            }
        }

        /// <summary>
        /// 窗口透射率
        /// </summary>
        public Single WinTrans
        {
            get { return _winTrans; }
            set
            {
                if (_winTrans == value)
                {
                    return;
                }
                _winTrans = value;
                this.OnPropertyChanged("WinTrans");
            }
        }

        private Single winRefl;

        /// <summary>
        /// Window reflection value, stored and written unchanged, with no unit conversion.
        /// </summary>
        public Single WinRefl
        {
            get { return winRefl; }
            set
            {
                if (winRefl != value)
                {
                    winRefl = value;
                    this.OnPropertyChanged("WinRefl");
                }
            }
        }

        /// <summary>
        /// 周边温度
        /// </summary>
        public Single AtmTemp
        {
            // Like WinTemp, converted between currentUnit and Kelvin when read from or written to
            // the SDK.
            get { return _atmTemp; }
            set
            {
                if (_atmTemp == value)
                {
                    return;
                }
                _atmTemp = value;
                this.OnPropertyChanged("AtmTemp");
            }
        }
        /// <summary>
        /// 大气透射率
        /// </summary>
        public Single AtmTrans
        {
            get { return _atmTrans; }
            set
            {
                if (_atmTrans == value)
                {
                    return;
                }
                _atmTrans = value;
                this.OnPropertyChanged("AtmTrans");
            }
        }

        /// <summary>
        /// 背景温度
        /// </summary>
        public Single BkgTemp
        {
            get { return _bkgTemp; }
            set
            {
                if (_bkgTemp == value)
                {
                    return;
                }
                _bkgTemp = value;
                this.OnPropertyChanged("BkgTemp");
            }
        }

        /// <summary>
        /// 调色盘
        /// </summary>
        public Int32 PaletteIndex
        {
            // A new index is pushed to the SDK before PropertyChanged is raised.
            // SetColorPaleteIndex stores index + 1 as the palette mode and re-renders the infrared
            // image when the write succeeds.
            get { return _paletteIndex; }
            set
            {
                //Return if no change
                if (_paletteIndex == value)
                {
                    return;
                }
                if (value != _paletteIndex)
                {
                    _paletteIndex = value;
                    SetColorPaleteIndex(_paletteIndex);
                    this.OnPropertyChanged("PaletteIndex");
                }
            }
        }

        /// <summary>
        /// 宽温域自动设置
        /// </summary>
        public Boolean WideTempAuto
        {
            // True lets the SDK choose the AGC range. It is cleared when a reference rectangle
            // fixes the range, and GetAGCInfo sets it from the file's isAuto flag.
            get { return _wideTempAuto; }
            set
            {
                if (_wideTempAuto == value)
                {
                    return;
                }
                _wideTempAuto = value;
                this.OnPropertyChanged("WideTempAuto");
            }
        }

        /// <summary>
        /// 下限
        /// </summary>
        public Double WideLowerTemp
        {
            // Changing this only notifies. The SDK receives the value through
            // SetTempuratureWideRange or SetAGCInfo, and PercentageToTemperature rewrites it from
            // the slider.
            get { return _wideLowerTemp; }
            set
            {
                if (_wideLowerTemp == value)
                {
                    return;
                }
                _wideLowerTemp = value;
                this.OnPropertyChanged("WideLowerTemp");
            }
        }

        /// <summary>
        /// 上限
        /// </summary>
        public Double WideUpperTemp
        {
            // Upper counterpart of WideLowerTemp; MaxPercentage changes recompute it from the
            // image extremes.
            get { return _wideUpperTemp; }
            set
            {
                if (_wideUpperTemp == value)
                {
                    return;
                }
                _wideUpperTemp = value;
                OnPropertyChanged("WideUpperTemp");
            }
        }

        /// <summary>
        /// 整幅温度最小值
        /// </summary>
        public Double WideMinTemp
        {
            // Coldest value of the whole image in currentUnit; PercentageToTemperature maps 0 % to
            // it.
            get { return _wideMinTemp; }
            set
            {
                if (_wideMinTemp == value)
                {
                    return;
                }
                _wideMinTemp = value;
                this.OnPropertyChanged("WideMinTemp");
            }
        }

        /// <summary>
        /// 整幅温度最大值
        /// </summary>
        public Double WideMaxTemp
        {
            // Hottest value of the whole image in currentUnit; PercentageToTemperature maps 100 %
            // to it.
            get { return _wideMaxTemp; }
            set
            {
                if (_wideMaxTemp == value)
                {
                    return;
                }
                _wideMaxTemp = value;
                this.OnPropertyChanged("WideMaxTemp");
            }
        }

        private RelayCommand _updatedImageCommand;

        /// <summary>
        /// Each command below is created on first access and casts its parameter to DrawingCanvas.
        /// An argument of another type throws InvalidCastException when the command runs, while
        /// null passes through as a null canvas.
        /// </summary>
        public RelayCommand UpdateImageCommand
        {
            get
            {
                if (_updatedImageCommand == null)
                {
                    _updatedImageCommand = new RelayCommand(o => OnUpdateImageCommandExecute((DrawToolsLib.DrawingCanvas)o));
                }
                return _updatedImageCommand;
            }
        }

        private RelayCommand _deleteGraphicsCommand;

        public RelayCommand DeleteGraphicsCommand
        {
            get
            {
                if (_deleteGraphicsCommand == null)
                {
                    _deleteGraphicsCommand = new RelayCommand(o => OnDeleteGraphicsCommandExecute((DrawToolsLib.DrawingCanvas)o));
                }
                return _deleteGraphicsCommand;
            }
        }

        private RelayCommand _deleteAllGraphicsCommand;

        public RelayCommand DeleteAllGraphicsCommand
        {
            get
            {
                if (_deleteAllGraphicsCommand == null)
                {
                    _deleteAllGraphicsCommand = new RelayCommand(o => OnDeleteAllGraphicsCommandExecute((DrawToolsLib.DrawingCanvas)o));
                }
                return _deleteAllGraphicsCommand;
            }
        }

        private RelayCommand _canvasMouseLeftButtonDownCommand;

        public RelayCommand CanvasMouseLeftButtonDownCommand
        {
            get
            {
                if (_canvasMouseLeftButtonDownCommand == null)
                {
                    _canvasMouseLeftButtonDownCommand = new RelayCommand(o => OnCanvasMouseLeftButtonDownCommandExecute((DrawToolsLib.DrawingCanvas)o));
                }
                return _canvasMouseLeftButtonDownCommand;
            }
        }

        private RelayCommand _canvasMouseMoveCommand;

        public RelayCommand CanvasMouseMoveCommand
        {
            get
            {
                if (_canvasMouseMoveCommand == null)
                {
                    _canvasMouseMoveCommand = new RelayCommand(o => OnCanvasMouseMoveCommandExecute((DrawToolsLib.DrawingCanvas)o));
                }
                return _canvasMouseMoveCommand;
            }
        }

        private RelayCommand _canvasMouseLeftButtonUpCommand;

        public RelayCommand CanvasMouseLeftButtonUpCommand
        {
            get
            {
                if (_canvasMouseLeftButtonUpCommand == null)
                {
                    _canvasMouseLeftButtonUpCommand = new RelayCommand(o => OnCanvasMouseLeftButtonUpCommandExecute((DrawToolsLib.DrawingCanvas)o));
                }
                return _canvasMouseLeftButtonUpCommand;
            }
        }

        private RelayCommand _setPictureBasicDataCommand;

        public RelayCommand SetPictureBasicDataCommand
        {
            get
            {
                if (_setPictureBasicDataCommand == null)
                {
                    // Ignores its parameter and pushes the environment values to the SDK, then
                    // recomputes all temperatures.
                    _setPictureBasicDataCommand = new RelayCommand(o => OnSetPictureBasicDataCommandExecute());
                }
                return _setPictureBasicDataCommand;
            }
        }

        #endregion

        #region Commands Execute
        /// <summary>
        /// Returns the view model to the empty state: AGC range back to -20..200, extreme positions
        /// to -100, environment values to 0, areas removed and the SDK handle destroyed. The handle
        /// is zeroed only when IR_SDK_Detory returns 0, so on a failed release it keeps its old
        /// value.
        /// </summary>
        private void OnClearCommandExecute()
        {
            _rawIntPtr = IntPtr.Zero;
            _rawWidth = 0;
            _rawHeight = 0;

            WideTempAuto = true;
            WideLowerTemp = -20;
            WideUpperTemp = 200;
            WideMinTemp = -20;
            WideMaxTemp = 200;
            _maxPos.X = -100;
            _maxPos.Y = -100;
            _minPos.X = -100;
            _minPos.Y = -100;

            Emissivity = 0;
            AtmTemp = 0;
            AtmTrans = 0;
            BkgTemp = 0;
            WinTemp = 0;
            WinTrans = 0;
            WinRefl = 0;
            AreaList.Clear();
            // The release runs only when a handle is open; a zero result from the SDK counts as
            // success.
            if (_lffHandle != IntPtr.Zero)
            {
                if (IrAnalysisSDKHelper.IR_SDK_Detory(ref _lffHandle) == 0)
                {
                    _lffHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Called when the canvas reports an update. The first call records the canvas's shape list
        /// for OnSelectedArea. While `_isLoadPic` is true it schedules a single
        /// LoadGraphicsToCanvas through the timer; calls that arrive while the timer is already
        /// running are ignored.
        /// </summary>
        private void OnUpdateImageCommandExecute(DrawingCanvas drawingCanvas)
        {
            if (drawingCanvas == null)
            {
                return;
            }

            if (_graphicsList == null)
            {
                _graphicsList = drawingCanvas.graphicsList;
            }

            if (!_isLoadPic)
            {
                return;
            }
            if (!_refreshCanvasTimer.IsEnabled)
            {
                // Tag carries the canvas to the tick handler, which reads it back from there.
                _refreshCanvasTimer.Tag = drawingCanvas;
                _refreshCanvasTimer.Start();
            }
        }

        /// <summary>
        /// Deletes the selected shapes after confirmation. The selection is collected first, so
        /// CascadeDelete can remove related items from the same list without upsetting the scan.
        /// For each selected measurement shape, its triangles and label are removed, its rename
        /// handler detached and its AreaViewModel dropped from AreaList and the map.
        /// drawingCanvas.Delete then removes the selected shapes.
        /// </summary>
        private void OnDeleteGraphicsCommandExecute(DrawingCanvas drawingCanvas)
        {
            if (drawingCanvas.graphicsList.Count == 0)
            {
                return;
            }
            List<GraphicsBase> selectedList = new List<GraphicsBase>();
            for (int i = 0; i < drawingCanvas.graphicsList.Count; i++)
            {
                GraphicsBase graphics = (GraphicsBase)drawingCanvas.graphicsList[i];
                if (graphics.IsSelected)
                {
                    selectedList.Add(graphics);
                }
            }
            // With nothing selected the user is prompted to select first, and no confirmation
            // dialog appears.
            if(selectedList.Count == 0)
            {
                FlatMessageBox.Show(Application.Current.FindResource("SelectDelete").ToString());
                return;
            }
            var res = FlatMessageBox.Show(Application.Current.FindResource("ConfirmDelete").ToString());
            // Only an explicit true from the dialog proceeds; any other result cancels without
            // changes.
            if (res == true)
            {
                foreach (var item in selectedList)
                {
                    if (_areaGraphicsDic.ContainsKey(item))
                    {
                        // Removing the triangles and label before the shape leaves no marker whose
                        // RelateId points to a deleted shape.
                        CascadeDelete(drawingCanvas, item.Id);
                        _areaGraphicsDic[item].SetNameEventHandler -= OnSetAreaName;
                        AreaList.Remove(_areaGraphicsDic[item]);
                        _areaGraphicsDic.Remove(item);
                    }
                }
                selectedList.Clear();
                drawingCanvas.Delete();
            }

        }

        /// <summary>
        /// Clears every graphic after confirmation. Matching area entries are unhooked and removed
        /// from AreaList first, since that loop needs the shapes still present in graphicsList.
        /// Saved is cleared whether or not the user confirmed, but not when the canvas was already
        /// empty.
        /// </summary>
        private void OnDeleteAllGraphicsCommandExecute(DrawingCanvas drawingCanvas)
        {
            if (drawingCanvas.graphicsList.Count == 0)
            {
                return;
            }

            var res = FlatMessageBox.Show(Application.Current.FindResource("ConfirmDeleteAll").ToString());
            if (res == true)
            {
                for (int i = 0; i < drawingCanvas.graphicsList.Count; i++)
                {
                    GraphicsBase graphic = (GraphicsBase)drawingCanvas.graphicsList[i];
                    if (_areaGraphicsDic.ContainsKey(graphic))
                    {
                        _areaGraphicsDic[graphic].SetNameEventHandler -= OnSetAreaName;
                        AreaList.Remove(_areaGraphicsDic[graphic]);
                        _areaGraphicsDic.Remove(graphic);
                    }
                }
                drawingCanvas.DeleteAll();
                drawingCanvas.RefreshClip();
            }
            Saved = false;
        }

        private Boolean isHandChk;

        /// <summary>
        /// While true, mouse-up on the canvas neither creates nor re-measures areas.
        /// </summary>
        public Boolean IsHandChk
        {
            get { return isHandChk; }
            set
            {
                if (isHandChk != value)
                {
                    isHandChk = value;
                    OnPropertyChanged("IsHandChk");
                }
            }
        }

        /// <summary>
        /// Mouse-down and mouse-move perform no area work; areas are created or updated on mouse-up
        /// only.
        /// </summary>
        private void OnCanvasMouseLeftButtonDownCommandExecute(DrawingCanvas drawingCanvas)
        {
            if (drawingCanvas == null)
            {
                return;
            }
        }

        private void OnCanvasMouseMoveCommandExecute(DrawingCanvas drawingCanvas)
        {
        }

        /// <summary>
        /// Runs when the user finishes a gesture. With a drawing tool active, the newest graphic is
        /// the one just drawn and becomes a new AreaViewModel with a name, a label position, vertex
        /// lists, a pixel set and temperatures. With the pointer tool, each selected shape may have
        /// moved or been resized, so its area is rebuilt the same way and its triangles follow the
        /// new extremes. In PulRawChked mode a rectangle becomes the reference area whose range
        /// sets the AGC limits.
        /// </summary>
        private void OnCanvasMouseLeftButtonUpCommandExecute(DrawingCanvas drawingCanvas)
        {
            // IsHandChk suppresses all area handling for the gesture.
            if (drawingCanvas == null || IsHandChk)
            {
                return;
            }

            if (drawingCanvas.Tool != ToolType.Pointer)
            {
                // Index of the last graphic; -1 means the canvas is empty, so there is nothing to
                // turn into an area.
                Int32 index = drawingCanvas.graphicsList.Count - 1;
                if (index == -1)
                {
                    return;
                }
                GraphicsBase graphics = (GraphicsBase)drawingCanvas.graphicsList[index];
                // Text and image graphics carry no measurement, so they get no area.
                if (graphics.GetGraphicsType() == GraphicsBase.GraphicsTypes.TextBlock || graphics.GetGraphicsType() == GraphicsBase.GraphicsTypes.Image)
                {
                    return;
                }
                // Each area gets a Guid in "N" format (32 hex digits, no dashes) as Id and starts
                // from the image-wide emissivity.
                AreaViewModel areaInfo = new AreaViewModel();
                areaInfo.Id = Guid.NewGuid().ToString("N");
                areaInfo.Emissivity = Emissivity;
                // w and h are the assumed label box size, used only to keep the label on the
                // canvas; here it is 28 × 14 for every shape type.
                double w = 28;
                double h = 14;
                double x = 0;
                double y = 0;
                double x1 = 0;
                double y1 = 0;
                double x2 = 0;
                double y2 = 0;

                switch (graphics.GetGraphicsType())
                {
                    // Spot: the label sits h/2 left of the centre and 10 px above the cross, or 10
                    // px below when it would leave the top. Example on a 640-wide canvas with
                    // centre (630, 5): 630 + 14 > 640 gives x = 626, and 5 − 14 − 10 < 0 gives y =
                    // 15. The pixel bounds collapse to the single centre point.
                    case GraphicsBase.GraphicsTypes.Cross:
                        GraphicsCross cg = graphics as GraphicsCross;
                        // Applies the configured cross size to the cross just drawn.
                        cg.Size = CrossSize;
                        areaInfo.Type = SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT;
                        w = 28;
                        h = 14;
                        if (cg.Center.X + w / 2 > drawingCanvas.ActualWidth)
                        {
                            x = drawingCanvas.ActualWidth - w / 2;
                        }
                        else if (cg.Center.X - h / 2 < 0)
                        {
                            x = 0;
                        }
                        else
                        {
                            x = cg.Center.X - h / 2;
                        }

                        if (cg.Center.Y - h - 10 < 0)
                        {
                            y = cg.Center.Y + 10;
                        }
                        else
                        {
                            y = cg.Center.Y - 10 - h;
                        }
                        x2 = x1 = cg.Center.X;
                        y2 = y1 = cg.Center.Y;
                        areaInfo.XList.Add(cg.Center.X);
                        areaInfo.YList.Add(cg.Center.Y);
                        break;
                    // Line: x1..x2 and y1..y2 become the sorted bounding box, and the label box is
                    // centred on the line. Example, start (100,50) and end (200,150): x = 100 +
                    // (100 − 28) / 2 = 136 and y = 50 + (100 − 14) / 2 = 93. A label past the
                    // right or bottom edge is pulled inside; a negative one is placed 2 px past
                    // the left or top end of the line.
                    case GraphicsBase.GraphicsTypes.Line:
                        GraphicsLine lg = graphics as GraphicsLine;
                        areaInfo.Type = SDK_SHAPE_TYPE.SDK_SHAPEID_LINE;
                        if (lg.Start.X > lg.End.X)
                        {
                            x1 = lg.End.X;
                            x2 = lg.Start.X;
                            x = (lg.Start.X - lg.End.X - w) / 2 + lg.End.X;
                        }
                        else
                        {
                            x1 = lg.Start.X;
                            x2 = lg.End.X;
                            x = lg.Start.X + (lg.End.X - lg.Start.X - w) / 2;
                        }
                        if (x + w > drawingCanvas.ActualWidth)
                        {
                            x = drawingCanvas.ActualWidth - w;
                        }
                        else if (x < 0)
                        {
                            x = lg.Start.X < lg.End.X ? lg.Start.X + 2 : lg.End.X + 2;
                        }

                        if (lg.Start.Y > lg.End.Y)
                        {
                            y1 = lg.End.Y;
                            y2 = lg.Start.Y;
                            y = lg.End.Y + (lg.Start.Y - lg.End.Y - h) / 2;
                        }
                        else
                        {
                            y1 = lg.Start.Y;
                            y2 = lg.End.Y;
                            y = lg.Start.Y + (lg.End.Y - lg.Start.Y - h) / 2;
                        }
                        if (y + h > drawingCanvas.ActualHeight)
                        {
                            y = drawingCanvas.ActualHeight - h;
                        }
                        else if (y < 0)
                        {
                            y = lg.Start.Y < lg.End.Y ? lg.Start.Y + 2 : lg.End.Y + 2;
                        }
                        // Vertices are kept in drawing order, start then end in each list, which
                        // is the two-point layout LoadGraphicsToCanvas, LoadTemperatureToArea and
                        // SetMeasureInfo read.
                        areaInfo.XList.Add(lg.Start.X);
                        areaInfo.YList.Add(lg.Start.Y);
                        areaInfo.XList.Add(lg.End.X);
                        areaInfo.YList.Add(lg.End.Y);
                        break;
                    // Rectangle: the bounds come from Left/Right and Top/Bottom in whichever
                    // direction it was dragged. The label sits h above the top edge and is clamped
                    // to 0 when that would be off the canvas.
                    case GraphicsBase.GraphicsTypes.Rectangle:
                        GraphicsRectangle gr = graphics as GraphicsRectangle;
                        areaInfo.Type = SDK_SHAPE_TYPE.SDK_SHAPEID_BOX;
                        // In PulRawChked mode the rectangle is tagged LOCAL_SHAPE_PULRECT, which
                        // GetAreaName leaves unnamed and which is never inserted into AreaList.
                        if (PulRawChked)
                        {
                            areaInfo.Type = SDK_SHAPE_TYPE.LOCAL_SHAPE_PULRECT;
                        }
                        if (gr.Left > gr.Right)
                        {
                            x = gr.Right;
                            x1 = gr.Right;
                            x2 = gr.Left;
                        }
                        else
                        {
                            x = gr.Left;
                            x1 = gr.Left;
                            x2 = gr.Right;
                        }

                        if (x + w > drawingCanvas.ActualWidth)
                        {
                            x = drawingCanvas.ActualWidth - w;
                        }
                        if (gr.Top > gr.Bottom)
                        {
                            y = gr.Bottom - h;
                            y1 = gr.Bottom;
                            y2 = gr.Top;
                        }
                        else
                        {
                            y = gr.Top - h;
                            y1 = gr.Top;
                            y2 = gr.Bottom;
                        }

                        if (y < 0)
                        {
                            y = 0;
                        }

                        // Only the first reference rectangle enters AreaVMList; every later one
                        // only replaces GPulRect.
                        if (PulRawChked)
                        {
                            if (AreaVMList.Count == 0)
                            {
                                AreaVMList.Add(areaInfo);
                            }

                            GPulRect = gr;
                        }
                        // Stored as sorted corners (x1, x2 and y1, y2), which SetMeasureInfo
                        // relies on when it computes width and height as differences.
                        areaInfo.XList.Add(x1);
                        areaInfo.XList.Add(x2);
                        areaInfo.YList.Add(y1);
                        areaInfo.YList.Add(y2);
                        break;
                    // Ellipse: handled exactly like the rectangle, storing the sorted corners of
                    // its bounding box.
                    case GraphicsBase.GraphicsTypes.Ellipse:
                        GraphicsEllipse ge = graphics as GraphicsEllipse;
                        areaInfo.Type = SDK_SHAPE_TYPE.SDK_SHAPEID_ELLIPSE;
                        if (ge.Left > ge.Right)
                        {
                            x = ge.Right;
                            x1 = ge.Right;
                            x2 = ge.Left;
                        }
                        else
                        {
                            x = ge.Left;
                            x1 = ge.Left;
                            x2 = ge.Right;
                        }

                        if (x + w > drawingCanvas.ActualWidth)
                        {
                            x = drawingCanvas.ActualWidth - w;
                        }
                        if (ge.Top > ge.Bottom)
                        {
                            y = ge.Bottom - h;
                            y1 = ge.Bottom;
                            y2 = ge.Top;
                        }
                        else
                        {
                            y = ge.Top - h;
                            y1 = ge.Top;
                            y2 = ge.Bottom;
                        }

                        if (y < 0)
                        {
                            y = 0;
                        }
                        areaInfo.XList.Add(x1);
                        areaInfo.XList.Add(x2);
                        areaInfo.YList.Add(y1);
                        areaInfo.YList.Add(y2);
                        break;
                    // Polygon: the label goes at the first vertex, pulled back inside the canvas.
                    // The bounding box comes from scanning every vertex, with the minimum seeded
                    // at (`_rawWidth`, `_rawHeight`) and the maximum at (0, 0).
                    case GraphicsBase.GraphicsTypes.PolyLine:
                        Point[] ps = (graphics as GraphicsPolyLine).GetPoints();
                        areaInfo.Type = SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON;
                        if (ps[0].X + w > drawingCanvas.ActualWidth)
                        {
                            x = drawingCanvas.ActualWidth - w;
                        }
                        else
                        {
                            x = ps[0].X;
                        }
                        if (ps[0].Y + h > drawingCanvas.ActualHeight)
                        {
                            y = drawingCanvas.ActualHeight - h;
                        }
                        else
                        {
                            y = ps[0].Y;
                        }
                        x1 = _rawWidth;
                        y1 = _rawHeight;
                        x2 = 0;
                        y2 = 0;
                        for (int j = 0; j < ps.Length; j++)
                        {
                            if (ps[j].X > x2)
                            {
                                x2 = ps[j].X;
                            }
                            if (ps[j].X < x1)
                            {
                                x1 = ps[j].X;
                            }
                            if (ps[j].Y > y2)
                            {
                                y2 = ps[j].Y;
                            }
                            if (ps[j].Y < y1)
                            {
                                y1 = ps[j].Y;
                            }
                            areaInfo.XList.Add(ps[j].X);
                            areaInfo.YList.Add(ps[j].Y);
                        }
                        break;
                }

                // GetAreaName returns the lowest free name for the type and the index that keeps
                // AreaList grouped by type; a reference rectangle gets an empty name and index -1.
                string name = string.Empty;
                int loc = 0;
                GetAreaName(areaInfo.Type, out name, out loc);
                areaInfo.Name = name;
                areaInfo.NameX = x;
                areaInfo.NameY = y;
                areaInfo.GraphicsId = graphics.Id;
                // Reference rectangles stay out of AreaList, so the -1 index is never passed to
                // Insert.
                if (!PulRawChked)
                {
                    AreaList.Insert(loc, areaInfo);
                }

                // The map entry and both event hooks are added for every new area, including
                // reference rectangles.
                _areaGraphicsDic.Add(graphics, areaInfo);
                areaInfo.SetNameEventHandler += new EventHandler(OnSetAreaName);
                areaInfo.SelectedEventHandler += new EventHandler(OnSelectedArea);
                // Scan limits are clamped to the last canvas pixel. Every integer point of the
                // bounding box is tested with the shape's Contains, and the hits form the pixel
                // set used for temperatures. Example: a box from (10,10) to (12,11) tests 3 × 2 =
                // 6 points; starting values are truncated by the int cast.
                Double maxX = x2 >= drawingCanvas.ActualWidth ? drawingCanvas.ActualWidth - 1 : x2;
                Double maxY = y2 >= drawingCanvas.ActualHeight ? drawingCanvas.ActualHeight - 1 : y2;
                for (int i = (Int32)x1; i <= maxX; i++)
                {
                    for (int j = (Int32)y1; j <= maxY; j++)
                    {
                        Point point = new Point(i, j);
                        if (graphics.Contains(point))
                        {
                            areaInfo.Points.Add(point);
                        }
                    }
                }

                // Reads max, min, average and their positions from `afTemp`. It returns without
                // touching the area when the handle is closed or the pixel set is empty.
                GetAreaTemperatureInfo(areaInfo);

                if (!PulRawChked)
                {
                    // Spots get no triangles. Other areas get a red triangle at the hottest pixel
                    // and a blue one at the coldest, tied to the shape through RelateId so that
                    // CascadeDelete and GetGraphicsByRelateId find them. A coordinate of -1 or
                    // below means no position, and that triangle is skipped.
                    if (areaInfo.Type != SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT)
                    {
                        Double size = AreaTriangleSize;
                        if (areaInfo.MaxPos.X > -1)
                        {
                            if (areaInfo.MaxPos.Y > -1)
                            {
                                GraphicsTriangle triangle = new GraphicsTriangle(areaInfo.MaxPos, size, true, drawingCanvas.LineWidth, Color.FromRgb(255, 0, 0), drawingCanvas.ActualScale);
                                triangle.RelateId = areaInfo.GraphicsId;
                                drawingCanvas.graphicsList.Add(triangle);
                            }
                        }
                        if (areaInfo.MinPos.X > -1)
                        {
                            if (areaInfo.MinPos.Y > -1)
                            {
                                GraphicsTriangle triangle = new GraphicsTriangle(areaInfo.MinPos, size, false, drawingCanvas.LineWidth, Color.FromRgb(0, 0, 255), drawingCanvas.ActualScale);
                                triangle.RelateId = areaInfo.GraphicsId;
                                drawingCanvas.graphicsList.Add(triangle);
                            }
                        }
                    }
                    // Shows the generated name on the shape itself.
                    graphics.GraphicsName = areaInfo.Name;
                }
                else
                {
                    // Reference rectangle: its min and max become a manual AGC range. GetAGCInfo
                    // then reads the range back from the SDK, which also recomputes the slider
                    // percentages.
                    WideLowerTemp = areaInfo.MinTemp;
                    WideUpperTemp = areaInfo.MaxTemp;
                    WideTempAuto = false;
                    SetAGCInfo(false, areaInfo.MaxTemp, areaInfo.MinTemp, false);
                    GetAGCInfo();
                }

                drawingCanvas.RefreshClip();
            }
            else
            {
                // Pointer tool: any selected graphic may have been moved or resized, so each one
                // is handled in turn.
                foreach (GraphicsBase graphics in drawingCanvas.graphicsList)
                {
                    if (graphics.IsSelected)
                    {
                        // Triangles and images are never areas themselves, so they are skipped.
                        if(graphics.GetGraphicsType() == GraphicsBase.GraphicsTypes.Triangle || graphics.GetGraphicsType() == GraphicsBase.GraphicsTypes.Image)
                        {
                            continue;
                        }
                        // A selected label was dragged, so its new Left/Top becomes the area's
                        // stored label position. First throws when no area has the label's
                        // RelateId, and the catch skips that label.
                        if (graphics.GetGraphicsType() == GraphicsBase.GraphicsTypes.TextBlock)
                        {
                            GraphicsTextBlock text = (GraphicsTextBlock)graphics;
                            AreaViewModel textArea = null;
                            try
                            {
                                textArea = AreaList.First(a => a.GraphicsId == text.RelateId);
                            }
                            catch (Exception )
                            {
                                continue;
                            }
                            if (textArea != null)
                            {
                                textArea.NameX = text.Left;
                                textArea.NameY = text.Top;
                            }
                            continue;
                        }
                        AreaViewModel area = null;
                        // The reference rectangle is found in AreaVMList; every other shape is
                        // looked up in AreaList by GraphicsId and skipped when no area has it.
                        if (PulRawChked && AreaVMList.Count == 1 && AreaVMList[0].GraphicsId == graphics.Id)
                        {
                            if(AreaVMList.Count == 1)
                            {
                                area = AreaVMList[0];
                            }
                        }
                        else
                        {
                            try
                            {
                                area = AreaList.First(a => a.GraphicsId == graphics.Id);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        // set these to -1,-1 to avoid Point is not a valid value for MaxTemp message
                        area.MaxPos = new Point(-1, -1);
                        area.MinPos = new Point(-1, -1);
                        // Vertex lists are rebuilt from the shape's current geometry.
                        area.XList.Clear();
                        area.YList.Clear();
                        // On this path the label box is assumed to be 80 × 30 for lines,
                        // rectangles, ellipses and polygons; the cross case resets it to 28 × 14.
                        double w = 80;
                        double h = 30;
                        double x = 0;
                        double y = 0;
                        double x1 = 0;
                        double y1 = 0;
                        double x2 = 0;
                        double y2 = 0;

                        // Each case repeats the placement and bounding rules of the creation
                        // branch, applied to the moved or resized shape.
                        switch (graphics.GetGraphicsType())
                        {
                            case GraphicsBase.GraphicsTypes.Cross:
                                GraphicsCross cg = graphics as GraphicsCross;
                                w = 28;
                                h = 14;
                                if (cg.Center.X + w / 2 > drawingCanvas.ActualWidth)
                                {
                                    x = drawingCanvas.ActualWidth - w / 2;
                                }
                                else if (cg.Center.X - h / 2 < 0)
                                {
                                    x = 0;
                                }
                                else
                                {
                                    x = cg.Center.X - h / 2;
                                }

                                if (cg.Center.Y - h - 10 < 0)
                                {
                                    y = cg.Center.Y + 10;
                                }
                                else
                                {
                                    y = cg.Center.Y - 10 - h;
                                }
                                x2 = x1 = cg.Center.X;
                                y2 = y1 = cg.Center.Y;
                                area.XList.Add(cg.Center.X);
                                area.YList.Add(cg.Center.Y);
                                break;
                            case GraphicsBase.GraphicsTypes.Line:
                                GraphicsLine lg = graphics as GraphicsLine;
                                if (lg.Start.X > lg.End.X)
                                {
                                    x1 = lg.End.X;
                                    x2 = lg.Start.X;
                                    x = (lg.Start.X - lg.End.X - w) / 2 + lg.End.X;
                                }
                                else
                                {
                                    x1 = lg.Start.X;
                                    x2 = lg.End.X;
                                    x = lg.Start.X + (lg.End.X - lg.Start.X - w) / 2;
                                }
                                if (x + w > drawingCanvas.ActualWidth)
                                {
                                    x = drawingCanvas.ActualWidth - w;
                                }
                                else if (x < 0)
                                {
                                    x = lg.Start.X < lg.End.X ? lg.Start.X + 2 : lg.End.X + 2;
                                }

                                if (lg.Start.Y > lg.End.Y)
                                {
                                    y1 = lg.End.Y;
                                    y2 = lg.Start.Y;
                                    y = lg.End.Y + (lg.Start.Y - lg.End.Y - h) / 2;
                                }
                                else
                                {
                                    y1 = lg.Start.Y;
                                    y2 = lg.End.Y;
                                    y = lg.Start.Y + (lg.End.Y - lg.Start.Y - h) / 2;
                                }
                                if (y + h > drawingCanvas.ActualHeight)
                                {
                                    y = drawingCanvas.ActualHeight - h;
                                }
                                else if (y < 0)
                                {
                                    y = lg.Start.Y < lg.End.Y ? lg.Start.Y + 2 : lg.End.Y + 2;
                                }
                                area.XList.Add(lg.Start.X);
                                area.XList.Add(lg.End.X);
                                area.YList.Add(lg.Start.Y);
                                area.YList.Add(lg.End.Y);
                                break;
                            case GraphicsBase.GraphicsTypes.Rectangle:
                                GraphicsRectangle gr = graphics as GraphicsRectangle;
                                if (gr.Left > gr.Right)
                                {
                                    x = gr.Right;
                                    x1 = gr.Right;
                                    x2 = gr.Left;
                                }
                                else
                                {
                                    x = gr.Left;
                                    x1 = gr.Left;
                                    x2 = gr.Right;
                                }

                                if (x + w > drawingCanvas.ActualWidth)
                                {
                                    x = drawingCanvas.ActualWidth - w;
                                }
                                if (gr.Top > gr.Bottom)
                                {
                                    y = gr.Bottom - h;
                                    y1 = gr.Bottom;
                                    y2 = gr.Top;
                                }
                                else
                                {
                                    y = gr.Top - h;
                                    y1 = gr.Top;
                                    y2 = gr.Bottom;
                                }

                                if (y < 0)
                                {
                                    y = 0;
                                }
                                area.XList.Add(x1);
                                area.XList.Add(x2);
                                area.YList.Add(y1);
                                area.YList.Add(y2);
                                break;
                            case GraphicsBase.GraphicsTypes.Ellipse:
                                GraphicsEllipse ge = graphics as GraphicsEllipse;
                                if (ge.Left > ge.Right)
                                {
                                    x = ge.Right;
                                    x1 = ge.Right;
                                    x2 = ge.Left;
                                }
                                else
                                {
                                    x = ge.Left;
                                    x1 = ge.Left;
                                    x2 = ge.Right;
                                }

                                if (x + w > drawingCanvas.ActualWidth)
                                {
                                    x = drawingCanvas.ActualWidth - w;
                                }
                                if (ge.Top > ge.Bottom)
                                {
                                    y = ge.Bottom - h;
                                    y1 = ge.Bottom;
                                    y2 = ge.Top;
                                }
                                else
                                {
                                    y = ge.Top - h;
                                    y1 = ge.Top;
                                    y2 = ge.Bottom;
                                }

                                if (y < 0)
                                {
                                    y = 0;
                                }
                                area.XList.Add(x1);
                                area.XList.Add(x2);
                                area.YList.Add(y1);
                                area.YList.Add(y2);
                                break;
                            case GraphicsBase.GraphicsTypes.PolyLine:
                                Point[] ps = (graphics as GraphicsPolyLine).GetPoints();
                                if (ps[0].X + w > drawingCanvas.ActualWidth)
                                {
                                    x = drawingCanvas.ActualWidth - w;
                                }
                                else
                                {
                                    x = ps[0].X;
                                }
                                if (ps[0].Y + h > drawingCanvas.ActualHeight)
                                {
                                    y = drawingCanvas.ActualHeight - h;
                                }
                                else
                                {
                                    y = ps[0].Y;
                                }
                                x1 = _rawWidth;
                                y1 = _rawHeight;
                                x2 = 0;
                                y2 = 0;
                                for (int j = 0; j < ps.Length; j++)
                                {
                                    if (ps[j].X > x2)
                                    {
                                        x2 = ps[j].X;
                                    }
                                    if (ps[j].X < x1)
                                    {
                                        x1 = ps[j].X;
                                    }
                                    if (ps[j].Y > y2)
                                    {
                                        y2 = ps[j].Y;
                                    }
                                    if (ps[j].Y < y1)
                                    {
                                        y1 = ps[j].Y;
                                    }
                                    area.XList.Add(ps[j].X);
                                    area.YList.Add(ps[j].Y);
                                }
                                break;
                        }

                        // The old pixel set is discarded before the rescan, so a moved area keeps
                        // no points from its previous place.
                        area.Points.Clear();
                        Double maxX = x2 >= drawingCanvas.ActualWidth ? drawingCanvas.ActualWidth - 1 : x2;
                        Double maxY = y2 >= drawingCanvas.ActualHeight ? drawingCanvas.ActualHeight - 1 : y2;
                        for (int i = (Int32)x1; i <= maxX; i++)
                        {
                            for (int j = (Int32)y1; j <= maxY; j++)
                            {
                                Point point = new Point(i, j);
                                if (graphics.Contains(point))
                                {
                                    area.Points.Add(point);
                                }
                            }
                        }

                        // MaxPos and MinPos were reset to (-1,-1) above, so an empty or failed
                        // lookup leaves them there and the triangles below are not moved.
                        GetAreaTemperatureInfo(area);

                        // Ordinary areas move their triangles. The reference rectangle instead
                        // updates the AGC range, without the GetAGCInfo read-back used when it was
                        // created.
                        if (!PulRawChked || (AreaVMList.Count != 1 || AreaVMList[0].GraphicsId != graphics.Id))
                        {
                            foreach (GraphicsBase graphicsT in GetGraphicsByRelateId(drawingCanvas, graphics.Id))
                            {
                                if (graphicsT.GetGraphicsType() == GraphicsBase.GraphicsTypes.Triangle)
                                {
                                    if (area.Type != SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT)
                                    {
                                        GraphicsTriangle triangle = graphicsT as GraphicsTriangle;
                                        // Triangles are told apart by colour: a red channel above
                                        // 0 marks the maximum and a blue channel above 0 the
                                        // minimum, matching the colours used when they were
                                        // created.
                                        if (triangle.TriangleColor.R > 0)
                                        {
                                            if (area.MaxPos.X > -1)
                                            {
                                                if (area.MaxPos.Y > -1)
                                                {
                                                    triangle.Move(area.MaxPos.X, area.MaxPos.Y);
                                                }
                                            }
                                        }
                                        else if (triangle.TriangleColor.B > 0)
                                        {
                                            if (area.MinPos.X > -1)
                                            {
                                                if (area.MinPos.Y > -1)
                                                {
                                                    triangle.Move(area.MinPos.X, area.MinPos.Y);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            WideLowerTemp = area.MinTemp;
                            WideUpperTemp = area.MaxTemp;
                            WideTempAuto = false;
                            SetAGCInfo(false, area.MaxTemp, area.MinTemp, false);
                        }
                    }
                }
                drawingCanvas.RefreshClip();
            }
            // Reached on both tool paths unless an early return fired, and marks the document
            // unsaved.
            Saved = false;
        }

        /// <summary>
        /// Deletes the shape with the given Id without asking. It first makes that shape the only
        /// selected one and removes its markers and area entry as OnDeleteGraphicsCommandExecute
        /// does; then the same Delete call used on selections elsewhere removes it. If no graphic
        /// has the Id it returns before Delete, but the other graphics have already been
        /// deselected.
        /// </summary>
        public void DeleteShapeByID(DrawingCanvas drawingCanvas, int shapeid)
        {
            if (drawingCanvas.graphicsList.Count == 0)
            {
                return;
            }
            List<GraphicsBase> selectedList = new List<GraphicsBase>();
            for (int i = 0; i < drawingCanvas.graphicsList.Count; i++)
            {
                GraphicsBase graphics = (GraphicsBase)drawingCanvas.graphicsList[i];
                if (graphics.Id == shapeid)
                {
                    if (!graphics.IsSelected)
                    {
                        graphics.IsSelected = true;
                    }
                    selectedList.Add(graphics);
                }
                else
                {
                    if (graphics.IsSelected)
                    {
                        graphics.IsSelected = false;
                    }
                }
            }
            if (selectedList.Count == 0)
            {
                return;
            }

            foreach (var item in selectedList)
            {
                if (_areaGraphicsDic.ContainsKey(item))
                {
                    CascadeDelete(drawingCanvas, item.Id);
                    _areaGraphicsDic[item].SetNameEventHandler -= OnSetAreaName;
                    AreaList.Remove(_areaGraphicsDic[item]);
                    _areaGraphicsDic.Remove(item);
                }
            }
            selectedList.Clear();
            drawingCanvas.Delete();

            Saved = false;
        }

        /// <summary>
        /// Copies an area's new name onto its shape. The shape is found by counting the area's
        /// position among the map's values and taking the key at the same position. This works
        /// because a Dictionary enumerates Keys and Values in matching order. If the sender is not
        /// in the map, i ends equal to the count and ElementAt throws.
        /// </summary>
        public void OnSetAreaName(object sender, EventArgs e)
        {
            if (sender is AreaViewModel)
            {
                AreaViewModel areaInfo = sender as AreaViewModel;

                int i = 0;
                foreach (AreaViewModel _areaInfo in _areaGraphicsDic.Values)
                {
                    if (areaInfo == _areaInfo)
                    {
                        break;
                    }
                    i++;
                }
                _areaGraphicsDic.Keys.ElementAt(i).GraphicsName = areaInfo.Name;
                Saved = false;
            }
        }

        /// <summary>
        /// Mirrors selection from the area list onto the canvas: the shape whose Id matches is
        /// selected and every other graphic is deselected. `_graphicsList` must already have been
        /// captured by an update command.
        /// </summary>
        public void OnSelectedArea(object sender, EventArgs e)
        {
            if (sender is AreaViewModel)
            {
                AreaViewModel areaInfo = sender as AreaViewModel;
                for (int i = _graphicsList.Count - 1; i > -1; i--)
                {
                    GraphicsBase graphic = (GraphicsBase)_graphicsList[i];
                    if (areaInfo.GraphicsId == graphic.Id)
                    {
                        graphic.IsSelected = true;
                    }
                    else
                    {
                        graphic.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the edited environment values to the SDK, then reads the temperature grid again
        /// and refreshes the image extremes and every area, so the new parameters show in all
        /// values.
        /// </summary>
        private void OnSetPictureBasicDataCommandExecute()
        {
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }
            SetPictureBasicData();
            // One value per raw cell; for example a 384 × 288 grid gives 110 592 floats.
            Int32 length = _rawWidth * _rawHeight;
            afTemp = new Single[length];
            if (IrAnalysisSDKHelper.IR_SDK_GetTemp(_lffHandle, (UInt32)length, afTemp) == 0)
            {
                // GetPictureMaxMinTempPoints reads the grid once more into a fresh `afTemp` before
                // scanning it for extremes.
                GetPictureMaxMinTempPoints();

                foreach (AreaViewModel areaInfo in AreaList)
                {
                    GetAreaTemperatureInfo(areaInfo);
                }
            }
            Saved = false;
        }
        #endregion

        #region Temperature Stream

        private RelayCommand<Visual> _saveLCRCmd;

        public RelayCommand<Visual> SaveLCRCmd
        {
            get
            {
                if (_saveLCRCmd == null)
                {
                    _saveLCRCmd = new RelayCommand<Visual>(OnSaveLCRCmdExecute);
                }
                return _saveLCRCmd;
            }
        }

        /// <summary>
        /// Save命令
        /// </summary>
        /// <param name="visual"></param>
        public void OnSaveLCRCmdExecute(Visual visual)
        {
            // Saves over the file that is currently open.
            SaveLCR(visual, _fileName);
        }

        /// <summary>
        /// Writes everything edited in the view back into the SDK record in a fixed order, then
        /// writes the file. The order is: the rendered canvas as the extended image, measurement
        /// shapes, GPS, display pan and zoom, fusion settings, AGC and palette. It refuses when no
        /// infrared bitmap was produced, and it needs FusionVMList to hold the entry GetFusionInfo
        /// adds on load.
        /// </summary>
        public void SaveLCR(Visual visual, string fileName,bool tip = true)
        {
            if (MagnificalInfraredSource == null)
            {
                FlatMessageBox.Show(Application.Current.FindResource("NotSave").ToString());
                return;
            }
            SetExtImageInfo(visual);
            SetMeasureInfo();
            SetGPSInfo();
            SetDisplayInfo();
            // Fusion values come from the first FusionVMList entry; the offsets are truncated to
            // Int16.
            SetFusionInfo(FusionVMList[0].Level, (Int16)FusionVMList[0].XOffset, (Int16)FusionVMList[0].YOffset, FusionVMList[0].ZoomFactor);

            // Passing save = true keeps SetAGCInfo from re-rendering the image in the middle of
            // the save.
            SetAGCInfo(WideTempAuto, WideUpperTemp, WideLowerTemp, true);
            SetColorPaleteIndex(PaletteIndex);
            // Saved becomes true only when the write succeeded.
            if (OnSaveCommandExecute(fileName, tip))
            {
                Saved = true;
            }
        }

        /// <summary>
        /// 保存为另一张图命令
        /// </summary>
        public RelayCommand<Visual> SaveAsCmd
        {
            get
            {
                if(_saveAsCmd == null)
                {
                    _saveAsCmd = new RelayCommand<Visual>(OnSaveAsCmdExecute);
                }
                return _saveAsCmd;
            }
        }

        private RelayCommand<Visual> _saveAsCmd;

        /// <summary>
        /// Asks for a target path and saves there through SaveLCR; cancelling the dialog leaves
        /// everything unchanged.
        /// </summary>
        private void OnSaveAsCmdExecute(Visual visual)
        {
            if (ImageSource == null)
            {
                FlatMessageBox.Show(Application.Current.FindResource("NotSave").ToString());
                return;
            }
            String fileToSaveFullPath = "";
            System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();
            saveFileDlg.Filter = "lcr file|*.jpg";
            saveFileDlg.FilterIndex = 0;
            saveFileDlg.RestoreDirectory = true;
            if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileToSaveFullPath = saveFileDlg.FileName;
                SaveLCR(visual, fileToSaveFullPath);
            }
        }

        /// <summary>
        /// 保存到文件
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="tip"></param>
        /// <returns>是否已写入文件</returns>
        private Boolean OnSaveCommandExecute(String filename,bool tip)
        {
            // Returns true only when IR_SDK_Write reports 0. Any exception is swallowed and
            // reported as false. On success, OnSaved subscribers receive the composite image
            // captured by SetExtImageInfo, and a message is shown when tip is true.
            try
            {
                int result = IrAnalysisSDKHelper.IR_SDK_Write(_lffHandle, filename);
                if (result == 0)
                {
                    if (OnSaved != null)
                        OnSaved(ExtImageSource);
                    if (tip)
                        FlatMessageBox.Show(Application.Current.FindResource("SavePicDemo").ToString());
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Raised after a successful write with ExtImageSource as the argument.
        /// </summary>
        public event Action<ImageSource> OnSaved;

        private RelayCommand _ExportTIFFCmd;

        public RelayCommand ExportTIFFCmd => _ExportTIFFCmd ?? (_ExportTIFFCmd = new RelayCommand((s) => { OnExportTIFFCmdExe(); }));

        /// <summary>
        /// Writes a file that starts with the 8 bytes of the head array, then the raw temperature
        /// floats, then a block of hand-built 12-byte entries. Bytes 4–7 hold the combined length
        /// of header and floats, which is where the appended entries begin. The visible picture at
        /// `_fileName` is converted to TIFF only so that its first two bytes can be checked. The
        /// entry block and the output file are produced only when those bytes match the first two
        /// bytes of head.
        /// </summary>
        private void OnExportTIFFCmdExe()
        {
            if (MagnificalInfraredSource == null)
            {
                FlatMessageBox.Show(Application.Current.FindResource("NotSave").ToString());
                return;
            }

            //新建临时文件夹
            string tempFolder = AppDomain.CurrentDomain.BaseDirectory + "TiffTemp";
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);

            String fileToSaveFullPath = "";
            System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();
            // The default file name is the current local time formatted as yyyyMMddHHmmss.
            saveFileDlg.FileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            saveFileDlg.Filter = "tiff file (*.tiff)|*.tiff";
            saveFileDlg.FilterIndex = 0;
            saveFileDlg.RestoreDirectory = true;

            if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileToSaveFullPath = saveFileDlg.FileName;

                //保存可见光图片到临时文件夹
                System.Drawing.Bitmap bitmap = ((System.Drawing.Bitmap)System.Drawing.Bitmap.FromFile(this._fileName));
                // A Guid-named temporary file in TiffTemp keeps separate exports from colliding;
                // it is deleted after the export.
                string filepath = System.Guid.NewGuid().ToString("N");
                string outputTiffPath = tempFolder + "\\" + filepath + ".tiff";
                bitmap.Save(outputTiffPath, System.Drawing.Imaging.ImageFormat.Tiff);
                bitmap.Dispose();

                //获取可见光字节流
                var fileByte = System.IO.File.ReadAllBytes(outputTiffPath);

                byte[] head = new byte[]
                {
                     0x49, 0x49, 0x2a, 0x00, 0xff, 0xff, 0xff, 0xff
                };

                // Converts the whole `afTemp` grid to bytes through SystemHelper, so the export
                // carries every raw cell.
                byte[] bodys = SystemHelper.arrFloatToarrByte(afTemp);
                // Grows head so the float bytes follow its first 8 bytes; for example, a bodys
                // length of 76 800 makes head 76 808 bytes long.
                Array.Resize(ref head, head.Length + bodys.Length);
                System.Buffer.BlockCopy(bodys, 0, head, 8, bodys.Length);
                // Stores head.Length little-endian: the lowest byte first, each next byte shifted
                // right by 8 more bits. For 76 808, which is 0x00012C08, the bytes are 08 2C 01
                // 00.
                head[4] = (byte)(head.Length);
                head[5] = (byte)(head.Length >> 8);
                head[6] = (byte)(head.Length >> 16);
                head[7] = (byte)(head.Length >> 24);
                if (fileByte.Length > 0)
                {
                    bool littleEndian = false;
                    // Only the first two bytes of the converted visible file are compared.
                    if (fileByte[0] == 0x49 && fileByte[1] == 0x49)
                    {
                        littleEndian = true;
                    }
                    if (littleEndian)
                    {
                        // Appends a 2-byte value 5, equal to the number of 12-byte entries added
                        // after it, then the five entries and finally four zero bytes. In each
                        // entry the last four bytes are its value, written little-endian like the
                        // length above.
                        Array.Resize(ref head, head.Length + 2);
                        head[head.Length - 2] = 0x05;
                        head[head.Length - 1] = 0x00;

                        Array.Resize(ref head, head.Length + 12);
                        head[head.Length - 12] = 0xFE;
                        head[head.Length - 11] = 0x00;
                        head[head.Length - 10] = 0x04;
                        head[head.Length - 9] = 0x00;
                        head[head.Length - 8] = 0x01;
                        head[head.Length - 7] = 0x00;
                        head[head.Length - 6] = 0x00;
                        head[head.Length - 5] = 0x00;
                        head[head.Length - 4] = 0x00;
                        head[head.Length - 3] = 0x00;
                        head[head.Length - 2] = 0x00;
                        head[head.Length - 1] = 0x00;

                        Array.Resize(ref head, head.Length + 12);
                        head[head.Length - 12] = 0x00;
                        head[head.Length - 11] = 0x01;
                        head[head.Length - 10] = 0x04;
                        head[head.Length - 9] = 0x00;
                        head[head.Length - 8] = 0x01;
                        head[head.Length - 7] = 0x00;
                        head[head.Length - 6] = 0x00;
                        head[head.Length - 5] = 0x00;
                        // The value of this entry is the raw width; only its low two bytes can be
                        // non-zero, since `_rawWidth` is a UInt16.
                        head[head.Length - 4] = (byte)(this._rawWidth);
                        head[head.Length - 3] = (byte)(this._rawWidth >> 8);
                        head[head.Length - 2] = (byte)(this._rawWidth >> 16);
                        head[head.Length - 1] = (byte)(this._rawWidth >> 24);

                        Array.Resize(ref head, head.Length + 12);
                        head[head.Length - 12] = 0x01;
                        head[head.Length - 11] = 0x01;
                        head[head.Length - 10] = 0x04;
                        head[head.Length - 9] = 0x00;
                        head[head.Length - 8] = 0x01;
                        head[head.Length - 7] = 0x00;
                        head[head.Length - 6] = 0x00;
                        head[head.Length - 5] = 0x00;
                        // The value of this entry is the raw height, written the same way as the
                        // width.
                        head[head.Length - 4] = (byte)(this._rawHeight);
                        head[head.Length - 3] = (byte)(this._rawHeight >> 8);
                        head[head.Length - 2] = (byte)(this._rawHeight >> 16);
                        head[head.Length - 1] = (byte)(this._rawHeight >> 24);

                        Array.Resize(ref head, head.Length + 12);
                        head[head.Length - 12] = 0x11;
                        head[head.Length - 11] = 0x01;
                        head[head.Length - 10] = 0x04;
                        head[head.Length - 9] = 0x00;
                        head[head.Length - 8] = 0x01;
                        head[head.Length - 7] = 0x00;
                        head[head.Length - 6] = 0x00;
                        head[head.Length - 5] = 0x00;
                        head[head.Length - 4] = 8;
                        head[head.Length - 3] = 0x00;
                        head[head.Length - 2] = 0x00;
                        head[head.Length - 1] = 0x00;

                        Array.Resize(ref head, head.Length + 12);
                        head[head.Length - 12] = 0x17;
                        head[head.Length - 11] = 0x01;
                        head[head.Length - 10] = 0x04;
                        head[head.Length - 9] = 0x00;
                        head[head.Length - 8] = 0x01;
                        head[head.Length - 7] = 0x00;
                        head[head.Length - 6] = 0x00;
                        head[head.Length - 5] = 0x00;
                        // The value of the last entry is the byte length of the float block.
                        head[head.Length - 4] = (byte)(bodys.Length);
                        head[head.Length - 3] = (byte)(bodys.Length >> 8);
                        head[head.Length - 2] = (byte)(bodys.Length >> 16);
                        head[head.Length - 1] = (byte)(bodys.Length >> 24);

                        Array.Resize(ref head, head.Length + 4);
                        head[head.Length - 4] = 0x00;
                        head[head.Length - 3] = 0x00;
                        head[head.Length - 2] = 0x00;
                        head[head.Length - 1] = 0x00;

                        // FileMode.Create replaces an existing file, and the whole assembled
                        // buffer is written in one call.
                        FileStream fw = new FileStream(fileToSaveFullPath, FileMode.Create);
                        fw.Write(head, 0, head.Length);
                        fw.Close();
                    }
                }

                //判断临时文件是否有效
                if (File.Exists(outputTiffPath))
                    File.Delete(outputTiffPath);

                // The success message is shown once the temporary file has been removed.
                FlatMessageBox.Show(Application.Current.FindResource("SaveSucc").ToString());
            }
            
        }
        #endregion

        #region 获取条件状态
        /// <summary>
        /// 获取类型名称
        /// </summary>
        /// <param name="graphicsType"></param>
        /// <returns></returns>
        private void GetAreaName(SDK_SHAPE_TYPE graphicsType,out string name,out int location)
        {
            // Groups the existing areas by type, then picks the lowest unused number for the
            // requested type and an index that keeps AreaList grouped as lines, boxes, ellipses,
            // polygons, spots. Example: with Li1, Li2 and Re1 present, a new ellipse gets plus = 2
            // + 1 = 3 and is named El1 at index 3.
            List<AreaViewModel> pts = new List<AreaViewModel>();
            List<AreaViewModel> lis = new List<AreaViewModel>();
            List<AreaViewModel> res = new List<AreaViewModel>();
            List<AreaViewModel> ele = new List<AreaViewModel>();
            List<AreaViewModel> pos = new List<AreaViewModel>();
            foreach (AreaViewModel item in AreaList)
            {
                switch (item.Type)
                {
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_LINE:
                        lis.Add(item);
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_BOX:
                        res.Add(item);
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_ELLIPSE:
                        ele.Add(item);
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON:
                        pos.Add(item);
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT:
                        pts.Add(item);
                        break;
                }
            }
            name = "";
            location = -1;
            // Reference rectangles get no name and location -1.
            if (graphicsType == SDK_SHAPE_TYPE.LOCAL_SHAPE_PULRECT)
            {
                return;
            }
            int nValue = 1;
            int plus = 0;
            string head = "";
            List<AreaViewModel> sameTypeList;

            switch (graphicsType)
            {
                case SDK_SHAPE_TYPE.SDK_SHAPEID_LINE:
                    sameTypeList = lis;
                    head = "Li";
                    break;
                case SDK_SHAPE_TYPE.SDK_SHAPEID_BOX:
                    sameTypeList = res;
                    head = "Re";
                    plus = lis.Count;
                    break;
                case SDK_SHAPE_TYPE.SDK_SHAPEID_ELLIPSE:
                    sameTypeList = ele;
                    head = "El";
                    plus = lis.Count + res.Count;
                    break;
                case SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON:
                    sameTypeList = pos;
                    head = "Po";
                    plus = lis.Count + res.Count + ele.Count;
                    break;
                case SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT:
                    sameTypeList = pts;
                    head = "Pt";
                    plus = lis.Count + res.Count + ele.Count + pos.Count;
                    break;
                // Types not listed reuse the line group with an empty prefix, so their names are
                // plain numbers.
                default:
                    sameTypeList = lis;
                    break;
            }
            // Fills gaps: with Pt1 and Pt3 present, nValue stops at 2 and the new spot is named
            // Pt2 at index plus + 1.
            while (true)
            {
                if (!sameTypeList.Any(d => d.Name == string.Format("{0}{1}", head, nValue)))
                {
                    name = head + nValue.ToString();
                    location = plus + nValue - 1;
                    return;
                }
                ++nValue;
            }
        }

        /// <summary>
        /// Collects the triangles and labels whose RelateId matches a shape's Id; no other graphic
        /// types are returned.
        /// </summary>
        private List<GraphicsBase> GetGraphicsByRelateId(DrawingCanvas canvas, Int32 entityId)
        {
            List<GraphicsBase> graphicsList = new List<GraphicsBase>();
            foreach (var item in canvas.graphicsList)
            {
                GraphicsBase gb = (GraphicsBase)item;
                if(gb.GetGraphicsType() == GraphicsBase.GraphicsTypes.Triangle)
                {
                    var triangle = gb as GraphicsTriangle;
                    if(triangle.RelateId == entityId)
                    {
                        graphicsList.Add(gb);
                    }
                }
                else if(gb.GetGraphicsType() == GraphicsBase.GraphicsTypes.TextBlock)
                {
                    var textBlock = gb as GraphicsTextBlock;
                    if (textBlock.RelateId == entityId)
                    {
                        graphicsList.Add(gb);
                    }
                }
            }
            return graphicsList;
        }

        /// <summary>
        /// 级联删除
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="graphicsId"></param>
        public void CascadeDelete(DrawingCanvas canvas,Int32 graphicsId)
        {
            // Walks backwards so that RemoveAt does not shift items not yet visited. Only labels
            // and triangles tied to the Id are removed; the shape itself stays for the caller's
            // Delete.
            for (int i = canvas.graphicsList.Count - 1; i > -1; i--)
            {
                GraphicsBase graphics = (GraphicsBase)canvas.graphicsList[i];
                if (graphics.GetGraphicsType() == GraphicsBase.GraphicsTypes.TextBlock)
                {
                    var textBlock = graphics as GraphicsTextBlock;
                    if (textBlock.RelateId == graphicsId)
                    {
                        canvas.graphicsList.RemoveAt(i);
                    }
                }
                else if (graphics.GetGraphicsType() == GraphicsBase.GraphicsTypes.Triangle)
                {
                    var triangle = graphics as GraphicsTriangle;
                    if (triangle.RelateId == graphicsId)
                    {
                        canvas.graphicsList.RemoveAt(i);
                    }
                }
            }
        }
        #endregion

        #region 画板上画图操作

        /// <summary>
        /// Rebuilds the canvas from AreaList after an image load. Every existing graphic is
        /// cleared; then each area's shape is recreated from its stored vertices, its GraphicsId
        /// updated to the new shape's Id, its pixels rescanned, its temperatures read and its
        /// triangles added. Nothing happens when the canvas has no size, there is no infrared
        /// image, or AreaList is empty.
        /// </summary>
        private void LoadGraphicsToCanvas(DrawingCanvas drawingCanvas)
        {
            if(drawingCanvas.Width <= 0 || drawingCanvas.Height <= 0)
            {
                return;
            }
            if(MagnificalInfraredSource == null)
            {
                return;
            }
            if (AreaList.Count == 0)
            {
                return;
            }
            // Clearing first means any graphics present before the rebuild are removed from the
            // canvas.
            drawingCanvas.graphicsList.Clear();
            for (int i = 0; i < AreaList.Count; i++)
            {
                AreaViewModel areaInfo = AreaList[i];
                // Label positions come from the stored NameX/NameY and are only clamped back
                // inside the canvas.
                Double w = 80;
                Double h = 30;
                Double x = 0;
                Double y = 0;
                Double x1 = 0;
                Double y1 = 0;
                Double x2 = 0;
                Double y2 = 0;
                switch (areaInfo.Type)
                {
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT:
                        // Spot: the cross is built at the single stored vertex using the current
                        // CrossSize.
                        GraphicsCross cwg = new GraphicsCross(new Point(areaInfo.XList[0], areaInfo.YList[0]), CrossSize, drawingCanvas.LineWidth, drawingCanvas.ObjectColor,drawingCanvas.ActualScale);
                        // The area's GraphicsId is updated to the new shape's Id, so later lookups
                        // by Id and the triangles' RelateId point to this shape.
                        areaInfo.GraphicsId = cwg.Id;
                        drawingCanvas.graphicsList.Add(cwg);
                        x2 = x1 = cwg.Center.X;
                        y2 = y1 = cwg.Center.Y;
                        x = areaInfo.NameX;
                        y = areaInfo.NameY;
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_LINE:
                        Point p1 = new Point(areaInfo.XList[0], areaInfo.YList[0]);
                        Point p2 = new Point(areaInfo.XList[1], areaInfo.YList[1]);
                        GraphicsLine lg = new GraphicsLine(p1, p2, drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale);
                        areaInfo.GraphicsId = lg.Id;
                        drawingCanvas.graphicsList.Add(lg);
                        if (lg.Start.X > lg.End.X)
                        {
                            x1 = lg.End.X;
                            x2 = lg.Start.X;
                            x = areaInfo.NameX;
                        }
                        else
                        {
                            x1 = lg.Start.X;
                            x2 = lg.End.X;
                            x = areaInfo.NameX;
                        }
                        if (x + w > drawingCanvas.ActualWidth)
                        {
                            x = drawingCanvas.ActualWidth - w;
                        }
                        else if (x < 0)
                        {
                            x = lg.Start.X < lg.End.X ? lg.Start.X + 2 : lg.End.X + 2;
                        }

                        if (lg.Start.Y > lg.End.Y)
                        {
                            y1 = lg.End.Y;
                            y2 = lg.Start.Y;
                            y = areaInfo.NameY;
                        }
                        else
                        {
                            y1 = lg.Start.Y;
                            y2 = lg.End.Y;
                            y = areaInfo.NameY;
                        }
                        if (y + h > drawingCanvas.ActualHeight)
                        {
                            y = drawingCanvas.ActualHeight - h;
                        }
                        else if (y < 0)
                        {
                            y = lg.Start.Y < lg.End.Y ? lg.Start.Y + 2 : lg.End.Y + 2;
                        }
                        break;
                    // Box: built from the two stored corners in stored order, with the bounds then
                    // read back from the new shape.
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_BOX:
                        Double px1 = areaInfo.XList[0];
                        Double py1 = areaInfo.YList[0];
                        Double px2 = areaInfo.XList[1];
                        Double py2 = areaInfo.YList[1];
                        GraphicsRectangle gr = new GraphicsRectangle(px1, py1, px2, py2, drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale);
                        areaInfo.GraphicsId = gr.Id;
                        drawingCanvas.graphicsList.Add(gr);
                        if (gr.Left > gr.Right)
                        {
                            x = areaInfo.NameX;
                            x1 = gr.Right;
                            x2 = gr.Left;
                        }
                        else
                        {
                            x = areaInfo.NameX;
                            x1 = gr.Left;
                            x2 = gr.Right;
                        }

                        if (x + w > drawingCanvas.ActualWidth)
                        {
                            x = drawingCanvas.ActualWidth - w;
                        }
                        if (gr.Top > gr.Bottom)
                        {
                            y = areaInfo.NameY;
                            y1 = gr.Bottom;
                            y2 = gr.Top;
                        }
                        else
                        {
                            y = areaInfo.NameY;
                            y1 = gr.Top;
                            y2 = gr.Bottom;
                        }

                        if (y < 0)
                        {
                            y = 0;
                        }
                        break;
                    // Ellipse: built from its two stored bounding corners exactly like the box.
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_ELLIPSE:
                        Double ex1 = areaInfo.XList[0];
                        Double ey1 = areaInfo.YList[0];
                        Double ex2 = areaInfo.XList[1];
                        Double ey2 = areaInfo.YList[1];
                        GraphicsEllipse ge = new GraphicsEllipse(ex1, ey1, ex2, ey2, drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale);
                        areaInfo.GraphicsId = ge.Id;
                        drawingCanvas.graphicsList.Add(ge);
                        if (ge.Left > ge.Right)
                        {
                            x = areaInfo.NameX;
                            x1 = ge.Right;
                            x2 = ge.Left;
                        }
                        else
                        {
                            x = areaInfo.NameX;
                            x1 = ge.Left;
                            x2 = ge.Right;
                        }

                        if (x + w > drawingCanvas.ActualWidth)
                        {
                            x = drawingCanvas.ActualWidth - w;
                        }
                        if (ge.Top > ge.Bottom)
                        {
                            y = areaInfo.NameY;
                            y1 = ge.Bottom;
                            y2 = ge.Top;
                        }
                        else
                        {
                            y = areaInfo.NameY;
                            y1 = ge.Top;
                            y2 = ge.Bottom;
                        }

                        if (y < 0)
                        {
                            y = 0;
                        }
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON:
                        // Vertices are copied into a point array, and the bounding box uses the
                        // same seeds as the mouse-up path.
                        if (areaInfo.XList.Count > 0)
                        {
                            Point[] psl = new Point[areaInfo.XList.Count];
                            for (int j = 0; j < areaInfo.XList.Count; j++)
                            {
                                psl[j].X = areaInfo.XList[j];
                                psl[j].Y = areaInfo.YList[j];
                            }
                            GraphicsPolyLine pl = new GraphicsPolyLine(psl, drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale);
                            areaInfo.GraphicsId = pl.Id;
                            drawingCanvas.graphicsList.Add(pl);
                            if (psl[0].X + w > drawingCanvas.ActualWidth)
                            {
                                x = drawingCanvas.ActualWidth - w;
                            }
                            else
                            {
                                x = psl[0].X;
                            }
                            if (psl[0].Y + h > drawingCanvas.ActualHeight)
                            {
                                y = drawingCanvas.ActualHeight - h;
                            }
                            else
                            {
                                y = psl[0].Y;
                            }
                            x1 = _rawWidth;
                            y1 = _rawHeight;
                            x2 = 0;
                            y2 = 0;
                            for (int j = 0; j < psl.Length; j++)
                            {
                                if (psl[j].X > x2)
                                {
                                    x2 = psl[j].X;
                                }
                                if (psl[j].X < x1)
                                {
                                    x1 = psl[j].X;
                                }
                                if (psl[j].Y > y2)
                                {
                                    y2 = psl[j].Y;
                                }
                                if (psl[j].Y < y1)
                                {
                                    y1 = psl[j].Y;
                                }
                            }
                        }
                        break;
                }
                areaInfo.SetNameEventHandler += new EventHandler(OnSetAreaName);
                areaInfo.SelectedEventHandler += new EventHandler(OnSelectedArea);
                // The shape just added is the last item of graphicsList, so it is taken from there
                // to register in the map and to test pixels.
                GraphicsBase gb = (GraphicsBase)drawingCanvas.graphicsList[drawingCanvas.graphicsList.Count - 1];
                _areaGraphicsDic.Add(gb, areaInfo);
                gb.GraphicsName = areaInfo.Name;
                // Same rasterisation as on mouse-up: each integer point of the bounding box that
                // the shape contains joins the area's pixel set.
                for (int j = (Int32)x1; j <= x2; j++)
                {
                    for (int k = (Int32)y1; k <= y2; k++)
                    {
                        Point point = new Point(j, k);
                        if (gb.Contains(point))
                        {
                            areaInfo.Points.Add(point);
                        }
                    }
                }
                GetAreaTemperatureInfo(areaInfo);

                // Same marker rule as on creation: a red triangle at the maximum and a blue one at
                // the minimum, sized by AreaTriangleSize and tied by RelateId.
                if (areaInfo.Type != SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT)
                {
                    if (areaInfo.MaxPos.X > -1)
                    {
                        if (areaInfo.MaxPos.Y > -1)
                        {
                            GraphicsTriangle triangle = new GraphicsTriangle(areaInfo.MaxPos, AreaTriangleSize, true, drawingCanvas.LineWidth, Color.FromRgb(255, 0, 0), drawingCanvas.ActualScale);
                            triangle.RelateId = areaInfo.GraphicsId;
                            drawingCanvas.graphicsList.Add(triangle);
                        }
                    }
                    if (areaInfo.MinPos.X > -1)
                    {
                        if (areaInfo.MinPos.Y > -1)
                        {
                            GraphicsTriangle triangle = new GraphicsTriangle(areaInfo.MinPos, AreaTriangleSize, false, drawingCanvas.LineWidth, Color.FromRgb(0, 0, 255), drawingCanvas.ActualScale);
                            triangle.RelateId = areaInfo.GraphicsId;
                            drawingCanvas.graphicsList.Add(triangle);
                        }
                    }
                }
            }
            drawingCanvas.RefreshClip();
        }

        /// <summary>
        /// 加载画图的数据
        /// </summary>
        public void LoadTemperatureToArea()
        {
            // Computes pixel sets without a canvas by rebuilding each shape as a WPF Geometry and
            // keeping each integer point of its bounding box for which FillContains is true. Spots
            // keep their single point, because gy stays null and the box is that one point. A
            // polygon without vertices leaves the box at 0 and adds point (0,0).
            for (int i = 0; i < AreaList.Count; i++)
            {
                AreaViewModel areaInfo = AreaList[i];
                Double x1 = 0;
                Double y1 = 0;
                Double x2 = 0;
                Double y2 = 0;
                Geometry gy = null;

                switch (areaInfo.Type)
                {
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT:
                        Point p = new Point(areaInfo.XList[0], areaInfo.YList[0]);
                        x2 = x1 = p.X;
                        y2 = y1 = p.Y;
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_LINE:
                        Point p1 = new Point(areaInfo.XList[0], areaInfo.YList[0]);
                        Point p2 = new Point(areaInfo.XList[1], areaInfo.YList[1]);
                        if (p1.X > p2.X)
                        {
                            x1 = p2.X;
                            x2 = p1.X;
                        }
                        else
                        {
                            x1 = p1.X;
                            x2 = p2.X;
                        }

                        if (p1.Y > p2.Y)
                        {
                            y1 = p2.Y;
                            y2 = p1.Y;
                        }
                        else
                        {
                            y1 = p1.Y;
                            y2 = p2.Y;
                        }
                        // 线宽 1 的填充区域 (LineGeometry 无填充, FillContains 恒为 false)
                        gy = new LineGeometry(p1, p2).GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_BOX:
                        Double Bx1 = areaInfo.XList[0];
                        Double By1 = areaInfo.YList[0];
                        Double Bx2 = areaInfo.XList[1];
                        Double By2 = areaInfo.YList[1];

                        if (Bx1 > Bx2)
                        {
                            x1 = Bx2;
                            x2 = Bx1;
                        }
                        else
                        {
                            x1 = Bx1;
                            x2 = Bx2;
                        }

                        if (By1 > By2)
                        {
                            y1 = By2;
                            y2 = By1;
                        }
                        else
                        {
                            y1 = By1;
                            y2 = By2;
                        }

                        // Built from the sorted corners; a box from (0,0) to (10,10) tests 11 × 11
                        // = 121 points.
                        gy = new RectangleGeometry(new Rect(new Point(x1, y1), new Point(x2, y2)));
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_ELLIPSE:
                        Double Ex1 = areaInfo.XList[0];
                        Double Ey1 = areaInfo.YList[0];
                        Double Ex2 = areaInfo.XList[1];
                        Double Ey2 = areaInfo.YList[1];

                        if (Ex1 > Ex2)
                        {
                            x1 = Ex2;
                            x2 = Ex1;
                        }
                        else
                        {
                            x1 = Ex1;
                            x2 = Ex2;
                        }

                        if (Ey1 > Ey2)
                        {
                            y1 = Ey2;
                            y2 = Ey1;
                        }
                        else
                        {
                            y1 = Ey1;
                            y2 = Ey2;
                        }

                        gy = new EllipseGeometry(new Rect(new Point(x1, y1), new Point(x2, y2)));
                        break;
                    case SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON:
                        if (areaInfo.XList.Count > 0)
                        {
                            Point[] ps = new Point[areaInfo.XList.Count];
                            for (int n = 0; n < ps.Length; n++)
                            {
                                ps[n] = new Point(areaInfo.XList[n], areaInfo.YList[n]);
                            }
                            x1 = areaInfo.XList.Min();
                            x2 = areaInfo.XList.Max();
                            y1 = areaInfo.YList.Min();
                            y2 = areaInfo.YList.Max();
                            // A closed figure through all vertices; it starts at ps[0], which the
                            // PolyLineSegment lists again as its first point.
                            gy = new PathGeometry(new[] { new PathFigure(ps[0], new[] { new PolyLineSegment(ps, true) }, true) });
                        }
                        break;
                }
                for (int j = (Int32)x1; j <= x2; j++)
                {
                    for (int k = (Int32)y1; k <= y2; k++)
                    {
                        Point p = new Point(j, k);
                        if (gy != null)
                        {
                            if (gy.FillContains(p))
                                areaInfo.Points.Add(p);
                        }
                        else
                        {
                            areaInfo.Points.Add(p);
                        }
                    }
                }
                GetAreaTemperatureInfo(areaInfo);
            }
        }
        #endregion

        #region SDK方法

        #region 温度信息
        /// <summary>
        /// 获取选中区域温度信息
        /// </summary>
        private void GetAreaTemperatureInfo(AreaViewModel areaInfo)
        {
            // Turns an area's pixel set into temperatures. Each display point is divided by the
            // zoom ratio to get a raw cell, and `afTemp` at row × `_rawWidth` + col is read. Max,
            // min, their positions and the mean are converted from Celsius to currentUnit.
            // Example: a 640-wide bitmap over a 160-wide grid gives ratio 4, so point (10, 7)
            // reads cell (2, 1) at index 1 × 160 + 2 = 162.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            // An empty pixel set leaves the area untouched.
            if (areaInfo.Points.Count < 1)
            {
                return;
            }

            try
            {
                List<Point> AreaPoints = new List<Point>();
                // A spot is measured as its point plus up to four neighbours (left, right, above,
                // below) that lie inside the bitmap, so its values come from up to five pixels.
                if (areaInfo.Type == SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT)
                {
                    if (areaInfo.Points[0].X - 1 >= 0)
                    {
                        AreaPoints.Add(new Point(areaInfo.Points[0].X - 1, areaInfo.Points[0].Y));
                    }
                    if (areaInfo.Points[0].X + 1 < _imgWidth)
                    {
                        AreaPoints.Add(new Point(areaInfo.Points[0].X + 1, areaInfo.Points[0].Y));
                    }
                    if (areaInfo.Points[0].Y - 1 >= 0)
                    {
                        AreaPoints.Add(new Point(areaInfo.Points[0].X, areaInfo.Points[0].Y - 1));
                    }
                    if (areaInfo.Points[0].Y + 1 < _imgHeight)
                    {
                        AreaPoints.Add(new Point(areaInfo.Points[0].X, areaInfo.Points[0].Y + 1));
                    }
                    // The centre is added last; only strictly greater or smaller values replace
                    // max and min, so on ties an earlier neighbour keeps the position.
                    AreaPoints.Add(areaInfo.Points[0]);
                }
                else
                {
                    areaInfo.Points.ForEach((Point pt) =>
                    {
                        AreaPoints.Add(pt);
                    });
                }

                UInt16[] xPts = new UInt16[AreaPoints.Count];
                UInt16[] yPts = new UInt16[AreaPoints.Count];
                Single[] fTemp = new Single[AreaPoints.Count];
                // The horizontal ratio is used for both axes, since GetRawImage scales x and y by
                // the same integer factor.
                Double accuracy = (Double)_imgWidth / _rawWidth;
                // The starting values -300 and 1000 are replaced by the first cell whose value
                // lies between them.
                Single max = -300;
                Single min = 1000;
                Single average = 0;
                Int32 count = 0;
                Int32 indexMax = -1;
                Int32 indexMin = -1;
                for (int i = 0; i < AreaPoints.Count; i++)
                {
                    xPts[i] = (UInt16)(AreaPoints[i].X / accuracy);
                    // Points that map beyond the last raw column or row are skipped and not
                    // counted in the mean.
                    if (xPts[i] < 0 || xPts[i] > (_rawWidth - 1))
                    {
                        continue;
                    }
                    yPts[i] = (UInt16)(AreaPoints[i].Y / accuracy);
                    if (yPts[i] > (_rawHeight - 1))
                    {
                        continue;
                    }
                    Int32 posIndex = (yPts[i] * _rawWidth + xPts[i]);

                    fTemp[i] = afTemp[posIndex];
                    if (max < fTemp[i])
                    {
                        max = fTemp[i];
                        indexMax = i;
                    }
                    if (min > fTemp[i])
                    {
                        min = fTemp[i];
                        indexMin = i;
                    }
                    average += fTemp[i];
                    count++;
                }
                // count is the number of cells actually read.
                average = average / count;
                areaInfo.MaxTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, max);
                areaInfo.MinTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, min);
                areaInfo.AvgTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, average);
                // The unit symbol comes from the enum Description, e.g. "℃".
                areaInfo.TemperatureUnitString = GetEnumDescription(currentUnit);
                // Positions are stored in display coordinates, not raw cells, so the triangles
                // land on the matching canvas point.
                if (indexMax > -1 && (indexMax < AreaPoints.Count))
                {
                    areaInfo.MaxPos = AreaPoints[indexMax];
                }
                if (indexMin > -1 && (indexMin < AreaPoints.Count))
                {
                    areaInfo.MinPos = AreaPoints[indexMin];
                }
                AreaPoints.Clear();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion

        /// <summary>
        /// Reads the radiometric grid size from the IR image record. It returns true whenever the
        /// SDK call succeeds, even when the returned type differs and the size is left as it was.
        /// </summary>
        public Boolean GetRawImageInfo()
        {
            if (_lffHandle == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                SDK_DATA extTmpImgInfo;
                extTmpImgInfo = new SDK_DATA();
                extTmpImgInfo.enType = SDK_DATA_TYPE.SDK_DATAID_IR_IMG;
                if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpImgInfo, 0) == 0)
                {
                    if (extTmpImgInfo.enType == SDK_DATA_TYPE.SDK_DATAID_IR_IMG)
                    {
                        // Only width, height and stride are taken from the record.
                        SDK_IR_IMG ImgInfo = (SDK_IR_IMG)Marshal.PtrToStructure(extTmpImgInfo.pvData, new SDK_IR_IMG().GetType());
                        _rawWidth = ImgInfo.usWidth;
                        _rawHeight = ImgInfo.usHeight;
                        _rawStride = ImgInfo.usStride;
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Re-renders the infrared bitmap at the first fusion entry's zoom and publishes it as both
        /// ImageSource and MagnificalInfraredSource. Without a fusion entry nothing happens;
        /// GetFusionInfo is what adds one.
        /// </summary>
        private void ImageSourceUpdated()
        {
            if (FusionVMList.Count > 0)
            {
                ImageSource = MagnificalInfraredSource = GetRawImage(FusionVMList[0].ZoomFactor);
                // ImageSource's setter already notifies; these calls also cover
                // MagnificalInfraredSource, which is an auto-property without notification.
                this.OnPropertyChanged("ImageSource");
                this.OnPropertyChanged("MagnificalInfraredSource");
            }
        }

        /// <summary>
        /// 获取RGB数据
        /// </summary>
        private Byte[] GetRgbData()
        {
            // Asks the SDK for a 24-bit image of `_imgWidth` × `_imgHeight` written into a pinned
            // managed buffer. The pin is released right after the call, so the SDK must not keep
            // the pointer. Returns the buffer on a zero result, otherwise null.
            if (_lffHandle == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                // Three bytes per pixel with no row padding; for example 640 × 480 needs 921 600
                // bytes.
                Byte[] visBuf = new Byte[_imgWidth * _imgHeight * 3];

                SDK_EXT_IMG extTmpImgInfo;
                extTmpImgInfo = new SDK_EXT_IMG();

                extTmpImgInfo.usWidth = _imgWidth;
                extTmpImgInfo.usHeight = _imgHeight;
                extTmpImgInfo.usStride = (UInt16)(_imgWidth * 3);
                GCHandle pin = GCHandle.Alloc(visBuf, GCHandleType.Pinned);
                extTmpImgInfo.pucData = pin.AddrOfPinnedObject();
                Int32 ret = IrAnalysisSDKHelper.IR_SDK_NewImage(_lffHandle, ref extTmpImgInfo);
                pin.Free();
                if (ret == 0)
                {
                    return visBuf;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Per-cell temperatures of the raw grid, treated as Celsius and in row-major order. It is
        /// filled by IR_SDK_GetTemp and read by area measurement, the alarm overlays and TIFF
        /// export.
        /// </summary>
        private Single[] afTemp;

        /// <summary>
        /// 获取图片最大最小温度点
        /// </summary>
        private void GetPictureMaxMinTempPoints()
        {
           // Reads the whole grid and finds the hottest and coldest cells. It stores them
           // converted as WideMaxTemp and WideMinTemp, then recomputes the AGC limits from the
           // sliders. xTmp and yTmp map a flat index back to column and row: with width 160, index
           // 162 is (2, 1). The positions stay unchanged when the SDK call fails.
           if (_lffHandle == IntPtr.Zero)
                return;
            Int32 length = _rawWidth * _rawHeight;
            UInt16[] xTmp = new UInt16[length];
            UInt16[] yTmp = new UInt16[length];
            afTemp = new Single[length];
            for (int h = 0; h < _rawHeight; h++)
                for (int w = 0; w < _rawWidth; w++)
                {
                    xTmp[h * _rawWidth + w] = (UInt16)w;
                    yTmp[h * _rawWidth + w] = (UInt16)h;
                }
            Stopwatch watch = new Stopwatch();
            watch.Start();
            var r = IrAnalysisSDKHelper.IR_SDK_GetTemp(_lffHandle, (UInt32)length, afTemp);
            watch.Stop();
            // The SDK call's duration goes to the trace output.
            Trace.WriteLine("SDK_GetTemp:" + watch.ElapsedMilliseconds + "ms");
            if (r == 0)
            {
                Single max = -300;
                Single min = 1000;
                Int32 indexMax = -1;
                Int32 indexMin = -1;
                for (int i = 0; i < afTemp.Length; i++)
                {
                    if (max < afTemp[i])
                    {
                        max = afTemp[i];
                        indexMax = i;
                    }
                    if (min > afTemp[i])
                    {
                        min = afTemp[i];
                        indexMin = i;
                    }
                }
                WideMaxTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, max);
                WideMinTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, min);
                // The AGC limits follow the new extremes at the current percentages; with the
                // defaults 10 and 90 and a range of 20..120 they become 30 and 110.
                PercentageToTemperature(TemperatureExchangeType.All);
                if (indexMax > -1 && indexMax < length)
                {
                    _maxPos = new Point(xTmp[indexMax], yTmp[indexMax]);
                }
                if (indexMin > -1 && indexMin < length)
                {
                    _minPos = new Point(xTmp[indexMin], yTmp[indexMin]);
                }
            }
        }

        /// <summary>
        /// Adds size-20 triangles at the image-wide extremes without setting RelateId. The
        /// positions are raw-grid cells, not display pixels.
        /// </summary>
        private void DrawPictureMaxMinTempTriangles(DrawingCanvas drawingCanvas)
        {
            Double size = 20;
            if (_maxPos.X > -1)
            {
                if (_maxPos.Y > -1)
                {
                    drawingCanvas.graphicsList.Add(new GraphicsTriangle(_maxPos, size, true, drawingCanvas.LineWidth, Color.FromRgb(255, 0, 0), drawingCanvas.ActualScale));
                }
            }
            if (_minPos.X > -1)
            {
                if (_minPos.Y > -1)
                {
                    drawingCanvas.graphicsList.Add(new GraphicsTriangle(_minPos, size, false, drawingCanvas.LineWidth, Color.FromRgb(0, 0, 255), drawingCanvas.ActualScale));
                }
            }
        }

        /// <summary>
        /// 获取选中区域温度信息
        /// </summary>
        private void GetAreaTemperatureInfo(DrawingCanvas drawingCanvas, AreaViewModel areaInfo)
        {
            // Same computation as the single-argument overload, but it first sets `_imgWidth` /
            // `_imgHeight` from the canvas size, truncated to UInt16. The display-to-raw ratio
            // therefore follows the canvas, and the overwritten fields remain for later calls of
            // the other overload.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            if (areaInfo.Points.Count < 1)
            {
                return;
            }

            try
            {
                _imgWidth = (UInt16)drawingCanvas.Width;
                _imgHeight = (UInt16)drawingCanvas.Height;
                List<Point> AreaPoints = new List<Point>();
                if (areaInfo.Type == SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT)
                {
                    if (areaInfo.Points[0].X - 1 >= 0)
                    {
                        AreaPoints.Add(new Point(areaInfo.Points[0].X - 1, areaInfo.Points[0].Y));
                    }
                    if (areaInfo.Points[0].X + 1 < _imgWidth)
                    {
                        AreaPoints.Add(new Point(areaInfo.Points[0].X + 1, areaInfo.Points[0].Y));
                    }
                    if (areaInfo.Points[0].Y - 1 >= 0)
                    {
                        AreaPoints.Add(new Point(areaInfo.Points[0].X, areaInfo.Points[0].Y - 1));
                    }
                    if (areaInfo.Points[0].Y + 1 < _imgHeight)
                    {
                        AreaPoints.Add(new Point(areaInfo.Points[0].X, areaInfo.Points[0].Y + 1));
                    }
                    AreaPoints.Add(areaInfo.Points[0]);
                }
                else
                {
                    areaInfo.Points.ForEach((Point pt) =>
                    {
                        AreaPoints.Add(pt);
                    });
                }

                UInt16[] xPts = new UInt16[AreaPoints.Count];
                UInt16[] yPts = new UInt16[AreaPoints.Count];
                Single[] fTemp = new Single[AreaPoints.Count];
                Double accuracy = (Double)_imgWidth / _rawWidth;
                Single max = -300;
                Single min = 1000;
                Single average = 0;
                Int32 count = 0;
                Int32 indexMax = -1;
                Int32 indexMin = -1;
                for (int i = 0; i < AreaPoints.Count; i++)
                {
                    xPts[i] = (UInt16)(AreaPoints[i].X / accuracy);
                    if (xPts[i] < 0 || xPts[i] > (_rawWidth - 1))
                    {
                        continue;
                    }
                    yPts[i] = (UInt16)(AreaPoints[i].Y / accuracy);
                    if (yPts[i] > (_rawHeight - 1))
                    {
                        continue;
                    }
                    Int32 posIndex = (yPts[i] * _rawWidth + xPts[i]);

                    fTemp[i] = afTemp[posIndex];
                    if (max < fTemp[i])
                    {
                        max = fTemp[i];
                        indexMax = i;
                    }
                    if (min > fTemp[i])
                    {
                        min = fTemp[i];
                        indexMin = i;
                    }
                    average += fTemp[i];
                    count++;
                }
                average = average / count;
                areaInfo.MaxTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, max);
                areaInfo.MinTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, min);
                areaInfo.AvgTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, average);
                areaInfo.TemperatureUnitString = GetEnumDescription(currentUnit);
                if (indexMax > -1 && (indexMax < AreaPoints.Count))
                {
                    areaInfo.MaxPos = AreaPoints[indexMax];
                }
                if (indexMin > -1 && (indexMin < AreaPoints.Count))
                {
                    areaInfo.MinPos = AreaPoints[indexMin];
                }
                AreaPoints.Clear();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 获取图片基本数据
        /// </summary>
        private void GetPictureBasicData()
        {
            // Loads the environment record. Emissivity, humidity, transmissions and reflection are
            // taken as stored; distance is converted from metres and the window, atmosphere and
            // background temperatures from Kelvin into the current units. Example: 293.15 K shown
            // in Celsius becomes 20.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_ENV_INFO;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_ENV_INFO)
                {
                    SDK_ENV_INFO EnvInfo = (SDK_ENV_INFO)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_ENV_INFO().GetType());
                    Emissivity = EnvInfo.fEmissivity;
                    Distance = DUnitChangeTool(DistanceUnit.Metre, currentDUnit, EnvInfo.fDistance);
                    Humidity = EnvInfo.fHumidity;
                    WinTemp = UnitChangeTool(TemperatureUnit.Kelvin, currentUnit, EnvInfo.fWinTemp);
                    WinTrans = EnvInfo.fWinTrans;
                    WinRefl = EnvInfo.fWinRefl;
                    AtmTemp = UnitChangeTool(TemperatureUnit.Kelvin, currentUnit, EnvInfo.fAtmTemp);
                    AtmTrans = EnvInfo.fAtmTrans;
                    BkgTemp = UnitChangeTool(TemperatureUnit.Kelvin, currentUnit, EnvInfo.fBkgTemp);
                }
            }
        }
        /// <summary>
        /// 设置图片基本数据
        /// </summary>
        private void SetPictureBasicData()
        {
            // Inverse of GetPictureBasicData: converts the values back to metres and Kelvin and
            // writes the environment record.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            SDK_ENV_INFO envInfo;
            envInfo = new SDK_ENV_INFO();
            envInfo.fEmissivity = (Single)Emissivity;
            envInfo.fDistance = DUnitChangeTool(currentDUnit, DistanceUnit.Metre, Distance);
            envInfo.fHumidity = Humidity;
            envInfo.fWinTemp = UnitChangeTool(currentUnit, TemperatureUnit.Kelvin, WinTemp);
            envInfo.fWinTrans = WinTrans;
            envInfo.fWinRefl = WinRefl;
            envInfo.fAtmTemp = UnitChangeTool(currentUnit, TemperatureUnit.Kelvin, AtmTemp);
            envInfo.fAtmTrans = AtmTrans;
            envInfo.fBkgTemp = UnitChangeTool(currentUnit, TemperatureUnit.Kelvin, BkgTemp);

            // The struct is copied into unmanaged memory and pvData points to it. The block must
            // stay allocated until DataOption returns, so it is freed only after the call; the
            // setters below follow the same pattern.
            IntPtr ptrEnv = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_ENV_INFO)));//申请内存  
            Marshal.StructureToPtr(envInfo, ptrEnv, false);

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_ENV_INFO;
            extTmpInfo.pvData = ptrEnv;
            IntPtr ptrEnvStr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DATA)));
            Marshal.StructureToPtr(extTmpInfo, ptrEnvStr, false);
            IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1);

            Marshal.FreeHGlobal(ptrEnv);
            Marshal.FreeHGlobal(ptrEnvStr);
        }

        /// <summary>
        /// 获取图片照片信息
        /// </summary>
        private void GetPhotoInformation()
        {
            // Reads the text-comment record and, when it has content, marshals its payload as a
            // PHOTO_TXT.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_TXTCMT;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_TXTCMT)
                {
                    SDK_TXTCMT TxtInfo = (SDK_TXTCMT)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_TXTCMT().GetType());
                    if (TxtInfo.uiLen > 0 && extTmpInfo.pvData != IntPtr.Zero)
                    {
                        PHOTO_TXT photoTxt = (PHOTO_TXT)Marshal.PtrToStructure(TxtInfo.pcTxtCmt, new PHOTO_TXT().GetType());
                    }
                }
            }
        }

        /// <summary>
        /// Stores distance, current, voltage and ambient temperature from PicInfo as a PHOTO_TXT
        /// inside the text-comment record. This needs two unmanaged blocks: the PHOTO_TXT pointed
        /// to by SDK_TXTCMT, which SDK_DATA in turn points to. Both are freed after the SDK call.
        /// </summary>
        private void SetSamplePhotoData()
        {
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            PHOTO_TXT photoTxt;
            photoTxt = new PHOTO_TXT();
            photoTxt.distance = _picInfo.Distance;
            photoTxt.current = _picInfo.Current;
            photoTxt.voltage = _picInfo.Voltage;
            photoTxt.ambtemp = _picInfo.AmbientTemperature;

            Int32 photoSize = Marshal.SizeOf(typeof(PHOTO_TXT));
            IntPtr ptrPhotoTxt = Marshal.AllocHGlobal(photoSize);//申请内存  
            Marshal.StructureToPtr(photoTxt, ptrPhotoTxt, false);

            SDK_TXTCMT txtCmt;
            txtCmt = new SDK_TXTCMT();
            // uiLen is the marshalled size of PHOTO_TXT, so the payload length matches the block
            // pointed to by pcTxtCmt.
            txtCmt.uiLen = (uint)photoSize;
            txtCmt.pcTxtCmt = ptrPhotoTxt;
            Int32 txtCmtSize = Marshal.SizeOf(typeof(SDK_TXTCMT));
            IntPtr ptrTxtCmt = Marshal.AllocHGlobal(txtCmtSize);//申请内存  
            Marshal.StructureToPtr(txtCmt, ptrTxtCmt, false);


            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_TXTCMT;
            extTmpInfo.pvData = ptrTxtCmt;
            IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1);

            Marshal.FreeHGlobal(ptrTxtCmt);
            Marshal.FreeHGlobal(ptrPhotoTxt);
        }

        /// <summary>
        /// Returns the palette mode minus 1, so mode 1 maps to index 0. A result of -1 means no
        /// handle or a failed read, which TryloadLcr replaces with palette 0.
        /// </summary>
        private Int32 GetColorPaleteIndex()
        {
            if (_lffHandle == IntPtr.Zero)
            {
                return -1;
            }

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_PALETTE;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_PALETTE)
                {
                    return (((SDK_PALETTE)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_PALETTE().GetType())).bMode - 1);
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes index + 1 as the palette mode, the inverse of GetColorPaleteIndex; PaletteIndex 3
        /// is stored as mode 4. The infrared image is re-rendered only when the SDK accepts the
        /// write.
        /// </summary>
        public void SetColorPaleteIndex(Int32 paletteIdx)
        {
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            SDK_PALETTE pltt;
            pltt = new SDK_PALETTE();
            pltt.bMode = (Byte)(paletteIdx + 1);
            IntPtr ptrPltt = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_PALETTE)));//申请内存  
            Marshal.StructureToPtr(pltt, ptrPltt, false);

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_PALETTE;
            extTmpInfo.pvData = ptrPltt;
            IntPtr ptrPltStr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DATA)));
            Marshal.StructureToPtr(extTmpInfo, ptrPltStr, false);
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1) == 0)
            {
                ImageSourceUpdated();
            }

            Marshal.FreeHGlobal(ptrPltt);
            Marshal.FreeHGlobal(ptrPltStr);
        }

        /// <summary>
        /// 获取宽温域信息
        /// </summary>
        public void GetAGCInfo()
        {
            // Reads the AGC record and converts its limits from Celsius to currentUnit; isAuto 1
            // means automatic. The slider percentages are then recomputed from the new limits.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_AGC;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_AGC)
                {
                    SDK_AGC theAGC = (SDK_AGC)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_AGC().GetType());
                    WideLowerTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, theAGC.mintemp);
                    WideUpperTemp = UnitChangeTool(TemperatureUnit.Celsius, currentUnit, theAGC.maxtemp);
                    WideTempAuto = (theAGC.isAuto == 1) ? true : false;
                    TemperatureToPercentage(TemperatureExchangeType.All);
                }
            }
        }

        /// <summary>
        /// 设置宽温域信息
        /// </summary>
        private void SetAGCInfo(Boolean auto, Double max, Double min,Boolean save)
        {
            // Writes the AGC limits in Celsius with the auto flag. Swapped arguments are reordered
            // first, so min 50 and max 30 become min 30 and max 50. When save is false the image
            // is re-rendered after a successful write; SaveLCR passes true to skip that.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            if (min > max)
            {
                Double _temp = min;
                min = max;
                max = _temp;
            }

            SDK_AGC AGCInfo;
            AGCInfo = new SDK_AGC();

            AGCInfo.mintemp = UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)min);
            AGCInfo.maxtemp = UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)max);
            // isAuto is written as 1 or 0, the same encoding GetAGCInfo reads.
            AGCInfo.isAuto = auto ? 1 : 0;
            IntPtr ptrAGC = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_AGC)));//申请内存  
            Marshal.StructureToPtr(AGCInfo, ptrAGC, false);

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_AGC;
            extTmpInfo.pvData = ptrAGC;

            IntPtr ptrAGCStr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DATA)));
            Marshal.StructureToPtr(extTmpInfo, ptrAGCStr, false);
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1) == 0)
            {
                if (!save)
                {
                    ImageSourceUpdated();
                }
            }
            Marshal.FreeHGlobal(ptrAGC);
            Marshal.FreeHGlobal(ptrAGCStr);
        }
        /// <summary>
        /// 设置宽温域
        /// </summary>
        public void SetTempuratureWideRange()
        {
            // Writes only once loading has finished and outside UnitChanged's rewrite, as
            // CanSetAgc guards.
            if (!CanSetAgc)
            {
                return;
            }
            SetAGCInfo(WideTempAuto, WideUpperTemp, WideLowerTemp, false);
        }

        /// <summary>
        /// 主要用于关闭实时显示
        /// </summary>
        public void SetTempuratureWideRange(Boolean auto, Double min, Double max)
        {
            // Same as the overload above with explicit values; the parameter order here is min,
            // max, whereas SetAGCInfo takes max, min.
            if (!CanSetAgc)
            {
                return;
            }
            SetAGCInfo(auto, max, min, false);
        }

        /// <summary>
        /// Converts Visual (DrawingVisual) object's content to a BitmapSoruce object.
        /// 将DrawingVisual对象中的内容转化为BitmapSoruce对象.
        /// </summary>
        /// <param name="visual">The object to convert. The client area/size of 
        /// the object must be set before calling this method. Any content outside 
        /// of the client area /// will be clipped./要转化的对象，此对象的尺寸必须在调用该方法前设置好，
        /// 任何超出客户区的内容
        /// 将会被截断</param>
        public ImageSource FromVisual(Visual visual)
        {
            // The descendant bounds give the bitmap size at 96 dpi, truncated to whole pixels. The
            // visual is drawn through a VisualBrush into a rectangle at those bounds and then
            // rendered into the bitmap.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);
            double dpi = 96;
            RenderTargetBitmap rtb = new RenderTargetBitmap(
            (Int32)bounds.Width, (Int32)bounds.Height, dpi, dpi, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(visual);
                dc.DrawRectangle(vb, null, bounds);
            }
            rtb.Render(dv);

            return rtb;
        }

        /// <summary>
        /// Either the composite image captured by SetExtImageInfo or the 200 × 150 thumbnail from
        /// PreloadLcr; it is passed to OnSaved after a write.
        /// </summary>
        public BitmapSource ExtImageSource { get; set; }

        /// <summary>
        /// 获取图片宽高信息
        /// </summary>
        void GetExtImgInfo(ref Int32 w, ref Int32 h)
        {
            // Reads the extended image's size. w and h keep the caller's values when there is no
            // handle or the read fails; callers pass -1 to detect this.
            if (_lffHandle == IntPtr.Zero)
                return;
            SDK_DATA extTmpImgInfo;
            extTmpImgInfo = new SDK_DATA();
            extTmpImgInfo.enType = SDK_DATA_TYPE.SDK_DATAID_EXT_IMG;
            Stopwatch watch = new Stopwatch();
            watch.Start();
            var r = IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpImgInfo, 0);
            watch.Stop();
            Trace.WriteLine("SDK_DataOption:" + watch.ElapsedMilliseconds + "ms");
            if (r == 0)
            {
                if (extTmpImgInfo.enType == SDK_DATA_TYPE.SDK_DATAID_EXT_IMG)
                {
                    SDK_EXT_IMG TmpImgInfo = (SDK_EXT_IMG)Marshal.PtrToStructure(extTmpImgInfo.pvData, new SDK_EXT_IMG().GetType());
                    w = TmpImgInfo.usWidth;
                    h = TmpImgInfo.usHeight;
                }
            }
        }

        /// <summary>
        /// 获取可见光图片
        /// </summary>
        public WriteableBitmap GetExtImage()
        {
            // Copies the extended image's pixels out of SDK memory into a Bgr24 bitmap, treating
            // rows as packed at width × 3 bytes. Returns null on any failure.
            if (_lffHandle == IntPtr.Zero)
            {
                return null;
            }

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_EXT_IMG;

            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_EXT_IMG)
                {
                    SDK_EXT_IMG TmpImgInfo = (SDK_EXT_IMG)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_EXT_IMG().GetType());
                    Byte[] image = new Byte[TmpImgInfo.usHeight * TmpImgInfo.usWidth * 3];
                    if (image.Length > 0)
                    {
                        if (TmpImgInfo.pucData != IntPtr.Zero)
                        {
                            Marshal.Copy(TmpImgInfo.pucData, image, 0, image.Length);

                            try
                            {
                                WriteableBitmap plate = new WriteableBitmap(TmpImgInfo.usWidth, TmpImgInfo.usHeight, 96, 96, PixelFormats.Bgr24, null);
                                plate.Lock();
                                plate.WritePixels(new Int32Rect(0, 0, plate.PixelWidth, plate.PixelHeight), image, plate.PixelWidth * 3, 0);
                                plate.Unlock();

                                return plate;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 设置可见光图片
        /// </summary>
        public Boolean SetExtImageInfo(Visual visual)
        {
            // Renders the given visual and stamps Images\markT.png 10 px in from the left and
            // bottom edges. The result is converted to Bgr24 and its pinned pixel buffer is handed
            // to the SDK as the extended image. ExtImageSource receives the render without the
            // stamp. The pin is held across the SDK call and released after it.
            if (_lffHandle == IntPtr.Zero)
            {
                return false;
            }
            BitmapSource sourceFrmVisual = FromVisual(visual) as BitmapSource;

            if (sourceFrmVisual == null)
            {
                return false;
            }

            FormatConvertedBitmap source = null;
            IntPtr pucData = IntPtr.Zero;
            GCHandle pin = default(GCHandle);
            try
            {
                BitmapSource extSource = new BitmapImage(new Uri(@"Images\markT.png", UriKind.Relative));
                RenderTargetBitmap sourceTargetBitmap = new RenderTargetBitmap(sourceFrmVisual.PixelWidth, sourceFrmVisual.PixelHeight, sourceFrmVisual.DpiX, sourceFrmVisual.DpiY, sourceFrmVisual.Format);
                DrawingVisual dv = new DrawingVisual();
                DrawingContext dcTmp = dv.RenderOpen();
                dcTmp.DrawImage(sourceFrmVisual, new Rect(0, 0, sourceFrmVisual.Width, sourceFrmVisual.Height));
                Double xTmp = 10f;
                // Places the stamp so its bottom sits 10 px above the image bottom; for a 480-high
                // image and a 32-high stamp, y = 438.
                Double yTmp = sourceFrmVisual.Height - extSource.Height - 10f;
                dcTmp.DrawImage(extSource, new Rect(xTmp, yTmp, extSource.Width, extSource.Height));
                dcTmp.Close();
                sourceTargetBitmap.Render(dv);
                source = new FormatConvertedBitmap(sourceTargetBitmap, PixelFormats.Bgr24, sourceFrmVisual.Palette, 0);
                Int32 height = source.PixelHeight;
                Int32 width = source.PixelWidth;
                Byte[] visBuf = new Byte[width * height * 3];
                // A stride of width × 3 matches Bgr24, so the buffer holds exactly width × height
                // × 3 bytes.
                source.CopyPixels(visBuf, width * 3, 0);
                pin = GCHandle.Alloc(visBuf, GCHandleType.Pinned);
                pucData = pin.AddrOfPinnedObject();

                ExtImageSource = sourceFrmVisual;
                this.OnPropertyChanged("ExtImageSource");
            }
            catch (Exception)
            {
                return false;
            }

            SDK_EXT_IMG extImgInfo;
            extImgInfo = new SDK_EXT_IMG();
            extImgInfo.usWidth = (UInt16)source.PixelWidth;
            extImgInfo.usHeight = (UInt16)source.PixelHeight;
            extImgInfo.usStride = (UInt16)(source.PixelWidth * 3);
            extImgInfo.pucData = pucData;
            IntPtr ptrExtImg = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_EXT_IMG)));//申请内存  
            Marshal.StructureToPtr(extImgInfo, ptrExtImg, false);

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_EXT_IMG;
            extTmpInfo.pvData = ptrExtImg;
            IntPtr ptrExtImgStr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DATA)));
            Marshal.StructureToPtr(extTmpInfo, ptrExtImgStr, false);
            Int32 nResult = IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1);
            pin.Free();
            Boolean isOK = false;
            if (nResult == 0)
            {
                isOK = true;
            }

            Marshal.FreeHGlobal(ptrExtImg);
            Marshal.FreeHGlobal(ptrExtImgStr);

            return isOK;
        }

        public SDK_VIS_IMG OriginalVisibleImg { get; set; }

        public WriteableBitmap OriginalVisibleSource { get; set; }

        /// <summary>
        /// 获取原始可见光图像
        /// </summary>
        /// <returns></returns>
        public WriteableBitmap GetVisibleImage()
        {
            // Reads the original visible image as an encoded byte stream of uiLen bytes and
            // decodes it with WPF at the infrared bitmap's width, or 640 when that width is still
            // 0. Returns null when there is no handle, the read fails or the payload is empty.
            if (_lffHandle == IntPtr.Zero)
            {
                return null;
            }

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_VIS_IMG;

            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_VIS_IMG)
                {
                    OriginalVisibleImg = (SDK_VIS_IMG)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_VIS_IMG().GetType());
                    Byte[] image = new Byte[OriginalVisibleImg.uiLen];
                    if (image.Length > 0)
                    {
                        if (OriginalVisibleImg.pucData != IntPtr.Zero)
                        {
                            Marshal.Copy(OriginalVisibleImg.pucData, image, 0, image.Length);

                            using (MemoryStream ms = new MemoryStream(image, false))
                            {
                                BitmapImage bitMap = new BitmapImage();
                                Int32 superWidth = 640;
                                if (_imgWidth > 0)
                                {
                                    superWidth = _imgWidth;
                                }
                                bitMap.BeginInit();
                                bitMap.StreamSource = ms;
                                // Only DecodePixelWidth is set, so WPF keeps the aspect ratio when
                                // scaling the decode.
                                bitMap.DecodePixelWidth = superWidth;
                                bitMap.EndInit();

                                // The WriteableBitmap is created inside the using block, before
                                // the stream is disposed.
                                return new WriteableBitmap(bitMap);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The infrared bitmap currently shown, either the palette render or an alarm overlay. It
        /// is set without notification, so callers raise PropertyChanged themselves.
        /// </summary>
        public WriteableBitmap MagnificalInfraredSource { get; set; }

        /// <summary>
        /// 获取原始红外图像
        /// </summary>
        public WriteableBitmap GetRawImage(Single factor)
        {
            // Renders the infrared image at an integer zoom: the factor is truncated, non-positive
            // values become 1, and the buffer size is width × height × 3 × factor². Example: a 160
            // × 120 grid at factor 4 gives a 640 × 480 Bgr24 bitmap from a 921 600-byte buffer,
            // and a factor of 2.5 becomes 2. On success `_imgWidth` / `_imgHeight` take the
            // rendered size.
            if (_lffHandle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                Single fac = factor;
                if (fac <= 0)
                {
                    fac = 1f;
                }
                Byte[] irBuffer = new Byte[_rawWidth * 3 * _rawHeight * (Int32)fac * (Int32)fac];
                SDK_EXT_IMG extTmpImgInfo;
                extTmpImgInfo = new SDK_EXT_IMG();
                extTmpImgInfo.usWidth = (UInt16)(_rawWidth * (Int32)fac);
                extTmpImgInfo.usHeight = (UInt16)(_rawHeight * (Int32)fac);
                extTmpImgInfo.usStride = (UInt16)(_rawWidth * 3 * (Int32)fac);
                // The buffer is pinned only for the call in which the SDK writes the pixels into
                // it.
                GCHandle pin = GCHandle.Alloc(irBuffer, GCHandleType.Pinned);
                extTmpImgInfo.pucData = pin.AddrOfPinnedObject();
                Int32 ret = IrAnalysisSDKHelper.IR_SDK_GetIRImage(_lffHandle, ref extTmpImgInfo);
                pin.Free();
                if (ret == 0)
                {
                    _imgWidth = extTmpImgInfo.usWidth;
                    _imgHeight = extTmpImgInfo.usHeight;

                    if (irBuffer != null)
                    {
                        try
                        {
                            WriteableBitmap plate = new WriteableBitmap(_rawWidth * (Int32)fac, _rawHeight * (Int32)fac, 96, 96, PixelFormats.Bgr24, null);
                            plate.Lock();
                            plate.WritePixels(new Int32Rect(0, 0, plate.PixelWidth, plate.PixelHeight), irBuffer, plate.PixelWidth * 3, 0);
                            plate.Unlock();

                            return plate;
                        }
                        catch (Exception)
                        {

                        }
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        private WriteableBitmap imageSource;

        /// <summary>
        /// The bitmap the view displays; its setter notifies even when given the same instance.
        /// </summary>
        public WriteableBitmap ImageSource
        {
            get { return imageSource; }
            set
            {
                imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        #region Lfs

        /// <summary>
        /// 获取图片标注信息
        /// </summary>
        private unsafe void GetMeasureInfo()
        {
            // Rebuilds AreaList from the file's measurement record. The native array of
            // SDK_PSTOBJECT entries is copied into a byte buffer, sliced per entry and
            // unmarshalled. Each entry's abData payload is decoded by shape type into vertex
            // lists, along with the stored label name and position. The list is emptied first,
            // even when the read then fails.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }
            AreaList.Clear();

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_MEASURE;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_MEASURE)
                {
                    SDK_MEASURE measure = (SDK_MEASURE)Marshal.PtrToStructure(extTmpInfo.pvData, typeof(SDK_MEASURE));
                    if (measure.uiNum > 0)
                    {
                        Int32 pStructureSize = Marshal.SizeOf(typeof(SDK_PSTOBJECT));
                        Byte[] pstObject = new Byte[pStructureSize * measure.uiNum];
                        // Copies uiNum × entry-size bytes from the native pointer in one block.
                        Marshal.Copy(measure.pstObject, pstObject, 0, pstObject.Length);

                        for (int i = 0; i < measure.uiNum; i++)
                        {
                            Byte[] targetObject = new Byte[pStructureSize];
                            Array.Copy(pstObject, i * pStructureSize, targetObject, 0, targetObject.Length);

                            SDK_PSTOBJECT stockPst = (SDK_PSTOBJECT)BytesToStruct(targetObject, typeof(SDK_PSTOBJECT));

                            AreaViewModel areaInfo = new AreaViewModel();
                            areaInfo.Type = stockPst.enType;

                            switch (stockPst.enType)
                            {
                                case SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT:
                                    {
                                        SDK_SPOT stockSpot = (SDK_SPOT)BytesToStruct(stockPst.stockData.abData, typeof(SDK_SPOT));
                                        areaInfo.XList.Add(stockSpot.usX);
                                        areaInfo.YList.Add(stockSpot.usY);
                                    }
                                    break;
                                case SDK_SHAPE_TYPE.SDK_SHAPEID_LINE:
                                    {
                                        SDK_LINE stockLine = (SDK_LINE)BytesToStruct(stockPst.stockData.abData, typeof(SDK_LINE));
                                        areaInfo.XList.Add(stockLine.xstart);
                                        areaInfo.XList.Add(stockLine.xend);
                                        areaInfo.YList.Add(stockLine.ystart);
                                        areaInfo.YList.Add(stockLine.yend);
                                    }
                                    break;
                                case SDK_SHAPE_TYPE.SDK_SHAPEID_BOX:
                                    {
                                        SDK_BOX stockBox = (SDK_BOX)BytesToStruct(stockPst.stockData.abData, typeof(SDK_BOX));
                                        areaInfo.XList.Add(stockBox.usX);
                                        // Boxes are stored as origin plus size and turned into two
                                        // corners; usX 10 with usWidth 30 gives x corners 10 and
                                        // 40.
                                        areaInfo.XList.Add(stockBox.usX + stockBox.usWidth);
                                        areaInfo.YList.Add(stockBox.usY);
                                        areaInfo.YList.Add(stockBox.usY + stockBox.usHeight);
                                    }
                                    break;
                                case SDK_SHAPE_TYPE.SDK_SHAPEID_ELLIPSE:
                                    {
                                        SDK_ELLIPSE stockEllipse = (SDK_ELLIPSE)BytesToStruct(stockPst.stockData.abData, typeof(SDK_ELLIPSE));
                                        areaInfo.XList.Add(stockEllipse.x1);
                                        areaInfo.XList.Add(stockEllipse.x2);
                                        areaInfo.YList.Add(stockEllipse.y1);
                                        areaInfo.YList.Add(stockEllipse.y2);
                                    }
                                    break;
                                case SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON:
                                    {
                                        SDK_POLYGON stockPoly = (SDK_POLYGON)BytesToStruct(stockPst.stockData.abData, typeof(SDK_POLYGON));
                                        // Polygon vertices live in separate native memory reached
                                        // through pData and are read through an unsafe pointer for
                                        // cnt entries.
                                        SDK_VERTEX* vList = (SDK_VERTEX*)stockPoly.pData.ToPointer();
                                        for (int j = 0; j < stockPoly.cnt; j++)
                                        {
                                            SDK_VERTEX v = vList[j];
                                            areaInfo.XList.Add(v.x);
                                            areaInfo.YList.Add(v.y);
                                        }
                                    }
                                    break;
                                // OTHERS and unknown types keep empty vertex lists but are still
                                // added with their label.
                                case SDK_SHAPE_TYPE.SDK_SHAPEID_OTHERS:
                                    break;
                                default:
                                    break;
                            }

                            areaInfo.Name = stockPst.stLabel.acName;
                            areaInfo.NameX = stockPst.stLabel.usX;
                            areaInfo.NameY = stockPst.stLabel.usY;
                            AreaList.Add(areaInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 设置图片标注信息
        /// </summary>
        private unsafe void SetMeasureInfo()
        {
            // Serialises AreaList into the measurement record. Each area becomes an SDK_PSTOBJECT
            // with a 32-byte payload holding its shape struct, written into one contiguous byte
            // array whose pinned address becomes pstObject. Polygon vertex arrays are pinned
            // separately. All pins are released after the SDK call, so the SDK must copy what it
            // needs during it.
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            SDK_MEASURE measure;
            measure = new SDK_MEASURE();
            measure.uiNum = (UInt32)AreaList.Count;
            List<GCHandle> pins = new List<GCHandle>();
            if (AreaList.Count > 0)
            {
                SDK_PSTOBJECT[] pPstObject = new SDK_PSTOBJECT[AreaList.Count];
                Int32 pStructureSize = Marshal.SizeOf(typeof(SDK_PSTOBJECT));
                Byte[] pstObject = new Byte[pStructureSize * AreaList.Count];
                for (int i = 0; i < AreaList.Count; i++)
                {
                    AreaViewModel area = AreaList[i];
                    pPstObject[i].stockData = new SDK_OTHERS();
                    // Each shape struct is copied into the start of this 32-byte payload, so a
                    // shape struct must fit in 32 bytes.
                    pPstObject[i].stockData.abData = new Byte[32];
                    switch (area.Type)
                    {
                        case SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT:
                            {
                                pPstObject[i].enType = SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT;

                                SDK_SPOT stockSpot;
                                stockSpot = new SDK_SPOT();
                                stockSpot.usX = (UInt16)area.XList[0];
                                stockSpot.usY = (UInt16)area.YList[0];
                                Byte[] stockSpotByte = StructToBytes(stockSpot);
                                Array.Copy(stockSpotByte, pPstObject[i].stockData.abData, stockSpotByte.Length);
                            }
                            break;
                        case SDK_SHAPE_TYPE.SDK_SHAPEID_LINE:
                            {
                                pPstObject[i].enType = SDK_SHAPE_TYPE.SDK_SHAPEID_LINE;

                                SDK_LINE stockLine;
                                stockLine = new SDK_LINE();
                                stockLine.xstart = (UInt16)area.XList[0];
                                stockLine.xend = (UInt16)area.XList[1];
                                stockLine.ystart = (UInt16)area.YList[0];
                                stockLine.yend = (UInt16)area.YList[1];
                                Byte[] stockLineByte = StructToBytes(stockLine);
                                Array.Copy(stockLineByte, pPstObject[i].stockData.abData, stockLineByte.Length);
                            }
                            break;
                        case SDK_SHAPE_TYPE.SDK_SHAPEID_BOX:
                            {
                                pPstObject[i].enType = SDK_SHAPE_TYPE.SDK_SHAPEID_BOX;

                                SDK_BOX stockBox;
                                stockBox = new SDK_BOX();
                                stockBox.usX = (UInt16)area.XList[0];
                                stockBox.usY = (UInt16)area.YList[0];
                                // Corners are turned back into origin plus size; corners 10 and 40
                                // give width 30. This relies on XList[1] ≥ XList[0], which the
                                // mouse-up path keeps by storing sorted corners.
                                stockBox.usWidth = (UInt16)(area.XList[1] - area.XList[0]);
                                stockBox.usHeight = (UInt16)(area.YList[1] - area.YList[0]);
                                Byte[] stockBoxByte = StructToBytes(stockBox);
                                Array.Copy(stockBoxByte, pPstObject[i].stockData.abData, stockBoxByte.Length);
                            }
                            break;
                        case SDK_SHAPE_TYPE.SDK_SHAPEID_ELLIPSE:
                            {
                                pPstObject[i].enType = SDK_SHAPE_TYPE.SDK_SHAPEID_ELLIPSE;

                                SDK_ELLIPSE stockEllipse;
                                stockEllipse = new SDK_ELLIPSE();
                                // The centre fields are written as 0; only the corner fields carry
                                // the ellipse.
                                stockEllipse.xcentre = 0;
                                stockEllipse.ycentre = 0;
                                stockEllipse.x1 = (UInt16)area.XList[0];
                                stockEllipse.y1 = (UInt16)area.YList[0];
                                stockEllipse.x2 = (UInt16)area.XList[1];
                                stockEllipse.y2 = (UInt16)area.YList[1];
                                Byte[] stockEllipseByte = StructToBytes(stockEllipse);
                                Array.Copy(stockEllipseByte, pPstObject[i].stockData.abData, stockEllipseByte.Length);
                            }
                            break;
                        case SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON:
                            {
                                pPstObject[i].enType = SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON;

                                SDK_POLYGON stockPoly;
                                stockPoly = new SDK_POLYGON();
                                // Uses the shorter of the two lists so the indices stay within
                                // both. The first vertex is repeated at the end, so 4 vertices
                                // give cnt 5 with vs[4] equal to vs[0].
                                Int32 count = area.XList.Count <= area.YList.Count ? area.XList.Count : area.YList.Count;
                                stockPoly.cnt = (UInt32)(count + 1);
                                SDK_VERTEX[] vs = new SDK_VERTEX[count + 1];
                                for (int j = 0; j < count; j++)
                                {
                                    vs[j].x = (UInt16)area.XList[j];
                                    vs[j].y = (UInt16)area.YList[j];
                                }
                                vs[count].x = (UInt16)area.XList[0];
                                vs[count].y = (UInt16)area.YList[0];
                                // Pinned so the address in pData stays fixed until the record is
                                // written; it is freed with the other pins at the end.
                                pins.Add(GCHandle.Alloc(vs, GCHandleType.Pinned));
                                stockPoly.pData = pins[pins.Count - 1].AddrOfPinnedObject();

                                Byte[] stockPolyByte = StructToBytes(stockPoly);
                                Array.Copy(stockPolyByte, pPstObject[i].stockData.abData, stockPolyByte.Length);
                            }
                            break;
                        default:
                            // Areas of any other type are written as OTHERS with an all-zero
                            // payload.
                            pPstObject[i].enType = SDK_SHAPE_TYPE.SDK_SHAPEID_OTHERS;
                            break;
                    }
                    // The label name and position are written for every type; the positions are
                    // truncated to UInt16.
                    pPstObject[i].stLabel.acName = area.Name;
                    pPstObject[i].stLabel.usX = (UInt16)area.NameX;
                    pPstObject[i].stLabel.usY = (UInt16)area.NameY;

                    // Each filled struct is marshalled to bytes and placed at i × entry size,
                    // giving the layout GetMeasureInfo slices on read.
                    Byte[] buff = StructToBytes(pPstObject[i]);
                    Array.Copy(buff, 0, pstObject, i * pStructureSize, buff.Length);
                }
                pins.Add(GCHandle.Alloc(pstObject, GCHandleType.Pinned));
                measure.pstObject = pins[pins.Count - 1].AddrOfPinnedObject();
            }
            else
            {
                // An empty list is written as count 0 with a null pointer.
                measure.pstObject = IntPtr.Zero;
            }


            IntPtr ptrMeasure = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_MEASURE)));//申请内存  
            Marshal.StructureToPtr(measure, ptrMeasure, false);

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_MEASURE;
            extTmpInfo.pvData = ptrMeasure;

            IntPtr ptrMeasureStr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DATA)));
            Marshal.StructureToPtr(extTmpInfo, ptrMeasureStr, false);
            IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1);
            pins.ForEach(pin => pin.Free());

            Marshal.FreeHGlobal(ptrMeasure);
            Marshal.FreeHGlobal(ptrMeasureStr);
        }

        /// <summary>
        /// Marshals a struct into a new byte array through a temporary unmanaged block, which the
        /// finally block frees in every case. Marshalling errors are traced and return null.
        /// </summary>
        private Byte[] StructToBytes(Object structObj)
        {
            Int32 size = Marshal.SizeOf(structObj);
            Byte[] bytes = new Byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, structPtr, false);
                Marshal.Copy(structPtr, bytes, 0, size);
                return bytes;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message.ToString());
                return null;
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
            }
        }

        /// <summary>
        /// Inverse of StructToBytes: copies the first SizeOf(type) bytes into unmanaged memory and
        /// unmarshals them. It returns null when the array is too short, and the callers' unboxing
        /// casts to struct types then throw NullReferenceException.
        /// </summary>
        public Object BytesToStruct(Byte[] bytes, Type type)
        {
            Int32 size = Marshal.SizeOf(type);
            if (size > bytes.Length)
            {
                return null;
            }
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, structPtr, size);

            Object obj = Marshal.PtrToStructure(structPtr, type);
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }
        #endregion
        #endregion

        /// <summary>
        /// 清空
        /// </summary>
        public void ClearLcr()
        {
            // Public entry to the full reset, including release of the SDK handle.
            OnClearCommandExecute();
        }

        /// <summary>
        /// 预加载
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Boolean PreloadLcr(String path)
        {
            // First phase of opening a file. It validates the format, resets all state and
            // releases any previous handle, builds a thumbnail, fills in the file details, opens
            // the SDK handle and reads environment, camera, image size and GPS. It returns true
            // for any file that passes the format check; whether the SDK read worked is recorded
            // in `_preloaded` and `_loadable` for TryloadLcr. A result of 0 or below rejects the
            // file before anything is reset.
            if (IrAnalysisSDKHelper.IR_SDK_FileFormatValid(path) <= 0)
            {
                return false;
            }
            _preloaded = false;
            CanSetAgc = false;
            OnClearCommandExecute();

            Int32 w = -1;
            Int32 h = -1;
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(path))
            {
                // GetThumbnailImage requires an abort callback; this one only returns true. The
                // thumbnail is 200 × 150 regardless of the source's aspect ratio.
                using (System.Drawing.Image Thumbnail = image.GetThumbnailImage(200, 150, () => { return true; }, IntPtr.Zero))
                {
                    var ms = new MemoryStream();
                    Thumbnail.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    ExtImageSource = BitmapFrame.Create(ms);
                }
            }
            this.OnPropertyChanged("ExtImageSource");

            FileInfo fi = new FileInfo(path);
            // The size is shown in KB below 1 MB and in MB otherwise, with two decimals; 2 621 440
            // bytes gives 2560 KB, shown as 2.50 MB.
            double length = fi.Length / 1024.0;
            PicInfo.SizeUnit = "KB";
            if (length / 1024.0 >= 1)
            {
                length = length / 1024.0;
                PicInfo.SizeUnit = "MB";
            }
            PicInfo.FileSize = length.ToString("0.00");
            PicInfo.CreationTime = fi.CreationTime;
            PicInfo.LastWriteTime = fi.LastWriteTime;
            PicInfo.PictureName = fi.Name;

            PicInfo.PicturePath = fi.DirectoryName;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // On success `_lffHandle` holds the new handle; only then are the metadata readers
            // called, since each returns early on a zero handle.
            Int32 ret = IrAnalysisSDKHelper.IR_SDK_Read(path, ref _lffHandle);
            sw.Stop();
            Trace.WriteLine("SDK_Read:" + sw.ElapsedMilliseconds + "ms");
            if (ret == 0)
            {
                GetPictureBasicData();
                GetCameraInfo();
                GetExtImgInfo(ref w, ref h);
                if (w > -1 && h > -1)
                {
                    PicInfo.Resolution = String.Format("{0} * {1}", w, h);
                }
                GetGPSInfo();
                // Both flags and `_fileName` are set only on a successful read.
                _preloaded = true;
                _loadable = true;
                _fileName = path;
            }
            else
            {
                _preloaded = false;
                _loadable = false;
            }
            return true;
        }

        public Boolean _preloaded;
        private Boolean _loadable;

        /// <summary>
        /// 打开文件加载
        /// </summary>
        /// <returns></returns>
        public Boolean TryloadLcr()
        {
            // Second phase of opening a file. It reads the raw grid size and fusion settings,
            // renders the infrared bitmap at a width near 640 pixels, and loads the visible image,
            // temperature grid, stored shapes, palette, AGC and display settings. Once this
            // succeeds, `_loaded` makes later calls return true without reloading. It fails when
            // no file was preloaded or the SDK could not read it.
            if (String.IsNullOrWhiteSpace(_fileName) || (!_loadable))
            {
                return false;
            }

            // Runs the preload again when the earlier one did not complete; PreloadLcr clears
            // state and may change `_loadable`.
            if (!_preloaded)
            {
                PreloadLcr(_fileName);
            }

            if (_loadable)
            {
                if (!_preloaded)
                {

                    GetPictureBasicData();
                    Int32 w = -1;
                    Int32 h = -1;
                    GetExtImgInfo(ref w, ref h);
                    if (w > -1 && h > -1)
                    {
                        PicInfo.Resolution = String.Format("{0} * {1}", w, h);
                    }
                    GetCameraInfo();
                }
                // The full load runs once; after it succeeds, `_loaded` makes later calls skip
                // straight to returning true.
                if (!_loaded)
                {
                    GetRawImageInfo();
                    GetFusionInfo();
                    // Grids 640 or more wide are shown unscaled, with the zoom forced to 1 in both
                    // the stored fusion record and the view model.
                    if (_rawWidth >= 640)
                    {
                        fusionData.zoomFactor = 1;
                        FusionVMList[0].ZoomFactor = 1;
                    }
                    MagnificalInfraredSource = GetRawImage(fusionData.zoomFactor);
                    if(MagnificalInfraredSource != null)
                    {
                        _imgWidth = (ushort)MagnificalInfraredSource.Width;
                        // Narrower renders are redone at round(640 / raw width). A 160-wide grid
                        // gives 4, a 384-wide grid gives 2 (1.67 rounded), and a 256-wide grid
                        // gives 2 because Math.Round rounds halves to even.
                        if (_imgWidth < 640)
                        {
                            int factor = (int)Math.Round((double)640 / _rawWidth);
                            MagnificalInfraredSource = null;
                            MagnificalInfraredSource = GetRawImage(factor);
                            FusionVMList[0].ZoomFactor = factor;
                        }
                    }
                    else
                    {
                        // A failed first render is retried at the same computed factor.
                        int factor = (int)Math.Round((double)640 / _rawWidth);
                        MagnificalInfraredSource = null;
                        MagnificalInfraredSource = GetRawImage(factor);
                        FusionVMList[0].ZoomFactor = factor;
                    }

                    if (MagnificalInfraredSource != null)
                    {
                        _imgWidth = (ushort)MagnificalInfraredSource.Width;
                        _imgHeight = (ushort)MagnificalInfraredSource.Height;
                        ImageSource = MagnificalInfraredSource;
                        this.OnPropertyChanged("ImageSource");
                        this.OnPropertyChanged("MagnificalInfraredSource");
                    }
                    else
                    {
                        // Without an infrared bitmap the load stops with an error message, and
                        // `_loaded` stays false, so a later call tries again.
                        FlatMessageBox.Show(Application.Current.FindResource("AnalysisErr").ToString());
                        return false;
                    }

                    OriginalVisibleSource = GetVisibleImage();
                    OnPropertyChanged("OriginalVisibleSource");
                    if (OriginalVisibleSource != null)
                    {
                        IsOriginalVisibleSourceVisible = Visibility.Visible;
                    }
                    else
                    {
                        IsOriginalVisibleSourceVisible = Visibility.Collapsed;
                    }
                    // Fills `afTemp` and the image extremes. GetMeasureInfo then only rebuilds
                    // AreaList; those areas get their temperatures when LoadGraphicsToCanvas runs.
                    GetPictureMaxMinTempPoints();
                    GetMeasureInfo();

                    Int32 idx = GetColorPaleteIndex();
                    // A missing palette record falls back to palette 0, which is also written to
                    // the SDK.
                    if (idx < 0)
                    {
                        idx = 0;
                        SetColorPaleteIndex(0);
                    }
                    // Setting PaletteIndex writes the palette again only if the value differs from
                    // the current index.
                    PaletteIndex = idx;
                    // GetAGCInfo replaces the limits that GetPictureMaxMinTempPoints derived from
                    // the sliders with the stored ones and recomputes the slider percentages from
                    // them.
                    GetAGCInfo();
                    ImageSourceUpdated();
                    // From here on, both SetTempuratureWideRange overloads write their changes.
                    CanSetAgc = true;

                    SDK_DISPLAY_INFO disp = new SDK_DISPLAY_INFO();
                    this.GetDispalyInfo(ref disp);
                    // A stored zoom of 0 or below is treated as 1. Pan and blend level come from
                    // the display record, with Level read from its yxPixRatio field, the same
                    // field SetDisplayInfo writes it to.
                    Scale = FusionVMList[0].VisibleZoomFactor = (disp.zoomFactor <= 0 ? 1 : disp.zoomFactor);
                    TranX = FusionVMList[0].XOffset = disp.xpanVal;
                    TranY = FusionVMList[0].YOffset = disp.ypanVal;
                    FusionVMList[0].Level = (Int32)disp.yxPixRatio;

                    _loaded = true;
                }
                return true;
            }
            else
            {
                FlatMessageBox.Show(Application.Current.FindResource("PicFormatErr").ToString());
                return false;
            }
        }

        private Boolean _loaded;
        /// <summary>
        /// 原始可见光图像
        /// </summary>
        public Visibility IsOriginalVisibleSourceVisible
        {
            get { return isOriginalVisibleSourceVisible; }
            set
            {
                if (isOriginalVisibleSourceVisible != value)
                {
                    isOriginalVisibleSourceVisible = value;
                    OnPropertyChanged("IsOriginalVisibleSourceVisible");
                }
            }
        }
        /// <summary>
        /// GPS信息
        /// </summary>
        public GPSInfoViewModel GpsInfoVM
        {
            get { return _GpsInfoVM; }
            set
            {
                if (_GpsInfoVM != value)
                {
                    _GpsInfoVM = value;
                    OnPropertyChanged("GpsInfoVM");
                }
            }
        }

        /// <summary>
        /// Copies the GPS record into GpsInfoVM. A value of -99999 in latitude, longitude or
        /// altitude, and a zero timestamp, mean not set and become null. Altitude is converted from
        /// metres to currentDUnit, and the -99999 check is made on the unconverted value.
        /// </summary>
        private void GetGPSInfo()
        {
            if (_lffHandle == IntPtr.Zero)
                return;
            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_GPS;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_GPS)
                {
                    SDK_GPS GpsInfo = (SDK_GPS)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_GPS().GetType());
                    GpsInfoVM.Latitude = GpsInfo.Latitude;
                    if (GpsInfoVM.Latitude == -99999)
                    {
                        GpsInfoVM.Latitude = null;
                    }
                    GpsInfoVM.Longitude = GpsInfo.Longitude;
                    if (GpsInfoVM.Longitude == -99999)
                    {
                        GpsInfoVM.Longitude = null;
                    }
                    GpsInfoVM.Altitude = DUnitChangeTool(DistanceUnit.Metre, currentDUnit, GpsInfo.Altitude);
                    if (GpsInfo.Altitude == -99999)
                    {
                        GpsInfoVM.Altitude = null;
                    }
                    GpsInfoVM.TimeStamp = GpsInfo.TimeStamp;
                    if (GpsInfoVM.TimeStamp == 0)
                    {
                        GpsInfoVM.GpsTime = null;
                    }
                    else
                    {
                        GpsInfoVM.GpsTime = SystemHelper.GetDateTime(GpsInfo.TimeStamp);
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of GetGPSInfo: null values are written as -99999, a missing time as timestamp 0,
        /// and altitude is converted back to metres. DataValid is written as 0 every time.
        /// </summary>
        private void SetGPSInfo()
        {
            if (_lffHandle == IntPtr.Zero)
                return;
            SDK_GPS GpsInfo = new SDK_GPS();
            GpsInfo.DataValid = 0u;

            GpsInfo.Latitude = GpsInfoVM.Latitude ?? -99999;
            GpsInfo.Longitude = GpsInfoVM.Longitude ?? -99999;
            GpsInfo.Altitude = GpsInfoVM.Altitude != null ? DUnitChangeTool(currentDUnit, DistanceUnit.Metre, (Single)(GpsInfoVM.Altitude)) : -99999f;
            GpsInfo.TimeStamp = GpsInfoVM.GpsTime == null ? 0 : SystemHelper.GetTimeStamp(GpsInfoVM.GpsTime.Value);

            IntPtr ptrGpsInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_GPS)));//申请内存  
            Marshal.StructureToPtr(GpsInfo, ptrGpsInfo, false);

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_GPS;
            extTmpInfo.pvData = ptrGpsInfo;

            IntPtr ptrGpsInfoStr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DATA)));
            Marshal.StructureToPtr(extTmpInfo, ptrGpsInfoStr, false);
            IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1);

            Marshal.FreeHGlobal(ptrGpsInfo);
            Marshal.FreeHGlobal(ptrGpsInfoStr);
        }

        /// <summary>
        /// Fills disp from the display record. On any failure disp keeps the caller's default
        /// value, whose zero zoom TryloadLcr maps to 1.
        /// </summary>
        private void GetDispalyInfo(ref SDK_DISPLAY_INFO disp)
        {
            if (_lffHandle == IntPtr.Zero)
                return;
            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_DISP_INFO;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_DISP_INFO)
                {
                    disp = (SDK_DISPLAY_INFO)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_DISPLAY_INFO().GetType());
                }
            }
        }

        /// <summary>
        /// Writes the current Scale and pan as the display record, with flip 0 and the fusion Level
        /// in yxPixRatio; the pan values are truncated to short.
        /// </summary>
        private void SetDisplayInfo()
        {
            if (_lffHandle == IntPtr.Zero)
                return;
            SDK_DISPLAY_INFO disp = new SDK_DISPLAY_INFO();
            disp.yxPixRatio = 0;
            disp.zoomFactor = (Single)Scale;
            disp.xpanVal = (short)TranX;
            disp.ypanVal = (short)TranY;
            disp.flipVal = 0;
            disp.yxPixRatio = FusionVMList[0].Level;

            IntPtr ptrDisp = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DISPLAY_INFO)));//申请内存  
            Marshal.StructureToPtr(disp, ptrDisp, false);

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_DISP_INFO;
            extTmpInfo.pvData = ptrDisp;

            IntPtr ptrDispStr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DATA)));
            Marshal.StructureToPtr(extTmpInfo, ptrDispStr, false);
            IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1);

            Marshal.FreeHGlobal(ptrDisp);
            Marshal.FreeHGlobal(ptrDispStr);
        }

        private WriteableBitmap alertSource;

        public WriteableBitmap AlertSource
        {
            get { return alertSource; }
            set
            {
                if (alertSource != value)
                {
                    alertSource = value;
                    OnPropertyChanged("AlertSource");
                }
            }
        }

        /// <summary>
        /// 报警像素
        /// </summary>
        /// <param name="temps">温度</param>
        /// <param name="width">画布宽度</param>
        /// <param name="height">画布高度</param>
        /// <param name="min">报警下限</param>
        /// <param name="max">报警上限</param>
        /// <param name="color">报警颜色</param>
        /// <param name="color2">下限颜色</param>
        /// <returns></returns>
        private WriteableBitmap GetAlertSource(Single[] temps, Int32 width, Int32 height, Single min, Single max, Color color,Color color2)
        {
            // Builds an Rgb24 overlay bitmap of the raw grid from temp2Gray's buffer, whose bytes
            // are written in R, G, B order to match Rgb24. Returns null when bitmap creation
            // fails.
            lock (locker)
            {
                var buf = temp2Gray(temps, width, height, min, max, color,color2);
                try
                {
                    WriteableBitmap plate = new WriteableBitmap(width, height, 96, 96, PixelFormats.Rgb24, null);
                    plate.Lock();
                    plate.WritePixels(new Int32Rect(0, 0, plate.PixelWidth, plate.PixelHeight), buf, plate.PixelWidth * 3, 0);
                    plate.Unlock();

                    return plate;
                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// Single-threaded variant: cells inside [littler, bigger] take the alarm colour, and the
        /// rest get a grey level scaled between the grid's min and max. Min and max come from
        /// sorting a boxed copy of the array. With min 20 and max 120, a value of 70 gives (50 /
        /// 100) × 255 = 127.5, stored as 127.
        /// </summary>
        private byte[] temp2Gray2(Single[] temp, Int32 w, Int32 h, float littler, float bigger, Color color)
        {
            byte[] buffer = new byte[w * h * 3];
            ArrayList MyList = new ArrayList(temp);
            MyList.Sort();
            float min = (Single)MyList[0];
            float max = (Single)MyList[MyList.Count - 1];
            float tint = max - min;
            for (int i = 0; i < temp.Length; i++)
            {
                // 如果在报警区间内
                if (littler <= temp[i] && temp[i] <= bigger)
                {
                    //彩色
                    buffer[i * 3] = color.R;
                    buffer[i * 3 + 1] = color.G;
                    buffer[i * 3 + 2] = color.B;
                }
                else
                {
                    byte g = (byte)(((temp[i] - min) / tint) * 255);
                    buffer[i * 3] = buffer[i * 3 + 1] = buffer[i * 3 + 2] = g;
                }
            }
            return buffer;
        }

        //取温度区间转换为灰度
        private byte[] temp2Gray(Single[] temp, Int32 w, Int32 h,float littler,float bigger, Color color,Color color2)
        {
            // Fills the overlay buffer in parallel. taskCount tasks each handle one contiguous
            // slice of cells and write disjoint parts of alert, and WaitAll blocks until every
            // slice is done. The grey scale uses the grid's min and max, taken from a sorted copy.
            byte[] alert = new byte[w * h * 3];
            ArrayList MyList = new ArrayList(temp);
            MyList.Sort();
            float min = (Single)MyList[0];
            float max = (Single)MyList[MyList.Count - 1];
            System.Threading.Tasks.Task[] tasks = new System.Threading.Tasks.Task[taskCount];
            for (int i = 0; i < taskCount; i++)
            {
                // task_id copies i, so each lambda captures its own slice number rather than the
                // changing loop variable.
                int task_id = i;
                tasks[i] = System.Threading.Tasks.Task.Factory.StartNew(() => { DoTask(task_id, temp, alert, w, h, max, min
                    , bigger, littler, color, color2); });
            }
            System.Threading.Tasks.Task.WaitAll(tasks);
            return alert;
        }

        /// <summary>
        /// Processes cells from i·n/taskCount up to, but not including, (i+1)·n/taskCount, with n =
        /// w·h. Consecutive slices meet exactly, so every cell is handled once. Example: n = 19 200
        /// with 9 tasks gives slice 0 = 0..2132 and slice 8 = 17 066..19 199.
        /// </summary>
        private void DoTask(int i, Single[] temp, byte[] colors, int w, int h, float max, float min,float bigger, float littler, Color color, Color color2)
        {
            try
            {
                for (int j = i * w * h / taskCount; j < (i + 1) * w * h / taskCount; j++)
                {
                    // With a real second colour, values at or below littler take color2 and values
                    // at or above bigger take color, leaving the middle grey. With Transparent as
                    // color2, the band between the limits takes color instead.
                    if (color2 != Colors.Transparent)
                    {
                        if (littler >= temp[j])
                        {
                            //彩色
                            colors[j * 3] = color2.R;
                            colors[j * 3 + 1] = color2.G;
                            colors[j * 3 + 2] = color2.B;
                        }
                        else if (temp[j] >= bigger)
                        {
                            //彩色
                            colors[j * 3] = color.R;
                            colors[j * 3 + 1] = color.G;
                            colors[j * 3 + 2] = color.B;
                        }
                        else
                        {
                            // Grey level relative to the grid's span: with min 20, max 120 and a
                            // value of 45, (25 / 100) × 255 = 63.75 is stored as 63.
                            byte g = (byte)(((temp[j] - min) / (max - min)) * 255);
                            colors[j * 3] = colors[j * 3 + 1] = colors[j * 3 + 2] = g;
                        }
                    }
                    else
                    {
                        if (littler <= temp[j] && temp[j] <= bigger)                        
                        {
                            //彩色
                            colors[j * 3] = color.R;
                            colors[j * 3 + 1] = color.G;
                            colors[j * 3 + 2] = color.B;
                        }
                        else
                        {
                            byte g = (byte)(((temp[j] - min) / (max - min)) * 255);
                            colors[j * 3] = colors[j * 3 + 1] = colors[j * 3 + 2] = g;
                        }
                    }
                }
            }
            catch(Exception)
            {

            }
        }

        private ObservableCollection<AlertViewModel> _AlertVMList=new ObservableCollection<AlertViewModel>();
        /// <summary>
        /// 警告列表
        /// </summary>
        public ObservableCollection<AlertViewModel> AlertVMList
        {
            get { return _AlertVMList; }
            set
            {
                if(_AlertVMList != value)
                {
                    _AlertVMList = value;
                    OnPropertyChanged("AlertVMList");
                }
            }
        }

        private RelayCommand<Boolean> _alertChecked;
        public RelayCommand<Boolean> AlertChecked
        {
            get
            {
                if (_alertChecked == null)
                {
                    _alertChecked = new RelayCommand<Boolean>(OnAlertChecked);
                }
                return _alertChecked;
            }
        }

        /// <summary>
        /// 报警设置点击
        /// </summary>
        private void OnAlertChecked(Boolean IsChecked)
        {
            // Turning the alarm on creates one default rule the first time, then renders the
            // overlay from `afTemp` according to the rule's operator; turning it off re-renders
            // the normal palette image. Rule limits are converted from currentUnit to Celsius to
            // match `afTemp`.
            if (IsChecked == true)
            {
                if (AlertVMList.Count == 0)
                {
                    // The default rule uses '∉', with Value1/Value2 at the current AGC limits and
                    // MinValue/MaxValue at the image extremes, all in currentUnit.
                    var vm = new AlertViewModel() { Operator = '∉',Value1= WideLowerTemp,Value2= WideUpperTemp,MinValue=WideMinTemp,MaxValue=WideMaxTemp };
                    vm.OnAlertChanged += aavm_OnAlertChanged;
                    AlertVMList.Add(vm);

                }
                var oper = AlertVMList[0].Operator;
                switch (oper)
                {
                    // '∈' colours the band from Value1 to Value2. '>' colours from Value2 up to
                    // MaxValue, and '<' colours from MinValue up to Value1 with AlertColor2. '∉'
                    // colours below Value1 with AlertColor2 and above Value2 with AlertColor.
                    case '∈':
                        MagnificalInfraredSource = GetAlertSource(afTemp, _rawWidth, _rawHeight, UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value1), UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value2)
                            , AlertVMList[0].AlertColor, Colors.Transparent);
                        break;
                    case '>':
                        MagnificalInfraredSource = GetAlertSource(afTemp, _rawWidth, _rawHeight, UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value2), UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].MaxValue)
                            , AlertVMList[0].AlertColor,Colors.Transparent);
                        break;
                    case '<':
                        MagnificalInfraredSource = GetAlertSource(afTemp, _rawWidth, _rawHeight, UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].MinValue), UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value1)
                            , AlertVMList[0].AlertColor2,Colors.Transparent);
                        break;
                    case '∉':
                        MagnificalInfraredSource = GetAlertSource(afTemp, _rawWidth, _rawHeight, UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value1), UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value2)
                            , AlertVMList[0].AlertColor, AlertVMList[0].AlertColor2);
                        break;
                }
                // The overlay replaces the displayed image at the raw grid size rather than the
                // zoomed render size.
                ImageSource = MagnificalInfraredSource;
                this.OnPropertyChanged("ImageSource");
                this.OnPropertyChanged("MagnificalInfraredSource");
            }
            else
            {
                ImageSourceUpdated();
            }
        }

        /// <summary>
        /// Re-renders the overlay when a rule changes, using the same operator mapping as
        /// OnAlertChecked with values from the first rule. It returns early while vm.bo is false;
        /// UnitChanged clears bo while rewriting a rule's four values so no render happens halfway.
        /// </summary>
        private void aavm_OnAlertChanged(object sender, EventArgs e)
        {
            var vm = sender as AlertViewModel;
            if (!vm.bo)
            {
                return;
            }
            var oper = vm.Operator;
            switch (oper)
            {
                case '∈':
                    MagnificalInfraredSource = GetAlertSource(afTemp, _rawWidth, _rawHeight, UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value1), UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value2)
                            , AlertVMList[0].AlertColor,Colors.Transparent);
                    break;
                case '>':
                    MagnificalInfraredSource = GetAlertSource(afTemp, _rawWidth, _rawHeight, UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value2), UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].MaxValue)
                            , AlertVMList[0].AlertColor,Colors.Transparent);
                    break;
                case '<':
                    MagnificalInfraredSource = GetAlertSource(afTemp, _rawWidth, _rawHeight, UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].MinValue), UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value1)
                            , AlertVMList[0].AlertColor2,Colors.Transparent);
                    break;
                case '∉':
                    MagnificalInfraredSource = GetAlertSource(afTemp, _rawWidth, _rawHeight, UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value1), UnitChangeTool(currentUnit, TemperatureUnit.Celsius, (Single)AlertVMList[0].Value2)
                            , AlertVMList[0].AlertColor, AlertVMList[0].AlertColor2);
                    break;
            }
            ImageSource = MagnificalInfraredSource;
            this.OnPropertyChanged("ImageSource");
            this.OnPropertyChanged("MagnificalInfraredSource");
        }

        /// <summary>
        /// 原始数据
        /// </summary>
        private Boolean _PulRawChked;
        /// <summary>
        /// 原始数据
        /// </summary>
        public Boolean PulRawChked
        {
            // While true, a drawn rectangle becomes the single reference area in AreaVMList
            // instead of a measurement, and its temperature range sets the AGC limits.
            get { return _PulRawChked; }
            set
            {
                if(value != _PulRawChked)
                {
                    _PulRawChked = value;
                    OnPropertyChanged("PulRawChked");
                }
            }
        }

        /// <summary>
        /// The most recent reference rectangle graphic; each new draw and OnAreaChecked replace it.
        /// </summary>
        public GraphicsBase GPulRect;

        private ObservableCollection<AreaViewModel> _AreaVMList=new ObservableCollection<AreaViewModel>();
        /// <summary>
        /// 区域信息变化小面板，如原始数据图
        /// </summary>
        public ObservableCollection<AreaViewModel> AreaVMList
        {
            get { return _AreaVMList; }
            set
            {
                if(_AreaVMList != value)
                {
                    _AreaVMList = value;
                    OnPropertyChanged("AreaVMList");
                }
            }
        }

        private RelayCommand<DrawingCanvas> _areaChecked;
        public RelayCommand<DrawingCanvas> AreaChecked
        {
            get
            {
                if(_areaChecked == null)
                {
                    _areaChecked = new RelayCommand<DrawingCanvas>(OnAreaChecked);
                }
                return _areaChecked;
            }
        }

        /// <summary>
        /// Recreates the reference rectangle from AreaVMList's stored corners in a transparent
        /// colour and adds it to the canvas. It does nothing unless the mode is on and exactly one
        /// reference area exists.
        /// </summary>
        private void OnAreaChecked(DrawingCanvas drawingCanvas)
        {
            if (PulRawChked&&AreaVMList.Count == 1)
            {
                GraphicsRectangle gr = new GraphicsRectangle(AreaVMList[0].XList[0], AreaVMList[0].YList[0], AreaVMList[0].XList[1], AreaVMList[0].YList[1]
                    , drawingCanvas.LineWidth, Colors.Transparent, drawingCanvas.ActualScale);
                GPulRect = gr;
                drawingCanvas.graphicsList.Add(gr);
                drawingCanvas.RefreshClip();
            }
        }

        /// <summary>
        /// Returns the Description attribute text of an enum member, or its name when it has none;
        /// Celsius gives "℃". A value with no named member makes GetField return null, and the next
        /// line then throws.
        /// </summary>
        public string GetEnumDescription(Enum enumValue)
        {
            String str = enumValue.ToString();
            System.Reflection.FieldInfo field = enumValue.GetType().GetField(str);
            Object[] objs = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (objs == null || objs.Length == 0) return str;
            System.ComponentModel.DescriptionAttribute da = (System.ComponentModel.DescriptionAttribute)objs[0];
            return da.Description;
        }

        /// <summary>
        /// The member values Kelvin 0, Celsius 1, Fahrenheit 2 and Else 100 are the numbers
        /// OnTuChecked parses from its command parameter, and Description gives the displayed
        /// symbol.
        /// </summary>
        public enum TemperatureUnit
        {
            [Description("K")]
            Kelvin,
            [Description("℃")]
            Celsius,
            [Description("℉")]
            Fahrenheit,
            [Description("Nan")]
            Else=100,
        }

        /// <summary>
        /// The values Metre 0, Foot 1 and Else 100 are what OnDuChecked parses, and Description
        /// gives the displayed unit label.
        /// </summary>
        public enum DistanceUnit
        {
            [Description("M")]
            Metre,
            [Description("Ft")]
            Foot,
            [Description("Nan")]
            Else = 100,
        }

        /// <summary>
        /// Unit of Distance and GpsInfoVM.Altitude; it defaults to Metre, the enum's 0.
        /// </summary>
        public DistanceUnit currentDUnit { get; set; }

        /// <summary>
        /// Radio states for K, ℃ and ℉; CChk starts true to match currentUnit's Celsius default.
        /// </summary>
        private Boolean kChk = false;

        public Boolean KChk
        {
            get
            {
                return this.kChk;
            }
            set
            {
                if(this.kChk!=value)
                {
                    this.kChk = value;
                    OnPropertyChanged("KChk");
                }
            }
        }

        private Boolean cChk = true;

        public Boolean CChk
        {
            get
            {
                return this.cChk;
            }
            set
            {
                if (this.cChk != value)
                {
                    this.cChk = value;
                    OnPropertyChanged("CChk");
                }
            }
        }

        private Boolean fChk = false;

        public Boolean FChk
        {
            get
            {
                return this.fChk;
            }
            set
            {
                if (this.fChk != value)
                {
                    this.fChk = value;
                    OnPropertyChanged("FChk");
                }
            }
        }

        /// <summary>
        /// Radio states for metres and feet; metres start checked, matching currentDUnit's default.
        /// </summary>
        private Boolean mChk = true;

        public Boolean MChk
        {
            get
            {
                return this.mChk;
            }
            set
            {
                if (this.mChk != value)
                {
                    this.mChk = value;
                    OnPropertyChanged("MChk");
                }
            }
        }

        private Boolean ftChk = false;

        public Boolean FtChk
        {
            get
            {
                return this.ftChk;
            }
            set
            {
                if (this.ftChk != value)
                {
                    this.ftChk = value;
                    OnPropertyChanged("FtChk");
                }
            }
        }

        private RelayCommand<Object> duChecked;

        public RelayCommand<Object> DuChecked
        {
            get
            {
                if(duChecked == null)
                {
                    duChecked = new RelayCommand<object>(OnDuChecked);
                }
                return duChecked;
            }
        }

        /// <summary>
        /// Parses the parameter's text as a DistanceUnit number, updates the radio flags, then
        /// converts Distance and altitude. The conversion needs the old currentDUnit, so the new
        /// unit is assigned last.
        /// </summary>
        private void OnDuChecked(Object unit)
        {
            // A parameter whose text is not a number makes Convert.ToInt32 throw FormatException.
            var unittmp = (DistanceUnit)Convert.ToInt32(unit.ToString());
            if (unittmp != currentDUnit)
            {
                switch (unittmp)
                {
                    case DistanceUnit.Metre:
                        MChk = true;
                        FtChk = false;
                        break;
                    case DistanceUnit.Foot:
                        MChk = false;
                        FtChk = true;
                        break;
                    case DistanceUnit.Else:
                        break;
                    default:
                        break;
                }
                DUnitChanged(currentDUnit, unittmp);
                currentDUnit = unittmp;
            }
        }

        /// <summary>
        /// Produces the factor k with value_in_unit2 = k × value_in_unit1, where 1 m = 1 / 0.3048 ≈
        /// 3.2808 ft. Same-unit and unknown pairs leave k = 1.
        /// </summary>
        private void DUnitExchange(DistanceUnit unit1, DistanceUnit unit2, ref double k)
        {

            k = 1;
            switch (unit1)
            {
                case DistanceUnit.Metre:
                    switch (unit2)
                    {
                        case DistanceUnit.Metre:
                            k = 1;
                            break;
                        case DistanceUnit.Foot:
                            k = 1 / 0.3048;
                            break;
                        default:
                            break;
                    }
                    break;
                case DistanceUnit.Foot:
                    switch (unit2)
                    {
                        case DistanceUnit.Foot:
                            k = 1;
                            break;
                        case DistanceUnit.Metre:
                            k = 0.3048;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Scales Distance and any present altitude by k and updates the unit label; 10 m becomes
        /// about 32.81 ft.
        /// </summary>
        public void DUnitChanged(DistanceUnit unit1, DistanceUnit unit2)
        {
            double k = 1;
            this.DUnitExchange(unit1, unit2, ref k);
            this.Distance = (float)(k * Distance);
            if (GpsInfoVM.Altitude != null)
            {
                GpsInfoVM.Altitude = (float)(k * GpsInfoVM.Altitude.Value);
            }
            DistanceUnitString = (GetEnumDescription(unit2));
        }

        /// <summary>
        /// Single-value form used when reading and writing SDK records, which hold distances in
        /// metres.
        /// </summary>
        private float DUnitChangeTool(DistanceUnit unit1, DistanceUnit unit2, float value)
        {
            double k = 1;
            this.DUnitExchange(unit1, unit2, ref k);
            value = (float)(k * value);
            return value;
        }

        private RelayCommand<Object> tuChecked;

        /// <summary>
        /// 温度单位转换
        /// </summary>
        public RelayCommand<Object> TuChecked
        {
            get
            {
                if (tuChecked == null)
                {
                    tuChecked = new RelayCommand<object>(OnTuChecked);
                }
                return tuChecked;
            }
        }

        /// <summary>
        /// Same flow as OnDuChecked for temperature: radio flags first, then UnitChanged from the
        /// old unit, and currentUnit is replaced last.
        /// </summary>
        private void OnTuChecked(Object unit)
        {
            var unittmp = (TemperatureUnit)Convert.ToInt32(unit.ToString());
            if (unittmp != currentUnit)
            {
                switch (unittmp)
                {
                    case TemperatureUnit.Kelvin:
                        KChk = true;
                        CChk = false;
                        FChk = false;
                        break;
                    case TemperatureUnit.Celsius:
                        KChk = false;
                        CChk = true;
                        FChk = false;
                        break;
                    case TemperatureUnit.Fahrenheit:
                        CChk = false;
                        KChk = false;
                        FChk = true;
                        break;
                    case TemperatureUnit.Else:
                        break;
                    default:
                        break;
                }
                UnitChanged(currentUnit, unittmp);
                currentUnit = unittmp;
            }
        }

        //温度转换公式
        private void UnitExchange(TemperatureUnit unit1, TemperatureUnit unit2, ref double k, ref double b)
        {

            // Fills k and b of the line y = k·x + b that converts unit1 to unit2; same-unit and
            // unknown pairs leave k = 1 and b = 0.
            k = 1;
            b = 0;
            switch (unit1)
            {
                case TemperatureUnit.Kelvin:
                    switch (unit2)
                    {
                        case TemperatureUnit.Kelvin:
                            break;
                        case TemperatureUnit.Celsius:
                            b = -273.15;
                            break;
                        case TemperatureUnit.Fahrenheit:
                            k = 1.8;
                            b = -459.66999999999996; //F = 1.8K - 459.67
                            break;
                        default:
                            break;
                    }
                    break;
                case TemperatureUnit.Celsius:
                    switch (unit2)
                    {
                        case TemperatureUnit.Celsius:
                            break;
                        case TemperatureUnit.Kelvin:
                            b = 273.15;
                            break;
                        case TemperatureUnit.Fahrenheit:
                            k = 1.8;
                            b = 32; //F = 1.8℃ + 32
                            break;
                        default:
                            break;
                    }
                    break;
                case TemperatureUnit.Fahrenheit:
                    switch (unit2)
                    {
                        case TemperatureUnit.Fahrenheit:
                            break;
                        case TemperatureUnit.Kelvin:
                            // 5/9 as a double; with this b it inverts the Kelvin-to-Fahrenheit
                            // line above.
                            k = 0.55555555555555558;
                            b = 255.37222222222221; //K = (5/9)F + 255.3722
                            break;
                        case TemperatureUnit.Celsius:
                            k = 0.55555555555555558;
                            b = -17.777777777777779; //℃ = (5/9)F - 17.778
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 改变界面中所有温度的单位
        /// </summary>
        public void UnitChanged(TemperatureUnit unit1, TemperatureUnit unit2)
        {
            // Rewrites every displayed temperature from unit1 to unit2 with one k and b. This
            // covers the environment values, all areas in both lists, the alarm rules (with
            // re-rendering held off through bo) and the AGC extremes and limits. Celsius to
            // Fahrenheit turns 20 into 68 and 100 into 212. Each value is rounded to float as it
            // is stored.
            double k = 1;
            double b = 0;
            this.UnitExchange(unit1, unit2, ref k, ref b);
            this.WinTemp = (float)(k * WinTemp + b);
            this.AtmTemp = (float)(k * AtmTemp + b);
            this.BkgTemp = (float)(k * BkgTemp + b);

            this.TemperatureUnitString = (GetEnumDescription(unit2));
            foreach (AreaViewModel item in this.AreaList)
            {
                item.TemperatureUnitString = this.TemperatureUnitString;
                item.AvgTemp = (float)(k * item.AvgTemp + b);
                item.MaxTemp = (float)(k * item.MaxTemp + b);
                item.MinTemp = (float)(k * item.MinTemp + b);
            }
            foreach (AreaViewModel item in this.AreaVMList)
            {
                item.TemperatureUnitString = this.TemperatureUnitString;
                item.AvgTemp = (float)(k * item.AvgTemp + b);
                item.MaxTemp = (float)(k * item.MaxTemp + b);
                item.MinTemp = (float)(k * item.MinTemp + b);
            }
            foreach (var item in AlertVMList)
            {
                item.bo = false;
                item.Value2= (float)(k * item.Value2 + b);
                item.Value1 = (float)(k * item.Value1 + b);
                item.MaxValue = (float)(k * item.MaxValue + b);
                item.MinValue = (float)(k * item.MinValue + b);
                item.bo = true;
            }
            // The extremes are converted before the limits. CanSetAgc is off while the limits
            // change, so SetTempuratureWideRange returns without writing in between.
            this.WideMaxTemp = (float)(k * WideMaxTemp + b);
            this.WideMinTemp = (float)(k * WideMinTemp + b);
            CanSetAgc = false;
            WideUpperTemp = (float)(k * WideUpperTemp + b);
            WideLowerTemp = (float)(k * WideLowerTemp + b);
            CanSetAgc = true;
        }

        /// <summary>
        /// Converts one value; for example 300 K to Celsius gives 300 − 273.15 = 26.85.
        /// </summary>
        private float UnitChangeTool(TemperatureUnit unit1, TemperatureUnit unit2, float value)
        {
            //k b相当于y=kx+b
            double k = 1;
            double b = 0;
            this.UnitExchange(unit1, unit2, ref k, ref b);
            value = (float)(k * value + b);
            return value;
        }

        /// <summary>
        /// Selects which AGC limit the percentage conversions update.
        /// </summary>
        enum TemperatureExchangeType
        {
            None,
            Min,
            Max,
            All
        }

        /// <summary>
        /// Slider positions of the lower and upper AGC limits, as a percentage of the image's
        /// min–max span; the defaults are 10 and 90.
        /// </summary>
        private double minPercentage = 10;

        public double MinPercentage
        {
            get
            {
                return minPercentage;
            }
            set
            {
                // Values outside 0–100 are ignored without notice; an accepted change immediately
                // recomputes WideLowerTemp.
                if (minPercentage != value && value >= 0 && value <= 100)
                {
                    minPercentage = value; 
                    OnPropertyChanged("MinPercentage");
                    PercentageToTemperature(TemperatureExchangeType.Min);
                }
            }
        }

        private double maxPercentage = 90;

        public double MaxPercentage
        {
            get
            {
                return maxPercentage;
            }
            set
            {
                // Same rule for the upper slider; an accepted change recomputes WideUpperTemp.
                if (maxPercentage != value && value >= 0 && value <= 100)
                {
                    maxPercentage = value;
                    OnPropertyChanged("MaxPercentage");
                    PercentageToTemperature(TemperatureExchangeType.Max);
                }
            }
        }

        /// <summary>
        /// limit = WideMinTemp + span × percent / 100. For a range of −20..200 at 10 %, −20 + 220 ×
        /// 0.1 = 2.
        /// </summary>
        private void PercentageToTemperature(TemperatureExchangeType teType)
        {
            switch (teType)
            {
                case TemperatureExchangeType.None:
                    break;
                case TemperatureExchangeType.Min:
                    WideLowerTemp = WideMinTemp + (WideMaxTemp - WideMinTemp) / 100 * MinPercentage;
                    break;
                case TemperatureExchangeType.Max:
                    WideUpperTemp = WideMinTemp + (WideMaxTemp - WideMinTemp) / 100 * MaxPercentage;
                    break;
                case TemperatureExchangeType.All:
                    WideLowerTemp = WideMinTemp + (WideMaxTemp - WideMinTemp) / 100 * MinPercentage;
                    WideUpperTemp = WideMinTemp + (WideMaxTemp - WideMinTemp) / 100 * MaxPercentage;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Inverse mapping: percent = (limit − WideMinTemp) / span × 100, so a limit of 90 on
        /// −20..200 gives 50 %. A zero span yields NaN or infinity, which the setters' range check
        /// rejects.
        /// </summary>
        private void TemperatureToPercentage(TemperatureExchangeType teType)
        {
            switch (teType)
            {
                case TemperatureExchangeType.None:
                    break;
                case TemperatureExchangeType.Min:
                    MinPercentage = (WideLowerTemp - WideMinTemp) / (WideMaxTemp - WideMinTemp) * 100;
                    break;
                case TemperatureExchangeType.Max:
                    MaxPercentage = (WideUpperTemp - WideMinTemp) / (WideMaxTemp - WideMinTemp) * 100;
                    break;
                case TemperatureExchangeType.All:
                    // 先算上限: 设下限时滑块可能推动上限并改写 WideUpperTemp
                    double max = (WideUpperTemp - WideMinTemp) / (WideMaxTemp - WideMinTemp) * 100;
                    MinPercentage = (WideLowerTemp - WideMinTemp) / (WideMaxTemp - WideMinTemp) * 100;
                    MaxPercentage = max;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 图片信息
        /// </summary>
        public SDK_FUSION fusionData;

        /// <summary>
        /// Reads the fusion record into fusionData and replaces FusionVMList with a single
        /// FusionViewModel, turning level 0 into 50 and zoom 0 into 1. The view model's change
        /// event is wired to fvm_OnFusionChanged.
        /// </summary>
        private void GetFusionInfo()
        {
            if (_lffHandle == IntPtr.Zero)
                return;

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_FUSION;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_FUSION)
                {
                    fusionData = (SDK_FUSION)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_FUSION().GetType());
                    FusionViewModel fvm = new FusionViewModel();
                    fvm.Level = fusionData.bLevel > 0 ? fusionData.bLevel : 50;
                    fvm.ZoomFactor = fusionData.zoomFactor == 0 ? 1 : fusionData.zoomFactor;
                    fvm.XOffset = fusionData.xpanVal;
                    fvm.YOffset = fusionData.ypanVal;
                    fvm.OnFusionChanged += fvm_OnFusionChanged;
                    FusionVMList.Clear();
                    FusionVMList.Add(fvm);
                }
            }
        }

        /// <summary>
        /// Writes level, pan and zoom as the fusion record; level is cast to a byte, so values
        /// above 255 wrap.
        /// </summary>
        private void SetFusionInfo(Int32 level, Int16 xoffset, Int16 yoffset, Single zoom)
        {
            if (_lffHandle == IntPtr.Zero)
                return;
            SDK_FUSION fu = new SDK_FUSION();
            fu.bLevel = (Byte)level;
            fu.xpanVal = xoffset;
            fu.ypanVal = yoffset;
            fu.zoomFactor = zoom;

            IntPtr ptrFu = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_FUSION)));//申请内存  
            Marshal.StructureToPtr(fu, ptrFu, false);

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_FUSION;
            extTmpInfo.pvData = ptrFu;

            IntPtr ptrFuStr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDK_DATA)));
            Marshal.StructureToPtr(extTmpInfo, ptrFuStr, false);
            IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 1);
            Marshal.FreeHGlobal(ptrFu);
            Marshal.FreeHGlobal(ptrFuStr);
        }

        private Visibility fusionVisibility = Visibility.Collapsed;

        public Visibility FusionVisibility
        {
            get { return fusionVisibility; }
            set
            {
                if (fusionVisibility != value)
                {
                    fusionVisibility = value;
                    OnPropertyChanged("FusionVisibility");
                }
            }
        }

        private ObservableCollection<FusionViewModel> _FusionVMList = new ObservableCollection<FusionViewModel>();

        /// <summary>
        /// 融合界面的一些信息
        /// </summary>
        public ObservableCollection<FusionViewModel> FusionVMList
        {
            get { return _FusionVMList; }
            set
            {
                if(_FusionVMList != value)
                {
                    _FusionVMList = value;
                    OnPropertyChanged("FusionVMList");
                }
            }
        }

        /// <summary>
        /// Applies a fusion-panel change according to the mode value (IsJoin &lt;&lt; 1) +
        /// IsFusion. In modes 2 and 1 a zoom change re-renders the infrared image, with a warning
        /// in mode 1 when the result is taller than wide. Visible zoom and pan are copied into
        /// Scale, TranX and TranY in both modes. Blend level applies only in mode 1, as a fraction.
        /// Other mode values ignore changes.
        /// </summary>
        private void fvm_OnFusionChanged(object sender, EventArgs e)
        {
            Int32 joinFusionMode = (IsJoin << 1) + IsFusion;
            FusionViewModel vm = sender as FusionViewModel;
            switch (vm.CurrentValueChangeType)
            {
                case FusionViewModel.ValueChangeType.Scale:
                    if (joinFusionMode==2)
                    {
                        MagnificalInfraredSource = GetRawImage(vm.ZoomFactor);
                        if (MagnificalInfraredSource != null)
                        {
                            _imgWidth = (ushort)MagnificalInfraredSource.Width;
                            _imgHeight = (ushort)MagnificalInfraredSource.Height;
                            ImageSource = MagnificalInfraredSource;
                            this.OnPropertyChanged("ImageSource");
                            this.OnPropertyChanged("MagnificalInfraredSource");
                        }
                    }else if (joinFusionMode==1)
                    {
                        MagnificalInfraredSource = GetRawImage(vm.ZoomFactor);
                        if (MagnificalInfraredSource != null)
                        {
                            _imgWidth = (ushort)MagnificalInfraredSource.Width;
                            _imgHeight = (ushort)MagnificalInfraredSource.Height;
                            ImageSource = MagnificalInfraredSource;
                            this.OnPropertyChanged("ImageSource");
                            this.OnPropertyChanged("MagnificalInfraredSource");
                            if (_imgWidth < _imgHeight)
                            {
                                FlatMessageBox.Show(Application.Current.FindResource("FusionErr").ToString());
                            }
                        }
                    }
                    break;
                case FusionViewModel.ValueChangeType.VScale:
                    if (joinFusionMode==2)
                    {
                        Scale = vm.VisibleZoomFactor;
                    }
                    else if(joinFusionMode==1)
                    {
                        Scale = vm.VisibleZoomFactor;
                    }
                    break;
                case FusionViewModel.ValueChangeType.Translate:
                    if (joinFusionMode==2)
                    {
                        TranX = vm.XOffset;
                        TranY = vm.YOffset;
                    }
                    else if(joinFusionMode==1)
                    {
                        TranX = vm.XOffset;
                        TranY = vm.YOffset;
                    }
                    break;
                case FusionViewModel.ValueChangeType.Level:
                    if(joinFusionMode==1)
                        Level = vm.Level / 100.0;
                    break;
                case FusionViewModel.ValueChangeType.None:
                    break;
                case FusionViewModel.ValueChangeType.All:
                    break;
                default:
                    break;
            }
        }

        private ImageBrush maskBrush;
        public ImageBrush MaskBrush
        {
            get
            {
                return maskBrush;
            }
            set
            {
                if (maskBrush != value)
                {
                    maskBrush = value;
                    OnPropertyChanged("MaskBrush");
                }
            }
        }

        /// <summary>
        /// Builds a 1-bit mask from a bitmap. It converts to Gray8, sets pixels of 250 or more to 0
        /// and all others to 255, then converts to Indexed1 with a two-colour palette of
        /// transparent white and opaque black.
        /// </summary>
        private ImageSource MaskPicture(WriteableBitmap obj)
        {
            FormatConvertedBitmap source = new FormatConvertedBitmap();
            source.BeginInit();
            source.Source = obj;
            source.DestinationFormat = PixelFormats.Gray8;
            source.EndInit();
            var data = new Byte[source.PixelHeight * source.PixelWidth];
            source.CopyPixels(data, source.PixelWidth, 0);
            for (long i = 0; i < data.Length; i++)
            {
                if (data[i] >= 250)
                {
                    data[i] = 0;
                }
                else
                {
                    data[i] = 255;
                }
            }

            BitmapPalette pal = new BitmapPalette(new List<Color>(2) { Color.FromArgb(0, 255, 255, 255), Color.FromArgb(255, 0, 0, 0) });
            var tmpSource = BitmapSource.Create(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, source.Format,
                null, data, source.PixelWidth);

            FormatConvertedBitmap target = new FormatConvertedBitmap();
            target.BeginInit();
            target.Source = tmpSource;
            target.DestinationFormat = PixelFormats.Indexed1;
            target.DestinationPalette = pal;
            target.EndInit();
            return target;
        }

        private RelayCommand<Boolean> _pipChecked;

        public RelayCommand<Boolean> PipChecked
        {
            get
            {
                if(_pipChecked == null)
                {
                    _pipChecked = new RelayCommand<Boolean>(OnPipChecked);
                }
                return _pipChecked;
            }
        }

        /// <summary>
        /// pip与jpeg融合的选择
        /// </summary>
        /// <param name="PipJpgChecked"></param>
        private void OnPipChecked(Boolean PipJpgChecked)
        {
            // Checking sets the join flag and clears fusion; unchecking clears only the join flag.
            // The fusion panel is shown whenever the combined mode value is above 0.
            if (PipJpgChecked == true)
            {
                IsJoin = 1;
                IsFusion = 0;
            }
            else
            {
                IsJoin = 0;
            }
            IsJoinOrFusionToVisibility();
        }

        private void IsJoinOrFusionToVisibility()
        {
            if (((IsJoin << 1) + IsFusion) > 0)
            {
                FusionVisibility = Visibility.Visible;
            }
            else
            {
                FusionVisibility = Visibility.Collapsed;
            }
        }

        public WriteableBitmap FusionImageSource { get; set; }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <returns></returns>
        public WriteableBitmap GetFusionImage2()
        {
            // Wraps GetRgbData's buffer in a Bgr24 bitmap of `_imgWidth` × `_imgHeight`; returns
            // null when no data came back or the bitmap cannot be built.
            Byte[] visBuf = GetRgbData();
            if (visBuf != null)
            {
                try
                {
                    // 可见光
                    WriteableBitmap platevis = new WriteableBitmap(_imgWidth, _imgHeight, 96, 96, PixelFormats.Bgr24, null);
                    platevis.Lock();
                    platevis.WritePixels(new Int32Rect(0, 0, platevis.PixelWidth, platevis.PixelHeight), visBuf, platevis.PixelWidth * 3, 0);
                    platevis.Unlock();

                    return platevis;
                }
                catch (Exception)
                {
                }
            }

            return null;
        }


        /// <summary>
        /// Visible-layer zoom and pan used by the view; SetDisplayInfo saves them and TryloadLcr
        /// restores them from the display record.
        /// </summary>
        private double _Scale = 1;

        /// <summary>
        /// 红外区
        /// </summary>
        public Double Scale
        {
            get { return _Scale; }
            set
            {
                if (_Scale != value)
                {
                    _Scale = value;
                    OnPropertyChanged("Scale");
                }
            }
        }
        private double _TranX;
        public Double TranX
        {
            get { return _TranX; }
            set
            {
                if (_TranX != value)
                {
                    _TranX = value;
                    OnPropertyChanged("TranX");
                }
            }
        }

        private double _TranY;
        public Double TranY
        {
            get { return _TranY; }
            set
            {
                if (_TranY != value)
                {
                    _TranY = value;
                    OnPropertyChanged("TranY");
                }
            }
        }

        /// <summary>
        /// Blend level as a fraction, set from FusionViewModel.Level / 100 in mode 1.
        /// </summary>
        private double level;
        /// <summary>
        /// 可见光区
        /// </summary>
        public Double Level
        {
            get { return level; }
            set
            {
                if (level != value)
                {
                    level = value;
                    OnPropertyChanged("Level");
                }
            }
        }

        private CameraInfoViewModel cameraInfo = new CameraInfoViewModel();

        public CameraInfoViewModel CameraInfo
        {
            get { return cameraInfo; }
            set
            {
                if(cameraInfo != value)
                {
                    cameraInfo = value;
                    OnPropertyChanged("CameraInfo");
                }
            }
        }

        /// <summary>
        /// Copies model, part and serial numbers and software version from the camera record. It
        /// then adds a lens entry for each lens slot whose serial number is not equal to the empty
        /// string.
        /// </summary>
        private void GetCameraInfo()
        {
            if (_lffHandle == IntPtr.Zero)
            {
                return;
            }

            SDK_DATA extTmpInfo;
            extTmpInfo = new SDK_DATA();
            extTmpInfo.enType = SDK_DATA_TYPE.SDK_DATAID_CAMERA_INFO;
            if (IrAnalysisSDKHelper.IR_SDK_DataOption(_lffHandle, ref extTmpInfo, 0) == 0)
            {
                if (extTmpInfo.enType == SDK_DATA_TYPE.SDK_DATAID_CAMERA_INFO)
                {
                    SDK_CAMERA_INFO camera = (SDK_CAMERA_INFO)Marshal.PtrToStructure(extTmpInfo.pvData, new SDK_CAMERA_INFO().GetType());
                    CameraInfo.CameraModel = camera.CameraModel;
                    CameraInfo.PartNumber = camera.CameraPN;
                    CameraInfo.SerialNumber = camera.CameraSN;
                    CameraInfo.SoftwareVersion = camera.CameraSoftware;
                    for (int i = 0; i < camera.Lens.Length; i++)
                    {
                        if (camera.Lens[i].SN != "")
                        {
                            CameraLenInfoViewModel lensVM = new CameraLenInfoViewModel();
                            lensVM.Aperture = camera.Lens[i].Aperture;
                            lensVM.FocalLength = camera.Lens[i].FocalLength;
                            lensVM.HFoV = camera.Lens[i].HFoV;
                            lensVM.Length = camera.Lens[i].Length;
                            lensVM.Name = camera.Lens[i].Name;
                            lensVM.PartNumber = camera.Lens[i].PN;
                            lensVM.SerialNumber = camera.Lens[i].SN;
                            lensVM.Transm = camera.Lens[i].Transm;
                            lensVM.VFoV = camera.Lens[i].VFoV;
                            CameraInfo.CameraLens.Add(lensVM);
                        }
                    }
                }
            }
        }

        private void SetCameraInfo()
        {

        }

        private RelayCommand browserFilePath;

        public RelayCommand BrowserFilePath
        {
            get
            {
                if(browserFilePath == null)
                {
                    browserFilePath = new RelayCommand(o => OnBrowserFilePath());
                }
                return browserFilePath;
            }
        }

        /// <summary>
        /// Opens Explorer with the current picture selected, joining the stored folder and file
        /// name with a backslash.
        /// </summary>
        private void OnBrowserFilePath()
        {
            BrowserPathFile(PicInfo.PicturePath + @"\" + PicInfo.PictureName);
        }

        /// <summary>  
        /// 文件（或文件夹）路径及名  
        /// </summary>  
        /// <param name="fileToSelect"></param>  
        private void BrowserPathFile(String fileToSelect)
        {
            // Explorer's /Select switch highlights the given file; any failure to start the
            // process is ignored.
            String argument = string.Format("/Select, {0}", fileToSelect);
            try
            {
               System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("Explorer.exe", argument));
            }
            catch (System.Exception)
            {
                
            }
        }

        private PaletteViewModel paletteViewModel = new PaletteViewModel();

        public PaletteViewModel PaletteViewModel
        {
            get { return paletteViewModel; }
            set
            {
                if(paletteViewModel != value)
                {
                    paletteViewModel = value;
                    OnPropertyChanged("PaletteViewModel");
                }
            }
        }
    }
}
