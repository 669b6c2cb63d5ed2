/*
 * Holds the data shown for one picture as bindable properties: measurements (ambient temperature,
 * current, voltage, distance) and file details (name, path, size, size unit, resolution, creation
 * and last-write times). Each setter compares the new value with the stored one and calls the base
 * class OnPropertyChanged only when they differ. No call order is required.
 */
namespace IrAnalysisTools
{
    using mvvm;
    using System;

    public class PictureViewModel : ViewModelBase
    {
        private double _ambientTemperature;
        private double _current;
        private System.DateTime _creationTime;
        private int _fileSide;
        private string _fileSize;
        private string _fileName;
        private double _distance;
        private System.DateTime _lastWriteTime;
        private string _resolution;
        private double _voltage;
        /// <summary>
        /// These two start as empty strings, so PictureName and PicturePath read as "" before their
        /// first set, while the other string properties start null.
        /// </summary>
        private string pictureName = "";
        private string picturePath = "";
        private string sizeUnit;

        public double AmbientTemperature
        {
            get => 
                this._ambientTemperature;
            set
            {
                // The doubles are compared with !=, so assigning the same number again raises
                // nothing. NaN never equals itself, though, so assigning NaN raises a notification
                // every time.
                if (this._ambientTemperature != value)
                {
                    this._ambientTemperature = value;
                    base.OnPropertyChanged("AmbientTemperature");
                }
            }
        }

        public double Current
        {
            get => 
                this._current;
            set
            {
                if (this._current != value)
                {
                    this._current = value;
                    // The string passed must match the property name exactly, because bindings
                    // match on this name.
                    base.OnPropertyChanged("Current");
                }
            }
        }

        public System.DateTime CreationTime
        {
            get => 
                this._creationTime;
            set
            {
                // DateTime inequality compares ticks only, so two times with equal ticks but a
                // different Kind count as equal and raise no notification.
                if (this._creationTime != value)
                {
                    this._creationTime = value;
                    base.OnPropertyChanged("CreationTime");
                }
            }
        }

        public double Distance
        {
            get => 
                this._distance;
            set
            {
                if (this._distance != value)
                {
                    this._distance = value;
                    base.OnPropertyChanged("Distance");
                }
            }
        }

        public string FileSize
        {
            get => 
                this._fileSize;
            set
            {
                // String != compares contents, not references, so assigning an equal string object
                // raises nothing. Changing null to "" does count as a change.
                if (this._fileSize != value)
                {
                    this._fileSize = value;
                    base.OnPropertyChanged("FileSize");
                }
            }
        }

        public System.DateTime LastWriteTime
        {
            get => 
                this._lastWriteTime;
            set
            {
                if (this._lastWriteTime != value)
                {
                    this._lastWriteTime = value;
                    base.OnPropertyChanged("LastWriteTime");
                }
            }
        }

        public string PictureName
        {
            get => 
                this.pictureName;
            set
            {
                if (this.pictureName != value)
                {
                    this.pictureName = value;
                    base.OnPropertyChanged("PictureName");
                }
            }
        }

        public string PicturePath
        {
            get => 
                this.picturePath;
            set
            {
                if (this.picturePath != value)
                {
                    this.picturePath = value;
                    base.OnPropertyChanged("PicturePath");
                }
            }
        }

        public string Resolution
        {
            get => 
                this._resolution;
            set
            {
                if (this._resolution != value)
                {
                    this._resolution = value;
                    base.OnPropertyChanged("Resolution");
                }
            }
        }

        public string SizeUnit
        {
            get => 
                this.sizeUnit;
            set
            {
                // SizeUnit is stored apart from the FileSize text, and nothing here keeps the two
                // consistent, so a caller changing one must update the other.
                if (this.sizeUnit != value)
                {
                    this.sizeUnit = value;
                    base.OnPropertyChanged("SizeUnit");
                }
            }
        }

        public double Voltage
        {
            get => 
                this._voltage;
            set
            {
                if (this._voltage != value)
                {
                    // The field is written before the notification, so handlers that read Voltage
                    // during the event see the new value.
                    this._voltage = value;
                    base.OnPropertyChanged("Voltage");
                }
            }
        }
    }
}
