/*
 * Base for view models: raises PropertyChanged with a given property name, and skips the call when
 * no handler is subscribed.
 */
using System.ComponentModel;
namespace ObjectPresentation
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
