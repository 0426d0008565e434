// Stand-in for the SciChart charting library (SciChart.Core.Framework), written for TORRAFEN.
using System;

namespace SciChart.Core.Framework
{
    /// <summary>Holds off updates of a chart until disposed.</summary>
    public interface IUpdateSuspender : IDisposable
    {
    }
}
