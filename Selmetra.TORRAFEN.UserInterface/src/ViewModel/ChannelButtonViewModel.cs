/*
 * Backs one channel button that stands for a group of waveforms sharing one y axis. The
 * constructor requires the first waveform to own that y axis and no other waveform to own one, and
 * the button shown is that owner's channel button. PressedCommand shows or hides every waveform's
 * series and y axis according to the check state, and each axis command clears the owner's y-scale
 * lock before reshaping its axis. RaisePropertiesChanged refreshes the bound values after the
 * underlying button or the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Model;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class ChannelButtonViewModel : ViewModelBase
    {
        private readonly NumericAxis xAxis;
        private readonly IReadOnlyCollection<SciWaveform> waveforms;
        private readonly ChannelButton button;
        private bool mouseOver;

        /// <summary>
        /// Plain property without change notification; it is read only when PressedCommand runs.
        /// </summary>
        public bool AxesChecked { get; set;}

        public ChannelButtonViewModel(NumericAxis xAxis, IReadOnlyCollection<SciWaveform> waveforms, bool axesChecked)
        {
            var wave = waveforms.FirstOrDefault();
            // The null-conditional check also rejects an empty collection, so First below always
            // has an element.
            if (wave?.YAxisOwned == null) throw new ArgumentException("first waveform must be y axis owner");
            if (waveforms.Count(b => b.YAxisOwned != null) > 1)
                throw new ArgumentException("only one y axis owner allowed");
            button = waveforms.First().ChannelButtonOwnedOrReferenced;
            this.xAxis = xAxis;
            this.waveforms = waveforms;
            AxesChecked = axesChecked;
        }

        public bool MouseOver
        {
            get => mouseOver;
            set
            {
                mouseOver = value;
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// The constructor guarantees the first waveform is the only y-axis owner.
        /// </summary>
        private SciWaveform YAxisOwner => waveforms.First();

        public string Name => button.Name;
        public Brush Color => button.Color;

        
        /// <summary>
        /// Writes straight through to the button without raising a change; RaisePropertiesChanged
        /// covers that.
        /// </summary>
        public bool IsChecked {
            get => button.Checked;
            set => button.Checked = value;
        }

        
        public bool IsSelected => waveforms.Any(
            waveform => waveform.IsSelected
            );
        
        public RelayCommand PressedCommand => new RelayCommand(() =>
        {
            // The y axis is shown only when the button is checked and axes are enabled, while
            // series follow the check alone, e.g. checked with axes off shows series without their
            // axis.
            var showY = IsChecked && AxesChecked;
            var showS = IsChecked;

            foreach (var waveform in waveforms)
            {
                waveform.ShowYAxis(showY);
                waveform.ShowSeries(showS);
            }
        });

        public RelayCommand StretchCommand => new RelayCommand(() =>
        {
            // Clearing the lock lets the reshaped range replace a scale the analyze panel locked.
            YAxisOwner.YScale.IsLocked = false;
            YAxisOwner.Stretch();
        });

        public RelayCommand BeautifyYAxisCommand => new RelayCommand(() =>
        {
            YAxisOwner.YScale.IsLocked = false;
            YAxisOwner.BeautifyYAxis();
        });

        public RelayCommand InflateCommand => new RelayCommand(() =>
        {
            YAxisOwner.YScale.IsLocked = false;
            YAxisOwner.Inflate();
        });
        
        public RelayCommand SqueezeCommand => new RelayCommand(() =>
        {
            YAxisOwner.YScale.IsLocked = false;
            YAxisOwner.Squeeze();
        });

        public void RaisePropertiesChanged()
        {
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(Color));
            RaisePropertyChanged(nameof(IsSelected));
            RaisePropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Lazily flattens the series of all waveforms in collection order, reading each waveform's
        /// series at enumeration time.
        /// </summary>
        public IEnumerable<IRenderableSeries> Series
        {
            get
            {
                foreach (var wave in waveforms)
                {
                    foreach (var series in wave.Series)
                    {
                        yield return series;
                    }
                }
            }
        }
    }
}
