using System.Windows;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Attached IsOn flag, false by default, that lets styles and triggers show a toggle button as
    /// switched on.
    /// </summary>
    public class ButtonSwitchHelper : DependencyObject
    {
        // Using a DependencyProperty as the backing store for IsOn.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.RegisterAttached("IsOn", typeof (bool), typeof (ButtonSwitchHelper), new PropertyMetadata(false));
        
        public static void SetIsOn(DependencyObject target, bool value)
        {
            target.SetValue(IsOnProperty, value);
        }

        public static bool GetIsOn(DependencyObject target)
        {
            return (bool) target.GetValue(IsOnProperty);
        }
    }
}
