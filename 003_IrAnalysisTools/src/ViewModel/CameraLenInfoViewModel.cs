/*
 * Holds the parameters of one camera lens for data binding. The name, part number and serial
 * number are strings that start empty. The optical values are nullable and start as null, so a
 * view can tell a value that was never set from a real zero. Each setter raises PropertyChanged,
 * using the property's name, only when the value changes.
 */
using mvvm;

namespace IrAnalysisTools.ViewModels
{
    /// <summary>
    /// 镜头参数模型
    /// </summary>
    public class CameraLenInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// 镜头名称
        /// </summary>
        private string name = "";
        /// <summary>
        /// 镜头名称
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // String comparison is by value, so assigning identical text again produces no
                // notification.
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 镜头部件号
        /// </summary>
        private string partNumber = "";
        /// <summary>
        /// 镜头部件号
        /// </summary>
        public string PartNumber
        {
            get
            {
                return partNumber;
            }
            set
            {
                if (partNumber != value)
                {
                    partNumber = value;
                    OnPropertyChanged("PartNumber");
                }
            }
        }

        /// <summary>
        /// 镜头系列号
        /// </summary>
        private string serialNumber = "";
        /// <summary>
        /// 镜头系列号
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                if (serialNumber != value)
                {
                    serialNumber = value;
                    OnPropertyChanged("SerialNumber");
                }
            }
        }

        private float? hfov = null;
        /// <summary>
        /// Null means the value was not provided. Lifted != treats two nulls as equal and null
        /// versus any number as different.
        /// </summary>
        public float? HFoV
        {
            get { return hfov; }
            set
            {
                // For float values, NaN never equals itself, so assigning NaN raises
                // PropertyChanged every time.
                if (hfov != value)
                {
                    hfov = value;
                    OnPropertyChanged("HFoV");
                }
            }
        }

        private float? vfov = null;
        public float? VFoV
        {
            get { return vfov; }
            set
            {
                if (vfov != value)
                {
                    vfov = value;
                    OnPropertyChanged("VFoV");
                }
            }
        }

        private float? transm = null;
        public float? Transm
        {
            get { return transm; }
            set
            {
                if (transm != value)
                {
                    transm = value;
                    OnPropertyChanged("Transm");
                }
            }
        }

        private ushort? focalLength = null;
        /// <summary>
        /// A ushort? limits FocalLength to whole numbers from 0 to 65535, or null.
        /// </summary>
        public ushort? FocalLength
        {
            get
            {
                return focalLength;
            }
            set
            {
                if (focalLength != value)
                {
                    focalLength = value;
                    OnPropertyChanged("FocalLength");
                }
            }
        }

        private ushort? length = null;
        /// <summary>
        /// Has the same whole-number range as FocalLength, 0 to 65535 or null. It starts null like
        /// the other numeric fields.
        /// </summary>
        public ushort? Length
        {
            get
            {
                return length;
            }
            set
            {
                if (length != value)
                {
                    length = value;
                    OnPropertyChanged("Length");
                }
            }
        }

        private float? aperture = null;
        /// <summary>
        /// Aperture is a float? like the field-of-view and transmission values, so fractional
        /// values are allowed and null means unset.
        /// </summary>
        public float? Aperture
        {
            get
            {
                return aperture;
            }
            set
            {
                if (aperture != value)
                {
                    aperture = value;
                    OnPropertyChanged("Aperture");
                }
            }
        }


    }
}
