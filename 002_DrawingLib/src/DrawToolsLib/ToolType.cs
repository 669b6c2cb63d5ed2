namespace DrawToolsLib
{
    /// <summary>
    /// 画布的当前工具（名称与工具栏按钮的 Tag 相同）
    /// </summary>
    public enum ToolType
    {
        Pointer,
        Cross,
        Line,
        Rect,
        Ellipse,
        PolyLine
    }
}
