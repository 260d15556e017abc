using System.Windows;
using System.Windows.Data;

namespace BPMinus
{
    /// <summary>
    /// Binds a target's dependency property to a property of a source object in one call.
    /// </summary>
    public static class UIHelper
    {
        public static void Bind(object source, string path, DependencyObject target, DependencyProperty property, BindingMode mode)
        {
            Bind(source, path, target, property, null, mode, null);
        }

        public static void Bind(object source, string path, DependencyObject target, DependencyProperty property, string stringFormat, BindingMode mode)
        {
            Bind(source, path, target, property, stringFormat, mode, null);
        }

        /// <summary>
        /// A null string format or converter leaves the value as the source gives it.
        /// </summary>
        public static void Bind(object source, string path, DependencyObject target, DependencyProperty property, string stringFormat, BindingMode mode, IValueConverter converter)
        {
            Binding binding = new Binding(path)
            {
                Source = source,
                Mode = mode,
                StringFormat = stringFormat,
                Converter = converter
            };
            BindingOperations.SetBinding(target, property, binding);
        }
    }
}
