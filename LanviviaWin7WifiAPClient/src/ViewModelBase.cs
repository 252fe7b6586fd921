/*
 * Base class for view models that raises PropertyChanged by property name; subclasses call
 * RaisePropertyChanged after a change and may override it.
 */
using System.ComponentModel;

namespace LanviviaWin7WifiAPClient
{
    // Provides basic properties and delivers NotifyPropertyChanged
    internal class ViewModelBase : INotifyPropertyChanged
    {
        //Interface implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Nothing is raised while no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
