using System;
using System.Windows;

namespace Selmetra.TORRAFEN.UserInterface
{
    /// <summary>
    /// IUIThread of the WPF application: the application dispatcher, waiting until the work is done.
    /// </summary>
    public class UIThread : IUIThread
    {
        public void Invoke(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
