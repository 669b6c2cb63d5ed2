using System.Windows;
using System.Windows.Media;

namespace IrAnalysisTools
{
    /// <summary>
    /// 可视树查找
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// 自身或最近的 T 类型祖先
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj) where T : class
        {
            // The walk starts at obj itself, so an obj that is already a T comes back unchanged.
            // It returns null once the root is passed with no T found.
            while (obj != null && !(obj is T))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            return obj as T;
        }

        /// <summary>
        /// 第一个 T 类型的后代
        /// </summary>
        public static T GetDependencyObject<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // Depth-first: a child's whole subtree is searched before its next sibling. The
                // result is null when nothing in the tree is a T.
                T found = child as T ?? GetDependencyObject<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
