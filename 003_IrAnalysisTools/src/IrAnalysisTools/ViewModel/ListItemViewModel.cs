/*
 * Represents one file entry in a list as a bindable item whose setters raise change notifications
 * only when the value actually differs. Single and double click do not act on the list themselves:
 * they broadcast the item through the messenger under the selected and clicked tokens, and whoever
 * subscribes decides what happens. Delete, browse and generate all work on ItemPath, so that path
 * must be set before they run. A successful delete hides the item through IsVisible rather than
 * removing it from any collection.
 */
using IrAnalysisTools.Controls;
using mvvm;
using System;
using System.Windows;
using System.Windows.Media;
using IrAnalysisTools.Models;
using messenger;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using Microsoft.Win32;
using IrAnalysisTools.Views;

namespace IrAnalysisTools.ViewModel
{
    public class ListItemViewModel:ViewModelBase
    {
        private ListItemType itemType;
        private string itemPath = "";
        /// <summary>
        /// 文件类型
        /// </summary>
        public ListItemType ItemType
        {
            get { return itemType; }
            set { if (itemType != value) { itemType = value; OnPropertyChanged("ItemType"); } }
        }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string ItemPath
        {
            get { return itemPath; }
            set { if (itemPath != value) { itemPath = value; OnPropertyChanged("ItemPath"); } }
        }
        private ImageSource thumbNail;
        /// <summary>
        /// 缩略图
        /// </summary>
        public ImageSource ThumbNail
        {
            get
            {
                return thumbNail;
            }
            set
            {
                if (thumbNail != value) { thumbNail = value; OnPropertyChanged("ThumbNail"); }
            }
        }

        private string itemName = "";
        /// <summary>
        /// 文件名（不包含路径与扩展名）
        /// </summary>
        public string ItemName
        {
            get { return itemName; }
            set { if (itemName != value) { itemName = value; OnPropertyChanged("ItemName"); } }
        }
        private bool isSelected;
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value; OnPropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// Starts true so new items show; within this class only a successful DeleteCmd sets it to
        /// false.
        /// </summary>
        private bool isVisible = true;
        /// <summary>
        /// 是否可视
        /// </summary>
        public bool IsVisible { get { return isVisible; } set { if (isVisible != value) { isVisible = value; OnPropertyChanged("IsVisible"); } } }
        #region commandbehavior
        private RelayCommand selectCmd;

        /// <summary>
        /// 选择文件 单击
        /// </summary>
        public RelayCommand SelectCmd
        {
            get
            {
                // Created on first get and cached, so every binding receives the same command
                // instance.
                return selectCmd ?? (selectCmd = new RelayCommand(action =>
               {
                   // Sends this item rather than its path, so receivers can read any of its
                   // properties.
                   Messenger.Default.Send(this, MessengerTokens.OnFileSelected);
               }));
            }
        }
        private RelayCommand clickCmd;
        /// <summary>
        /// 打开文件 双击
        /// </summary>
        public RelayCommand ClickCmd
        {
            get
            {
                return clickCmd ?? (clickCmd = new RelayCommand(action =>
               {
                   Messenger.Default.Send(this, MessengerTokens.OnFileClicked);
               }));
            }
        }
        private RelayCommand deleteCmd;
        /// <summary>
        /// 删除文件
        /// </summary>
        public RelayCommand DeleteCmd
        {
            get
            {
                return deleteCmd ?? (deleteCmd = new RelayCommand(action =>
               {
                   // Deletion goes ahead only when the dialog returns true; a false or null result
                   // leaves the file untouched.
                   if (FlatMessageBox.Show("", ItemPath + " " + App.Current.FindResource("willdeleted")) == true) {
                       try
                       {
                           // Moves the file to the recycle bin instead of erasing it. With
                           // OnlyErrorDialogs, a cancelled or failed operation throws, the empty
                           // catch swallows it, and IsVisible stays true so the item remains
                           // listed.
                           FileSystem.DeleteFile(ItemPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                           IsVisible = false;
                       }
                       catch (Exception) { }
                   }
               }));
            }
        }

        private RelayCommand browserCmd;
        /// <summary>
        /// 资源管理器中浏览
        /// </summary>
        public RelayCommand BrowserCmd
        {
            get
            {
                return browserCmd ?? (browserCmd = new RelayCommand(action =>
               {
                   // The /select, switch opens the containing folder with this file highlighted.
                   System.Diagnostics.Process.Start("explorer.exe", "/select," + ItemPath);
               }));
            }
        }
        private RelayCommand generateCmd;

        public RelayCommand GenerateCmd
        {
            get
            {
                return generateCmd ?? (generateCmd = new RelayCommand(action =>
               {
                   ReportViewModel rpvm = new ReportViewModel();
                   // The report file sits beside the source file with only the extension swapped,
                   // so D:\data\scan.abc becomes D:\data\scan.lrp.
                   rpvm.ReportFilePath = Path.ChangeExtension(ItemPath, ".lrp");
                   ReportWindow reportWindow = new ReportWindow();
                   // This Show overload hides the main window and blocks in ShowDialog until the
                   // report window closes.
                   reportWindow.Show(rpvm,ItemPath);
               }));
            }
        }
        #endregion
    }
}
