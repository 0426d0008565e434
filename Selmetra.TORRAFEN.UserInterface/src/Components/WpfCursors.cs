using System;
using System.Windows.Input;
using Selmetra.TORRAFEN.Common.Cursors;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// ICursors of the WPF application: the wait cursor over the whole program until the returned
    /// object is disposed; nested waits put back the cursor that was there before them.
    /// </summary>
    public class WpfCursors : ICursors
    {
        public IDisposable StartWait()
        {
            return new Wait();
        }

        private class Wait : IDisposable
        {
            private readonly Cursor previous;

            public Wait()
            {
                previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }

            public void Dispose()
            {
                Mouse.OverrideCursor = previous;
            }
        }
    }
}
