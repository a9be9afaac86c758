using System.Windows.Input;
using System.Windows;
using System.Reflection;
using System.Linq;

namespace HelperClasses
{
    public static class Binder
    {
        /// <summary>
        /// Method to reflectively bind model methods and commands to elements in the view by name.
        /// For example, given a command called 'Open' in the model the view just needs to contain a control 
        /// called Open that has a Command property that can bind to ICommand (e.g. Button, MenuItem etc).
        /// </summary>
        /// <param name="viewModel">Any model representing application state and logic</param>
        /// <param name="view">The view tree to bind to methods on the model</param>
        public static void Bind(object viewModel, FrameworkElement view)
        {
            // GetMethods returns every public method, including inherited ones such as ToString,
            // so any element that shares such a name also gets a command.
            var methods = viewModel.GetType().GetMethods();
            var properties = viewModel.GetType().GetProperties();
            foreach (var method in methods)
            {
                var control = view.FindName(method.Name);
                if (control == null)
                {
                    continue;
                }
                const string prefix = "Can";
                // A public property named Can plus the method name is passed along, e.g. CanOpen
                // for Open. Null is passed when no such property exists.
                var canCommand = properties.FirstOrDefault(x => x.Name == prefix + method.Name);
                // Overloads share a name, so each one binds in turn and the last one enumerated
                // stays on the control.
                var command = new ReflectiveCommand(viewModel, method, canCommand);
                TrySetCommand(control, command);
            }
            // finally set the view model as the entire view's data context since we were already passed that
            view.DataContext = viewModel;
        }

        /// <summary>
        /// Tries ButtonBase first, then MenuItem, then Hyperlink. A named element of any other type
        /// is left without a command.
        /// </summary>
        private static void TrySetCommand(object control, ICommand command)
        {
            if (!TrySetCommandBinding<System.Windows.Controls.Primitives.ButtonBase>(control, System.Windows.Controls.Primitives.ButtonBase.CommandProperty, command))
            {
                if (!TrySetCommandBinding<System.Windows.Controls.MenuItem>(control, System.Windows.Controls.MenuItem.CommandProperty, command))
                {
                    TrySetCommandBinding<System.Windows.Documents.Hyperlink>(control, System.Windows.Documents.Hyperlink.CommandProperty, command);
                }
            }
        }

        private static bool TrySetCommandBinding<T>(object control, DependencyProperty property, ICommand command) where T : DependencyObject, ICommandSource
        {
            var dependencyObject = control as T;
            if (dependencyObject == null)
            {
                return false;
            }
            System.Windows.Data.BindingOperations.SetBinding(dependencyObject, property, new System.Windows.Data.Binding { Source = command });
            return true;
        }
    }
}
