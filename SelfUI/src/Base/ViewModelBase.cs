/*
 * Lets bound views refresh when a derived view model names a changed property.
 */
using System.ComponentModel;

namespace SelfUI.Base
{
    /// <summary>
    /// Raises PropertyChanged for the bound views.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name must match the bound property exactly.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
