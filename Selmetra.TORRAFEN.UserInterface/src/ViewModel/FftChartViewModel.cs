/*
 * Turns a block of samples into a one-sided amplitude spectrum and shows it in a SciChart series,
 * either as the amplitude at each frequency bin or as the amplitudes found at multiples of a
 * fundamental frequency. SetData is the entry point. It stores the period-based fundamental and
 * runs ComputeFft, which cleans the samples, transforms them with LomontFFT and records the peak
 * and the bin spacing. ChangeSpectrum then rebuilds the series and the axis bounds. DataBlock
 * holds the shared scalar results, and its FundFreq is read and overwritten by the detection-mode
 * selector, the manual entry command and ChangeSpectrum itself. Several chart properties do not
 * notify on their own, so ChangeSpectrum raises their change events and then resets the zoom.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.UserInterface.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lomont;
using Newtonsoft.Json;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using SciChart.Drawing;
using SciChart.Drawing.HighQualityRasterizer;
using SciChart.Drawing.HighSpeedRasterizer;
using TriggerDisableRegEx = Selmetra.TORRAFEN.AppSettings.AppSettings;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class FftChartViewModel : ViewModel
    {
        private readonly ILogger log = Log.ForContext<FftChartViewModel>();

        public FftDataBlockViewModel DataBlock { get; } = new FftDataBlockViewModel();

        #region View bindings

        /// <summary>
        /// Backing series for the chart. It is created once in the constructor, and ChangeSpectrum
        /// clears it and refills it in place.
        /// </summary>
        private IXyDataSeries<double, double> fftXyDataSeries;

        private DoubleRange xVisibleRange;
        private DoubleRange yVisibleRange;

        /// <summary>
        /// Base view bounds that ChangeSpectrum computes for the active mode and ZoomToBaseView
        /// applies whenever the zoom is reset.
        /// </summary>
        private double XminRangeValue { get; set; }
        private double XmaxRangeValue { get; set; }
        private double YminRangeValue { get; set; }
        private double YmaxRangeValue { get; set; }

        private Visibility testBtnVisibility;

        /// <summary>
        /// Starts with no unit; SetData replaces it with a provider built for the data's unit.
        /// </summary>
        private FftYAxisLabelProvider yAxisLabelProvider = new FftYAxisLabelProvider(null);

        private SelectedSpectrum selectedSpectrum;

        private double maxFftAmplitude;
        private double minFftAmplitude;
        /// <summary>
        /// Bin index of the largest amplitude, excluding bin 0. FindMinMaxAmplitude sets it, and
        /// the simple fundamental estimate in ChangeSpectrum uses it.
        /// </summary>
        private int indexOfMaxFftAmplitude;

        private readonly ObservableCollection<ComboBoxItemUnits> fundFreqUnitItems;
        private List<FundFreqDetectionItem> fundFreqDetectionItems;
        /// <summary>
        /// Upper limit for the harmonic loop in ChangeSpectrum. It is read from the registry and
        /// clamped by UpdateCountOfHarm to the number of spectrum bins.
        /// </summary>
        private int countOfHarm;
        
        /// <summary>
        /// Period-derived fundamental passed to SetData. It is kept so that choosing
        /// PeriodDetection again can restore it after other modes have overwritten
        /// DataBlock.FundFreq.
        /// </summary>
        private double fundFreqPeriod;
        private SelmetraUnit unit;

        private FundFreqDetectionItem selectedFundFreqDetectionItem;

        #endregion

        #region Properties

        public FftYAxisLabelProvider YAxisLabelProvider
        {
            get => yAxisLabelProvider;
            set => Set(ref yAxisLabelProvider, value);
        }

        /// <summary>
        /// FFT computing result
        /// </summary>
        private double[] FftResults { get; set; }

        /// <summary>
        /// If the fft window function is used to result
        /// </summary>
        private bool IsWindowFncEnabled { get; set; }

        /// <summary>
        /// Do not use RMS fasor for identification of FFT max result (simple method)
        /// </summary>
        private bool UseSimpleComputingOfFreqFund { get; set; }

        /// <summary>
        /// Copy of input data for FFT computing
        /// </summary>
        private double[] InputDataCopy { get; set; } 

        public ObservableCollection<ComboBoxItemUnits> FundFreqUnitItems => fundFreqUnitItems;
        public ComboBoxItemUnits SelectedFundFreqUnitItem { get; set; }

        public Visibility TestBtnVisibility
        {
            get { return testBtnVisibility; }
            set
            {
                testBtnVisibility = value;
                RaisePropertyChanged(nameof(TestBtnVisibility));
            }
        }

        /// <summary>
        /// These plain auto-properties raise no change event themselves. The view only sees new
        /// values when ChangeSpectrum or the SelectedFundFreqDetectionItem setter calls
        /// RaisePropertyChanged for them.
        /// </summary>
        public Visibility ManuallySetFundFreqVisibility { get; set; }
        public Visibility IsVisibleMaxCountOfHarm { get; set; }

        /// <summary>
        /// Method for zoom reset.
        /// </summary>
        public void ZoomToBaseView()
        {
            // The surface is first zoomed to fit the data, and then the explicit ranges replace
            // that fit with the bounds ChangeSpectrum prepared for the current mode.
            FftDataSeries.InvalidateParentSurface(RangeMode.ZoomToFit, true);
            XVisibleRange = new DoubleRange(XminRangeValue, XmaxRangeValue);
            YVisibleRange = new DoubleRange(YminRangeValue, YmaxRangeValue);
        }
        
        public bool EnableDirectX => TriggerDisableRegEx.AppRegistryEntries.IsDirectXEnabled;
        public bool EnableDowngradeException => TriggerDisableRegEx.AppRegistryEntries.IsRenderEngineDowngradeExceptionEnabled;
        public bool EnableImpossibleMode => TriggerDisableRegEx.AppRegistryEntries.IsImpossibleModeEnabled;
        /// <summary>
        /// Chooses the render surface type used as the fallback engine: the high-quality rasterizer
        /// when the registry flag is set, otherwise the high-speed one.
        /// </summary>
        public Type FallbackEngine
        {
            get
            {
                if (TriggerDisableRegEx.AppRegistryEntries.HighQualityFallbackEngine)
                    return typeof(HighQualityRenderSurface);
                return typeof(HighSpeedRenderSurface);
            }
        }

        public IXyDataSeries<double, double> FftDataSeries
        {
            get => fftXyDataSeries;
            set
            {
                fftXyDataSeries = value;
                RaisePropertyChanged(nameof(FftDataSeries));
            }
        }

        public DoubleRange XVisibleRange
        {
            get => xVisibleRange;
            set
            {
                xVisibleRange = value;
                RaisePropertyChanged(nameof(XVisibleRange));
            }
        }

        public DoubleRange YVisibleRange
        {
            get => yVisibleRange;
            set
            {
                yVisibleRange = value;
                RaisePropertyChanged(nameof(YVisibleRange));
            }
        }

        public string FftFundFreq => Translate(nameof(FftFundFreq));
        public string FftHarmonicsCount =>  Translate(nameof(FftHarmonicsCount));
        public string FftMode =>  Translate(nameof(FftMode));
        public string MaxCountOfHarmContent => Translate(nameof(MaxCountOfHarmContent));
        /// <summary>
        /// Shows the bin count of the last spectrum, or 0 before any computation. ChangeSpectrum
        /// refreshes it after each harmonics rebuild.
        /// </summary>
        public string MaxAvailableHarmCount => "( " + Translate(nameof(MaxAvailableHarmCount)) + $": {FftResults?.Length ?? 0} )";

        public string MaxCountOfHarm
        {
            get => countOfHarm.ToString();
            // Text that does not parse as an integer is ignored. A parsed value is clamped to the
            // bin count, and the chart is rebuilt only when the clamped value differs from the
            // current one; for example, entering 1000 with 512 bins stores 512.
            set
            {
                if (int.TryParse(value, out int ct))
                {
                    if (UpdateCountOfHarm(ct))
                    {
                        ChangeSpectrum();
                    }
                }
            }
        }

        public List<FundFreqDetectionItem> FundFreqDetectionItems => fundFreqDetectionItems;

        public FundFreqDetectionItem SelectedFundFreqDetectionItem
        {
            get => selectedFundFreqDetectionItem;
            set
            {
                try
                {
                    // A null value is ignored, and the chart is rebuilt only when Set reports that
                    // the selection actually changed.
                    if (value != null && Set(ref selectedFundFreqDetectionItem, value))
                    {
                        switch (value.Mode)
                        {
                            case FundFreqDetectionMode.PeriodDetection:
                                // Restores the fundamental derived from the signal period.
                                DataBlock.FundFreq = fundFreqPeriod;
                                break;
                            case FundFreqDetectionMode.Spectrum:
                                // Zero tells ChangeSpectrum to estimate the fundamental from the
                                // spectrum again.
                                DataBlock.FundFreq = 0;
                                break;
                            case FundFreqDetectionMode.Custom:
                            {
                                // Custom mode keeps the current fundamental and only fills the
                                // manual entry box. The chart is redrawn later by
                                // ApplyManuallySetOfFundFreq, so this branch returns before
                                // ChangeSpectrum.
                                UpdateManuallySetFundFreq();
                                ManuallySetFundFreqVisibility = Visibility.Visible;
                                return;
                            }
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        ManuallySetFundFreqVisibility = Visibility.Collapsed;
                        ChangeSpectrum();
                    }                 
                }
                finally
                {
                    // Runs on every path, including the early Custom return and a null value,
                    // because ManuallySetFundFreqVisibility does not notify on its own.
                    RaisePropertyChanged(nameof(ManuallySetFundFreqVisibility));
                }                        
            }
        }

        public int XAxisMaxAutoTick { get; set; }
        public string XAxisTitle { get; set; }

        public string YAxisTitle
        {
            get
            {
                // Appends the unit's string form in square brackets when SetData supplied a unit.
                string title = Translate("FftAmplitude");
                if (!(unit is null))
                    title += $" [{unit}]";
                return title;
            }            
        }

        public string FftHarmonicsMode => Translate(nameof(FftHarmonicsMode));
        public string FftSpectrumMode => Translate(nameof(FftSpectrumMode));
        
        public string ApplyTxt => Translate(nameof(ApplyTxt));
        public string ManuallySetFundFreq { get; set; }
        #endregion

        #region Data computing

        /// <summary>
        /// Method for data set. Primary method called from UI.
        /// </summary>
        /// <param name="aSamples">Samples data</param>
        /// <param name="aFundFreqPeriod">Period of the fundamental frequency, if 0 custom is required and should be set later</param>
        /// <param name="aUnit">Physical unit for DC</param>
        public void SetData(SamplesXY aSamples, double aFundFreqPeriod, SelmetraUnit aUnit)
        {
            // FundFreq is set before ComputeFft so that the first ChangeSpectrum pass uses a
            // nonzero period-based value, while a value of 0 lets that pass estimate the
            // fundamental from the peak.
            fundFreqPeriod = aFundFreqPeriod;
            unit = aUnit;

            // NumberOfSamples must be set before ComputeFft, because that method sizes its copy of
            // the samples from it. Array.Copy throws if Size exceeds the length of YValues.
            DataBlock.NumberOfSamples = aSamples.Size;
            DataBlock.FundFreq = aFundFreqPeriod;
            DataBlock.DcUnit = aUnit;
            
            ComputeFft(aSamples.XResolution, aSamples.YValues, 0);
            // Setting this property rebuilds the chart again in harmonics mode.
            CheckedRbSpectrum = SelectedSpectrum.Harmonics;
            
            YAxisLabelProvider = new FftYAxisLabelProvider(aUnit);
            
            // Without a period-based fundamental, the PeriodDetection choice is left out and the
            // list starts with Spectrum.
            if (aFundFreqPeriod != 0)
            {
                fundFreqDetectionItems = new List<FundFreqDetectionItem>
                {
                    new FundFreqDetectionItem(FundFreqDetectionMode.PeriodDetection),
                    new FundFreqDetectionItem(FundFreqDetectionMode.Spectrum),
                    new FundFreqDetectionItem(FundFreqDetectionMode.Custom)
                };
            }
            else
            {
                fundFreqDetectionItems = new List<FundFreqDetectionItem>
                {
                    new FundFreqDetectionItem(FundFreqDetectionMode.Spectrum),
                    new FundFreqDetectionItem(FundFreqDetectionMode.Custom)
                };
            }

            // Selecting the first item applies its mode to DataBlock.FundFreq and rebuilds the
            // chart.
            SelectedFundFreqDetectionItem = fundFreqDetectionItems.First();
            RaisePropertyChanged(nameof(FundFreqDetectionItems));
        }

        public void CopyFftDataToClipboard()
        {
            StringBuilder sb = new StringBuilder();
            // Header lines are written as label,value pairs in invariant culture, so the decimal
            // separator is always a dot. A blank gap follows, then one amplitude per line in bin
            // order.
            sb.AppendLine(Translate("FftFrequencyResolution") + "," + DataBlock.FreqResolution.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(Translate("FftFundFreq") + "," + DataBlock.FundFreq.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(Translate("FftSampleRate") + "," + DataBlock.SampleRate.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(Translate("FftDc") + "," + DataBlock.Dc.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(Translate("FftNumberOfSamples") + "," + DataBlock.NumberOfSamples.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("\n");
            sb.AppendLine(string.Join("\n", FftResults.Select(t=>t.ToString(CultureInfo.InvariantCulture))));
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Text, sb);
        }

        /// <summary>
        /// Start the computing of FFT
        /// </summary>
        /// <param name="xResolution">X resolution ie. 1/samplerate </param>
        /// <param name="sourceData">Input data from Samples data</param>
        /// <param name="startIndex">Start offset from array start</param>
        private void ComputeFft(double xResolution, double[] sourceData, int startIndex)
        {
            // Copies exactly NumberOfSamples values starting at startIndex, so the caller must set
            // DataBlock.NumberOfSamples first.
            double[] inputData = new double[DataBlock.NumberOfSamples];
            Array.Copy(sourceData, startIndex, inputData, 0, DataBlock.NumberOfSamples);

            // Each NaN or infinite sample is replaced by the last finite value before it, or by 0
            // at the start. For example, NaN, 2, Infinity, NaN, 5 becomes 0, 2, 2, 2, 5.
            if (double.IsNaN(inputData[0]) || double.IsInfinity(inputData[0]))
                inputData[0] = 0;

            double prev = inputData[0];

            for (int i = 1; i < inputData.Length; i++)
            {
                if (double.IsNaN(inputData[i]) || double.IsInfinity(inputData[i]))
                {
                    inputData[i] = prev;
                    continue;
                }

                prev = inputData[i];
            }

            // The constructor disables this, so by default the unweighted samples are transformed.
            if (IsWindowFncEnabled)
            {
                double[] hammingCurve = CreateHanningCurve(DataBlock.NumberOfSamples);

                for (int i = 0; i < DataBlock.NumberOfSamples; i++)
                    inputData[i] = inputData[i] * hammingCurve[i];
            }

            // The copy is passed because the transform overwrites its input array in place.
            FftResults = ComputeSpectrum(inputData);

            // Must run before ChangeSpectrum, which reads the peak index and the maximum this call
            // stores.
            FindMinMaxAmplitude();

            // For example, a resolution of 0.0001 s gives a sample rate of 10000 Hz, and 1000
            // samples then give 10 Hz between bins.
            DataBlock.SampleRate = 1/xResolution;
            DataBlock.FreqResolution = DataBlock.SampleRate /DataBlock.NumberOfSamples;
            DataBlock.Dc = FftResults[0];

            // FreqResolution is set above because ChangeSpectrum uses it to locate harmonics and
            // to place frequency values.
            ChangeSpectrum();
        }

        /// <summary>
        /// Computing algorithm
        /// </summary>
        private double[] ComputeSpectrum(double[] inputData)
        {
            var lomFft = new LomontFFT();
            lomFft.A = -1;
            lomFft.RealFFT(inputData, true);
            
            // Result of LomontFFT
            // inputData contains sequence with complex components [0] real, [1] imaginary, [2] real, [3] imaginary, etc.
            // the result is symmetrical - we need only the first half of elements
            int size = inputData.Length / 2; // half Samples Data set; 
            // There is one magnitude per complex pair, so 1024 samples give 512 bins.
            double[] fftRes = new double[size];
            
            // For example, a pair with real part 0.3 and imaginary part 0.4 has magnitude 0.5 and
            // is stored as 1.0.
            for (int i = 0; i < size; i++)
            {
                double real = inputData[2*i];
                double imag = inputData[2*i+1];
                // \/2 conversion from RMS2Peak
                fftRes[i] = Math.Sqrt(real*real+imag * imag) * 2;
            }

            return fftRes;
        }

        /// <summary>
        /// Loads a JSON test file holding a resolution and a sample array, and runs the same
        /// ComputeFft path as SetData without changing the fundamental or the unit.
        /// </summary>
        private void Test()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "FFT test data (*.json)|*.json|All files|*.*",
                FilterIndex = 1,
                Multiselect = false
            };

            var result = openFileDialog.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK && openFileDialog.FileNames.Length == 0)
                return;

            using(var sr = new System.IO.StreamReader(openFileDialog.FileName))
            {
                var res = JsonConvert.DeserializeObject<FftTestDataDef>(sr.ReadToEnd());
                if (!(res is null))
                {
                    // The sample count is taken from the file, so ComputeFft copies the whole
                    // array.
                    DataBlock.NumberOfSamples = res.SampleData.Length;
                    ComputeFft(res.Resolution, res.SampleData, 0);
                }                    
            }
        }
        #endregion

        public FftChartViewModel()
        {
            TestBtnVisibility = Visibility.Collapsed;

            // The initial harmonic limit comes from the registry; UpdateCountOfHarm later clamps
            // it to the bin count.
            countOfHarm = AppSettings.AppSettings.AppRegistryEntries.CountOfHarmonics;

            fftXyDataSeries = new XyDataSeries<double, double>();
            
            IsWindowFncEnabled = false;
            // Simple mode takes the fundamental from the highest bin; the other branch in
            // ChangeSpectrum uses a harmonic product spectrum.
            UseSimpleComputingOfFreqFund = true;

            ManuallySetFundFreqVisibility = Visibility.Collapsed;

            // --------------------------------------------------------------
            // FFT units
            // --------------------------------------------------------------
            fundFreqUnitItems = new ObservableCollection<ComboBoxItemUnits>();
            string uSymbol = "Hz";

            // Each entry's exponent scales manual input in ApplyManuallySetOfFundFreq, and its
            // prefix id lets UpdateManuallySetFundFreq select the matching entry.
            fundFreqUnitItems.Add(new ComboBoxItemUnits(uSymbol, 0, string.Empty, UnitPrefixId.None));
            fundFreqUnitItems.Add(new ComboBoxItemUnits(uSymbol, 3, "k", UnitPrefixId.Kilo));
            fundFreqUnitItems.Add(new ComboBoxItemUnits(uSymbol, 6, "M", UnitPrefixId.Mega));
            fundFreqUnitItems.Add(new ComboBoxItemUnits(uSymbol, 9, "G", UnitPrefixId.Giga));
        }


        #region Commands

        /// <summary>
        /// Each access builds a new RelayCommand instance.
        /// </summary>
        public RelayCommand ExpandCommand => new RelayCommand(() => { });
        public RelayCommand CollapseCommand => new RelayCommand(() => { });
        public RelayCommand BtnTestCommand => new RelayCommand(Test);
        public RelayCommand ApplyFreqSettingsCmd => new RelayCommand(ApplyManuallySetOfFundFreq);
        #endregion

        #region Events

        public SelectedSpectrum CheckedRbSpectrum
        {
            get => selectedSpectrum;
            set
            {
                // Any assignment, even of the same value, rebuilds the chart.
                selectedSpectrum = value;
                ChangeSpectrum();
                RaisePropertyChanged(nameof(CheckedRbSpectrum));
            }
        }
        #endregion

        private void ChangeSpectrum()
        {
            fftXyDataSeries.Clear();

            // Zero means the fundamental is still unknown. It is estimated here and written back,
            // so later calls reuse it until a mode change resets it to 0.
            if (DataBlock.FundFreq == 0)
            {
                if (UseSimpleComputingOfFreqFund)
                {
                    // For example, a peak at bin 5 with 10 Hz resolution gives 50 Hz.
                    DataBlock.FundFreq = indexOfMaxFftAmplitude * DataBlock.FreqResolution;
                }
                else
                {
                    DataBlock.FundFreq = GetIndexOfMaxAmplFromHps(FftResults) * DataBlock.FreqResolution;
                }

            }
                
            if(selectedSpectrum == SelectedSpectrum.Harmonics)
            {
                int harm = 1;
                double yMax = Double.MinValue;
                // A bin matches a harmonic when its frequency lies within just under half a bin of
                // the target, so at most one bin can match each harmonic.
                double checkFreqDiff = DataBlock.FreqResolution * 0.4999;
                // Bins are scanned upward from 1, and harm advances after each match; the loop
                // ends once harm reaches countOfHarm. With 10 Hz bins and a 50 Hz fundamental,
                // bins 5, 10 and 15 match harmonics 1, 2 and 3. With a 52 Hz fundamental, bins 5,
                // 10 and 16 match, being 2, 4 and 4 Hz off.
                for (int i = 1; i < FftResults.Length && harm < countOfHarm; i++)
                {
                    double freqDiff = Math.Abs((DataBlock.FreqResolution * i) - (DataBlock.FundFreq * harm));
                    if (freqDiff < checkFreqDiff)
                    {
                        // X is the harmonic number, not a frequency.
                        fftXyDataSeries.Append(harm++, FftResults[i]);
                        if (yMax < FftResults[i])
                            yMax = FftResults[i];
                    }
                }

                XminRangeValue = -0.4;
                XmaxRangeValue = harm + 1;
                // The tick count is the number of harmonics plus one, capped at 20; for example,
                // harm 8 gives 9 and harm 30 gives 20.
                XAxisMaxAutoTick = harm + 1 < 20 ? (harm + 1) : 20;
                YminRangeValue = 0;
                YmaxRangeValue = yMax * 1.1;
                IsVisibleMaxCountOfHarm = Visibility.Visible;
                XAxisTitle = Translate("FftHarmonicsMode") + " [-]";

                // The stored limit is clamped after the loop; the raised change event updates the
                // entry box without another rebuild.
                if(countOfHarm > FftResults.Length)
                {
                    UpdateCountOfHarm(FftResults.Length);
                }
                RaisePropertyChanged(nameof(MaxAvailableHarmCount));
            }

            if (selectedSpectrum == SelectedSpectrum.Real)
            {
                int ind = 0;
                for (; ind < FftResults.Length; ind++)
                {
                    fftXyDataSeries.Append(DataBlock.FreqResolution * ind, FftResults[ind]);
                }

                // Starting just below zero keeps the 0 Hz bin inside the visible range.
                XminRangeValue = -DataBlock.FreqResolution * 0.4999;
                XmaxRangeValue = FftResults.Length * DataBlock.FreqResolution;
                YminRangeValue = 0;
                YmaxRangeValue = maxFftAmplitude * 1.1;
                IsVisibleMaxCountOfHarm = Visibility.Collapsed;
                XAxisTitle = Translate("Frequency") + " [Hz]";
                // After the loop, ind equals the bin count, so the tick count is the bin count
                // capped at 20.
                XAxisMaxAutoTick = ind < 20 ? ind : 20;
            }

            // The series name follows the amplitude title, including its unit.
            FftDataSeries.SeriesName = YAxisTitle;

            RaisePropertyChanged(nameof(FftDataSeries));
            RaisePropertyChanged(nameof(XAxisTitle));
            RaisePropertyChanged(nameof(YAxisTitle));
            RaisePropertyChanged(nameof(IsVisibleMaxCountOfHarm));
            RaisePropertyChanged(nameof(XAxisMaxAutoTick));
            // Runs last so that the bounds computed above for the active mode are applied.
            ZoomToBaseView();
        }

        /// <summary>
        /// Builds a symmetric raised-cosine window with output[0] left at 0. Index i+1 is computed
        /// and mirrored to a position counting down from size-2. For size 8, indices 1, 2 and 3 are
        /// computed and copied to 6, 5 and 4, while 0 and 7 stay 0.
        /// </summary>
        private double[] CreateHanningCurve(int size)
        {
            double[] output = new double[size];
            int upperPole = size / 2 - 1;
            int lowerPole = size - 2;
            for (int i = 0; i < upperPole; i++)
            {
                output[i+1] = 0.5 * ( 1 - Math.Cos(2 * Math.PI * (i+1) / size));
                output[lowerPole--] = output[i+1];
            }
            return output;
        }

        /// <summary>
        /// Multiplies each bin by the bins at 2, 3, 4 and 5 times its index, so a bin whose
        /// multiples are also strong gets the largest product. Returns the index of that bin,
        /// skipping bin 0.
        /// </summary>
        private int GetIndexOfMaxAmplFromHps(double[] data)
        {
            double[] hpsX2 = DownSampling(data, 2);
            double[] hpsX3 = DownSampling(data, 3);
            double[] hpsX4 = DownSampling(data, 4);
            double[] hpsX5 = DownSampling(data, 5);

            // The length is taken from the 5x downsampled copy, the shortest array, so every array
            // can be indexed at i. With 10 bins only index 1 is evaluated, as
            // data[1]*data[2]*data[3]*data[4]*data[5].
            double[] outputData = new double[hpsX5.Length];
            double max = Double.MinValue;
            int maxIndex = -1;
            for (int i = 1; i < outputData.Length; i++)
            {
                outputData[i] = data[i] * hpsX2[i] * hpsX3[i] * hpsX4[i] * hpsX5[i];

                if (outputData[i] > max)
                {
                    max = outputData[i];
                    maxIndex = i;
                }
            }
            
            return maxIndex;
        }

        /// <summary>
        /// Keeps every n-th element starting at 0 and returns ceil(length/n) values; 10 values with
        /// n = 3 give elements 0, 3, 6 and 9.
        /// </summary>
        private double[] DownSampling(double[] data, int n)
        {
            double[] outputData = new double[Convert.ToInt32(Math.Ceiling(data.Length * (1d) / n))];
            for (int i = 0; i < outputData.Length; i++)
            {
                outputData[i] = data[i * n];
            }

            return outputData;
        }

        private void FindMinMaxAmplitude()
        {
            maxFftAmplitude = Double.MinValue;
            minFftAmplitude = Double.MaxValue;

            // Starts at 1 so the DC bin never counts as the peak. Because the comparison is
            // strict, only the first of several equal maxima is kept.
            for (int i = 1; i < FftResults.Length; i++)
            {
                double val = FftResults[i];
                if (val > maxFftAmplitude)
                {
                    maxFftAmplitude = val;
                    indexOfMaxFftAmplitude = i;
                }

                if (val < minFftAmplitude)
                    minFftAmplitude = val;
            }
        }

        private void ApplyManuallySetOfFundFreq()
        {
            // The text is parsed in the current culture and then scaled by the selected prefix.
            if (Double.TryParse(ManuallySetFundFreq, NumberStyles.Number, CultureInfo.CurrentCulture, out double result))
            {
                // For example, 1.5 with the kHz entry (exponent 3) becomes 1500 Hz.
                result *= Math.Pow(10, SelectedFundFreqUnitItem.Exponent);

                // Differences of 0.0001 Hz or less count as no change and do not redraw.
                if (Math.Abs(result - DataBlock.FundFreq) > 0.0001)
                {
                    log.Verbose($"Setting new custom FFT fundamental frequency (value: {result}");

                    DataBlock.FundFreq = result;
                    // The backing field is set directly so that ChangeSpectrum runs once below
                    // instead of also running through the CheckedRbSpectrum setter; the change
                    // event is raised afterwards.
                    selectedSpectrum = SelectedSpectrum.Harmonics;
                    ChangeSpectrum();
                    RaisePropertyChanged(nameof(CheckedRbSpectrum));
                }
            }
            else
            {
                log.Warning("Wrong input value for FFT manually setting the fundamental frequency (value: " +
                            ManuallySetFundFreq + ").");
            }

            // Runs on every outcome, including a parse failure, so the entry box is rewritten from
            // the current DataBlock.FundFreq.
            UpdateManuallySetFundFreq();
        }

        /// <summary>
        /// Because of rounding in UI needs to set ManuallySetFundFreq after tab is changed - so the rounding is not in confilct with real value
        /// </summary>
        private void UpdateManuallySetFundFreq()
        {
            Number numVal = Number.Beauty(DataBlock.FundFreq, SelmetraUnit.For(SelmetraUnitId.Frequency));
            ManuallySetFundFreq = numVal.PrefixedValueString;
            RaisePropertyChanged(nameof(ManuallySetFundFreq));
            
            // Selects the unit entry whose prefix id matches the formatted value's prefix; if none
            // matches, the previous selection stays.
            foreach (var unitItem in fundFreqUnitItems)
            {
                if (unitItem.UnitId.Equals(numVal.Prefix.Id))
                {
                    SelectedFundFreqUnitItem = unitItem;
                    RaisePropertyChanged(nameof(SelectedFundFreqUnitItem));
                    break;
                }
            }
        }

        private bool UpdateCountOfHarm(int value)
        {
            // The limit is the bin count, or 0 before any spectrum exists. The method returns true
            // only when the stored value actually changed.
            int max = FftResults?.Length ?? 0;
            if (value > max)
                value = max;

            if (value != countOfHarm)
            {
                countOfHarm = value;
                RaisePropertyChanged(nameof(MaxCountOfHarm));
                return true;
            }
            return false;
        }
    }
}
