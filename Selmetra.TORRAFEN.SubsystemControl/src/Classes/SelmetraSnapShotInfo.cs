/*
 * Holds per-snapshot metadata: text fields, logging and replay flags, the snapshot's place in a
 * sequence (First, Last, Index, Count), a replay id, the source instrument, and a timestamp object
 * created once per instance.
 */
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class SelmetraSnapShotInfo
    {

        /// <summary>
        /// Defaults describe one stand-alone snapshot: Index 0 of Count 1, every flag false,
        /// ReplayID 0 and the text fields null.
        /// </summary>
        public SelmetraSnapShotInfo (DetectedDeviceInfo instrument)
        {
            Logging = false;
            Replay  = false;
            First   = false;
            Last    = false;
            Index   = 0;
            Count   = 1;
            ReplayID = 0;

            SnapshotTitle   = null;
            Description     = null;
            Location        = null;

            Instrument      = instrument;
        }

        public SelmetraSnapShotInfoTimestamp TimeStamp { get; } = new SelmetraSnapShotInfoTimestamp();

        public string SnapshotTitle { get; set; }
        public string Description   { get; set; }
        public string Location      { get; set; }

        public bool Logging         { get; set; }
        public bool Replay          { get; set; }

        public bool First           { get; set; }
        public bool Last            { get; set; }

        public int Index            { get; set; }
        public int Count            { get; set; }

        public long ReplayID        { get; set; }
        public DetectedDeviceInfo Instrument { get; set; }
    }
}
