/*
 * Numeric values for tree node kinds: root, normal and leaf.
 */
namespace IrAnalysisTools.Models
{
    /// <summary>
    /// 树形目录类型
    /// </summary>
    public enum TreeNodeType
    {
        Root = 0,
        Normal = 1,
        Leaf = 2,
    }
}
