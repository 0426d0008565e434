/*
 * Splits a wave buffer into SnapshotWave pairs. Each pair is an administration block followed by a
 * samples block, pairs are separated by PDS bytes, and one final PMT byte closes the buffer.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.ObriTec.Models;
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    public class SnapshotWaveDecoder : IBinaryElementDecoder<IReadOnlyList<SnapshotWave>>
    {
        public IReadOnlyList<SnapshotWave> Get(ByteArrayReader array)
        {
            var res = new List<SnapshotWave>();
            // The loop stops when at most one byte is left, because that byte must be the PMT. An
            // empty buffer skips the loop and makes ValidatePmt throw ArgumentException from the
            // reader.
            while (array.Remaining > 1)
            {
                var trace = Decoders.TraceAdministrationDataBlockDecoder.Get(array);
                ValidatePds(array);
                var samples = Decoders.TraceSamplesDataBlockDecoder.Get(array);
                // After the last samples block only the PMT byte remains. That case is told apart
                // by Remaining being exactly 1.
                if (array.Remaining > 1) // in last block PDS is missing
                    ValidatePds(array);
                res.Add(new SnapshotWave(trace, samples));
            }

            ValidatePmt(array);
            return res;
        }
        
        private void ValidatePds(ByteArrayReader array)
        {
            if (Protocol.Pds != Decoders.BinaryCharacterDecoder.Get(array))
                throw new DecodingErrorException("PDS delimiter expected");
        }

        private void ValidatePmt(ByteArrayReader array)
        {
            if (Protocol.Pmt != Decoders.BinaryCharacterDecoder.Get(array))
                throw new DecodingErrorException("PMT delimiter expected");
        }
    }
}
