// Stand-in for the camera maker's IR picture SDK (IrAnalysisSDKHelper: a native library with its C# declarations),
// which can't be had. Plain managed code; the SDK structs and enums are in SdkVideoIr.cs.
// A picture is a JPEG; IR_SDK_Write appends this stand-in's own block after the JPEG data (little-endian):
//   ushort rawW, ushort rawH, float[rawW*rawH] raw temperatures (°C as seen with emissivity 1, transmission 1),
//   int n, n x { int SDK_DATA_TYPE, int length, bytes }, int offset of the block in the file, "IRSDKSTB".
// Block bytes: the struct as marshalled (ENV, PALETTE, FUSION, AGC, GPS, DISP_INFO, CAMERA_INFO);
// VIS_IMG = int SDK_VIS_TYPE + image file; MEASURE = uint n, n x SDK_PSTOBJECT (polygon pData 0), then the polygons'
// SDK_VERTEX arrays in order. EXT_IMG is the JPEG part itself.
// A JPEG without the block: raw temperatures from the luminance, visible image = the JPEG, camera model and GPS from EXIF.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IrAnalysisTools.Helpers
{
    public static class IrAnalysisSDKHelper
    {
        private const int OK = (int)IrAnalysisResult.SDK_STAT_OK;
        private const int FAIL = (int)IrAnalysisResult.SDK_STAT_FAIL;
        private const int ERR_PARAM = (int)IrAnalysisResult.SDK_STAT_ERR_PARAM;
        private const float LumaLow = 0f, LumaHigh = 100f; // °C for luminance 0 and 255 in a JPEG without the block
        private const int StockOffset = 4; // SDK_PSTOBJECT.stockData
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("IRSDKSTB");

        private static readonly Dictionary<SDK_DATA_TYPE, Type> Flat = new Dictionary<SDK_DATA_TYPE, Type>
        {
            { SDK_DATA_TYPE.SDK_DATAID_ENV_INFO, typeof(SDK_ENV_INFO) },
            { SDK_DATA_TYPE.SDK_DATAID_PALETTE, typeof(SDK_PALETTE) },
            { SDK_DATA_TYPE.SDK_DATAID_FUSION, typeof(SDK_FUSION) },
            { SDK_DATA_TYPE.SDK_DATAID_AGC, typeof(SDK_AGC) },
            { SDK_DATA_TYPE.SDK_DATAID_GPS, typeof(SDK_GPS) },
            { SDK_DATA_TYPE.SDK_DATAID_DISP_INFO, typeof(SDK_DISPLAY_INFO) },
            { SDK_DATA_TYPE.SDK_DATAID_CAMERA_INFO, typeof(SDK_CAMERA_INFO) },
        };

        // bMode 1..6: Iron, Rainbow, White hot, Black hot, Lava, Arctic (colour stops, 0xRRGGBB, cold to hot)
        private static readonly int[][] Stops =
        {
            new[] { 0x000000, 0x280078, 0x960096, 0xE63C1E, 0xFFA000, 0xFFE65A, 0xFFFFFF },
            new[] { 0x000080, 0x0000FF, 0x00FFFF, 0x00FF00, 0xFFFF00, 0xFF0000 },
            new[] { 0x000000, 0xFFFFFF },
            new[] { 0xFFFFFF, 0x000000 },
            new[] { 0x000000, 0x5A0000, 0xC81400, 0xFF6E00, 0xFFD23C, 0xFFFFC8 },
            new[] { 0x000032, 0x003296, 0x2896E6, 0xBEE6FF, 0xFFBE3C, 0xFFFFD2 },
        };
        private static readonly byte[][] Luts = Array.ConvertAll(Stops, MakeLut);

        private class Session
        {
            public byte[] Jpeg;
            public int W, H;
            public float[] Raw;
            public Dictionary<SDK_DATA_TYPE, byte[]> Blocks = new Dictionary<SDK_DATA_TYPE, byte[]>();
            public byte[] Ext;
            public int ExtW, ExtH;
            public bool ExtSet;
            public Dictionary<SDK_DATA_TYPE, List<IntPtr>> Mem = new Dictionary<SDK_DATA_TYPE, List<IntPtr>>();
        }

        public static int IR_SDK_FileFormatValid(string path)
        {
            try
            {
                byte[] b = new byte[3];
                using (FileStream f = File.OpenRead(path))
                {
                    return f.Read(b, 0, 3) == 3 && IsJpeg(b) ? 1 : 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static int IR_SDK_Read(string path, ref IntPtr handle)
        {
            try
            {
                byte[] file = File.ReadAllBytes(path);
                if (file.Length < 3 || !IsJpeg(file))
                {
                    return FAIL;
                }
                Session s = new Session();
                int n = file.Length;
                if (n > 12 && file.AsSpan(n - 8).SequenceEqual(Magic))
                {
                    int pos = BitConverter.ToInt32(file, n - 12);
                    s.Jpeg = file.AsSpan(0, pos).ToArray();
                    s.W = BitConverter.ToUInt16(file, pos);
                    s.H = BitConverter.ToUInt16(file, pos + 2);
                    s.Raw = new float[s.W * s.H];
                    Buffer.BlockCopy(file, pos + 4, s.Raw, 0, s.Raw.Length * 4);
                    pos += 4 + s.Raw.Length * 4;
                    int count = BitConverter.ToInt32(file, pos);
                    pos += 4;
                    for (int i = 0; i < count; i++)
                    {
                        int len = BitConverter.ToInt32(file, pos + 4);
                        s.Blocks[(SDK_DATA_TYPE)BitConverter.ToInt32(file, pos)] = file.AsSpan(pos + 8, len).ToArray();
                        pos += 8 + len;
                    }
                }
                else
                {
                    s.Jpeg = file;
                    Derive(s);
                }
                handle = GCHandle.ToIntPtr(GCHandle.Alloc(s));
                return OK;
            }
            catch (Exception)
            {
                return (int)IrAnalysisResult.SDK_STAT_OPEN_FILE_FAIL;
            }
        }

        public static int IR_SDK_Detory(ref IntPtr handle)
        {
            Session s = Get(handle);
            if (s == null)
            {
                return ERR_PARAM;
            }
            foreach (List<IntPtr> list in s.Mem.Values)
            {
                list.ForEach(Marshal.FreeHGlobal);
            }
            GCHandle.FromIntPtr(handle).Free();
            handle = IntPtr.Zero;
            return OK;
        }

        public static int IR_SDK_Write(IntPtr handle, string path)
        {
            Session s = Get(handle);
            if (s == null || String.IsNullOrEmpty(path))
            {
                return ERR_PARAM;
            }
            try
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(s.ExtSet ? Encode(s) : s.Jpeg);
                int start = (int)ms.Position;
                bw.Write((ushort)s.W);
                bw.Write((ushort)s.H);
                byte[] raw = new byte[s.Raw.Length * 4];
                Buffer.BlockCopy(s.Raw, 0, raw, 0, raw.Length);
                bw.Write(raw);
                bw.Write(s.Blocks.Count);
                foreach (KeyValuePair<SDK_DATA_TYPE, byte[]> kv in s.Blocks)
                {
                    bw.Write((int)kv.Key);
                    bw.Write(kv.Value.Length);
                    bw.Write(kv.Value);
                }
                bw.Write(start);
                bw.Write(Magic);
                bw.Flush();
                File.WriteAllBytes(path, ms.ToArray());
                return OK;
            }
            catch (Exception)
            {
                return (int)IrAnalysisResult.SDK_STAT_OPEN_FILE_FAIL;
            }
        }

        /// <summary>op 0: get (pvData = memory owned by the handle, valid until the next get of the type); op 1: set (copied)</summary>
        public static int IR_SDK_DataOption(IntPtr handle, ref SDK_DATA data, int op)
        {
            Session s = Get(handle);
            if (s == null || (op != 0 && op != 1))
            {
                return ERR_PARAM;
            }
            try
            {
                if (op == 1)
                {
                    return data.pvData == IntPtr.Zero ? ERR_PARAM : Set(s, data.enType, data.pvData);
                }
                if (s.Mem.TryGetValue(data.enType, out List<IntPtr> old))
                {
                    old.ForEach(Marshal.FreeHGlobal);
                    old.Clear();
                }
                IntPtr p = GetData(s, data.enType);
                if (p == IntPtr.Zero)
                {
                    return FAIL;
                }
                data.pvData = p;
                return OK;
            }
            catch (Exception)
            {
                return FAIL;
            }
        }

        public static int IR_SDK_GetTemp(IntPtr handle, uint count, float[] temps)
        {
            Session s = Get(handle);
            if (s == null || temps == null || count != s.Raw.Length || temps.Length < count)
            {
                return ERR_PARAM;
            }
            Temps(s).CopyTo(temps, 0);
            return OK;
        }

        /// <summary>BGR24 pseudo-colour of the current palette and AGC range, each raw pixel as an f x f block (f = usWidth / rawW)</summary>
        public static int IR_SDK_GetIRImage(IntPtr handle, ref SDK_EXT_IMG img)
        {
            Session s = Get(handle);
            int f = s == null ? 0 : img.usWidth / s.W;
            int w = s == null ? 0 : s.W * f;
            if (f < 1 || img.pucData == IntPtr.Zero || img.usHeight < s.H * f || img.usStride < w * 3)
            {
                return ERR_PARAM;
            }
            float[] t = Temps(s);
            SDK_AGC agc = Agc(s, t);
            float span = Math.Max(agc.maxtemp - agc.mintemp, 0.001f);
            byte[] lut = Luts[Palette(s) - 1];
            byte[] row = new byte[w * 3];
            for (int y = 0; y < s.H; y++)
            {
                for (int x = 0; x < s.W; x++)
                {
                    int i = (int)Math.Clamp((t[y * s.W + x] - agc.mintemp) / span * 255f, 0f, 255f) * 3;
                    for (int k = x * f * 3; k < (x + 1) * f * 3; k += 3)
                    {
                        row[k] = lut[i];
                        row[k + 1] = lut[i + 1];
                        row[k + 2] = lut[i + 2];
                    }
                }
                for (int k = 0; k < f; k++)
                {
                    Marshal.Copy(row, 0, img.pucData + (y * f + k) * img.usStride, row.Length);
                }
            }
            img.usWidth = (ushort)w;
            img.usHeight = (ushort)(s.H * f);
            return OK;
        }

        /// <summary>BGR24 of the visible image, scaled to usWidth x usHeight</summary>
        public static int IR_SDK_NewImage(IntPtr handle, ref SDK_EXT_IMG img)
        {
            Session s = Get(handle);
            int w = img.usWidth, h = img.usHeight;
            int stride = Math.Max(img.usStride, w * 3);
            if (s == null || w == 0 || h == 0 || img.pucData == IntPtr.Zero
                || !s.Blocks.TryGetValue(SDK_DATA_TYPE.SDK_DATAID_VIS_IMG, out byte[] vis))
            {
                return ERR_PARAM;
            }
            byte[] src = Bgr(Frame(vis, 4), out int sw, out int sh);
            byte[] row = new byte[w * 3];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Array.Copy(src, ((y * sh / h) * sw + x * sw / w) * 3, row, x * 3, 3);
                }
                Marshal.Copy(row, 0, img.pucData + y * stride, row.Length);
            }
            return OK;
        }

        private static Session Get(IntPtr handle)
        {
            return handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target as Session;
        }

        private static bool IsJpeg(byte[] b)
        {
            return b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF;
        }

        private static IntPtr GetData(Session s, SDK_DATA_TYPE t)
        {
            byte[] b;
            switch (t)
            {
                case SDK_DATA_TYPE.SDK_DATAID_IR_IMG:
                    return Alloc(s, t, ToBytes(new SDK_IR_IMG { usWidth = (ushort)s.W, usHeight = (ushort)s.H, usStride = (ushort)(s.W * 2) }));
                case SDK_DATA_TYPE.SDK_DATAID_EXT_IMG:
                    if (s.Ext == null)
                    {
                        DecodeJpeg(s);
                    }
                    return Alloc(s, t, ToBytes(new SDK_EXT_IMG { usWidth = (ushort)s.ExtW, usHeight = (ushort)s.ExtH, usStride = (ushort)(s.ExtW * 3), pucData = Alloc(s, t, s.Ext) }));
                case SDK_DATA_TYPE.SDK_DATAID_VIS_IMG:
                    if (!s.Blocks.TryGetValue(t, out b))
                    {
                        return IntPtr.Zero;
                    }
                    return Alloc(s, t, ToBytes(new SDK_VIS_IMG { enType = (SDK_VIS_TYPE)BitConverter.ToInt32(b, 0), uiLen = (uint)(b.Length - 4), pucData = Alloc(s, t, b.AsSpan(4).ToArray()) }));
                case SDK_DATA_TYPE.SDK_DATAID_MEASURE:
                    return s.Blocks.TryGetValue(t, out b) ? UnpackMeasure(s, b) : IntPtr.Zero;
                case SDK_DATA_TYPE.SDK_DATAID_AGC:
                    return Alloc(s, t, ToBytes(Agc(s, null)));
                case SDK_DATA_TYPE.SDK_DATAID_FUSION:
                    if (!s.Blocks.TryGetValue(t, out b))
                    {
                        b = ToBytes(new SDK_FUSION { zoomFactor = 1, bLevel = 50 });
                    }
                    return Alloc(s, t, b);
                default:
                    return Flat.ContainsKey(t) && s.Blocks.TryGetValue(t, out b) ? Alloc(s, t, b) : IntPtr.Zero;
            }
        }

        private static int Set(Session s, SDK_DATA_TYPE t, IntPtr p)
        {
            switch (t)
            {
                case SDK_DATA_TYPE.SDK_DATAID_EXT_IMG:
                    SDK_EXT_IMG e = Marshal.PtrToStructure<SDK_EXT_IMG>(p);
                    int rowLen = e.usWidth * 3;
                    if (e.pucData == IntPtr.Zero || rowLen == 0 || e.usHeight == 0)
                    {
                        return ERR_PARAM;
                    }
                    s.Ext = new byte[rowLen * e.usHeight];
                    for (int y = 0; y < e.usHeight; y++)
                    {
                        Marshal.Copy(e.pucData + y * Math.Max((int)e.usStride, rowLen), s.Ext, y * rowLen, rowLen);
                    }
                    s.ExtW = e.usWidth;
                    s.ExtH = e.usHeight;
                    s.ExtSet = true;
                    return OK;
                case SDK_DATA_TYPE.SDK_DATAID_MEASURE:
                    s.Blocks[t] = PackMeasure(p);
                    return OK;
                default:
                    if (!Flat.TryGetValue(t, out Type type))
                    {
                        return ERR_PARAM;
                    }
                    byte[] b = new byte[Marshal.SizeOf(type)];
                    Marshal.Copy(p, b, 0, b.Length);
                    s.Blocks[t] = b;
                    return OK;
            }
        }

        private static byte[] PackMeasure(IntPtr p)
        {
            SDK_MEASURE m = Marshal.PtrToStructure<SDK_MEASURE>(p);
            int size = Marshal.SizeOf<SDK_PSTOBJECT>();
            byte[] objs = new byte[m.uiNum * size];
            if (objs.Length > 0)
            {
                Marshal.Copy(m.pstObject, objs, 0, objs.Length);
            }
            MemoryStream ms = new MemoryStream();
            ms.Write(BitConverter.GetBytes(m.uiNum));
            MemoryStream verts = new MemoryStream();
            for (int i = 0; i < m.uiNum; i++)
            {
                if (BitConverter.ToInt32(objs, i * size) != (int)SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON)
                {
                    continue;
                }
                SDK_POLYGON poly = FromBytes<SDK_POLYGON>(objs, i * size + StockOffset);
                byte[] v = new byte[poly.cnt * 4];
                if (v.Length > 0)
                {
                    Marshal.Copy(poly.pData, v, 0, v.Length);
                }
                int n = (int)poly.cnt;
                if (n > 1 && BitConverter.ToUInt32(v, 0) == BitConverter.ToUInt32(v, (n - 1) * 4))
                {
                    n--; // kept open: the caller closes the polygon again on every set
                }
                verts.Write(v, 0, n * 4);
                ToBytes(new SDK_POLYGON { cnt = (uint)n }).CopyTo(objs, i * size + StockOffset);
            }
            ms.Write(objs);
            verts.WriteTo(ms);
            return ms.ToArray();
        }

        private static IntPtr UnpackMeasure(Session s, byte[] b)
        {
            SDK_DATA_TYPE t = SDK_DATA_TYPE.SDK_DATAID_MEASURE;
            uint num = BitConverter.ToUInt32(b, 0);
            int size = Marshal.SizeOf<SDK_PSTOBJECT>();
            byte[] objs = b.AsSpan(4, (int)num * size).ToArray();
            int pos = 4 + objs.Length;
            for (int i = 0; i < num; i++)
            {
                if (BitConverter.ToInt32(objs, i * size) == (int)SDK_SHAPE_TYPE.SDK_SHAPEID_POLGON)
                {
                    SDK_POLYGON poly = FromBytes<SDK_POLYGON>(objs, i * size + StockOffset);
                    poly.pData = Alloc(s, t, b.AsSpan(pos, (int)poly.cnt * 4).ToArray());
                    pos += (int)poly.cnt * 4;
                    ToBytes(poly).CopyTo(objs, i * size + StockOffset);
                }
            }
            return Alloc(s, t, ToBytes(new SDK_MEASURE { uiNum = num, pstObject = num > 0 ? Alloc(s, t, objs) : IntPtr.Zero }));
        }

        /// <summary>Temperatures in °C after correction for emissivity, background, atmosphere and window of the ENV block</summary>
        private static float[] Temps(Session s)
        {
            float[] r = (float[])s.Raw.Clone();
            if (!s.Blocks.TryGetValue(SDK_DATA_TYPE.SDK_DATAID_ENV_INFO, out byte[] b))
            {
                return r;
            }
            SDK_ENV_INFO env = FromBytes<SDK_ENV_INFO>(b, 0);
            float bkg = env.fBkgTemp > 0 ? env.fBkgTemp : env.fReflTemp;
            // a stage with factor 0 (unset) or >= 1 passes unchanged; temperatures of the ENV block are in Kelvin
            (float k, float temp)[] stages = { (env.fWinTrans, env.fWinTemp), (env.fAtmTrans, env.fAtmTemp), (env.fEmissivity, bkg) };
            for (int i = 0; i < r.Length; i++)
            {
                double w = Math.Pow(r[i] + 273.15, 4);
                foreach ((float k, float temp) in stages)
                {
                    if (k > 0 && k < 1)
                    {
                        w = (w - (1 - k) * Math.Pow(temp, 4)) / k;
                    }
                }
                r[i] = (float)(Math.Pow(Math.Max(w, 0), 0.25) - 273.15);
            }
            return r;
        }

        /// <summary>The stored manual range, else auto: min..max of the current temperatures</summary>
        private static SDK_AGC Agc(Session s, float[] t)
        {
            if (s.Blocks.TryGetValue(SDK_DATA_TYPE.SDK_DATAID_AGC, out byte[] b))
            {
                SDK_AGC a = FromBytes<SDK_AGC>(b, 0);
                if (a.isAuto == 0)
                {
                    return a;
                }
            }
            t = t ?? Temps(s);
            SDK_AGC auto = new SDK_AGC { mintemp = float.MaxValue, maxtemp = float.MinValue, isAuto = 1 };
            foreach (float v in t)
            {
                auto.mintemp = Math.Min(auto.mintemp, v);
                auto.maxtemp = Math.Max(auto.maxtemp, v);
            }
            return auto;
        }

        private static int Palette(Session s)
        {
            int mode = s.Blocks.TryGetValue(SDK_DATA_TYPE.SDK_DATAID_PALETTE, out byte[] b) ? b[0] : 1;
            return mode >= 1 && mode <= Luts.Length ? mode : 1;
        }

        private static byte[] MakeLut(int[] stops)
        {
            byte[] lut = new byte[256 * 3];
            for (int i = 0; i < 256; i++)
            {
                double pos = i / 255.0 * (stops.Length - 1);
                int k = Math.Min((int)pos, stops.Length - 2);
                double f = pos - k;
                for (int c = 0; c < 3; c++) // B, G, R
                {
                    int a = (stops[k] >> (8 * c)) & 0xFF, z = (stops[k + 1] >> (8 * c)) & 0xFF;
                    lut[i * 3 + c] = (byte)Math.Round(a + (z - a) * f);
                }
            }
            return lut;
        }

        /// <summary>A JPEG without the block: raw temperatures from luminance (raw width ≤ 640, a multiple of 4), VIS, EXIF</summary>
        private static void Derive(Session s)
        {
            BitmapFrame frame = Frame(s.Jpeg, 0);
            byte[] bgr = s.Ext = Bgr(frame, out s.ExtW, out s.ExtH);
            int k = (s.ExtW + 639) / 640;
            s.W = s.ExtW / k & ~3;
            s.H = s.ExtH / k;
            if (s.W == 0 || s.H == 0)
            {
                throw new InvalidDataException();
            }
            s.Raw = new float[s.W * s.H];
            for (int y = 0; y < s.H; y++)
            {
                for (int x = 0; x < s.W; x++)
                {
                    double sum = 0;
                    for (int dy = 0; dy < k; dy++)
                    {
                        for (int dx = 0; dx < k; dx++)
                        {
                            int o = ((y * k + dy) * s.ExtW + x * k + dx) * 3;
                            sum += 0.114 * bgr[o] + 0.587 * bgr[o + 1] + 0.299 * bgr[o + 2];
                        }
                    }
                    s.Raw[y * s.W + x] = LumaLow + (float)(sum / (k * k) / 255.0) * (LumaHigh - LumaLow);
                }
            }
            byte[] vis = new byte[4 + s.Jpeg.Length];
            BitConverter.GetBytes((int)SDK_VIS_TYPE.SDK_VISID_JPG).CopyTo(vis, 0);
            s.Jpeg.CopyTo(vis, 4);
            s.Blocks[SDK_DATA_TYPE.SDK_DATAID_VIS_IMG] = vis;
            try
            {
                Exif(s, frame.Metadata as BitmapMetadata);
            }
            catch (Exception)
            {
            }
        }

        private static void Exif(Session s, BitmapMetadata md)
        {
            if (md == null)
            {
                return;
            }
            string model = md.CameraModel?.Trim('\0', ' ');
            if (!String.IsNullOrEmpty(model))
            {
                SDK_CAMERA_INFO cam = new SDK_CAMERA_INFO { CameraModel = model.Length > 15 ? model.Substring(0, 15) : model, Lens = new SDK_LENS_DATA[2] };
                s.Blocks[SDK_DATA_TYPE.SDK_DATAID_CAMERA_INFO] = ToBytes(cam);
            }
            double? lat = Degrees(md, 2, 1, "S"), lon = Degrees(md, 4, 3, "W");
            if (lat == null || lon == null)
            {
                return;
            }
            SDK_GPS gps = new SDK_GPS { DataValid = 0xFFFFFFFF, Latitude = lat.Value, Longitude = lon.Value, Altitude = -99999f };
            if (md.GetQuery("/app1/ifd/gps/{ushort=6}") is ulong alt)
            {
                gps.Altitude = (float)(Rational(alt) * (Equals(md.GetQuery("/app1/ifd/gps/{ushort=5}"), (byte)1) ? -1 : 1));
            }
            if (md.GetQuery("/app1/ifd/gps/{ushort=29}") is string date && md.GetQuery("/app1/ifd/gps/{ushort=7}") is ulong[] time && time.Length >= 3
                && DateTime.TryParseExact(date.Trim('\0', ' '), "yyyy:MM:dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime day))
            {
                gps.TimeStamp = (uint)((day - DateTime.UnixEpoch).TotalSeconds + Rational(time[0]) * 3600 + Rational(time[1]) * 60 + Rational(time[2]));
            }
            s.Blocks[SDK_DATA_TYPE.SDK_DATAID_GPS] = ToBytes(gps);
        }

        private static double? Degrees(BitmapMetadata md, int tag, int refTag, string negative)
        {
            if (!(md.GetQuery("/app1/ifd/gps/{ushort=" + tag + "}") is ulong[] v) || v.Length < 3)
            {
                return null;
            }
            double d = Rational(v[0]) + Rational(v[1]) / 60 + Rational(v[2]) / 3600;
            return String.Equals(md.GetQuery("/app1/ifd/gps/{ushort=" + refTag + "}") as string, negative, StringComparison.OrdinalIgnoreCase) ? -d : d;
        }

        private static double Rational(ulong v)
        {
            uint den = (uint)(v >> 32);
            return den == 0 ? 0 : (uint)v / (double)den; // WIC: numerator in the low, denominator in the high 32 bits
        }

        private static void DecodeJpeg(Session s)
        {
            s.Ext = Bgr(Frame(s.Jpeg, 0), out s.ExtW, out s.ExtH);
        }

        private static BitmapFrame Frame(byte[] data, int offset)
        {
            return BitmapDecoder.Create(new MemoryStream(data, offset, data.Length - offset), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
        }

        private static byte[] Bgr(BitmapSource source, out int w, out int h)
        {
            FormatConvertedBitmap bgr = new FormatConvertedBitmap(source, PixelFormats.Bgr24, null, 0);
            w = bgr.PixelWidth;
            h = bgr.PixelHeight;
            byte[] buf = new byte[w * h * 3];
            bgr.CopyPixels(buf, w * 3, 0);
            return buf;
        }

        private static byte[] Encode(Session s)
        {
            JpegBitmapEncoder enc = new JpegBitmapEncoder { QualityLevel = 90 };
            enc.Frames.Add(BitmapFrame.Create(BitmapSource.Create(s.ExtW, s.ExtH, 96, 96, PixelFormats.Bgr24, null, s.Ext, s.ExtW * 3)));
            MemoryStream ms = new MemoryStream();
            enc.Save(ms);
            return ms.ToArray();
        }

        private static IntPtr Alloc(Session s, SDK_DATA_TYPE t, byte[] b)
        {
            IntPtr p = Marshal.AllocHGlobal(Math.Max(b.Length, 1));
            Marshal.Copy(b, 0, p, b.Length);
            if (!s.Mem.TryGetValue(t, out List<IntPtr> list))
            {
                s.Mem[t] = list = new List<IntPtr>();
            }
            list.Add(p);
            return p;
        }

        private static byte[] ToBytes(object o)
        {
            byte[] b = new byte[Marshal.SizeOf(o)];
            IntPtr p = Marshal.AllocHGlobal(b.Length);
            try
            {
                Marshal.StructureToPtr(o, p, false);
                Marshal.Copy(p, b, 0, b.Length);
                return b;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        private static T FromBytes<T>(byte[] b, int offset)
        {
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            try
            {
                Marshal.Copy(b, offset, p, Marshal.SizeOf<T>());
                return Marshal.PtrToStructure<T>(p);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }
    }
}
