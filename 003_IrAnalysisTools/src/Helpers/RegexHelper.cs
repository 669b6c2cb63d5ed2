/*
 * Checks folder names for Windows-forbidden characters.
 */
using System.Text.RegularExpressions;

namespace IrAnalysisTools.Helpers
{
    public static class RegexHelper
    {
        /// <summary>
        /// 文件夹名称不含 \ / : * ? &lt; &gt; | "
        /// </summary>
        public static bool IsFolderName(string name)
        {
            // Null counts as empty and passes. The pattern matches any one of \ / : * ? < > | ".
            return !Regex.IsMatch(name ?? "", "[\\\\/:*?<>|\"]");
        }
    }
}
