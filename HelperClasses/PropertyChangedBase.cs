using System.ComponentModel;

namespace HelperClasses
{
    /// <summary>
    /// Base of the classes that tell a view when one of their properties changes.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise PropertyChanged for a property
        /// </summary>
        /// <param name="propertyName">The name of the property that changed</param>
        protected void OnNotify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
