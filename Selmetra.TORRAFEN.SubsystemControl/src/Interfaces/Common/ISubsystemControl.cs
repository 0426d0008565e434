/*
 * Disposable subsystem contract: attach an exit handler, initialize with the main grid as an
 * object, switch modes by string id, and ask CanExit.
 */
using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common
{
    public interface ISubsystemControl : IDisposable
    {
        bool Flawless { get; }

        void AttachToExitEvent(EventHandler exitApplication);
        void Initialize(object mainGrid);
        bool ActivateMode(string modeId);
        bool CanExit();
    }
}
