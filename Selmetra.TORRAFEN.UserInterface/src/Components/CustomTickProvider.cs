/*
 * Supplies SciChart major ticks for a double axis in one of two modes chosen by the factory
 * methods: a fixed step, or the visible range split into a set number of divisions. GetMajorTicks
 * picks the step, and GenerateTicks lays ticks from the visible minimum upward in that step. Minor
 * ticks are always empty, and any error during tick calculation is logged and yields no ticks.
 */
using Selmetra.TORRAFEN.Logger;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class CustomTickProvider : TickProvider<double>
    {
        public enum Mode
        {
            MajorDelta,
            NumberOfDivs
        }

        private readonly Mode mode;
        private readonly int numberOfDivs;
        private readonly double majorDelta;
        private readonly ILogger log = Logger.Log.ForContext<CustomTickProvider>();

        private CustomTickProvider(Mode mode, double majorDelta, int numberOfDivs)
        {
            this.mode = mode;
            this.numberOfDivs = numberOfDivs;
            this.majorDelta = majorDelta;
        }

        public override IList<double> GetMinorTicks(IAxisParams axis)
        {
            return Array.Empty<double>();
        }

        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            try
            {
                var tickRange = (DoubleRange)axis.VisibleRange;

                double tickDelta;
                switch (mode)
                {
                    case Mode.MajorDelta:
                        // A majorDelta of 0, the factory default, falls back to the axis's own
                        // MajorDelta.
                        tickDelta = majorDelta != 0 ? majorDelta : (double)axis.MajorDelta;
                        break;
                    case Mode.NumberOfDivs:
                        // E.g. a visible range of 0 to 10 with 4 divisions gives a step of 2.5.
                        tickDelta = (double)tickRange.Diff / numberOfDivs;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                var ticks = GenerateTicks(tickRange, tickDelta);
                return ticks;
            }
            catch (Exception e)
            {
                log.Error(e);
                return Array.Empty<double>();
            }
        }
        
        /// <summary>
        /// Each tick is computed as Min + i * delta rather than as a running sum, so rounding
        /// errors do not build up over many steps; when Min is not above Max, the first tick is Min
        /// itself.
        /// </summary>
        private static IList<double> GenerateTicks(DoubleRange tickRange, double delta)
        {
            var tickList = new List<double>();
            var i = 0;
            var forLoopCondition = tickRange.Min;
            while (forLoopCondition <= tickRange.Max)
            {
                forLoopCondition = tickRange.Min + i * delta;
                tickList.Add(forLoopCondition);

                i++;
            }

            return tickList;
        }

        public static CustomTickProvider NumberOfDivs(int numberOfDivs)
        {
            return new CustomTickProvider(Mode.NumberOfDivs, 0, numberOfDivs);
        }

        public static CustomTickProvider MajorDelta(double majorDelta = 0.0)
        {
            return new CustomTickProvider(Mode.MajorDelta, majorDelta, 0);
        }
    }
}
