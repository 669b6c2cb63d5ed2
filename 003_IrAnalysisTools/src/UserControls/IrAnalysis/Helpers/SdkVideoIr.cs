using System;
using System.Runtime.InteropServices;

namespace IrAnalysisTools.Helpers
{
    /// <summary>
    /// 关注区域
    /// </summary>
    public struct IMG_ATTENTION
    {
        /// <summary>
        /// Origin is signed and size unsigned; field order and widths form the native layout, so do
        /// not reorder or retype.
        /// </summary>
        public short sX;
        public short sY;
        public ushort usWidth;
        public ushort usHeight;
    }
    /// <summary>
    /// 照片温度文本信息（面板ExportP结构体定义）
    /// </summary>
    public struct PHOTO_TXT
    {
        /// <summary>
        /// Marshalled as an inline 64-character buffer, so the struct size never depends on the
        /// string length; longer text is cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string filename; //保留
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string version;  //图版本标识
        public int side;  //图片宽度或者高度，取决红外照片实际分辨率
        public double distance; //测温距离
        /// <summary>
        /// Stored in tenths, so a value of 15 means 1.5 mA.
        /// </summary>
        public double current;  //测量电流 单位0.1mA
        public double voltage;  //测量电压 单位0.1V
        /// <summary>
        /// Stored in tenths of a degree: 253 means 25.3 ℃.
        /// </summary>
        public double ambtemp;  //环温 单位0.1摄氏度
    };
    /// <summary>
    /// IR影像自动温度调节参数
    /// </summary>
    public struct SDK_AGC
    {
        public float mintemp; //当isAuto取0时，输出模式的底温
        public float maxtemp; //当isAuto取0时，输出模式的顶温
        public int isAuto;  //1-自动，0-手动
    };
    /// <summary>
    /// Zero is success and every failure is negative, so test against SDK_STAT_OK rather than a
    /// particular error code.
    /// </summary>
    public enum IrAnalysisResult
    {
        SDK_STAT_OK = 0,
        SDK_STAT_FAIL = -1,			    //操作失败
        SDK_STAT_ERR_PARAM = -2,	    //参数错误
        SDK_STAT_ERR_MALLOC = -3,	    //内存错误
        SDK_STAT_OPEN_FILE_FAIL = -4,	//打开文件失败
        SDK_STAT_TELL_FILE_FAIL = -5,	//获取文件偏移量失败
    }
    #region image data
    /// <summary>
    /// SdkPhotoFile的输入输出参数
    /// </summary>
    public struct SDK_DATA
    {
        /// <summary>
        /// pvData is untyped; enType names the structure it points to, so the two must always be
        /// set together.
        /// </summary>
        public SDK_DATA_TYPE enType; //数据类型
        public IntPtr pvData; //数据指针
    };
    /// <summary>
    /// SDK数据结构类型（用于SDK_DATA）
    /// </summary>
    public enum SDK_DATA_TYPE
    {
        /// <summary>
        /// These numbers are IDs exchanged with native code; do not renumber them.
        /// </summary>
        SDK_DATAID_IR_IMG = 0, //IR图像数据
        SDK_DATAID_VIS_IMG = 1, //可见光图像数据
        SDK_DATAID_EXT_IMG = 2, //外接光图像数据
        SDK_DATAID_ENV_INFO = 3, //环境参数
        SDK_DATAID_MEASURE = 4, //测温像素数据
        SDK_DATAID_PALETTE = 5, //调色板
        SDK_DATAID_FUSION = 6, //图像融合
        SDK_DATAID_AGC = 7, //IR图像自动温度调节
        SDK_DATAID_TXTCMT = 8, //文本信息
        SDK_DATAID_GPS = 9, //GPS信息
        SDK_DATAID_DISP_INFO = 10, //图像变换信息
        SDK_DATAID_CAMERA_INFO = 11, //相机信息
    }
    /// <summary>
    /// 环境参数
    /// </summary>
    public struct SDK_ENV_INFO
    {
        public float fEmissivity; //发射率
        public float fWinTrans; //窗口透过率
        public float fWinTemp; //窗口温度
        public float fWinRefl; //窗口反射率
        public float fReflTemp; //反射温度
        public float fAtmTrans; //大气透过率
        public float fAtmTemp; //大气温度
        public float fBkgTemp; //背景温度
        public float fDistance; //距离
        public float fHumidity; //湿度
    }
    /// <summary>
    /// 镜头信息结构体
    /// </summary>
    public struct SDK_LENS_DATA
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string PN;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string SN;
        public float HFoV;
        public float VFoV;
        public float Transm;
        public ushort FocalLength;
        public ushort Length;
        public float Aperture;
        /// <summary>
        /// Fixed-size padding that completes the native structure size; keep SizeConst unchanged.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Reserved;
    }
    /// <summary>
    /// 相机信息结构体
    /// </summary>
    public struct SDK_CAMERA_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string CameraModel;  //相机型号，不足16字节尾部填0
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string CameraPN;  //相机PN 不足16字节尾部填0
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string CameraSN;  //相机SN 不足16字节尾部填0
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string CameraSoftware;  //相机软件版本 不足16字节尾部填0
        /// <summary>
        /// Two lens records are stored inline, so only indexes 0 and 1 exist.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public SDK_LENS_DATA[] Lens;  //红外镜头的信息
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] Reserved;
    };
    public struct SDK_DISPLAY_INFO
    {
        public float yxPixRatio; //图像宽高比
        public float zoomFactor; //放大倍数
        public short xpanVal; //PTZ水平方向位移
        public short ypanVal; //PTZ垂直方向位移
        public short flipVal; //图像翻转值
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] Reserved; //保留
    }

    /// <summary>
    /// SDK_IR_IMG、MEASURE对象、SDK_POLYGE、SDK_TXTCMT对象使用的图像属性定义
    /// </summary>
    public struct SDK_IR_IMG
    {
        /// <summary>
        /// Rows are addressed through usStride; when it differs from usWidth, indexing by width
        /// drifts further with each row.
        /// </summary>
        public ushort usWidth; //图像宽度
        public ushort usHeight; //图像高度
        public ushort usStride; //图像流宽度
        /// <summary>
        /// Copying this struct copies only the pointer, not the pixel buffer it refers to.
        /// </summary>
        public IntPtr pusData; //图像数据
    }
    public struct SDK_EXT_IMG
    {
        public ushort usWidth; //图像宽度
        public ushort usHeight; //图像高度
        public ushort usStride; //图像流宽度
        public IntPtr pucData; //图像数据
    }
    public struct SDK_GPS
    {
        /// <summary>
        /// Any value other than 0xFFFFFFFF means the remaining fields must not be used.
        /// </summary>
        public uint DataValid; //数据有效性标志：0xFFFFFFFF即为为数据有效
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] VersionID;
        /// <summary>
        /// A two-character ByValTStr holds one letter plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
        public string LatitudeRef; //纬度参考值，取值为N（北纬）或S（南纬）
        public short LongitudeRef;//经度参考值，取值为E（东经）或W（西经）
        public short AltitudeRef;//高度参考值，取值0（表示海平面以上）或1（表示海平面以下）
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserved1;
        public double Latitude; //纬度
        public double Longitude; //经度
        public float Altitude; //高度，单位为米
        public uint TimeStamp; //时间标戳
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
        public string SpeedRef;//使用的速度单位：K公里/小时；M英里/小时；N海里/小时
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
        public string TrackRef;//定位设备移动方向参考值：T表示真北参考；M表示磁北参考
        public float Speed;//定位设备移动速度值
        public float Track;//定位设备移动方向值
        /// <summary>
        /// Room for 19 characters plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string MapDatum;//大地坐标系
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] Reserved2;
    }
    /// <summary>
    /// SDK_FUSION相关参数
    /// </summary>
    public struct SDK_FUSION
    {
        public float zoomFactor; //放大倍数
        public short xpanVal; //PTZ水平方向位移
        public short ypanVal; //PTZ垂直方向位移
        public short firstFusionX; //调节框的X向起点
        public short lastFusionX; //调节框的X向终点
        public short firstFusionY; //调节框的Y向起点
        public short lastFusionY; //调节框的Y向终点
        public byte colorMode; //颜色模式
        public byte useBlending; //是否过渡显示
        public byte fusionMode; //融合模式
        public byte Reserved1;
        public float rotateDeg; //融合画面整体旋转角度，可取无穷大正值和负值
        public float blend; //显示过渡图像
        public short bLevel; //显示图像的亮度
        public short reserve3;
        public int iIROffsetX; //校准偏移量
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Reserved2;
    }
    /// <summary>
    /// 可见光图像数据结构类型（用于SDK_VIS_IMG）
    /// </summary>
    public enum SDK_VIS_TYPE
    {
        /// <summary>
        /// Decides how SDK_VIS_IMG.pucData is read: raw YUV planes for 0, encoded file bytes for
        /// JPG and PNG.
        /// </summary>
        SDK_VISID_DATA = 0, //数据格式（YUV420SP)
		SDK_VISID_JPG = 1, //JPG格式
		SDK_VISID_PNG = 2, //PNG格式
    }
    /// <summary>
    /// 可见光图像数据
    /// </summary>
    public struct SDK_IMG_YUV420SP
    {
        public ushort usWidth;
        public ushort usHeight;

        /// <summary>
        /// Strides and plane pointers share an index, so plane n uses usStride[n] with pucData[n].
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public ushort[] usStride; //每行字节数
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public IntPtr[] pucData; //图像数据
    }
    /// <summary>
    /// 可见光图像数据
    /// </summary>
    public struct SDK_VIS_IMG
    {
        public SDK_VIS_TYPE enType;
        /// <summary>
        /// uiLen bounds how many bytes may be read from pucData.
        /// </summary>
        public uint uiLen; //图像数据长度
        public IntPtr pucData; //图像数据（私有）
    }
    /// <summary>
    /// 调色板
    /// </summary>
    public struct SDK_PALETTE
    {
        public byte bMode;
    }
    /// <summary>
    /// 文本信息
    /// </summary>
    public struct SDK_TXTCMT
    {
        /// <summary>
        /// uiLen bounds how many bytes may be read from pcTxtCmt.
        /// </summary>
        public uint uiLen;
        public IntPtr pcTxtCmt;
    }
    /// <summary>
    /// 测温对象中的“标识定义“
    /// </summary>
    public struct SDK_LABEL
    {
        public ushort usX;
        public ushort usY;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string acName; //可支持中文（UTF-16）
    }
    /// <summary>
    /// 测温对象数据和查询函数参数
    /// </summary>
    public struct SDK_MEASURE
    {
        /// <summary>
        /// pstObject points to uiNum consecutive SDK_PSTOBJECT entries; with uiNum 0 nothing may be
        /// read.
        /// </summary>
        public uint uiNum; //支持的温度对象计数
        public IntPtr pstObject; //对象参数数组
    }
    /// <summary>
    /// 不规则对象数据（私有）
    /// </summary>
    public struct SDK_OTHERS
    {
        /// <summary>
        /// 32 bytes, the same size as SDK_SHAPE_UNION, so any shape's raw bytes fit here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] abData;
    }
    /// <summary>
    /// 点对象参数
    /// </summary>
    public struct SDK_SPOT
    {
        public ushort usX;
        public ushort usY;
    }
    /// <summary>
    /// 矩形对象参数(SDK_BOX)
    /// </summary>
    public struct SDK_BOX
    {
        public ushort usX; //左上坐标x
        public ushort usY; //左上坐标Y
        public ushort usWidth; //矩形宽度
        public ushort usHeight; //矩形高度
    }
    /// <summary>
    /// 线对象参数
    /// </summary>
    public struct SDK_LINE
    {
        public ushort xstart;
        public ushort ystart;
        public ushort xend;
        public ushort yend;
    }
    /// <summary>
    /// 椭圆对象参数
    /// </summary>
    public struct SDK_ELLIPSE
    {
        public ushort xcentre; //椭圆中心x坐标
        public ushort ycentre; //椭圆中心y坐标
        public ushort x1; //椭圆直径上的端点
        public ushort y1;
        public ushort x2;
        public ushort y2;

    }
    /// <summary>
    /// All members overlap at offset 0, and Size = 32 fixes the size although a spot needs 4 bytes
    /// and a box 8. Which member is meaningful depends on SDK_PSTOBJECT.enType.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    public struct SDK_SHAPE_UNION
    {
        [FieldOffset(0)]
        public SDK_SPOT stSpot;
        [FieldOffset(0)]
        public SDK_BOX stBox;
        [FieldOffset(0)]
        public unsafe fixed byte stOthers[32]; // SDK_OTHERS.abData as a value: an array reference can't overlap the other shapes
    }
    /// <summary>
    /// 测温对象（点、矩形、线等）的参数（无法手动封送）
    /// </summary>
    public struct SDK_PSTOBJECT
    {
        /// <summary>
        /// Tells how the 32 bytes of stockData are read: for SDK_SHAPEID_BOX the first 8 bytes form
        /// four ushorts (x, y, width, height).
        /// </summary>
        public SDK_SHAPE_TYPE enType;
        [MarshalAs(UnmanagedType.Struct)]
        public SDK_OTHERS stockData; //私有标记包对象
        [MarshalAs(UnmanagedType.Struct)]
        public SDK_LABEL stLabel; //测温对象标记
    }
    /// <summary>
    /// 图像形状类别定义（用于SDK_PSTOBJECT）
    /// </summary>
    public enum SDK_SHAPE_TYPE
    {
        /// <summary>
        /// Values are fixed IDs, not positions: 0 is listed out of order and 5 is unassigned, so
        /// never treat the enum as a continuous range.
        /// </summary>
        SDK_SHAPEID_SPOT = 1, //点对象
        SDK_SHAPEID_BOX = 2, //矩形对象
        SDK_SHAPEID_ELLIPSE = 3, //椭圆对象
        SDK_SHAPEID_LINE = 4, //线对象
        SDK_SHAPEID_OTHERS = 0, //私有标记包对象
        SDK_SHAPEID_POLGON = 6, //多边形对象
        LOCAL_SHAPE_PULRECT = 1001, //平方平均
    }
    /// <summary>
    /// 多边形顶点位置参数（SDK_PSTOBJECT.stockData,SDK_POLYGON.pData）
    /// </summary>
    public struct SDK_VERTEX
    {
        public ushort x;
        public ushort y;
    }
    /// <summary>
    /// 图像属性定义
    /// </summary>
    public struct SDK_POLYGON
    {
        /// <summary>
        /// pData holds cnt SDK_VERTEX entries of 4 bytes each, so 50 vertices occupy 200 bytes.
        /// </summary>
        public uint cnt; //点的个数。最大50点
        public IntPtr pData; //数据区  SDK_VERTEX
    }
    #endregion
}
