/*
 * Converts a System.Drawing Bitmap into a WPF BitmapSource through a GDI bitmap handle. It then
 * frees that handle and disposes the input bitmap.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace IrAnalysisTools.Helpers
{
    public static class BitmapSourceConvert
    {
        [DllImport("gdi32")]
        private static extern int DeleteObject(System.IntPtr o);

        public static BitmapSource ToBitmapSource(Bitmap image)
        {
            // The caller's bitmap is disposed when this method returns, so it must not be used
            // after the call.
            using (image)
            {
                var hBitmap = image.GetHbitmap();

                var bitmap = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // GetHbitmap allocates a GDI object that garbage collection does not free, so it
                // is deleted once the BitmapSource exists. Without this, each conversion would
                // leak one handle.
                DeleteObject(hBitmap);
                return bitmap;
            }
        }
    }
}
