/*
 * Plain value struct for one logged channel: its number, Y and X pairs of unit, divisions, scale,
 * step, zero, resolution and value at zero, and a timestamp. Assignment copies every field.
 */
using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public struct LogChannelInfo
    {   
        public int       ChannelNr;
        public Common.SelmetraUnitId    YUnit;
        public Common.SelmetraUnitId    XUnit;
        public int       YDivisions;
        public int       XDivisions;
        public float     YScale;
        public float     XScale;
        public byte      YStep;
        public byte      XStep;
        public float     YZero;
        public float     XZero;
        public float     YResolution;
        public float     XResolution;
        public float     Yat0;
        public float     Xat0;
        public DateTime  TimeStamp;
    }
}
