/*
 * Decodes a trace record by chaining three header readers on one running offset: object admin,
 * then trace admin, then sample admin, then the sample values. Each reader starts where the
 * previous one stopped, so their call order is the byte layout.
 */
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace PrismPlugin
{
    public class DOB_TRACE_DATA_OBJECT
    {
        private DOB_DATA_OBJECT_ADMIN objectAdmin = new DOB_DATA_OBJECT_ADMIN();   
        private DOB_TR_TRACE_ADMIN traceAdmin = new DOB_TR_TRACE_ADMIN();   
        private DOB_TR_SAMPLE_ADMIN sampleAdmin = new DOB_TR_SAMPLE_ADMIN();

        private uint[] sampleValues = new uint[1];  

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            this.objectAdmin.LoadFromBytes(input, ref offset);
            this.traceAdmin.LoadFromBytes(input, ref offset);
            this.sampleAdmin.LoadFromBytes(input, ref offset);
            // The loop bound matches the one-element sampleValues array, so exactly one uint
            // sample is read after the three headers.
            for (int i = 0; i < 1; i++)
            {
                BinaryUtils.Read(input, ref offset, out this.sampleValues[i]);
            }
        }
    }
}
