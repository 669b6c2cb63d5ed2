/*
 * Holds one measured area's identity, label, outline coordinates and temperature statistics for
 * data binding. The label, the temperatures, the unit and the emissivity raise change notification
 * only when a new value differs from the stored one. Two lazily created commands forward UI
 * actions to the SetNameEventHandler and SelectedEventHandler events, with the area itself as
 * sender. The owner must subscribe to those events to act on renaming or selection, because the
 * commands do nothing else.
 */
using IrAnalysisTools.Helpers;
using mvvm;
using System;
using System.Collections.Generic;
using System.Windows;

namespace IrAnalysisTools
{
    public class AreaViewModel : ViewModelBase
    {
        public string Id { get; set; }
        public SDK_SHAPE_TYPE Type { get; set; }
        public int GraphicsId { get; set; }
        /// <summary>
        /// Starts as the Celsius sign, so a newly created area shows that unit until it is changed.
        /// </summary>
        private string temperatureUnitString = "℃";
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value) return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// NameX and NameY raise no change notification, so bindings to them are not refreshed if
        /// they change after binding.
        /// </summary>
        public double NameX { get; set; }
        public double NameY { get; set; }

        private double maxTemp;
        public double MaxTemp
        {
            get { return maxTemp; }
            set
            {
                // The comparison is exact double equality, so any change at all notifies; NaN
                // never equals itself, so assigning NaN notifies every time.
                if (maxTemp == value) return;
                maxTemp = value;
                OnPropertyChanged("MaxTemp");
            }
        }

        private double minTemp;
        public double MinTemp
        {
            get { return minTemp; }
            set
            {
                if (minTemp == value) return;
                minTemp = value;
                OnPropertyChanged("MinTemp");
            }
        }

        private double avgTemp;
        public double AvgTemp
        {
            get { return avgTemp; }
            set
            {
                if (avgTemp == value) return;
                avgTemp = value;
                OnPropertyChanged("AvgTemp");
            }
        }
        public string TemperatureUnitString
        {
            get { return temperatureUnitString; }
            set
            {
                if (temperatureUnitString == value) return;
                temperatureUnitString = value;
                OnPropertyChanged("TemperatureUnitString");
            }
        }

        private double emissivity;
        public double Emissivity
        {
            get { return emissivity; }
            set
            {
                if (emissivity == value) return;
                emissivity = value;
                OnPropertyChanged("Emissivity");
            }
        }


        /// <summary>
        /// 记录数据
        /// </summary>
        public List<Point> Points { get; set; }

        /// <summary>
        /// 记录面积的横坐标
        /// </summary>
        public List<double> XList { get; set; }

        /// <summary>
        /// 记录面积的纵坐标
        /// </summary>
        public List<double> YList { get; set; }

        private Point maxPos;

        public Point MaxPos
        {
            get { return maxPos; }
            set { maxPos = value; }
        }

        private Point minPos;

        public Point MinPos
        {
            get { return minPos; }
            set { minPos = value; }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public AreaViewModel()
        {
            // The lists are created here so they can be added to without a null check, although
            // their public setters still let callers replace or clear them.
            this.Points = new List<Point>();
            this.XList = new List<double>();
            this.YList = new List<double>();
            // (-1, -1) marks a position that has not been set yet; MaxPos and MinPos raise no
            // change notification when they are later updated.
            this.minPos = new Point(-1, -1);
            this.maxPos = new Point(-1, -1);
            this.maxPos.X = -1;
        }
        #region 事件
        /// <summary>
        /// Both events are raised with this area as sender and EventArgs.Empty; if nothing has
        /// subscribed, the command does nothing.
        /// </summary>
        public event EventHandler SetNameEventHandler;
        public event EventHandler SelectedEventHandler;
        #endregion

        #region 命令
        private RelayCommand _setAreaNameCommand;

        public RelayCommand SetAreaNameCommand
        {
            get
            {
                // The command is created on first access and then reused, so every binding gets
                // the same instance.
                if (_setAreaNameCommand == null)
                {
                    // The command parameter s is ignored.
                    _setAreaNameCommand = new RelayCommand(s => this.SetAreaName());
                }
                return this._setAreaNameCommand;
            }
        }

        private RelayCommand _selectedAreaCommand;
        public RelayCommand SelectedAreaCommand
        {
            get
            {
                return this._selectedAreaCommand ?? (this._selectedAreaCommand = new RelayCommand(s => this.SelectedArea()));
            }
        }

        #endregion
        #region 命令方法
        private void SetAreaName()
        {
            // Copying the delegate to a local first means that an unsubscribe happening between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler handler = this.SetNameEventHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        private void SelectedArea()
        {
            // Same local-copy pattern as SetAreaName, used here for the selection event.
            EventHandler handler = this.SelectedEventHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
