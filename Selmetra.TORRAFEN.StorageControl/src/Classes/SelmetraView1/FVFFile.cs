using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView1
{
    /// <summary>
    /// A file of the older version (.fvf): the curve file it holds, from its "CUR_" label on, is
    /// read into snapshots and waveforms. Waveforms and setups come back holding the index of
    /// their snapshot in the list as SnapshotId.
    /// </summary>
    public class FVFFile : FV1File
    {
        private static readonly ILogger log = Log.ForContext<FVFFile>();

        public static bool Open(string file, Collection<Snapshot> snapshots, Collection<Waveform> waveforms, Collection<Setup> setups)
        {
            try
            {
                byte[] buffer = File.ReadAllBytes(file);
                byte[] label = Encoding.ASCII.GetBytes("CUR_");

                for (int offset = 0; offset + label.Length <= buffer.Length; offset++)
                {
                    if (buffer[offset] == label[0] && buffer[offset + 1] == label[1] &&
                        buffer[offset + 2] == label[2] && buffer[offset + 3] == label[3])
                    {
                        return CURFile.ExtractSnapshots(buffer, offset, buffer.Length - offset, snapshots, waveforms);
                    }
                }

                log.Warning("no curve file in " + file);
                return false;
            }
            catch (Exception e)
            {
                log.Warning(e, "can't read " + file);
                return false;
            }
        }
    }
}
