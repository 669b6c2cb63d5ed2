/*
 * Application class that holds startup values and switches the merged language dictionary. It
 * keeps the current culture in Culture.
 */
namespace IrAnalysisTools
{
    using System;
    using System.Linq;
    using System.Windows;

    public partial class App : Application
    {
        /// <summary>
        /// 命令行打开的文件
        /// </summary>
        public string StartFileName { get; set; }

        /// <summary>
        /// 0: 浏览窗口; 1: 以文件启动的分析窗口
        /// </summary>
        public int WinType { get; set; }

        public string WinLang { get; set; }

        public static string Culture { get; private set; } = "en-US";

        /// <summary>
        /// 切换语言资源字典, 未知语言用 en-US
        /// </summary>
        public static void UpdateCulture(string lang)
        {
            // Any value other than zh-CN, including null, becomes en-US.
            lang = lang == "zh-CN" ? "zh-CN" : "en-US";
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            // The language dictionary is found by "Lang/" in its source. Removing it before adding
            // the new one keeps a single language dictionary merged.
            var old = dictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains("Lang/"));
            if (old != null)
            {
                dictionaries.Remove(old);
            }
            dictionaries.Add(new ResourceDictionary { Source = new Uri("Lang/" + lang + ".xaml", UriKind.Relative) });
            Culture = lang;
        }
    }
}
