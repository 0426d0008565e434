/*
 * One bit per instrument status condition, combined in a status word. For example, 0x2022 is
 * InstrumentOn, BatteryConnected and Charging together.
 */
using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    [Flags]
    public enum SelmetraInstrumentStatus
    {
        /// <summary>
        /// No member is 0, so an all-clear status prints as "0".
        /// </summary>
        MaintenanceMode = 0x0001,
        Charging = 0x0002,
        Recording = 0x0004,
        AutoRanging = 0x0008,
        Remote = 0x0010,
        BatteryConnected = 0x0020,
        PowerAdapterApplied = 0x0040,
        CalibrationNecessary = 0x0080,
        InstrumentInHoldMode = 0x0100,
        PreCalibrationBusy = 0x0200,
        PreCalibrationValid = 0x0400,
        ReplayBufferFull = 0x0800,
        Triggered = 0x1000,
        InstrumentOn = 0x2000,
        InstrumentResetOccurred = 0x4000
    }
}
