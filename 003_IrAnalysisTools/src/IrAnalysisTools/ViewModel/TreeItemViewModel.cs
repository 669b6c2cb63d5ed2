/*
 * Represents one node of a bindable folder/file tree. Each property setter stores the new value
 * and calls OnPropertyChanged with the property name, but only when the value differs from the
 * current one. Items holds child nodes of the same type, so nodes nest into a recursive tree.
 */
using IrAnalysisTools.Models;
using mvvm;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace IrAnalysisTools.ViewModel
{
    public class TreeItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Leaves Items and Thumb null and both strings empty, so callers set the properties after
        /// construction.
        /// </summary>
        public TreeItemViewModel() { }

        /// <summary>
        /// 指定该项是 文件夹 还是 文件
        /// </summary>
        private TreeItemType itemType;
        public TreeItemType ItemType
        {
            get { return itemType; }
            set
            {
                // The inequality check means reassigning the same value raises no change
                // notification.
                if (itemType != value)
                {
                    itemType = value;
                    this.OnPropertyChanged("ItemType");
                }
            }
        }

        /// <summary>
        /// 文件绝对路径
        /// </summary>
        private string itemPath = "";
        public string ItemPath
        {
            get { return itemPath; }
            set
            {
                // String inequality compares text, so assigning an equal path raises no
                // notification.
                if (itemPath != value)
                {
                    itemPath = value;
                    this.OnPropertyChanged("ItemPath");
                }
            }
        }

        /// <summary>
        /// 视频的缩略图
        /// </summary>
        private ImageSource thumb;
        public ImageSource Thumb
        {
            get { return thumb; }
            set
            {
                if (thumb != value)
                {
                    thumb = value;
                    this.OnPropertyChanged("Thumb");
                }
            }
        }

        /// <summary>
        /// 文件名称
        /// </summary>
        private string itemName = "";
        public string ItemName
        {
            get { return itemName; }
            set
            {
                if (itemName != value)
                {
                    itemName = value;
                    this.OnPropertyChanged("ItemName");
                }
            }
        }

        /// <summary>
        /// 绑定的子文件
        /// </summary>
        private ObservableCollection<TreeItemViewModel> items;
        public ObservableCollection<TreeItemViewModel> Items
        {
            get { return items; }
            set
            {
                // Only replacing the whole collection raises "Items"; adds and removes inside the
                // existing collection are reported by ObservableCollection itself.
                if (items != value)
                {
                    items = value;
                    this.OnPropertyChanged("Items");
                }
            }
        }
    }
}
