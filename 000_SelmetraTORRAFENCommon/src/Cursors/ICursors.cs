using System;

namespace Selmetra.TORRAFEN.Common.Cursors
{
    /// <summary>
    /// The mouse cursor of the program, got from SimpleIoc: StartWait shows the wait cursor until
    /// the returned object is disposed (used in a using block around long work).
    /// </summary>
    public interface ICursors
    {
        IDisposable StartWait();
    }
}
