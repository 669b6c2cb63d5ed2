/*
 * Chooses a data template for list entries by the ListItemViewModel's ItemType. Folders get
 * FolderTempalte and files get FileTempalte, both assigned from outside.
 */
using System.Windows;
using System.Windows.Controls;
using IrAnalysisTools.ViewModel;
using IrAnalysisTools.Models;

namespace IrAnalysisTools.Selector
{
    public  class ListItemTemplateSelector: DataTemplateSelector
    {
        public DataTemplate FolderTempalte { get; set; }
        public DataTemplate FileTempalte { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ListItemViewModel)
            {
                ListItemViewModel itemvm = (ListItemViewModel)item;
                if (itemvm.ItemType == ListItemType.Folder)
                {
                    // Returns null when the folder template property was never set.
                    return FolderTempalte;
                }

                else if (itemvm.ItemType == ListItemType.File)
                {
                    return FileTempalte;
                }
            }
            // Non-ListItemViewModel items and any other ItemType fall through to the base
            // implementation.
            return base.SelectTemplate(item, container);
        }
    }
}
