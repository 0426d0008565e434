// Stand-in for the SciChart charting library (SciChart.Charting.Visuals.Axes.LabelProviders), written for TORRAFEN.
using System;
using System.Globalization;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>What an axis shows for one tick label.</summary>
    public interface ITickLabelViewModel
    {
        string Text { get; set; }
    }

    /// <summary>A tick label holding its text.</summary>
    public class DefaultTickLabelViewModel : ITickLabelViewModel
    {
        public string Text { get; set; }
    }

    /// <summary>Turns axis values into label text.</summary>
    public interface ILabelProvider
    {
        /// <summary>Called when the provider is given to an axis.</summary>
        void Init(IAxisCore parentAxis);
    }

    /// <summary>
    /// Base of the label providers: the tick label view models carry the text from FormatLabel.
    /// </summary>
    public abstract class LabelProviderBase : ILabelProvider
    {
        /// <summary>The axis this provider belongs to, set by Init.</summary>
        public IAxisCore ParentAxis { get; private set; }

        public virtual void Init(IAxisCore parentAxis)
        {
            ParentAxis = parentAxis;
        }

        /// <summary>Called before the axis lays out its labels.</summary>
        public virtual void OnBeginAxisDraw()
        {
        }

        public abstract string FormatLabel(IComparable dataValue);

        public abstract string FormatCursorLabel(IComparable dataValue);

        public virtual ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            return UpdateDataContext(new DefaultTickLabelViewModel(), dataValue);
        }

        public virtual ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue)
        {
            labelDataContext.Text = FormatLabel(dataValue);
            return labelDataContext;
        }
    }

    /// <summary>
    /// Formats numbers with the axis's TextFormatting (e.g. "0.###") in the current culture;
    /// without a format, as ToString gives them.
    /// </summary>
    public class NumericLabelProvider : LabelProviderBase
    {
        public override string FormatLabel(IComparable dataValue)
        {
            return Format(dataValue, ParentAxis?.TextFormatting);
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return Format(dataValue, ParentAxis?.TextFormatting);
        }

        private static string Format(IComparable dataValue, string format)
        {
            if (dataValue is IFormattable formattable)
            {
                return formattable.ToString(string.IsNullOrEmpty(format) ? null : format, CultureInfo.CurrentCulture);
            }
            return dataValue?.ToString() ?? string.Empty;
        }
    }
}
