/*
 * Cached store of two path lists: kind 0 for root folders and kind 1 for opened files. AppConfig
 * loads the file once, the Attach and Detach methods change the lists in memory, and nothing is
 * written until SavePathSet is called.
 */
using IrAnalysisTools.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IrAnalysisTools.Helpers
{
    /// <summary>
    /// 路径列表配置 (程序目录下的 PathSet.xml): 0 = 根文件夹, 1 = 打开过的文件
    /// </summary>
    public class XmlHelper
    {
        private static string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PathSet.xml");
        private static XmlHelper config;

        /// <summary>
        /// 换存储文件 (测试用), 下次 AppConfig() 从它重新读取
        /// </summary>
        public static string PathSetFile
        {
            // Clears the cache, so the next AppConfig call reads the new file.
            set { file = value; config = null; }
        }
        private readonly List<string>[] lists = { new List<string>(), new List<string>() };

        private XmlHelper()
        {
            // A missing file leaves both lists empty.
            if (!File.Exists(file))
                return;
            foreach (var paths in XDocument.Load(file).Root.Elements("Paths"))
            {
                // Each Paths element's Kind attribute, 0 or 1, picks the list its Path values are
                // added to.
                lists[(int)paths.Attribute("Kind")].AddRange(paths.Elements("Path").Select(p => p.Value));
            }
        }

        public static XmlHelper AppConfig()
        {
            return config ?? (config = new XmlHelper());
        }

        /// <summary>
        /// 根文件夹列表
        /// </summary>
        public string[] SplitPath()
        {
            return lists[0].ToArray();
        }

        /// <summary>
        /// 加入路径, index 为 -1 时加到末尾
        /// </summary>
        public void AttachPath(int kind, int index, string path)
        {
            // Removing first keeps one copy and moves an existing path. With [a,b,c],
            // AttachPath(0,0,"c") gives [c,a,b].
            var list = lists[kind];
            list.Remove(path);
            // Index -1 or an index past the end appends.
            list.Insert(index < 0 || index > list.Count ? list.Count : index, path);
        }

        public void DetachPath(string path)
        {
            // Only root folders are removed; opened files are left alone.
            lists[0].Remove(path);
        }

        public void SavePathSet()
        {
            // Writes one Paths element per list, with its index as Kind, replacing the file.
            new XElement("PathSet", lists.Select((list, kind) => new XElement("Paths", new XAttribute("Kind", kind),
                list.Select(p => new XElement("Path", p))))).Save(file);
        }

        public void SavePathSet(ObservableCollection<TreeNodeViewModel> folders)
        {
            // The tree's folder order replaces the root list before saving.
            lists[0] = folders.Select(f => f.NodeTag.ToString()).ToList();
            SavePathSet();
        }
    }
}
