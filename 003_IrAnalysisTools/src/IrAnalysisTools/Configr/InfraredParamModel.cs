/*
 * Holds the adjustable settings of an infrared lens as bindable state: pseudo-colour mode and
 * palette, the temperature window and whether it is automatic, a strength gain with its limits,
 * emissivity, and the distance, humidity, window, atmosphere and background values. Each settable
 * property keeps a private backing field and, through the base class's OnPropertyChanged,
 * announces the change under a matching name constant. Setters raise the notice only when the new
 * value differs from the stored one, so repeating the same value stays silent. No setter clamps or
 * cross-checks values, and nothing in the class fixes an order in which they must be set.
 */
using IrAnalysisTools.ViewModel;
using System.Windows;

namespace IrAnalysisTools
{
    /// <summary>
    /// 红外镜头参数模型
    /// </summary>
    public class InfraredParamModel : mvvm.ViewModelBase
    {
        #region PatternIndex 伪彩模式
        /// <summary>
        /// Each name constant holds the same text as its property, so renaming a property without
        /// its constant would send change notices under a name that listeners matching by name no
        /// longer recognise.
        /// </summary>
        public const string PatternIndexPropertyName = "PatternIndex";
        private int _patternIndex;
        #endregion

        #region Palette 伪彩盘
        public const string PalettePropertyName = "Palette";
        private int palette;
        #endregion

        #region WideTempAuto 温宽自动
        public const string WideTempAutoPropertyName = "WideTempAuto";
        /// <summary>
        /// Starts true, so the temperature window begins in automatic mode until a caller turns it
        /// off.
        /// </summary>
        private bool wideTempAuto = true;
        #endregion

        #region WideLowerTemp 温宽下限
        public const string WideLowerTempPropertyName = "WideLowerTemp";
        /// <summary>
        /// The -20 default equals the MinTempRange default, and the 600 upper default below equals
        /// MaxTempRange, so the window starts at the full range.
        /// </summary>
        private double _wideLowerTemp = -20;
        #endregion

        #region WideUpperTemp 温宽上限
        public const string WideUpperTempPropertyName = "WideUpperTemp";
        private double _wideUpperTemp = 600;
        #endregion

        #region WideMinTemp 温宽最小
        public const string WideMinTempPropertyName = "WideMinTemp";
        /// <summary>
        /// WideMinTemp starts at 0 and WideMaxTemp at 100; nothing ties them to WideLowerTemp or
        /// WideUpperTemp, so a caller can set a minimum above a maximum.
        /// </summary>
        private double wideMinTemp;
        #endregion

        #region WideMaxTemp 温宽最大
        public const string WideMaxTempPropertyName = "WideMaxTemp";
        private double wideMaxTemp = 100;
        #endregion

        #region MaxTempRange 最高温度范围
        public const string MaxTempRangePropertyName = "MaxTempRange";
        private double _maxTempRangeProperty = 600;
        /// <summary>
        /// Read-only and never changed after construction, so it raises no notice and always
        /// returns 600.
        /// </summary>
        public double MaxTempRange
        {
            get => _maxTempRangeProperty;
        }
        #endregion

        #region MinTempRange 最低温度范围
        public const string MinTempRangePropertyName = "MinTempRange";
        private double _minTempRangeProperty = -20;
        /// <summary>
        /// Like MaxTempRange, has only a getter and stays at -20 for the object's lifetime.
        /// </summary>
        public double MinTempRange
        {
            get => _minTempRangeProperty;
        }
        #endregion

        #region StrengthValue 强度增益
        public const string StrengthValuePropertyName = "StrengthValue";
        /// <summary>
        /// StrengthValue starts at 100, equal to StrengthMaximum, so the gain begins at the top of
        /// its 0 to 100 span; the setters do not keep the value inside that span.
        /// </summary>
        private double strengthValue = 100;
        #endregion

        #region StrengthMaximum 强度最大
        public const string StrengthMaximumPropertyName = "StrengthMaximum";
        private double strengthMaximum = 100;
        #endregion

        #region StrengthMinimum 强度最小
        public const string StrengthMinimumPropertyName = "StrengthMinimum";
        private double strengthMinimum;
        #endregion

        #region Emissivity 辐射率(发射率)
        public const string EmissivityPropertyName = "Emissivity";
        /// <summary>
        /// Left at the double default of 0 until a caller assigns it.
        /// </summary>
        private double emissivity;
        #endregion

        /// <summary>
        /// An auto-property with no change notice, so a bound view does not refresh when it alone
        /// changes.
        /// </summary>
        public double GainFactor { get; set; }

        #region Distance 与物体之间的距离
        public const string DistancePropertyName = "Distance";
        /// <summary>
        /// The float fields from here on all start at 0, because none has an initializer.
        /// </summary>
        private float _distance;
        #endregion

        #region Humidity 相对湿度
        public const string HumidityPropertyName = "Humidity";
        private float _humidity;
        #endregion

        #region WinTemp 镜头窗口温度
        public const string WinTempPropertyName = "WinTemp";
        private float _winTemp;
        #endregion

        #region WinTrans 镜头窗口透射率
        public const string WinTransPropertyName = "WinTrans";
        private float _winTrans;
        #endregion

        #region AtmTemp 大气温度
        public const string AtmTempPropertyName = "AtmTemp";
        private float _atmTemp;
        #endregion

        #region AtmTrans 大气透射率
        public const string AtmTransPropertyName = "AtmTrans";
        private float _atmTrans;
        #endregion

        #region BkgTemp 环境温度
        public const string BkgTempPropertyName = "BkgTemp";
        private float _bkgTemp;
        #endregion

