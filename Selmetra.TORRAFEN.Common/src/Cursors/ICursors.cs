using System;

namespace Selmetra.TORRAFEN.Common.Cursors
{
    /// <summary>
    /// The mouse cursor: StartWait shows the wait cursor until the returned object is disposed.
    /// </summary>
    public interface ICursors
    {
        IDisposable StartWait();
    }
}
