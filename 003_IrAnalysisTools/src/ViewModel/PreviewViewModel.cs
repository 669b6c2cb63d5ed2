/*
 * FilePreviewViewModel holds the display data for one file preview: a thumbnail image, the file
 * name, the size as a string, and the creation and last-write times. Each setter compares the new
 * value with the current one and raises PropertyChanged only on a real change.
 */
using ReportingLib;
using System;
using System.Windows.Media;
using mvvm;

namespace IrAnalysisTools.ViewModels
{
    public class FilePreviewViewModel : ViewModelBase
    {
        /// <summary>
        /// FileName starts as an empty string, while FileSize starts as null and both DateTime
        /// fields start at DateTime.MinValue.
        /// </summary>
        private string fileName = "";
        private ImageSource thumbnailSource;
        private string _fileSize;
        private DateTime _creationTime;
        private DateTime _lastWriteTime;

        public ImageSource ThumbnailSource
        {
            get { return thumbnailSource; }
            set
            {
                // ImageSource is compared by reference, so a different object with identical
                // pixels still raises a notification.
                if (thumbnailSource != value)
                {
                    thumbnailSource = value;
                    OnPropertyChanged("ThumbnailSource");
                }
            }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                if (fileName != value)
                {
                    fileName = value;
                    OnPropertyChanged("FileName");
                }
            }
        }

        public string FileSize
        {
            get => _fileSize;
            set
            {
                // String equality compares content, so assigning an equal string is a no-op and
                // raises nothing.
                if (_fileSize == value)
                    return;
                _fileSize = value;
                OnPropertyChanged(nameof (FileSize));
            }
        }

        public DateTime CreationTime
        {
            get => _creationTime;
            set
            {
                // DateTime equality compares ticks only, not Kind. A local time and a UTC time
                // with the same ticks count as equal and raise no event.
                if (_creationTime == value)
                    return;
                _creationTime = value;
                OnPropertyChanged(nameof (CreationTime));
            }
        }

        public DateTime LastWriteTime
        {
            get => _lastWriteTime;
            set
            {
                if (_lastWriteTime == value)
                    return;
                _lastWriteTime = value;
                OnPropertyChanged(nameof (LastWriteTime));
            }
        }
    }
}
