/*
 * A Freezable that relays one value through its Data dependency property. Being a Freezable, an
 * instance kept in resources can still take part in bindings.
 */
using System.Windows;

namespace CYTEREN.UI.Helper
{
    public class BindingProxy : Freezable
    {
        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public static readonly System.Windows.DependencyProperty DataProperty = DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy), new FrameworkPropertyMetadata(null));

        protected override Freezable CreateInstanceCore() => new BindingProxy();
    }
}
