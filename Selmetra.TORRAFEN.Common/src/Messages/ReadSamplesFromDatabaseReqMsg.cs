using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// Asks the database for the stored (compressed) sample bytes of one waveform.
    /// </summary>
    public class ReadSamplesFromDatabaseReqMsg : RequestMessage<byte[]>
    {
        public ReadSamplesFromDatabaseReqMsg(long waveformId)
        {
            WaveformId = waveformId;
        }

        public long WaveformId { get; }
    }
}
