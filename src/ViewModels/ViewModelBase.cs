/*
 * Gives view models property-change notification: SetProperty stores a new value and raises
 * PropertyChanged with the calling property's name, but only when object.Equals finds the value
 * different, and it returns whether the value changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PatientManager.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
