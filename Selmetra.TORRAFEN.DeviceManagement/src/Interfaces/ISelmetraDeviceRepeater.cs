/*
 * Start and stop pairs for remote control, data logging and waveform logging, with each start
 * taking an interval, plus key-press scheduling.
 */
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.DeviceManagement.Interfaces {

    public interface ISelmetraDeviceRepeater {
        void StartRemoteControl(int intervalTime);

        void StopRemoteControl();

        void StartDataLogging(int intervalTime, SelmetraReadingID[] parameters);

        void StopDataLogging();

        void StartWaveformLogging(int intervalTime);

        void StopWaveformLogging();

        /// <summary>
        /// The interface does not inherit IDisposable, so using statements cannot dispose this
        /// type.
        /// </summary>
        void Dispose();

        void ScheduleKeyPress(SelmetraKeyID keyId);
    }
}
