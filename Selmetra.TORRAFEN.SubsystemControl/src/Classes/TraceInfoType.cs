/*
 * Holds one trace's display and scaling settings: units, division counts, scales, zeros,
 * resolutions, values at zero and a timestamp. The process and the result are stored as bytes and
 * exposed as enums through two read-only properties. ToString lists every member through
 * reflection.
 */
using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public struct TraceInfoType
    {
        public byte TraceProcess;
        public byte TraceResult;
        public byte MiscSetup;
        public SelmetraUnitId YUnit;
        public SelmetraUnitId XUnit;
        public int YDivisions;
        public int XDivisions;
        public float YScale;
        public float XScale;
        public byte YStep;
        public byte XStep;
        public float YZero;
        public float XZero;
        public float YResolution;
        public float XResolution;
        public float Yat0;
        public float Xat0;
        public DateTime TimeStamp;

        public TraceProcess TraceProcessEnum => (TraceProcess)TraceProcess;

        public TraceResult TraceResultEnum => (TraceResult) TraceResult;

        public override string ToString()
        {
            var list = new List<string>();
            // Properties come first, then public fields, as space-separated Name=value pairs;
            // GetValue boxes a copy of this struct for each member.
            foreach (var info in GetType().GetProperties())
            {
                var value = info.GetValue(this) as object;
                list.Add($"{info.Name}={value}");
            }
            foreach (var info in GetType().GetFields())
            {
                var value = info.GetValue(this) as object;
                list.Add($"{info.Name}={value}");
            }

            return string.Join(" ", list);
        }
    }
}
