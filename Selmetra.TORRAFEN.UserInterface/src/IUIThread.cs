using System;

namespace Selmetra.TORRAFEN.UserInterface
{
    /// <summary>
    /// Runs work on the user interface thread (got from SimpleIoc; UIThread is the WPF one).
    /// </summary>
    public interface IUIThread
    {
        void Invoke(Action action);
    }
}
