/*
 * Axis helpers for SciChart. One is a label provider that scales tick values by a fixed factor,
 * rounds them and pads short labels. The other is a tick provider that places major ticks at even
 * steps from the start of the visible range and returns no minor ticks. SciChart calls their
 * overrides while drawing an axis.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class CustomLabelFormatter : LabelProviderBase
    {
        /// <summary>
        /// Multiplier applied to each value before formatting; 1.0 leaves values unchanged.
        /// </summary>
        double factor = 1.0;

        public CustomLabelFormatter()
        {
        }

        public CustomLabelFormatter(double factor)
        {
            this.factor = factor;
        }

        public override void OnBeginAxisDraw()
        {
        }

        /// <summary>
        /// rewrite the string
        /// </summary>
        /// <param name="dataValue"></param>
        /// <returns></returns>
        public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            return this.UpdateDataContext(new DefaultTickLabelViewModel(), dataValue);
        }

        public override ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue)
        {
            var result = this.FormatLabel(dataValue);

            labelDataContext.Text = result;
            
            return labelDataContext;
        }

        /// <summary>
        /// dataValue must box a double, or the cast throws. Example with factor 1: 0.5 gives "0.5",
        /// three characters, so (4-3)*2 = 2 spaces are prepended, and "7" gets 6. Labels of four or
        /// more characters stay as they are.
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            var dv = (double)dataValue;
            var rounded = Math.Round((dv * this.factor), 3);

            var str = rounded.ToString(CultureInfo.CurrentCulture);
            var l = str.Length;

            if (l >= 1 && l <= 3)
            {
                var s = new string(' ', (4 - l) * 2);

                str = s + str;
            }

            return str;
        }

        /// <summary>
        /// Cursor labels use the raw value, without factor, rounding or padding.
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return dataValue.ToString();
        }
    }

    public class CustomTickProvider : SciChart.Charting.Numerics.TickProviders.TickProvider<double>
    {
        private static ILogger log = Logger.GetLogger();

        private double majorDelta;

        public override void Init(SciChart.Charting.Visuals.Axes.IAxisCore axis)
        {
            base.Init(axis);
        }

        public override IList<double> GetMinorTicks(SciChart.Charting.Visuals.Axes.IAxisParams axis)
        {
            return new double[0];
        }

        public CustomTickProvider(double majorD = 0.0)
        {
            this.majorDelta = majorD;
        }

        /// <summary>
        /// Calculate the correct ticks array based on the range
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public override IList<double> GetMajorTicks(SciChart.Charting.Visuals.Axes.IAxisParams axis)
        {
            // A non-zero delta passed to the constructor takes the place of the axis's own
            // MajorDelta.
            return GenerateTicks((SciChart.Data.Model.DoubleRange)axis.VisibleRange, this.majorDelta != 0 ? this.majorDelta : (double)axis.MajorDelta);
        }

        private static IList<double> GenerateTicks(SciChart.Data.Model.DoubleRange tickRange, double delta)
        {
            var pTicks = new List<double>();
            var str = "Generated ticks: ";
            var cnt = 0;

            // Ticks start at Min, not at a multiple of delta: Min 0.3 with delta 1 gives 0.3, 1.3,
            // and so on. The bound is tested before t advances, so Min 0, Max 1, delta 0.5 yields
            // 0, 0.5, 1 and 1.5.
            for (double t = tickRange.Min; t <= tickRange.Max; cnt++)
            {
                t = tickRange.Min + cnt * delta;

                str += $"({t.ToString(CultureInfo.InvariantCulture)})";

                pTicks.Add(t);
            }

            str += " count:[" + cnt + "]";

            return pTicks;
        }
    }
}
