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
            var directories = Directory.GetDirectories(parentPath);
            if(directories.Length !=0 && nodevm.Children == null)
            {
                nodevm.Children = new ObservableCollection<TreeNodeViewModel>();
                foreach(var path in directories)
                {
                    TreeNodeViewModel node = new TreeNodeViewModel();
                    node.NodeName =  path.Substring(path.LastIndexOf('\\') + 1);
                    node.NodeTag = path;
                    node.NodeType = TreeNodeType.Normal;
                    node.Parent = nodevm;
                    if(Directory.GetDirectories(path).Length !=0)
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
