/*
 * Holds adjustable view parameters: a zoom factor, a visible zoom factor, X and Y offsets, a level
 * and a step size, each raising PropertyChanged when it changes. The ValueChange command maps
 * string parameters to increments or decrements of these values. FusionVMChanged instead records
 * which kind of value is being adjusted in CurrentValueChangeType and then raises OnFusionChanged
 * for a listener to act on. The two commands are independent: ValueChange neither raises
 * OnFusionChanged nor touches CurrentValueChangeType.
 */
using IrAnalysisTools.Controls;
using mvvm;
using System;

namespace IrAnalysisTools.ViewModels
{
    public class FusionViewModel : ViewModelBase
    {
        public enum ValueChangeType {None, Scale, VScale, Translate, Level, All }
        /// <summary>
        /// A public field rather than a property, so changing it raises no PropertyChanged.
        /// Listeners are expected to read it when OnFusionChanged fires.
        /// </summary>
        public ValueChangeType CurrentValueChangeType = ValueChangeType.None;

        public event EventHandler OnFusionChanged;

        private void FusionChanged()
        {
            // The delegate is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null handler to invoke.
            EventHandler handler = OnFusionChanged;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        private RelayCommand<string> _fusionVMChanged;
        public RelayCommand<string> FusionVMChanged
        {
            get
            {
                // Created lazily on first access; later gets return the same command instance.
                if (_fusionVMChanged == null)
                {
                    _fusionVMChanged = new RelayCommand<string>(OnFusionVMChanged);
                }
                return _fusionVMChanged;
            }
        }
        private void OnFusionVMChanged(string str)
        {
            // For example, "vzoom" sets VScale. An unrecognised string leaves
            // CurrentValueChangeType as it was but still raises the event below.
            switch (str)
            {
                case "zoom":
                    CurrentValueChangeType = ValueChangeType.Scale;
                    break;
                case "vzoom":
                    CurrentValueChangeType = ValueChangeType.VScale;
                    break;
                case "translate":
                    CurrentValueChangeType = ValueChangeType.Translate;
                    break;
                case "level":
                    CurrentValueChangeType = ValueChangeType.Level;
                    break;
                default:
                    break;
            }
            FusionChanged();
        }
        /// <summary>
        /// Starts at 62. The ValueChange guards keep it within 0 to 100, but this setter accepts
        /// any value.
        /// </summary>
        private int _Level = 62;
        public int Level
        {
            get { return _Level; }
            set
            {
                if (_Level != value)
                {
                    _Level = value;
                    OnPropertyChanged("Level");
                }
            }
        }
        private double _XOffset=0;
        public double XOffset
        {
            get { return _XOffset; }
            set
            {
                if (_XOffset != value)
                {
                    _XOffset = value;
                    OnPropertyChanged("XOffset");
                }
            }
        }
        private double _YOffset=0;
        public double YOffset
        {
            get { return _YOffset; }
            set
            {
                if (_YOffset != value)
                {
                    _YOffset = value;
                    OnPropertyChanged("YOffset");
                }
            }
        }

        /// <summary>
        /// Distance moved per xleft, xright, yup or ydown command. With the default 5, two xright
        /// commands take XOffset from 0 to 10.
        /// </summary>
        private int _Step = 5;
        public int Step
        {
            get { return _Step; }
            set
            {
                if (_Step != value)
                {
                    _Step = value;
                    OnPropertyChanged("Step");
                }
            }
        }
        private float zommFactor = 1.0f;
        public float ZoomFactor
        {
            get { return zommFactor; }
            set
            {
                // Values above 8 are ignored without notice. From 1, repeated zoomplus gives 2, 4,
                // 8, and a further doubling to 16 leaves 8. There is no lower bound here.
                if (zommFactor != value && value <= 8f)
                {
                    zommFactor = value;
                    OnPropertyChanged("ZoomFactor");
                }
            }
        }

        private float visibleZoomFactor = 1.0f;
        public float VisibleZoomFactor
        {
            get { return visibleZoomFactor; }
            set
            {
                // Zero and negative values are rejected, so the factor stays positive.
                if (visibleZoomFactor != value && value > 0)
                {
                    visibleZoomFactor = value;
                    OnPropertyChanged("VisibleZoomFactor");
                }
            }
        }

        private RelayCommand<string> valueChange;
        public RelayCommand<string> ValueChange
        {
            get{
                if (valueChange == null)
                    valueChange = new RelayCommand<string>(OnValueChange);
                return valueChange;
            }
        }
        private void OnValueChange(string der)
        {
            // Strings not listed below fall through the switch and change nothing.
            switch (der)
            {
                case "zoomminus":
                    // Halving stops only at exactly 1, so from 8 zoomminus gives 4, 2, 1 and then
                    // no further change.
                    if (ZoomFactor == 1.0f)
                        break;
                    ZoomFactor /= 2.0f;
                    break;
                case "zoomplus":
                    ZoomFactor *= 2.0f;
                    break;
                case "vzoomminus":
                    if (VisibleZoomFactor <= 0)
                        break;
                    // Repeated 0.1f steps are not exact in float. A result at or below zero is
                    // rejected by the setter, leaving the last positive value. For example, 0.1f
                    // minus 0.1f gives 0, which is dropped.
                    VisibleZoomFactor -= 0.1f;
                    break;
                case "vzoomplus":
                    VisibleZoomFactor += 0.1f;
                    break;
                case "xleft":
                    XOffset -= Step;
                    break;
                case "xright":
                    XOffset += Step;
                    break;
                case "yup":
                    YOffset += Step;
                    break;
                case "ydown":
                    YOffset -= Step;
                    break;
                case "levelup":
                    // These guards clamp Level to 0 to 100. From 100, levelup does nothing, and
                    // from 0, leveldown does nothing.
                    if (Level >= 100)
                        break;
                    Level += 1;
                    break;
                case "leveldown":
                    if (Level <= 0)
                        break;
                    Level -= 1;
                    break;
            }
        }
    }
}
