/*
 * Fills a read-only panel describing the waveform whose chart series is selected: its name,
 * timestamp, axis titles, the y value at the vertical middle of the view, x-origin labels, how
 * many samples lie in the visible x range, and its min and max y. Update asks Update1 to gather
 * everything from the chart and falls back to Reset's placeholder text when nothing is selected or
 * the waveform lacks an x zero, timestamp or sample count. Two inline editors, opened by the edit
 * commands, let the user type a new mid-view y value or a new y scale. Their content setters apply
 * the value to the selected waveform's y axis and close the editor. Lock and unlock commands
 * toggle the selected waveform's y-scale lock, and IsYScaleLocked is re-raised after updates,
 * edits and zoom resets so bindings re-read it.
 */
using System;
using System.Linq;
using SciChart.Data.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Visuals.RenderableSeries;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class AnalyzeDataBlockViewModel : ViewModel
    {
        readonly ILogger log = Log.ForContext<AnalyzeDataBlockViewModel>();
        /// <summary>
        /// Chart supplied once by the constructor; every series, waveform and axis read or write in
        /// this class goes through it.
        /// </summary>
        private readonly Components.SciChart sciChart;

        public AnalyzeDataBlockViewModel(Components.SciChart sciChart)
        {
            this.sciChart = sciChart;
        }

        public void Update()
        {
            // Each early false return in Update1 comes before any property is written, so Reset
            // then replaces whatever an earlier selection left in the panel.
            if (!Update1()) Reset();
            // IsYScaleLocked is computed rather than stored, so its change has to be raised by
            // hand for the lock buttons to refresh.
            RaisePropertyChanged(nameof(IsYScaleLocked));
        }

        public bool Update1()
        {
            // If several series are selected, only the first one is described.
            var series = sciChart.RenderableSeries.FirstOrDefault(b => b.IsSelected);
            if (series == null) return false;
            var wave = sciChart.Waveforms.Single(b => b.Series.Contains(series)); // Can throw exception
            if (!wave.Waveform.GetRawXZero().HasValue) {
                log.Warning("XZero not set");
                return false;
            }
            if (!(wave.Waveform.TimeStamp is {} timeStamp)) {
                log.Warning("TimeStamp not set");
                return false;
            }
            if (!(wave.Waveform.NumberOfSamples is {} numberOfSamples)) {
                log.Warning("NumberOfSamples not set");
                return false;
            }
            var numberOfSamples1 = (double)numberOfSamples;
            var yUnit = wave.Waveform.YUnitOrNone();
            var yUnit1 = yUnit.ToString();

            var xRange = sciChart.XAxis.VisibleRange;
            // The visible x range is turned into sample indices: RoundUp gives the first sample at
            // or right of the left edge, RoundDown the last at or left of the right edge, so only
            // samples inside the view are counted, e.g. indices 10 to 19 give 19 - 10 + 1 = 10.
            var selectedEvenStart = series.DataSeries.FindIndex(xRange.Min, SearchMode.RoundUp);
            var selectedEvenStop = series.DataSeries.FindIndex(xRange.Max, SearchMode.RoundDown);
            var xSizeSelected = selectedEvenStop - selectedEvenStart + 1;

            var yAxis = wave.YAxisOwnedOrReferenced;
            // Before the y axis has a visible range, its maximum range stands in for it.
            var yAxisRange = yAxis.VisibleRange ?? yAxis.GetMaximumRange();
            // Midpoint of the shown y range, e.g. a view from -2 to 6 gives 2.
            var yAt50 = ((double)yAxisRange.Min + (double)yAxisRange.Max) / 2;

            Name = CreateName(wave);
            Date = timeStamp.ToShortDateString();
            Time = timeStamp.ToLongTimeString();
            var xAxisTitle = sciChart.XAxis.AxisTitle;
            XScale = xAxisTitle;
            YScale = wave.YScale;
            Yat50 = Number.Beauty(yAt50, yUnit);
            var xZero = wave.Waveform.GetRawXZero();
            // xZero was checked above, so GetValueOrDefault only unwraps it; it is paired with the
            // waveform's x unit to form a high-resolution offset.
            var xAt0 = new TimeSpanHiRes(xZero.GetValueOrDefault(), wave.Waveform.XUnitOrNone());
            Xat0ShortLabel = xAt0.ToString(TimeSpanHiRes.StringType.Short);
            // The long label adds that offset to the waveform's timestamp to give an absolute
            // time.
            Xat0LongLabel = new DateTimeHiRes(wave.Waveform.TimestampOrDefault, xAt0).ToString(false);
            // With the custom "###" format a count of 0 formats as an empty string, because #
            // prints no insignificant zeros.
            XSizeSelected = string.Format("{0:###}", xSizeSelected);
            XSizeTotal = "(" + numberOfSamples1 + ")";

            // A NaN minimum or maximum goes to the converter's NaN formatting instead of
            // SmartNumber.
            if (float.IsNaN(wave.SamplesXYy.MinMaxY.Max)) MaximumValue = UnitConverter.CreateFormattedValue(double.NaN);
            else MaximumValue = SmartNumber.GetString2020(wave.SamplesXYy.MinMaxY.Max, yUnit1, true, false);

            if (float.IsNaN(wave.SamplesXYy.MinMaxY.Min)) MinimumValue = UnitConverter.CreateFormattedValue(double.NaN);
            else MinimumValue = SmartNumber.GetString2020(wave.SamplesXYy.MinMaxY.Min, yUnit1, true, false);
            return true;
        }

        private string name;
        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Calibrator and DMM trace kinds are named "Input " plus the channel label, or "-" when no
        /// channel is known; Ethernet and network-side kinds are named by one-based side index,
        /// e.g. SideIndex 0 gives "1"; any other kind logs an error and gets an empty name. A
        /// waveform that only references another waveform's y axis has " (ref) " appended.
        /// </summary>
        private string CreateName(SciWaveform wave)
        {
            var traceId = wave.Waveform.TraceIdEnum();
            string name;
            switch (traceId)
            {
                case SelmetraWaveformID.CalibratorCurrentA:
                case SelmetraWaveformID.CalibratorCurrentB:
                case SelmetraWaveformID.CalibratorOutput:
                case SelmetraWaveformID.CalibratorSense:
                case SelmetraWaveformID.CalibratorVoltageA:
                case SelmetraWaveformID.CalibratorVoltageB:
                case SelmetraWaveformID.CalibratorVoltageHighSense:
                case SelmetraWaveformID.CalibratorVoltageLowSense:
                case SelmetraWaveformID.CalibratorReference:
                case SelmetraWaveformID.DmmCalibration:
                case SelmetraWaveformID.DmmCopy:
                case SelmetraWaveformID.DmmData:
                case SelmetraWaveformID.DmmFrequency:
                case SelmetraWaveformID.DmmFrequencyRef:
                case SelmetraWaveformID.DmmInputCalibration:
                case SelmetraWaveformID.DmmInput:
                case SelmetraWaveformID.DmmReference:
                    name = "Input " + (wave.Waveform.ChannelEnum()?.GetLabel() ?? "-");
                    break;
                case SelmetraWaveformID.EthernetCopy:
                case SelmetraWaveformID.EthernetData:
                case SelmetraWaveformID.EthernetReference:
                case SelmetraWaveformID.EthernetCalibration:
                case SelmetraWaveformID.NetworkSideA:
                case SelmetraWaveformID.NetworkSideB:
                    name = (wave.SideIndex + 1).ToString();
                    break;
                default:
                    log.Error($"waveform is not set {traceId}");
                    name = string.Empty;
                    break;
            }
            if (wave.YAxisOwned == null) name += " (ref) ";
            return name;
        }

        private string maximumValue;
        public string MaximumValue
        {
            get => maximumValue;
            set
            {
                maximumValue = value;
                RaisePropertyChanged();
            }
        }

        private string minimumValue;
        public string MinimumValue
        {
            get => minimumValue;
            set
            {
                minimumValue = value;
                RaisePropertyChanged();
            }
        }

        private string date;
        public string Date
        {
            get => date;
            set
            {
                date = value;
                RaisePropertyChanged();
            }
        }

        private string time;
        public string Time
        {
            get => time;
            set
            {
                time = value;
                RaisePropertyChanged();
            }
        }

        private YScale yScale;
        public YScale YScale
        {
            get => yScale;
            // MvvmLight's Set raises a change only when the value differs, unlike the hand-written
            // setters above, which raise on every assignment.
            set => Set(ref yScale, value);
        }

        private Number yat50;
        public Number Yat50
        {
            get => yat50;
            set => Set(ref yat50, value);
        }

        private string xat0ShortLabel;
        public string Xat0ShortLabel
        {
            get => xat0ShortLabel;
            set => Set(ref xat0ShortLabel, value);
        }

        private string xat0LongLabel;
        public string Xat0LongLabel
        {
            get => xat0LongLabel;
            set => Set(ref xat0LongLabel, value);
        }

        private string xScale;
        public string XScale
        {
            get => xScale;
            set => Set(ref xScale, value);
        }

        private string xSizeSelected;
        public string XSizeSelected
        {
            get => xSizeSelected;
            set
            {
                xSizeSelected = value;
                RaisePropertyChanged();
            }
        }

        private string xSizeTotal;
        public string XSizeTotal
        {
            get => xSizeTotal;
            set
            {
                xSizeTotal = value;
                RaisePropertyChanged();
            }
        }

        private string yat50TextBoxContent;
        /// <summary>
        /// Acts as the commit of the inline y-at-50 editor and always closes it. Only a changed,
        /// parseable number is applied: the selected waveform's y axis is re-centred on the new
        /// value with its span kept. Unparseable text just closes the editor, and the text is
        /// stored either way.
        /// </summary>
        public string Yat50TextBoxContent
        {
            get => yat50TextBoxContent;
            set
            {
                // Reset hides the editor before assigning empty text, so that assignment returns
                // here and neither moves the axis nor clears the stored text.
                if (!Yat50TextBoxVisible) return;
                Yat50TextBoxVisible = false;
                if (value != yat50TextBoxContent && double.TryParse(value, out var value1))
                {
                    // The waveform is found through its selected series, whereas the lock commands
                    // use the waveform's own IsSelected.
                    var wave = sciChart.Waveforms.SingleOrDefault(b => b.Series.Any(s => s.IsSelected));
                    if (wave != null)
                    {
                        // The typed number goes through Yat50's SetPrefixedValue, matching the
                        // prefixed form EditYat50Command put in the box.
                        var yAt50 = Yat50.SetPrefixedValue(value1);
                        // prevent ranging the y axis
                        var viewRange = (DoubleRange)wave.YAxisOwnedOrReferenced.VisibleRange;
                        // Keeps the current span around the new centre, e.g. a view from -2 to 6
                        // (span 8) re-centred on 10 becomes 6 to 14.
                        var range = new DoubleRange(yAt50.Value - viewRange.Diff / 2, yAt50.Value + viewRange.Diff / 2);
                        wave.YAxisOwnedOrReferenced.VisibleRange = range;
                        Yat50 = yAt50;
                    }
                }
                yat50TextBoxContent = value;
                RaisePropertyChanged();
            }
        }

        private bool yat50TextBoxVisible;
        public bool Yat50TextBoxVisible
        {
            get => yat50TextBoxVisible;
            set
            {
                yat50TextBoxVisible = value;
                RaisePropertyChanged();
            }
        }

        private bool yScaleTextBoxVisible;
        public bool YScaleTextBoxVisible
        {
            get => yScaleTextBoxVisible;
            set
            {
                yScaleTextBoxVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Toggles the editor. Assigning the property here would return early because the editor is
        /// still hidden, so the field is written and its change raised by hand before the box is
        /// shown.
        /// </summary>
        public RelayCommand EditYat50Command => new RelayCommand(() =>
        {
            if (Yat50TextBoxVisible) Yat50TextBoxVisible = false;
            else
            {
                yat50TextBoxContent = Yat50.PrefixedValueString;
                RaisePropertyChanged(nameof(Yat50TextBoxContent));
                Yat50TextBoxVisible = true;
            }
        });

        /// <summary>
        /// Same toggle for the y-scale editor; it can execute only while the selected waveform's
        /// scale is unlocked.
        /// </summary>
        public RelayCommand EditYScaleCommand => new RelayCommand(() =>
        {
            if (YScaleTextBoxVisible) YScaleTextBoxVisible = false;
            else
            {
                yScaleTextBoxContent = YScale.Number.PrefixedValueString;
                RaisePropertyChanged(nameof(YScaleTextBoxContent));
                YScaleTextBoxVisible = true;
            }
        }, () => !IsYScaleLocked);

        /// <summary>
        /// False when no waveform is selected or it has no YScale; SingleOrDefault throws if more
        /// than one waveform is selected.
        /// </summary>
        public bool IsYScaleLocked => sciChart.Waveforms.SingleOrDefault(b => b.IsSelected)?.YScale?.IsLocked ?? false;
        /// <summary>
        /// Locking also closes the y-scale editor; unlocking leaves the editor closed.
        /// </summary>
        public RelayCommand LockYScaleCommand => new RelayCommand(() =>
        {
            var wave = sciChart.Waveforms.SingleOrDefault(b => b.IsSelected);
            if (wave != null)
            {
                wave.YScale.IsLocked = true;
                RaisePropertyChanged(nameof(IsYScaleLocked));
                YScaleTextBoxVisible = false;
            }
        });

        public RelayCommand UnlockYScaleCommand => new RelayCommand(() =>
        {
            var wave = sciChart.Waveforms.SingleOrDefault(b => b.IsSelected);
            if (wave != null)
            {
                wave.YScale.IsLocked = false;
                RaisePropertyChanged(nameof(IsYScaleLocked));
            }
        });

        /// <summary>
        /// FormatString(0) yields "0.0", which becomes the placeholder for every plain text field;
        /// the x-origin labels are emptied and Yat50 becomes a NaN number with no unit.
        /// </summary>
        public void Reset()
        {
            var ds = FormatString(0);
            Name = ds;
            Date = ds;
            Time = ds;
            XScale = ds;
            YScale = YScale.Dummy;
            Yat50 = new Number(double.NaN, null, null);
            Yat50TextBoxVisible = false;
            Yat50TextBoxContent = string.Empty;
            Xat0ShortLabel = string.Empty;
            Xat0LongLabel = string.Empty;
            XSizeSelected = ds;
            XSizeTotal = ds;
            MaximumValue = ds;
            MinimumValue = ds;
        }

        /// <summary>
        /// NaN gives "---"; any other value gets one decimal place in the current culture, e.g.
        /// 2.36 gives "2.4".
        /// </summary>
        private string FormatString(double value)
        {
            var format = "{0:0.0}";
            if (double.IsNaN(value)) return "---";
            return string.Format(format, value);
        }

        private string yScaleTextBoxContent;
        /// <summary>
        /// Commit of the inline y-scale editor, always closing it. A changed, parseable number
        /// builds a new scale through ChangePrefixedValue, locks it and applies it to the selected
        /// waveform together with the x axis; the box text then becomes the scale's prefixed unit,
        /// not the typed number. Text that fails to parse or is unchanged is not stored.
        /// </summary>
        public string YScaleTextBoxContent
        {
            get => yScaleTextBoxContent;
            set
            {
                if (!YScaleTextBoxVisible) return;
                YScaleTextBoxVisible = false;
                if (value != yScaleTextBoxContent && double.TryParse(value, out var value1))
                {
                    var wave = sciChart.Waveforms.SingleOrDefault(b => b.Series.Any(s => s.IsSelected));
                    if (wave != null)
                    {
                        var yScale = YScale.ChangePrefixedValue(value1);
                        yScale.IsLocked = true;
                        wave.SetYScale(sciChart.XAxis, yScale);  
                        yScaleTextBoxContent = yScale.Number.PrefixedUnit;
                    }
                }
                // Applying a scale locks it, so the lock state is re-raised even when nothing was
                // applied.
                RaisePropertyChanged(nameof(IsYScaleLocked));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Re-raises IsYScaleLocked so bindings re-read the selected waveform's lock after a zoom
        /// reset.
        /// </summary>
        public void OnZoomReset()
        {
            RaisePropertyChanged(nameof(IsYScaleLocked));
        }
    }
}
