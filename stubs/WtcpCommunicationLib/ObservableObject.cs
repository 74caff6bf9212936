// Small working replacement of the maker's communication library, written from WatchView's calls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Utility
{
    /// <summary>
    /// Base class for objects that tell bindings about changed properties.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged, only when the value changes.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propName);
            return true;
        }
    }
}
