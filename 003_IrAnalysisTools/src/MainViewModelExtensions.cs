using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;
using IrAnalysisTools.Models;
using IrAnalysisTools.ViewModel;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using ReportingLib;

namespace IrAnalysisTools
{
    public static class MainWindowModelExtensions
    {
        public static void AddRootFolder(this MainViewModel mwm,string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;
            TreeNodeViewModel nodeVM = new TreeNodeViewModel();
            nodeVM.NodeName = path.Substring(path.LastIndexOf('\\') + 1);
            nodeVM.NodeTag = path;
            nodeVM.NodeType = TreeNodeType.Root;
            nodeVM.Parent=mwm.Folders;
            if (Directory.Exists(path))
            {
                string[] children = Directory.GetDirectories(path);
                if (children.Length > 0 )
                {
                    nodeVM.HasChildren = true;
                }
            }
            mwm.Folders.Add(nodeVM);
        }


        public static void AddFolderFilesTree(this MainViewModel mwm,string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath) || (!Directory.Exists(folderPath)))
                return;

            string[] allFolders = Directory.GetDirectories(folderPath);
            string[] files = Directory.GetFiles(folderPath);

            if (files.Length > 0)
            {
                var itemVM = new TreeItemViewModel();
                itemVM.ItemPath = folderPath;
                itemVM.ItemName = folderPath;
                itemVM.ItemType =TreeItemType.Folder;
                itemVM.Items = new ObservableCollection<TreeItemViewModel>();
                for (int i = 0; i < files.Length; i++)
                {
                    TreeItemViewModel childItemVM = new TreeItemViewModel();
                    childItemVM.ItemPath = files[i];
                    childItemVM.ItemName = System.IO.Path.GetFileName(files[i]);
                    childItemVM.ItemType = TreeItemType.File;
                    childItemVM.Thumb = GetThumb(files[i]);
                    itemVM.Items.Add(childItemVM);
                }
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    mwm.FolderTreeFiles.Add(itemVM);
                });
            }
            if (allFolders.Length > 0)
            {
                for (int i = 0; i < allFolders.Length; i++)
                {
                    mwm.AddFolderFilesTree(allFolders[i]);
                }

            }
        }

        public static System.Windows.Media.ImageSource GetThumb(string path)
        {
            if (System.IO.Path.GetExtension(path).ToLower() == ".jpg" || System.IO.Path.GetExtension(path).ToLower() == ".jpeg")
            {
                using (Image img = System.Drawing.Image.FromFile(path))
                {
                    using (Image thumb = img.GetThumbnailImage(100, 75, () => true, IntPtr.Zero))
                    {
                        MemoryStream ms = new MemoryStream();
                        thumb.Save(ms, ImageFormat.Png);
                        ms.Position = 0;
                        return BitmapFrame.Create(ms);
                    }
                }
            }
            else
                return null;
        }


        public static System.Windows.Media.ImageSource GetReportThumbnail(string reportFilePath)
        {
            try
            {
                if (File.Exists(reportFilePath))
                {
                    string content =string.Empty;
                    using (FileStream fs = new FileStream(reportFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                        {
                            content = sr.ReadToEnd();
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        var reportPageModel = JsonConvert.DeserializeObject<List<ReportPageModel>>(content);
                        if (reportPageModel.Count > 0)
                        {
                            ReportPageModel rpm = reportPageModel[0];
                            var bitmap = new WriteableBitmap(rpm.ShortcutWidth, rpm.ShortcutHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);
                            bitmap.Lock();
                            bitmap.WritePixels(
                                new System.Windows.Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight),
                                rpm.ShortcutData, bitmap.BackBufferStride, 0);
                            bitmap.Unlock();

                            return bitmap; 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
            return null;
        }



        public static void AddFolderFilesList(this MainViewModel mwm, string folderPath,int delayminisceonds=20)
        {
            if (string.IsNullOrWhiteSpace(folderPath) || (!Directory.Exists(folderPath)))
                return;
            List<string> pathes = new List<string>();
            getPathes(ref pathes, folderPath);
            for (int i = 0; i < pathes.Count;i++ )
            {
                var itemVM = new ListItemViewModel();
                if (File.Exists(pathes[i]))
                {
                    itemVM.ItemType = ListItemType.File;
                    itemVM.ItemName = System.IO.Path.GetFileName(pathes[i]);
                }
                else
                {
                    itemVM.ItemType = ListItemType.Folder;
                    itemVM.ItemName = pathes[i];
                }
                itemVM.ItemPath = pathes[i];
                
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    mwm.FolderListFiles.Add(itemVM);
                });
                //由于界面线程没有接收完全部的列表项，这里进行延时，增强用户体验，延时时间，从外面进行传递。
                Thread.Sleep(delayminisceonds);
            }
        }

        public static void getPathes(ref List<string> pathes, string folderPath)
        {
            string[] allFolders = Directory.GetDirectories(folderPath);
            string[] files = Directory.GetFiles(folderPath);

            if (files.Length > 0)
            {
                pathes.Add(folderPath);
                pathes.AddRange(files);
            }
            if (allFolders.Length > 0)
            {
                for (int i = 0; i < allFolders.Length; i++)
                {
                    getPathes(ref pathes, allFolders[i]);
                }

            }
        }

    }
}
