using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Selmetra.TORRAFEN.Common;

using ILogger = Selmetra.TORRAFEN.Logger.ILogger;
using Log = Selmetra.TORRAFEN.Logger.Log;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    
    public partial class Snapshot
    {
        readonly ILogger log = Log.ForContext<Snapshot>();

        #region Samples 
        /// <summary>
        /// The waveforms of this snapshot, with their index,
        /// enables for the complete snapshot assembly.
        /// </summary>
        public IEnumerable<(Waveform, int)> WaveformsIndexed()
        {
            // Indices come from the position in the sequence, so every enumeration of the
            // result starts again at 0 (e.g. 3 waveforms give 0,1,2 each time).
            return Waveforms.Select((waveform, index) => (waveform, index));
        }
        public bool HasWaveforms
        {
            // Queries the database by SnapshotId rather than the loaded Waveforms collection, so
            // it works after DetachSamples and does not load the waveforms.
            get =>
                SimpleIoc.Default.GetInstance<selmetraEntities>()
                    .Waveforms.Any(_ => _.SnapshotId == SnapshotId);
        }
        /// <summary>
        /// Detach the waveforms from the context to reduce memory usage.
        /// </summary>
        public void DetachSamples()
        {
            var db = SimpleIoc.Default.GetInstance<selmetraEntities>();
            // Copied to an array first because detaching removes entries from Waveforms while
            // iterating it.
            var waveforms = Waveforms.ToArray();
            foreach (var wave in waveforms)
                CatchException.Invoke(() => db.Detach(wave));
        }


        #endregion

        #region DeviceInfo
        /// <summary>
        /// Returns the Instrument deserialized as DetectedDeviceInfo or null
        /// </summary>
        public DetectedDeviceInfo GetInstrument()
        {
            try
            {
                // Malformed JSON is logged and yields null, same as no stored instrument.
                return Instrument == null? null : DetectedDeviceInfo.FromJson(Instrument);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GetInstrument));
                return null;
            }
        }
        /// <summary>
        /// Store the info as Instrument
        /// </summary>
        public void SetInstrument(DetectedDeviceInfo info)
        {
            try
            {
                // A null info clears the stored instrument.
                Instrument = info?.ToJson();
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SetInstrument));
            }
        }

        #endregion
    }
}
