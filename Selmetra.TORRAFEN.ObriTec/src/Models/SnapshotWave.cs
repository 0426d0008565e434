/*
 * Pairs an administration block with the samples block that follows it. Both hold only the data
 * bytes, without header, type, length or checksum.
 */
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public class SnapshotWave
    {
        public readonly IReadOnlyList<byte> TraceAdministration;
        public readonly IReadOnlyList<byte> TraceSamples;

        public SnapshotWave(IReadOnlyList<byte> traceAdministration, IReadOnlyList<byte> traceSamples)
        {
            TraceAdministration = traceAdministration;
            TraceSamples = traceSamples;
        }

    }
}
