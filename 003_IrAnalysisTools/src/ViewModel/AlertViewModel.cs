/*
 * Holds one alert rule for a view: a comparison operator, one or two threshold values, and two
 * colors. The Operator setter decides which value inputs are visible and which resource labels
 * they show. The Value1 and Value2 setters keep Value1 below Value2 while bo is true. The commands
 * change values and colors, but only the color, operator-selection and value-change commands raise
 * OnAlertChanged. The plus and minus steps do not raise it.
 */
using IrAnalysisTools.Helpers;
using mvvm;
using System;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using ColorDialog = System.Windows.Forms.ColorDialog;

namespace IrAnalysisTools.ViewModels
{
    /// <summary>
    /// Field initializers call Application.Current.FindResource, so an instance can only be built
    /// inside a running WPF application that defines the LowerTemp and UpperTemp resources.
    /// </summary>
    public class AlertViewModel : ViewModelBase
    {
        /// <summary>
        /// Indexed by AlertTypeSelectChgCmd, where 0 is '&gt;', 1 is '&lt;', 2 is '∈' and 3 is '∉',
        /// so the order must match the view's selection list.
        /// </summary>
        public static char[] Operators = new char[] { '>', '<', '∈', '∉' };


        /// <summary>
        /// Tells listeners that the rule changed. It is raised only from the commands, never from
        /// the property setters.
        /// </summary>
        public event EventHandler OnAlertChanged;

