/*
 * Maintains the readout for the chart's left and right cursors on the selected series: each
 * cursor's absolute time, the time between them, the series values at each cursor, and the
 * right-minus-left differences. Update finds the single selected renderable series and the
 * waveform that owns it. It turns each cursor's X position into a time offset from the waveform's
 * timestamp, then reads the nearest data point at each cursor. Refresh runs Update and falls back
 * to Reset whenever Update returns false. Every property raises change notifications so bound
 * views follow each step.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.Tracking;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Components.Annotations;
using GalaSoft.MvvmLight;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Linq;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class AnalyzeCursorBlockViewModel : ViewModelBase
    {
        private readonly ILogger log = Logger.Log.ForContext<AnalyzeCursorBlockViewModel>();

        private readonly Components.SciChart sciChart;
        /// <summary>
        /// Invoked on each Update rather than cached, so the cursors are read from whatever
        /// annotation collection is current at that moment.
        /// </summary>
        private readonly Func<AnnotationCollection> getAnnotations;

        private TimeSpanHiRes dx;
        public TimeSpanHiRes Dx
        {
            get => dx;
            set
            {
                dx = value;
                RaisePropertyChanged(nameof(Dx));
                // DxLabel is computed from Dx and has no setter, so it must be notified here or
                // bound views would keep the old text.
                RaisePropertyChanged(nameof(DxLabel));
            }
        }

        /// <summary>
        /// After Reset, Dx is null and this yields an empty string.
        /// </summary>
        public string DxLabel => Dx?.ToString(TimeSpanHiRes.StringType.Unspecified) ?? string.Empty;

        private string dyMin;
        public string DyMin
        {
            get => dyMin;
            set
            {
                dyMin = value;
                RaisePropertyChanged(nameof(DyMin));
            }
        }

        private string dyMax;
        public string DyMax
        {
            get => dyMax;
            set
            {
                dyMax = value;
                RaisePropertyChanged(nameof(DyMax));
            }
        }

        private DateTimeHiRes x1;
        public DateTimeHiRes X1
        {
            get => x1;
            set => Set(ref x1, value);
        }

        private string x1ShortLabel;
        public string X1ShortLabel
        {
            get => x1ShortLabel;
            set => Set(ref x1ShortLabel, value);
        }

        private string x1LongLabel;
        public string X1LongLabel
        {
            get => x1LongLabel;
            set => Set(ref x1LongLabel, value);
        }

        private string x2LongLabel;
        public string X2LongLabel
        {
            get => x2LongLabel;
            set => Set(ref x2LongLabel, value);
        }

        private string y1Min;
        public string Y1Min
        {
            get => y1Min;
            set
            {
                y1Min = value;
                RaisePropertyChanged(nameof(Y1Min));
            }
        }

        private string y1Max;
        public string Y1Max
        {
            get => y1Max;
            set
            {
                y1Max = value;
                RaisePropertyChanged(nameof(Y1Max));
            }
        }

        private DateTimeHiRes x2;
        public DateTimeHiRes X2
        {
            get => x2;
            set => Set(ref x2, value);
        }

        private string x2ShortLabel;
        public string X2ShortLabel
        {
            get => x2ShortLabel;
            set => Set(ref x2ShortLabel, value);
        }

        private string y2Min;
        public string Y2Min
        {
            get => y2Min;
            set
            {
                y2Min = value;
                RaisePropertyChanged(nameof(Y2Min));
            }
        }

        private string y2Max;
        public string Y2Max
        {
            get => y2Max;
            set
            {
                y2Max = value;
                RaisePropertyChanged(nameof(Y2Max));
            }
        }

        public AnalyzeCursorBlockViewModel(Components.SciChart sciChart, Func<AnnotationCollection> getAnnotations)
        {
            this.sciChart = sciChart;
            this.getAnnotations = getAnnotations;
        }

        /// <summary>
        /// Clears the times and labels (long labels to null, short labels to empty) and sets every
        /// value and difference text to FormatString(0), which is "0.0".
        /// </summary>
        public void Reset()
        {
            string value = FormatString(0);

            X1 = null;
            X2 = null;
            Dx = null;
            X1ShortLabel = string.Empty;
            X2ShortLabel = string.Empty;
            X1LongLabel = null;
            X2LongLabel = null;

            Y1Min = value;
            Y1Max = value;
            Y2Min = value;
            Y2Max = value;
            DyMin = value;
            DyMax = value;
        }

        public bool Update()
        {
            // No selected series returns false. More than one selected series makes
            // SingleOrDefault throw.
            IRenderableSeries s = sciChart.RenderableSeries.SingleOrDefault(b => b.IsSelected);

            if (s == null)
            {
                return false;
            }

            // Single requires exactly one waveform to contain the series, otherwise it throws.
            SciWaveform w = sciChart.Waveforms.Single(b => b.Series.Contains(s));

            DateTime wdt = w.Waveform.TimestampOrDefault;

            // Both the X scale and the timestamp must be present. If either is missing, Update
            // warns and returns false so that Refresh resets the readout.
            if (!w.Waveform.XScale.HasValue)
            {
                log.Warning($"XScale not set");
                return false;
            }

            if (!w.Waveform.TimeStamp.HasValue)
            {
                log.Warning($"TimeStamp not set");
                return false;
            }

            SelmetraUnit yunit = w.Waveform.YUnitOrNone();
            var lannotation = getAnnotations().LeftCursor();
            // The cursor's X data value is taken in the waveform's X unit and added to the
            // waveform timestamp. With cursors at 0.2 and 0.5, Dx is 0.3 in that unit.
            double t1 = lannotation.XDouble;
            TimeSpanHiRes ts1 = new TimeSpanHiRes(t1, w.Waveform.XUnitOrNone());
            var rannotation = getAnnotations().RightCursor();
            double t2 = rannotation.XDouble;
            TimeSpanHiRes ts2 = new TimeSpanHiRes(t2, w.Waveform.XUnitOrNone());

            X1 = new DateTimeHiRes(wdt, ts1);
            X2 = new DateTimeHiRes(wdt, ts2);
            Dx = X2.Sub(X1);

            // The short labels show only the offset from the timestamp, while the long labels
            // below show the full time.
            X1ShortLabel = ts1.ToString(TimeSpanHiRes.StringType.Minimal);
            X2ShortLabel = ts2.ToString(TimeSpanHiRes.StringType.Minimal);

            X1LongLabel = X1.ToString(false);
            X2LongLabel = X2.ToString(false);

            double y1;
            double y2;
            double? y1max = null, y2max = null;

            // Band series are recognised by type name. Their XyyDataSeries holds two Y values per
            // point, which fill both the Min and Max texts. Any other series is cast to
            // XyDataSeries, and its Max texts stay empty.
            if (s.GetType().Name == "FastBandRenderableSeries")
            {
                XyyDataSeries<double, double> ds = (XyyDataSeries<double, double>)s.DataSeries;

                // Nearest makes a cursor lying between samples snap to the closest sample's index.
                int i1 = ds.FindIndex(t1, SearchMode.Nearest);
                y1 = ds.YValues[i1];
                y1max = ds.Y1Values[i1];

                int i2 = ds.FindIndex(t2, SearchMode.Nearest);
                y2 = ds.YValues[i2];
                y2max = ds.Y1Values[i2];
            }
            else
            {
                XyDataSeries<double, double> ds = (XyDataSeries<double, double>)s.DataSeries;

                int i1 = ds.FindIndex(t1, SearchMode.Nearest);
                y1 = ds.YValues[i1];

                int i2 = ds.FindIndex(t2, SearchMode.Nearest);
                y2 = ds.YValues[i2];
            }

            Y1Min = Number.Beauty(y1, yunit).ToString();
            Y1Max = y1max.HasValue ? Number.Beauty(y1max.Value, yunit).ToString() : string.Empty;
            
            Y2Min = Number.Beauty(y2, yunit).ToString();
            Y2Max = y2max.HasValue ? Number.Beauty(y2max.Value, yunit).ToString() : string.Empty;

            // The sign follows right minus left. For example, y1 of 3.0 and y2 of 5.5 give 2.5.
            DyMin = Number.Beauty(y2 - y1, yunit).ToString();
            // y1max and y2max are set together, and only in the band branch, so testing y1max also
            // guarantees y2max has a value.
            DyMax = y1max.HasValue ? Number.Beauty(y2max.Value - y1max.Value, yunit).ToString() : string.Empty;

            return true;
        }

        /// <summary>
        /// Leaves the readout either filled from the current cursors or in its reset state.
        /// </summary>
        public void Refresh()
        {
            if (!Update())
            {
                Reset();
            }
        }

        /// <summary>
        /// NaN becomes "---". Any other value gets one decimal place, so 2.36 becomes "2.4". Its
        /// only caller here is Reset, which passes 0.
        /// </summary>
        private string FormatString(double value)
        {
            string format = "{0:0.0}";

            if (double.IsNaN(value))
            {
                return "---";
            }

            return string.Format(format, value);
        }
    }
}
