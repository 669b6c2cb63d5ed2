/*
 * Carries the content of one report page as settable properties with no behaviour of its own. The
 * thumbnail is stored as raw pixel bytes whose layout is given by the width and height beside it.
 */
using System.Collections.Generic;
using ReportingLib.Model;

namespace ReportingLib
{
    /// <summary>
    /// .lrp 文件中的一页
    /// </summary>
    public class ReportPageModel
    {
        public TemplateType TemplateType { get; set; }
        public bool IconVisible { get; set; }
        public byte[] IconData { get; set; }
        public IconType IconType { get; set; }
        public string Title { get; set; }
        public string Tail { get; set; }
        public int PageIndex { get; set; }
        /// <summary>第一页的缩略图（Pbgra32，每行 ShortcutWidth * 4 字节）</summary>
        public byte[] ShortcutData { get; set; }
        /// <summary>
        /// Thumbnail size in pixels; at four bytes per pixel, ShortcutData holds ShortcutWidth *
        /// ShortcutHeight * 4 bytes, e.g. 160 x 120 gives 76800.
        /// </summary>
        public int ShortcutWidth { get; set; }
        public int ShortcutHeight { get; set; }
        public List<TempImageModel> Images { get; set; }
        public List<InformationTile> InfoTiles { get; set; }
    }
}
