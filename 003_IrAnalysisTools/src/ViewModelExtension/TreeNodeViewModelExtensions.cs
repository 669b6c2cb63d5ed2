/*
 * Fills a folder tree node with one child for each immediate subdirectory of the path in its
 * NodeTag. Each child receives its folder name, full path and parent link. A child with subfolders
 * of its own is flagged HasChildren, and any other becomes a Leaf, which lets the tree show
 * expanders without scanning deeper. A missing or unreadable folder, a node that already has
 * Children, and a folder with no subdirectories all leave the node unchanged.
 */
using IrAnalysisTools.Models;
using IrAnalysisTools.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace IrAnalysisTools.ViewModelExtension
{
    public static class TreeNodeViewModelExtensions
    {
        public static void AddFolderNode(this TreeNodeViewModel nodevm)
        {
            var parentPath = nodevm.NodeTag.ToString();
            if (!Directory.Exists(parentPath))
                return;
            string[] directories;
            try
            {
                directories = Directory.GetDirectories(parentPath);
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            if(directories.Length !=0 && nodevm.Children == null)
            {
                nodevm.Children = new ObservableCollection<TreeNodeViewModel>();
                foreach(var path in directories)
                {
                    TreeNodeViewModel node = new TreeNodeViewModel();
                    // The name is the text after the last backslash of the returned path, for
                    // example "C:\Data\Logs" gives "Logs".
                    node.NodeName =  path.Substring(path.LastIndexOf('\\') + 1);
                    node.NodeTag = path;
                    node.NodeType = TreeNodeType.Normal;
                    node.Parent = nodevm;
                    bool hasChildren;
                    try
                    {
                        // The check looks only one level down to see whether any subfolder exists;
                        // grandchildren are loaded only when this method runs on the child itself.
                        hasChildren = Directory.GetDirectories(path).Length != 0;
                    }
                    catch (UnauthorizedAccessException)//没有权限的文件夹不展开
                    {
                        hasChildren = false;
                    }
                    if(hasChildren)
                    {
                        node.HasChildren = true;
                    }
                    else
                    {
                        node.NodeType = TreeNodeType.Leaf;
                    }
                    nodevm.Children.Add(node);
                }
               
            }
        }
    }
}
