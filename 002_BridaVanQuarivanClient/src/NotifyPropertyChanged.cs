/*
 * Base for bindable classes: setters call OnPropertyChanged, which takes the caller's member name
 * by default and raises PropertyChanged only when something has subscribed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BridaVan.Quarivan.Client
{
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
