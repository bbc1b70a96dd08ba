/*
 * Base for view models, giving subclasses updateProperty to raise PropertyChanged so WPF bindings
 * refresh the named property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PLCSim.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        public void updateProperty(string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
