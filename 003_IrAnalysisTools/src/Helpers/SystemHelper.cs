/*
 * Native and conversion helpers: memory trimming, float/byte array copies and Unix-second
 * timestamps.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace IrAnalysisTools.Helpers
{
    public static class SystemHelper
    {
        [DllImport("user32.dll")]
        public static extern int GetDoubleClickTime();

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minSize, IntPtr maxSize);

        /// <summary>
        /// 回收内存并收缩工作集
        /// </summary>
        public static void ClearMemory()
        {
            // Collecting, waiting for finalizers, then trimming lets memory freed by finalizers
            // leave the working set too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Passing -1 for both sizes asks Windows to remove as many pages as possible from the
            // working set.
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
        }

        public static byte[] arrFloatToarrByte(float[] values)
        {
            // Bytes are a raw copy in machine byte order; 3 floats give 12 bytes.
            byte[] bytes = new byte[values.Length * sizeof(float)];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static float[] arrByteToarrFloat(byte[] bytes)
        {
            // Trailing bytes beyond a multiple of 4 are dropped; 10 bytes give 2 floats.
            float[] values = new float[bytes.Length / sizeof(float)];
            Buffer.BlockCopy(bytes, 0, values, 0, values.Length * sizeof(float));
            return values;
        }

        /// <summary>
        /// Unix 时间戳 (秒) 转本地时间
        /// </summary>
        public static DateTime GetDateTime(uint timeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timeStamp).LocalDateTime;
        }

        public static uint GetTimeStamp(DateTime time)
        {
            // Local or unspecified times are converted with the local offset, so this reverses
            // GetDateTime.
            return (uint)new DateTimeOffset(time).ToUnixTimeSeconds();
        }
    }
}
