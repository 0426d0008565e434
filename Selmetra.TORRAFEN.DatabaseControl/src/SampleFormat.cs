/*
 * Packs a sample description into one byte: bit 7 is the sign flag, bits 4-6 the trace type and
 * bits 0-3 the bytes per value. Each property reads or rewrites only its own bit field of the
 * shared encoded value, and Value hands back the whole byte. The static presets build fresh
 * instances from the three fields, and ToString renders them as a type name such as "int16
 * Waveform".
 */
using System;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public class SampleFormat
    {
		#region Fields (1)

        private int encoded;

		#endregion Fields 

		#region Constructors (2)

        /// <summary>
        /// Stores the byte as given with no check of its fields, so any byte comes back unchanged
        /// through Value.
        /// </summary>
        public SampleFormat(byte encoded)
        {
            this.encoded = (int)encoded;
        }

        public SampleFormat(
            bool signed, 
            byte bytesPerValue, 
            TraceType traceType)
        {
            // Starts from a clear byte because each setter below ORs its bits into what is already
            // there.
            this.encoded = 0x00;
            this.Signed = signed;
            this.BytesPerValue = bytesPerValue;
            this.TraceType = traceType;
        }

		#endregion Constructors 

		#region Properties (8)

        /// <summary>
        /// logical subclassing! :p
        /// </summary>
        public static SampleFormat Envelope
        {
            // Builds a new instance on every read, so a caller can change it without touching
            // other users; signed with one byte per value gives 0x81 plus the trace type in bits
            // 4-6.
            get
            {
                return new SampleFormat(
                    true,
                    1,
                    TraceType.Envelope);
            }
        }

        public bool Signed
        {
            get
            {
                return (encoded & 0x80) != 0;
            }

            set
            {
                if (value)
                    encoded |= 0x80;
                else
                    encoded &= ~0x80;
            }
        }

        public int BytesPerValue
        {
            get
            {
                return (encoded & 0x0F);
            }

            set
            {
                // Only four bits hold this field, so 16 or more would spill into the trace-type
                // bits.
                if (value < 0 || value > 15)
                    throw new ArgumentOutOfRangeException();
                // Clears the old count before ORing, otherwise bits of the old and new values
                // would mix.
                encoded &= ~0x0F;
                encoded |= value;
            }
        }

        public TraceType TraceType
        {
            get
            {
                return (TraceType)((encoded & 0x70) >> 4);
            }

            set
            {
                int val = (int)value;
                // Three bits hold the trace type, so an enum value above 7 would overwrite the
                // sign bit.
                if (val < 0 || val > 7)
                    throw new ArgumentOutOfRangeException();
                encoded &= ~0x70;
                encoded |= (val << 4);
            }
        }

        public byte Value
        {
            get
            {
                return (byte)encoded;
            }
        }

        /// <summary>
        /// logical subclassing! :p"
        /// </summary>
        public static SampleFormat Waveform
        {
            get
            {
                return new SampleFormat(
                    true,
                    2,
                    TraceType.Waveform);
            }
        }

        /// <summary>
        /// logical subclassing! :p"
        /// </summary>
        public static SampleFormat MinMaxAvg
        {
            get
            {
                return new SampleFormat(
                    true,
                    2,
                    TraceType.MinMaxAvg);
            }
        }

        /// <summary>
        /// logical subclassing! :p"
        /// </summary>
        public static SampleFormat MinMax
        {
            get
            {
                return new SampleFormat(
                    true,
                    2,
                    TraceType.MinMax);
            }
        }
		#endregion Properties 

		#region Methods (1)

		// Public Methods (1) 

        public override string ToString()
        {
            string ret = Signed ? "int" : "uint";
            // Bytes become bits, so a signed format with 2 bytes per value prints as "int16".
            ret += (BytesPerValue * 8).ToString();
            return String.Format("{0} {1}", ret, TraceType);
        }

		#endregion Methods
    }
}
