/*
 * Dialog model for choosing a range of stored replay snapshots, a screen flag and which of four
 * inputs to download, and for handing that choice back to a waiting caller. GetFilter fills the
 * index list and the enable flags, then blocks on a ManualResetEvent. StartCommand releases it
 * after building a DownloadReplaySnapshotFilter, and CancelCommand releases it with the result
 * left null. Every change to an input checkbox or to either index reruns ValidateSetup, which
 * decides whether Start is enabled and which error borders to show.
 */
using Selmetra.TORRAFEN.Common;
using GalaSoft.MvvmLight;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class DownloadReplayFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// StartCommand and CancelCommand signal this event. GetFilter resets it before waiting, so
        /// a signal left over from an earlier use does not end the new wait at once.
        /// </summary>
        private readonly ManualResetEvent finished = new ManualResetEvent(false);
        /// <summary>
        /// Stays null unless StartCommand runs, which is how a cancelled dialog reaches GetFilter's
        /// caller.
        /// </summary>
        private DownloadReplaySnapshotFilter result;
        private bool inputA;
        private bool inputB;
        private bool inputC;
        private bool inputD;
        private int selectedIndex1, selectedIndex2;
        private int indexErrorBorderThickness;
        private int inputErrorBorderThickness;
        private bool isStartCommandEnabled;

        public string ScreenLabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_Screen");
        public string InputALabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_InputA");
        public string InputBLabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_InputB");
        public string InputCLabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_InputC");
        public string InputDLabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_InputD");
        public string FromLabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_From");
        public string ToLabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_To");
        public string AllLabel => ViewModelLocator.TranslationControl.Translate("AllStoredSnapshots");
        public string OkLabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_Ok");
        public string CancelLabel => ViewModelLocator.TranslationControl.Translate("DownloadReplayFilter_Cancel");

        /// <summary>
        /// An auto-property with no change notification, so GetFilter raises PropertyChanged for it
        /// by hand. ValidateSetup does not look at it.
        /// </summary>
        public bool Screen { get; set; }

        public bool InputA 
        { 
            get => inputA;
            set
            {
                Set(ref inputA, value);
                ValidateSetup();
            }
        }

        public bool InputB 
        { 
            get => inputB;
            set
            {
                Set(ref inputB, value);
                ValidateSetup();
            }
        }

        public bool InputC 
        { 
            get => inputC;
            set
            {
                Set(ref inputC, value);
                ValidateSetup();
            }
        }

        public bool InputD 
        { 
            get => inputD;
            set
            {
                Set(ref inputD, value);
                ValidateSetup();
            }
        }

        /// <summary>
        /// These enable flags have no notification of their own, so GetFilter raises
        /// PropertyChanged for each one after assigning it.
        /// </summary>
        public bool InputAEnabled { get; set; }
        public bool InputBEnabled { get; set; }
        public bool InputCEnabled { get; set; }
        public bool InputDEnabled { get; set; }

        /// <summary>
        /// GetFilter fills this with 0, -1, ..., -(replayCount-1), newest first. For replayCount 3
        /// it is [0, -1, -2].
        /// </summary>
        public List<int> IndexItems { get; set; }
        public int SelectedIndex1 
        { 
            get => selectedIndex1;
            set
            {
                Set(ref selectedIndex1, value);
                ValidateSetup();
            }
        } 
        public int SelectedIndex2 
        { 
            get => selectedIndex2;
            set
            {
                Set(ref selectedIndex2, value);
                ValidateSetup();
            }
        } 

        public int IndexErrorBorderThickness
        {
            get => indexErrorBorderThickness;
            set => Set(ref indexErrorBorderThickness, value);
        }

        public int InputErrorBorderThickness
        {
            get => inputErrorBorderThickness;
            set => Set(ref inputErrorBorderThickness, value);
        }

        /// <summary>
        /// Start needs a range that is not inverted and at least one checked input. The range test
        /// runs first and the input test is ANDed onto its result, so either failure disables
        /// Start. With items [0, -1, -2], From -2 and To 0 pass (-2 &lt;= 0). From 0 and To -1 fail
        /// and set the index border to 2. Unchecking all four inputs sets the input border to 2 and
        /// disables Start, even when the range is valid.
        /// </summary>
        private void ValidateSetup()
        {
            if (SelectedIndex1 <= SelectedIndex2)
            {
                IsStartCommandEnabled = true;
                IndexErrorBorderThickness = 0;
            }
            else
            {
                IsStartCommandEnabled = false;
                IndexErrorBorderThickness = 2;
            }

            var inputEnabled = InputA || InputB || InputC || InputD;
            InputErrorBorderThickness = inputEnabled ? 0 : 2;
            IsStartCommandEnabled = IsStartCommandEnabled && inputEnabled;    
        }

        public bool IsStartCommandEnabled
        {
            get => isStartCommandEnabled;
            set => Set(ref isStartCommandEnabled, value);
        }

        /// <summary>
        /// The values are copied into result before the event is set, so GetFilter sees them when
        /// it wakes.
        /// </summary>
        public RelayCommand StartCommand => new RelayCommand(() =>
        {
            result = new DownloadReplaySnapshotFilter(
                SelectedIndex1, SelectedIndex2,
                Screen, InputA, InputB, InputC, InputD);

            finished.Set();
        });

        /// <summary>
        /// Leaves result as GetFilter cleared it, null, and releases the waiting caller.
        /// </summary>
        public RelayCommand CancelCommand => new RelayCommand(() =>
        {
            finished.Set();
        });

        /// <summary>
        /// Last is the oldest index and First is 0, so the range covers every stored snapshot, for
        /// example -2 to 0 for three replays. IndexItems must already be filled by GetFilter.
        /// </summary>
        public RelayCommand AllIndexesCommand => new RelayCommand(() =>
        {
            SelectedIndex1 = IndexItems.Last();
            SelectedIndex2 = IndexItems.First();
        });

        /// <summary>
        /// Blocks the calling thread until a command releases the event, so Start or Cancel must be
        /// executed on a different thread. Returns null when cancelled. A replayCount of zero or
        /// less throws ArgumentOutOfRangeException after result has already been cleared.
        /// </summary>
        public async Task<DownloadReplaySnapshotFilter> GetFilter(int replayCount, 
            bool inputAEnabled, bool inputBEnabled, bool inputCEnabled, bool inputDEnabled)
        {
            result = null;

            if (replayCount <= 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(replayCount));
            }

            Screen = true;
            RaisePropertyChanged(nameof(Screen));

            // Each input starts checked exactly when it is enabled. Each assignment runs
            // ValidateSetup against the indexes left from any earlier call, and the index
            // assignments below validate again.
            InputA = inputAEnabled;
            InputB = inputBEnabled;
            InputC = inputCEnabled;
            InputD = inputDEnabled;
            RaisePropertyChanged(nameof(InputA));
            RaisePropertyChanged(nameof(InputB));
            RaisePropertyChanged(nameof(InputC));
            RaisePropertyChanged(nameof(InputD));

            InputAEnabled = inputAEnabled;
            InputBEnabled = inputBEnabled;
            InputCEnabled = inputCEnabled;
            InputDEnabled = inputDEnabled;
            RaisePropertyChanged(nameof(InputAEnabled));
            RaisePropertyChanged(nameof(InputBEnabled));
            RaisePropertyChanged(nameof(InputCEnabled));
            RaisePropertyChanged(nameof(InputDEnabled));

            // For replayCount 1 the list is just [0], and both indexes end up 0.
            IndexItems = new List<int>();
            for (int i = 0; i > -replayCount; i--)
            {
                IndexItems.Add(i);
            }
            RaisePropertyChanged(nameof(IndexItems));

            // From is set before To, so the last ValidateSetup sees both new values. Together they
            // default to the full range.
            SelectedIndex1 = IndexItems.Last();
            SelectedIndex2 = IndexItems.First();

            finished.Reset();
            finished.WaitOne();

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Wraps one index so that its display text is the plain number.
        /// </summary>
        public class IndexItem
        {
            public int Index { get; }

            public IndexItem(int index)
            {
                Index = index;
            }

            public override string ToString()
            {
                return Index.ToString();
            }
        }
    }
}
