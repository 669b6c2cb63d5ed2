/*
 * Wraps one image file path for the side list, with the shown name taken from the path each time
 * it is read.
 */
namespace IrAnalysisTools.Models
{
    /// <summary>
    /// 侧边列表中的一个图片文件（拖到页面上）
    /// </summary>
    public class ReportItemViewModel
    {
        public string FilePath { get; set; }

        public string FileName
        {
            get { return System.IO.Path.GetFileName(FilePath); }
        }
    }
}
