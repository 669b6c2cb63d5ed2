/*
 * Chooses an item container style from a ListItemViewModel's ItemType. Folders get FolderStyle and
 * files get FileStyle, both supplied through the public properties.
 */
using System.Windows;
using System.Windows.Controls;
using IrAnalysisTools.ViewModel;
using IrAnalysisTools.Models;

namespace IrAnalysisTools.Selector
{
    public class ListItemStyleSelector : StyleSelector
    {
        public Style FolderStyle { get; set; }
        public Style FileStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if(item is ListItemViewModel)
            {
                ListItemViewModel itemvm = (ListItemViewModel)item;
                if(itemvm.ItemType == ListItemType.Folder)
                {
                    // Returns null if FolderStyle was never assigned.
                    return FolderStyle;
                }

                else if(itemvm.ItemType == ListItemType.File)
                {
                    return FileStyle;
                }
            }
            // Any other object, or any other ItemType value, falls back to the base selector's
            // result.
            return base.SelectStyle(item, container);
        }


    }
}
