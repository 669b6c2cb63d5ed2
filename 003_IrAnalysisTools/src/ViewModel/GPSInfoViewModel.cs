/*
 * Bindable holder for GPS values: latitude, longitude, altitude, a raw unsigned timestamp and a
 * GpsTime. Each property raises PropertyChanged only when its value actually changes.
 */
using System;
using mvvm;

namespace IrAnalysisTools.ViewModels
{
    public class GPSInfoViewModel: ViewModelBase
    {
        /// <summary>
        /// Lifted nullable inequality is true when exactly one side is null. Clearing a value to
        /// null therefore notifies, and assigning null over null does not.
        /// </summary>
        private Nullable<double> _Latitude;
        public Nullable<double> Latitude
        { get { return _Latitude; }
            set { if (_Latitude != value)
                {
                    _Latitude = value;
                    OnPropertyChanged("Latitude");
                }
            }
        }
        private Nullable<double> _Longitude;
        public Nullable<double> Longitude
        {
            get { return _Longitude; }
            set
            {
                if (_Longitude != value)
                {
                    _Longitude = value;
                    OnPropertyChanged("Longitude");
                }
            }
        }
        private Nullable<float> _Altitude;
        public Nullable<float> Altitude
        {
            get { return _Altitude; }
            set
            {
                if (_Altitude != value)
                {
                    _Altitude = value;
                    OnPropertyChanged("Altitude");
                }
            }
        }
        /// <summary>
        /// TimeStamp and GpsTime are separate properties; nothing here keeps them consistent with
        /// each other.
        /// </summary>
        private Nullable<uint> _TimeStamp;
        public Nullable<uint> TimeStamp
        {
            get { return _TimeStamp; }
            set
            {
                if (_TimeStamp != value)
                {
                    _TimeStamp = value;
                    OnPropertyChanged("TimeStamp");
                }
            }
        }

        /// <summary>
        /// Unlike the other fields, GpsTime does not start as null. It starts as the local time at
        /// which the object was constructed.
        /// </summary>
        private Nullable<DateTime> _GpsTime = new Nullable<DateTime>(DateTime.Now);
        public Nullable<DateTime> GpsTime
        {
            get { return _GpsTime; }
            set
            {
                if (_GpsTime != value)
                {
                    _GpsTime = value;
                    OnPropertyChanged("GpsTime");
                }
            }
        }
    }
}
