/*
 * Three picture display modes: infrared only, visual only, or picture-in-picture.
 */
namespace IrAnalysisTools.Controls
{
    /// <summary>
    /// 图片显示模式
    /// </summary>
    public enum PictureMode
    {
        InfraredOnly = 0,
        VisualOnly = 1,
        PictureInPicture = 2,
    }
}
