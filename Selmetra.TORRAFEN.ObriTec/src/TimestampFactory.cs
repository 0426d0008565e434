/*
 * Converts seconds since the Unix epoch to a DateTime. Local converts from UTC, and other kinds
 * relabel the UTC clock value.
 */
using System;

namespace Selmetra.TORRAFEN.ObriTec
{
    public static class TimestampFactory
    {
        public static DateTime FromOffset(int offset, DateTimeKind kind)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var utc = epoch.AddSeconds(offset);
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : DateTime.SpecifyKind(utc, kind);
        }
    }
}
