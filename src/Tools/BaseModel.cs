/*
 * Base for bindable models. Subclasses call OnPropertyChanged after a change; with no subscribers
 * the call does nothing.
 */
using System.ComponentModel;

namespace BrinoLia.UI.Tools
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