        public int PatternIndex
        {
            get { return this._patternIndex; }
            set
            {
                // Exact equality on the stored value: assigning 3 when 3 is stored raises nothing,
                // while assigning 3.0000001 counts as a change and notifies.
                if (this._patternIndex != value)
                {
                    this._patternIndex = value;
                    // The field is written before the notice, so a handler that reads PatternIndex
                    // during the event sees the new value.
                    OnPropertyChanged(PatternIndexPropertyName);
                }
            }
        }

        public int Palette
        {
            get { return this.palette; }
            set
            {
                if (this.palette != value)
                {
                    this.palette = value;
                    OnPropertyChanged(PalettePropertyName);
                }
            }
        }

        public bool WideTempAuto
        {
            get { return this.wideTempAuto; }
            set
            {
                if (this.wideTempAuto != value)
                {
                    this.wideTempAuto = value;
                    OnPropertyChanged(WideTempAutoPropertyName);
                }
            }
        }

        /// <summary>
        /// Any double is accepted, including values outside MinTempRange and MaxTempRange, because
        /// no range check is made here.
        /// </summary>
        public double WideLowerTemp
        {
            get { return this._wideLowerTemp; }
            set
            {
                if (this._wideLowerTemp != value)
                {
                    this._wideLowerTemp = value;
                    OnPropertyChanged(WideLowerTempPropertyName);
                }
            }
        }

        public double WideUpperTemp
        {
            get { return this._wideUpperTemp; }
            set
            {
                if (this._wideUpperTemp != value)
                {
                    this._wideUpperTemp = value;
                    OnPropertyChanged(WideUpperTempPropertyName);
                }
            }
        }

        public double WideMinTemp
        {
            get { return this.wideMinTemp; }
            set
            {
                if (this.wideMinTemp != value)
                {
                    this.wideMinTemp = value;
                    OnPropertyChanged(WideMinTempPropertyName);
                }
            }
        }

        public double WideMaxTemp
        {
            get { return this.wideMaxTemp; }
            set
            {
                if (this.wideMaxTemp != value)
                {
                    this.wideMaxTemp = value;
                    OnPropertyChanged(WideMaxTempPropertyName);
                }
            }
        }

        /// <summary>
        /// As with the strength limits below, a new StrengthMaximum does not adjust an existing
        /// StrengthValue.
        /// </summary>
        public double StrengthValue
        {
            get { return this.strengthValue; }
            set
            {
                if (this.strengthValue != value)
                {
                    this.strengthValue = value;
                    OnPropertyChanged(StrengthValuePropertyName);
                }
            }
        }

        public double StrengthMaximum
        {
            get { return this.strengthMaximum; }
            set
            {
                if (this.strengthMaximum != value)
                {
                    this.strengthMaximum = value;
                    OnPropertyChanged(StrengthMaximumPropertyName);
                }
            }
        }

        public double StrengthMinimum
        {
            get { return this.strengthMinimum; }
            set
            {
                if (this.strengthMinimum != value)
                {
                    this.strengthMinimum = value;
                    OnPropertyChanged(StrengthMinimumPropertyName);
                }
            }
        }

        /// <summary>
        /// Emissivity is not held to any range; setting 1.5 is stored and announced like any other
        /// value.
        /// </summary>
        public double Emissivity
        {
            get { return this.emissivity; }
            set
            {
                if (this.emissivity != value)
                {
                    this.emissivity = value;
                    OnPropertyChanged(EmissivityPropertyName);
                }
            }
        }

        /// <summary>
        /// Distance and the values after it are float, while the temperature window and strength
        /// values are double, so data moving between the two groups changes type.
        /// </summary>
        public float Distance
        {
            get { return this._distance; }
            set
            {
                if (this._distance != value)
                {
                    this._distance = value;
                    OnPropertyChanged(DistancePropertyName);
                }
            }
        }

        public float Humidity
        {
            get { return this._humidity; }
            set
            {
                if (this._humidity != value)
                {
                    this._humidity = value;
                    OnPropertyChanged(HumidityPropertyName);
                }
            }
        }

        public float WinTemp
        {
            get { return this._winTemp; }
            set
            {
                if (this._winTemp != value)
                {
                    this._winTemp = value;
                    OnPropertyChanged(WinTempPropertyName);
                }
            }
        }

        public float WinTrans
        {
            get { return this._winTrans; }
            set
            {
                // Early return has the same effect as the nested if in the earlier setters. For
                // NaN the comparison is false even against a stored NaN, so assigning NaN always
                // writes and notifies.
                if (this._winTrans == value)
                    return;

                this._winTrans = value;
                // Raised only after the field is updated, so listeners reading WinTrans get the
                // new value.
                OnPropertyChanged(WinTransPropertyName);
            }
        }

        public float AtmTemp
        {
            get { return this._atmTemp; }
            set
            {
                // Skips the write and the notice when the value is unchanged, so a view pushing
                // the same value back causes no further change notices.
                if (this._atmTemp == value)
                    return;

                this._atmTemp = value;
                OnPropertyChanged(AtmTempPropertyName);
            }
        }

        public float AtmTrans
        {
            get { return this._atmTrans; }
            set
            {
                if (this._atmTrans == value)
                    return;

                this._atmTrans = value;
                OnPropertyChanged(AtmTransPropertyName);
            }
        }

        /// <summary>
        /// Last of the early-return setters; changing it writes the field and then raises the
        /// notice under BkgTempPropertyName.
        /// </summary>
        public float BkgTemp
        {
            get { return this._bkgTemp; }
            set
            {
                if (this._bkgTemp == value)
                    return;

                this._bkgTemp = value;
                OnPropertyChanged(BkgTempPropertyName);
            }
        }
    }
}
