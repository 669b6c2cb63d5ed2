/*
 * Chooses a hierarchical template for tree nodes by TreeItemViewModel.ItemType. It mirrors the
 * list selector but uses TreeItemType.
 */
using IrAnalysisTools.ViewModel;
using IrAnalysisTools.Models;
using System.Windows;
using System.Windows.Controls;

namespace IrAnalysisTools.Selector
{
    public class TreeItemTemplateSelector :DataTemplateSelector
    {
        /// <summary>
        /// Both properties are HierarchicalDataTemplate, so each template can also supply child
        /// items for its node.
        /// </summary>
        public HierarchicalDataTemplate FolderTempalte { get; set; }
        public HierarchicalDataTemplate FileTempalte { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is TreeItemViewModel)
            {
                TreeItemViewModel itemvm = (TreeItemViewModel)item;
                if (itemvm.ItemType == TreeItemType.Folder)
                {
                    return FolderTempalte;
                }

                else if (itemvm.ItemType == TreeItemType.File)
                {
                    return FileTempalte;
                }
            }
            // Items of other types, or with an unmatched ItemType, get the base selector's result.
            return base.SelectTemplate(item, container);
        }
    }
}
