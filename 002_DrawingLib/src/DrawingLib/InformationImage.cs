/*
 * Image box whose picture is the Background brush and whose Tag holds the file path. IsUsable is
 * true once a picture is set.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DrawingLib
{
    /// <summary>
    /// 图片框：图片就是 Background，Tag 是文件名。
    /// </summary>
    public class InformationImage : InformationBase
    {
        public InformationImage()
        {
            Tag = "";
        }

        public bool IsUsable
        {
            get { return Background != null; }
        }

        public void SetImage(string path)
        {
            // new Uri needs an absolute path or URI; a relative string throws.
            Background = new ImageBrush(new BitmapImage(new Uri(path)));
            Tag = path;
        }
    }
}
