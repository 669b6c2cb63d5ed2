/*
 * Drawing modes for the canvas; the second set of names are aliases that share values with the
 * first, e.g. Arrow and ARROW are both 1.
 */
namespace DrawingLib
{
    /// <summary>
    /// 画布的绘图类型；报告编辑器的名称是画布名称的别名，Rectangle 为指针（不绘图）。
    /// </summary>
    public enum GrapicsTypes
    {
        NONE,
        ARROW,
        IMAGE,
        TEXTAREA,
        CONTENT,
        Rectangle,
        Arrow = ARROW,
        InformationImage = IMAGE,
        InformationArea = TEXTAREA,
        InformationContent = CONTENT
    }
}
