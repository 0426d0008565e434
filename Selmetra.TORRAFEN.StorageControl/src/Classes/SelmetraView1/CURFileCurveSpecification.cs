using System;

namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView1
{
    /// <summary>
    /// The specification of one curve in a curve file: its type, its time and its dimensions. A
    /// curve recorded several times holds a chain of specifications, one per recording.
    /// Record layout at its offset (offsets relative to the start of the curve file, as all
    /// offsets there): Int16 type, Double time (OLE Automation date), Int32 offset of the
    /// dimension list, Int32 offset of the next specification (0 for none).
    /// </summary>
    public class CURFileCurveSpecification : FV1File
    {
        public int Type { get; set; }
        public double Time { get; set; }
        public CURFileDimension[] DimensionList { get; set; }
        public CURFileCurveSpecification NextSpecification { get; set; }

        public DateTime GetTimestamp()
        {
            return DateTime.FromOADate(Time);
        }

        public static CURFileCurveSpecification FromBinaryData(byte[] buffer, int fileOffset, int specificationOffset, double version)
        {
            int offset = fileOffset + specificationOffset;

            var specification = new CURFileCurveSpecification
            {
                Type = BitConverter.ToInt16(ExtractBytes(buffer, offset, 2), 0),
                Time = BitConverter.ToDouble(ExtractBytes(buffer, offset + 2, 8), 0)
            };

            int dimensionListOffset = BitConverter.ToInt32(ExtractBytes(buffer, offset + 10, 4), 0);
            specification.DimensionList = CURFile.ExtractDimensionList(buffer, fileOffset, dimensionListOffset, version);

            int nextOffset = BitConverter.ToInt32(ExtractBytes(buffer, offset + 14, 4), 0);
            if (nextOffset > 0)
            {
                specification.NextSpecification = FromBinaryData(buffer, fileOffset, nextOffset, version);
            }

            return specification;
        }
    }
}
