using mvvm;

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
                OnPropertyChanged("ItemsFilePath");
            }
        }
    }
}
