/*
 * Result panel for one measured area. Write-only setters store the values and rebuild the max, min
 * and average texts with the current unit, and AreaType switches the layout for a point.
 */
using System.Windows;
using System.Windows.Controls;
using IrAnalysisTools.Helpers;

namespace IrAnalysisTools.Controls
{
    /// <summary>
    /// 报告中一个测温区域的结果：名称、最高、最低、平均温度（点只有一个温度）
    /// </summary>
    public partial class ParamView2 : UserControl
    {
        private double max, min, avg;
        private string unit;

        public ParamView2()
        {
            InitializeComponent();
        }

        public string AreaName { set { areaName.Text = value; } }

        public string TemperatureUnit { set { unit = value; Show(); } }

        public double MaxValue { set { max = value; Show(); } }

        public double MinValue { set { min = value; Show(); } }

        public double AvgValue { set { avg = value; Show(); } }

        public SDK_SHAPE_TYPE AreaType
        {
            set
            {
                // A spot has one reading. Its label becomes "valueTemp" and the min and average
                // rows are hidden, while other shapes show all three rows.
                var spot = value == SDK_SHAPE_TYPE.SDK_SHAPEID_SPOT;
                // SetResourceReference lets the label follow a later language switch.
                maxLabel.SetResourceReference(TextBlock.TextProperty, spot ? "valueTemp" : "arMax");
                minLabel.Visibility = minValue.Visibility = avgLabel.Visibility = avgValue.Visibility = spot ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void Show()
        {
            // Each setter rebuilds all three texts with one decimal, for example 36.54 as "36.5".
            maxValue.Text = max.ToString("0.#") + " " + unit;
            minValue.Text = min.ToString("0.#") + " " + unit;
            avgValue.Text = avg.ToString("0.#") + " " + unit;
        }
    }
}
