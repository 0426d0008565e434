namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// Scales a sample of any stored format (signed or unsigned, 1 to 4 bytes) to one unsigned
    /// byte, the format of reference waveforms: the most significant byte, with signed values
    /// shifted up so that zero becomes 128.
    /// </summary>
    public class SampleFormatUInt8Encoder
    {
        public byte Convert(int sample, bool signed, int bytesPerValue)
        {
            int shift = 8 * (bytesPerValue - 1);
            long value = sample;
            if (signed)
            {
                value += 1L << (8 * bytesPerValue - 1);
            }
            return (byte)((value >> shift) & 0xFF);
        }
    }
}
