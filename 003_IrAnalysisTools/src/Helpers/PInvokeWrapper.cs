/*
 * Declares the Win32 POINT layout and imports user32 GetCursorPos, which fills a POINT with screen
 * cursor coordinates.
 */
using System.Runtime.InteropServices;

namespace IrAnalysisTools
{
    public static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref POINT point);
    }
}