        private void AlertChanged()
        {
            OnAlertChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// While true, the Value1 and Value2 setters push the other value 0.1 away so that Value1
        /// stays below Value2. Setting it false lets both values be assigned in any order without
        /// that coupling.
        /// </summary>
        public bool bo = true;
        /// <summary>
        /// 运算符号： > < ∈ ∉
        /// </summary>
        private char _Operator = '∉';
        /// <summary>
        /// 运算符号： > < ∈ ∉
        /// </summary>
        public char Operator
        {
            get
            {
                return _Operator;
            }
            set
            {
                if (_Operator != value)
                {
                    _Operator = value;
                    // For '>', only the second input is shown. For '<', only the first is shown,
                    // and both labels use valueTemp. For '∈' and '∉', both inputs are shown with
                    // the lower and upper labels, matching the defaults for the initial '∉'.
                    if (value == Operators[0])
                    {
                        V1Visible = Visibility.Collapsed;
                        V2Visible = Visibility.Visible;
                        V1Text = Application.Current.FindResource("valueTemp").ToString();
                        V2Text = Application.Current.FindResource("valueTemp").ToString();
                    }
                    else if (value == Operators[1])
                    {
                        V1Visible = Visibility.Visible;
                        V2Visible = Visibility.Collapsed;
                        V1Text = Application.Current.FindResource("valueTemp").ToString();
                        V2Text = Application.Current.FindResource("valueTemp").ToString();
                    }
                    else
                    {
                        V1Visible = Visibility.Visible;
                        V2Visible = Visibility.Visible;
                        V1Text = Application.Current.FindResource("LowerTemp").ToString();
                        V2Text = Application.Current.FindResource("UpperTemp").ToString();
                    }
                    OnPropertyChanged("Operator");
                }
            }
        }
        /// <summary>
        /// 第一个参数
        /// </summary>
        private double _Value1 = -20;
        /// <summary>
        /// 第一个参数
        /// </summary>
        public double Value1
        {
            get { return _Value1; }
            set
            {
                if (_Value1 != value)
                {
                    _Value1 = value;
                    OnPropertyChanged("Value1");
                    // For example, with Value2 at 200, setting Value1 to 205 makes Value2 205.1.
                    // The Value2 setter then sees 205.1 > 205 and stops, so the mutual setters do
                    // not loop.
                    if (_Value1 >= Value2 && bo)
                    {
                        Value2 = _Value1 + 0.1;
                    }
                }
            }
        }
        /// <summary>
        /// 第一个参数显示最小值，默认为-20
        /// </summary>
        private double _MinValue = -20;
        /// <summary>
        /// 第一个参数显示最小值，默认为-20
        /// </summary>
        public double MinValue
        {
            // MinValue and MaxValue are display bounds for the view. The Value1 and Value2 setters
            // do not clamp to them.
            get { return _MinValue; }
            set
            {
                if (_MinValue != value)
                {
                    _MinValue = value;
                    OnPropertyChanged("MinValue");
                }
            }
        }
        /// <summary>
        /// 是否显示第一个参数输入框
        /// </summary>
        private Visibility _V1Visible = Visibility.Visible;
        /// <summary>
        /// 是否显示第一个参数输入框
        /// </summary>
        public Visibility V1Visible
        {
            get { return _V1Visible; }
            set
            {
                if (_V1Visible != value)
                {
                    _V1Visible = value;
                    OnPropertyChanged("V1Visible");
                }
            }
        }
        /// <summary>
        /// 第二个参数
        /// </summary>
        private double _Value2 = 200;
        /// <summary>
        /// 第二个参数
        /// </summary>
        public double Value2
        {
            get { return _Value2; }
            set
            {
                if (_Value2 != value)
                {
                    _Value2 = value;
                    OnPropertyChanged("Value2");
                    // For example, with Value1 at -20, setting Value2 to -25 makes Value1 -25.1.
                    if (_Value2 <= Value1 && bo)
                    {
                        Value1 = _Value2 - 0.1;
                    }
                }
            }
        }
        /// <summary>
        /// 第一个参数输入框前面文字
        /// </summary>
        private string _V1Text = Application.Current.FindResource("LowerTemp").ToString();
        /// <summary>
        /// 第一个参数输入框前面文字
        /// </summary>
        public string V1Text
        {
            get { return _V1Text; }
            set
            {
                if (_V1Text != value)
                {
                    _V1Text = value;
                    OnPropertyChanged("V1Text");
                }
            }
        }
        /// <summary>
        /// 第二个参数输入框前面文字
        /// </summary>
        private string _V2Text = Application.Current.FindResource("UpperTemp").ToString();
        /// <summary>
        /// 第二个参数输入框前面文字
        /// </summary>
        public string V2Text
        {
            get { return _V2Text; }
            set
            {
                if (_V2Text != value)
                {
                    _V2Text = value;
                    OnPropertyChanged("V2Text");
                }
            }
        }
        /// <summary>
        /// 第二个参数显示最大值，默认200
        /// </summary>
        private double _MaxValue = 200;
        /// <summary>
        /// 第二个参数显示最大值，默认200
        /// </summary>
        public double MaxValue
        {
            get { return _MaxValue; }
            set
            {
                if (_MaxValue != value)
                {
                    _MaxValue = value;
                    OnPropertyChanged("MaxValue");
                }
            }
        }
        /// <summary>
        /// 是否显示第二个参数输入框
        /// </summary>
        private Visibility _V2Visible = Visibility.Visible;
        /// <summary>
        /// 是否显示第二个参数输入框
        /// </summary>
        public Visibility V2Visible
        {
            get { return _V2Visible; }
            set
            {
                if (_V2Visible != value)
                {
                    _V2Visible = value;
                    OnPropertyChanged("V2Visible");
                }
            }
        }
        /// <summary>
        /// 警告色1
        /// </summary>
        private Color alertColor = Colors.Red;
        /// <summary>
        /// 警告色1
        /// </summary>
        public Color AlertColor
        {
            get { return alertColor; }
            set
            {
                if (alertColor != value)
                {
                    alertColor = value;
                    OnPropertyChanged("AlertColor");
                }
            }
        }
        /// <summary>
        /// 警告色2
        /// </summary>
        private Color alertColor2 = Colors.Blue;
        /// <summary>
        /// 警告色2
        /// </summary>
        public Color AlertColor2
        {
            get { return alertColor2; }
            set
            {
                if (alertColor2 != value)
                {
                    alertColor2 = value;
                    OnPropertyChanged("AlertColor2");
                }
            }
        }

        private RelayCommand changedColor;
        public RelayCommand ChangedColor
        {
            get
            {
                if (changedColor == null)
                {
                    changedColor = new RelayCommand(s => { OnChangedColor(); });
                }
                return changedColor;
            }
        }

        private RelayCommand changedColor2;
        public RelayCommand ChangedColor2
        {
            get
            {
                if (changedColor2 == null)
                {
                    changedColor2 = new RelayCommand(s => { OnChangedColor2(); });
                }
                return changedColor2;
            }
        }

        private void OnChangedColor()
        {
            ColorDialog cd = new ColorDialog();
            cd.AllowFullOpen = true;

            // Cancelling the dialog changes nothing and raises no event.
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Copies the four channel bytes from the WinForms color into a WPF Color, keeping
                // alpha.
                System.Windows.Media.Color color = new System.Windows.Media.Color();
                color.A = cd.Color.A;
                color.R = cd.Color.R;
                color.G = cd.Color.G;
                color.B = cd.Color.B;

                AlertColor = color;
                AlertChanged();
            }
        }

