/*
 * Turns a bound file path into a small preview image: a JPEG is loaded with System.Drawing, shrunk
 * to a 100 by 75 thumbnail, re-encoded as PNG in memory and returned as a WPF BitmapFrame, while
 * any other path yields null.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace IrAnalysisTools.ValueConverter
{
    public class UriToThumbImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The extension test ignores letter case but matches only ".jpg", so ".jpeg" or ".png"
            // files get no thumbnail.
            if (Path.GetExtension(((string)value)).ToLower() == ".jpg")
            {     
                using (System.Drawing.Image image = System.Drawing.Image.FromFile((string)value))
                {
                    using (
                     System.Drawing.Image img = image.GetThumbnailImage(100, 75, () => true, IntPtr.Zero))
                    {
                        MemoryStream ms = new MemoryStream();
                        img.Save(ms, ImageFormat.Png);
                        // The stream must be rewound after saving, or BitmapFrame would start
                        // reading at the end of the PNG data.
                        ms.Position = 0;
                        return BitmapFrame.Create(ms);
                    }
                }
            }
            else
                return null;
           

        }

        /// <summary>
        /// Only the path-to-image direction is supported, so this converter fits one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
