/*
 * Base class that gives view models property change notification: subclasses call
 * OnPropertyChanged with the changed property's name so bound views refresh.
 */
using System.ComponentModel;

namespace mvvm
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
