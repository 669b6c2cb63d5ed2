/*
 * Read-only display of distance, background temperature and emissivity.
 */
using System.Windows.Controls;

namespace IrAnalysisTools.Controls
{
    /// <summary>
    /// 报告中的对象参数：距离、背景温度、发射率
    /// </summary>
    public partial class ParamView1 : UserControl
    {
        private double dist, backTemp;
        private string distUnit, backUnit;

        public ParamView1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only setters. Each unit or value change rebuilds both lines from the stored
        /// values, so setting order does not matter.
        /// </summary>
        public double Distance { set { dist = value; Show(); } }

        public string DistanceUnit { set { distUnit = value; Show(); } }

        public double BackTemperature { set { backTemp = value; Show(); } }

        public string BackUnit { set { backUnit = value; Show(); } }

        public double RadioRate { set { radioRate.Text = value.ToString("0.##"); } }

        private void Show()
        {
            // "0.##" shows up to two decimals, for example 2.5 as "2.5" and 3.0 as "3".
            distance.Text = dist.ToString("0.##") + " " + distUnit;
            backTemperature.Text = backTemp.ToString("0.#") + " " + backUnit;
        }
    }
}
