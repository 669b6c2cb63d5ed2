/*
 * Holds the report being edited and the side list of image files from a folder. Setting the folder
 * or the search text rebuilds Items at once, before the property change is raised, so anything
 * reacting to the notification finds the list already refreshed. ReportFilePath only stores and
 * notifies.
 */
using mvvm;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace IrAnalysisTools.Models
{
    public class ReportViewModel : ViewModelBase
    {
        private string reportFilePath;
        /// <summary>
        /// 正在编辑的报告（.lrp）
        /// </summary>
        public string ReportFilePath
        {
            get { return reportFilePath; }
            set
            {
                reportFilePath = value;
                OnPropertyChanged("ReportFilePath");
            }
        }

        private string itemsFilePath;
        /// <summary>
        /// 侧边图片列表的文件夹
        /// </summary>
        public string ItemsFilePath
        {
            get { return itemsFilePath; }
            set
            {
                itemsFilePath = value;
                LoadItems();
                OnPropertyChanged("ItemsFilePath");
            }
        }

        private string searchText;
        /// <summary>
        /// 按文件名过滤侧边列表
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                LoadItems();
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// 侧边列表：文件夹中的图片
        /// </summary>
        public ObservableCollection<ReportItemViewModel> Items { get; } = new ObservableCollection<ReportItemViewModel>();

        private void LoadItems()
        {
            // Clearing first means a null or missing folder leaves an empty list instead of stale
            // entries from the previous folder.
            Items.Clear();
            if (!Directory.Exists(itemsFilePath))
                return;
            // Only files directly inside the folder are listed; subfolders are not searched.
            foreach (var file in Directory.GetFiles(itemsFilePath))
            {
                // The extension is lowercased, so names such as A.JPG or b.Png still pass the
                // filter.
                var ext = Path.GetExtension(file).ToLower();
                // An empty or null search keeps every image; otherwise the text must appear in the
                // file name regardless of case, e.g. "ir" matches "Fire01.PNG".
                if ((ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".lcr")
                    && (string.IsNullOrEmpty(searchText) || Path.GetFileName(file).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    Items.Add(new ReportItemViewModel { FilePath = file });
                }
            }
        }
    }
}
