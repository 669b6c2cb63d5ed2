/*
 * Holds a camera's identifying text fields and the list of its lenses for data binding. Each
 * setter raises PropertyChanged only when the value actually changes. The lens list is a
 * CameraLenInfoViewModel collection that starts empty.
 */
using mvvm;
using System.Collections.ObjectModel;

namespace IrAnalysisTools.ViewModels
{
    /// <summary>
    /// 相机的详细信息
    /// </summary>
    public class CameraInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// 相机名称
        /// </summary>
        private string cameraName = "";
        /// <summary>
        /// 相机名称
        /// </summary>
        public string CameraName
        {
            get { return cameraName; }
            set
            {
                // Strings compare by value, so assigning equal text raises no notification. The
                // fields start as empty strings, never null, unless a caller assigns null.
                if (cameraName != value)
                {
                    cameraName = value;
                    OnPropertyChanged("CameraName");
                }
            }
        }

        /// <summary>
        /// 相机型号
        /// </summary>
        private string cameraModel = "";
        /// <summary>
        /// 相机型号
        /// </summary>
        public string CameraModel
        {
            get { return cameraModel; }
            set
            {
                if (cameraModel != value)
                {
                    cameraModel = value;
                    OnPropertyChanged("CameraModel");
                }
            }
        }

        /// <summary>
        /// 相机部件号
        /// </summary>
        private string partNumber = "";
        /// <summary>
        /// 相机部件号
        /// </summary>
        public string PartNumber
        {
            get { return partNumber; }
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
        /// 相机系列号
        /// </summary>
        private string serialNumber = "";
        /// <summary>
        /// 相机系列号
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                if (serialNumber != value)
                {
                    serialNumber = value;
                    OnPropertyChanged("SerialNumber");
                }
            }
        }
        /// <summary>
        /// 相机软件版本
        /// </summary>
        private string softwareVersion = "";
        /// <summary>
        /// 相机软件版本
        /// </summary>
        public string SoftwareVersion
        {
            get { return softwareVersion; }
            set
            {
                if (softwareVersion != value)
                {
                    softwareVersion = value;
                    OnPropertyChanged("SoftwareVersion");
                }
            }
        }

        /// <summary>
        /// 镜头详细信息
        /// </summary>
        private ObservableCollection<CameraLenInfoViewModel> cameraLens = new ObservableCollection<CameraLenInfoViewModel>();
        /// <summary>
        /// 镜头详细信息
        /// </summary>
        public ObservableCollection<CameraLenInfoViewModel> CameraLens
        {
            // Starts as an empty collection, so bindings can enumerate it before any lens is
            // added.
            get { return cameraLens; }
            set
            {
                // Replacing the whole collection raises CameraLens, while adding or removing
                // lenses is reported by the collection's own change notifications.
                if (cameraLens != value)
                {
                    cameraLens = value;
                    OnPropertyChanged("CameraLens");
                }
            }
        }

    }
}
