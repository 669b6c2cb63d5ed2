namespace IrAnalysisTools.Models
{
    /// <summary>
    /// 文件类型 
    /// </summary>
    public enum ListItemType
    {
        Folder = 0,
        File = 1,
    }
    /// <summary>
    /// 图片类型
    /// </summary>
    public enum PictureType
    {
        Infrared = 0,
        Visible = 1,
        PseudocolorInfrared = 2,
    }
    /// <summary>
    /// 树形目录类型
    /// </summary>
    public enum TreeItemType
    {
        Folder = 0,
        File = 1,
    }
}
