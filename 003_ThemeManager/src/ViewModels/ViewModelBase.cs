using System.ComponentModel;
using System.Windows;

namespace ThemeManager.ViewModels
{
    /// <summary>
    /// Base of the view models: a DependencyObject, so they can hold dependency properties and use
    /// the Dispatcher, that also raises PropertyChanged for plain properties.
    /// </summary>
    public abstract class ViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
