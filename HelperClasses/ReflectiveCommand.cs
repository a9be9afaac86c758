using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;

namespace HelperClasses
{
    /// <summary>
    /// A command that calls a method of a view model, and that can execute while the view model's
    /// bool property Can + the method's name is true.
    /// </summary>
    public class ReflectiveCommand : ICommand
    {
        private readonly object model;
        private readonly MethodInfo method;
        private readonly PropertyInfo canExecute;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">The view model that holds the method</param>
        /// <param name="method">The method to call</param>
        /// <param name="canExecute">The property that says if the method can be called, or null if it always can</param>
        public ReflectiveCommand(object model, MethodInfo method, PropertyInfo canExecute)
        {
            this.model = model;
            this.method = method;
            this.canExecute = canExecute;

            INotifyPropertyChanged notifier = model as INotifyPropertyChanged;
            if ((notifier != null) && (canExecute != null))
            {
                notifier.PropertyChanged += Model_PropertyChanged;
            }
        }

        public bool CanExecute(object parameter)
        {
            if (canExecute == null)
            {
                return true;
            }
            return (bool)canExecute.GetValue(model, null);
        }

        public void Execute(object parameter)
        {
            method.Invoke(model, null);
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == canExecute.Name) && (CanExecuteChanged != null))
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
