/*
 * Lets derived classes raise PropertyChanged for their own properties, with the caller's member
 * name filled in automatically, and set backing fields only when the value actually differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Selroto.UI.Controls
{
    internal abstract class NotifyBase: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var evt = PropertyChanged;
            if (evt != null)
                evt(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with object.Equals, so an equal value returns false and raises no
            // notification.
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
