namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin
{
    /// <summary>
    /// Device plugin with init, close and dispose steps, each reporting success as a bool.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Initializes the plugin.
        /// </summary>
        bool Initialize();
        /// <summary>
        /// Closes the plugin.
        /// </summary>
        bool Destroy();
        /// <summary>
        /// Disposes the plugin.
        /// </summary>
        bool Dispose();
        /// <summary>
        /// subsystemId: calibration/verification/intools.
        /// </summary>
        void InjectSubsystem(string subsystemId);
        /// <summary>
        /// viewModelName: ex.TestBench
        /// </summary>
        void InjectViewModel(string viewModelName);
        /// <summary>
        /// signals from HMI to activate this device.
        /// </summary>
        void ActivateDevice(string devType);
    }

}
