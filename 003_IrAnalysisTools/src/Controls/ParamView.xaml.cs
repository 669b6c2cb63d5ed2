/*
 * Code-behind for the editable parameter box; it only loads its XAML.
 */
using System.Windows.Controls;

namespace IrAnalysisTools
{
    /// <summary>
    /// 用户画出的参数框的内容：可填写的距离、背景温度、发射率
    /// </summary>
    public partial class ParamView : UserControl
    {
        public ParamView()
        {
            InitializeComponent();
        }
    }
}
