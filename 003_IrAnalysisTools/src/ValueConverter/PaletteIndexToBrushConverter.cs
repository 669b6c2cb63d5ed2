/*
 * Binding converter that turns a palette number into a brush painted with the matching bitmap from
 * the application's folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IrAnalysisTools.ValueConverter
{
    /// <summary>
    /// 调色板序号 -> 色条 (与报告相同的 PaletteImgs\{序号}.bmp)
    /// </summary>
    public class PaletteIndexToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is placed into the file name, so 3 becomes PaletteImgs\3.bmp under
            // the base directory.
            string path = AppDomain.CurrentDomain.BaseDirectory + $"PaletteImgs\\{value}.bmp";
            // A missing file gives null, so the bound brush stays empty instead of an error being
            // raised.
            return File.Exists(path) ? new ImageBrush(new BitmapImage(new Uri(path, UriKind.Absolute))) : null;
        }

        /// <summary>
        /// Only one-way bindings work; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
