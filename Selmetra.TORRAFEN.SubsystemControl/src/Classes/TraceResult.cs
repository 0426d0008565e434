using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// all bit flags declared. 
    /// 
    /// It can happen that values can contain more than one bit (ie two changes results from Application SW version (older vs newer)).
    /// For knowing what has to be done with them is most easy with using a switch statement say, value is still a single number. 
    /// In case of conflicting versions, its all a bit undefined.... 
    /// </summary>
    [Flags]
    public enum TraceResult
    {
        /// <summary>
        /// Bit flags that may be combined; a value with several bits set means the trace has or is
        /// several kinds at once.
        /// </summary>
        Acquisition             = 1 << 0,
        Recording               = 1 << 1,
        EnvelopeOrHasEnvelope   = 1 << 2,
        ReferenceOrHasReference = 1 << 3,
        MathOrHasMath           = 1 << 4
    }
}