        private void OnChangedColor2()
        {
            ColorDialog cd = new ColorDialog();
            cd.AllowFullOpen = true;

            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color color = new System.Windows.Media.Color();
                color.A = cd.Color.A;
                color.R = cd.Color.R;
                color.G = cd.Color.G;
                color.B = cd.Color.B;

                AlertColor2 = color;
                AlertChanged();
            }
        }

        private RelayCommand<int> _alertTypeSelectChgCmd;
        public RelayCommand<int> AlertTypeSelectChgCmd
        {
            get
            {
                if (_alertTypeSelectChgCmd == null)
                {
                    _alertTypeSelectChgCmd = new RelayCommand<int>(OnAlertTypeSelectChg);
                }
                return _alertTypeSelectChgCmd;
            }
        }

        private void OnAlertTypeSelectChg(int obj)
        {
            // An index outside 0 to 3 throws. The event is raised even when the chosen operator
            // was already set.
            Operator = Operators[obj];
            AlertChanged();
        }

        private RelayCommand _alertValue1ChgCmd;
        public RelayCommand AlertValue1ChgCmd
        {
            get
            {
                if (_alertValue1ChgCmd == null)
                {
                    _alertValue1ChgCmd = new RelayCommand(s => { OnAlertValue1Chg(); });
                }
                return _alertValue1ChgCmd;
            }
        }

        private void OnAlertValue1Chg()
        {
            // Value edits themselves raise no event, so the view must run this command to tell
            // listeners that a value changed.
            AlertChanged();
        }

        private RelayCommand _alertValue2ChgCmd;
        public RelayCommand AlertValue2ChgCmd
        {
            get
            {
                if (_alertValue2ChgCmd == null)
                {
                    _alertValue2ChgCmd = new RelayCommand(s => { OnAlertValue2Chg(); });
                }
                return _alertValue2ChgCmd;
            }
        }

        private void OnAlertValue2Chg()
        {
            AlertChanged();
        }

        private RelayCommand value1Minus;
        public RelayCommand Value1Minus
        {
            get
            {
                return value1Minus ?? (value1Minus = new RelayCommand(action =>
                {
                    // Steps by 0.5 through the setter, so the ordering rule applies. For example,
                    // Value1 at -20 and Value2 at -19.8 become -19.5 and -19.4. No OnAlertChanged
                    // is raised.
                    Value1 -= 0.5;
                }));
            }
        }

        private RelayCommand value2Minus;
        public RelayCommand Value2Minus
        {
            get
            {
                return value2Minus ?? (value2Minus = new RelayCommand(action =>
                {
                    Value2 -= 0.5;
                }));
            }
        }

        private RelayCommand value1Plus;
        public RelayCommand Value1Plus
        {
            get
            {
                return value1Plus ?? (value1Plus = new RelayCommand(action =>
                {
                    Value1 += 0.5;
                }));
            }
        }

        private RelayCommand value2Plus;
        public RelayCommand Value2Plus
        {
            get
            {
                return value2Plus ?? (value2Plus = new RelayCommand(action =>
                {
                    Value2 += 0.5;
                }));
            }
        }
    }
}
