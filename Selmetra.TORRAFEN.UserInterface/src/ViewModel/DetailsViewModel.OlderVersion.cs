/*
 * Drives the details pane for a set of snapshots. ShowSnapshots takes the list to display and
 * keeps it. It works out which of the screen, waveform and setup sections any snapshot can fill,
 * then sets the visibility of the sections and their checkboxes, the analyze-waveform menu state
 * and the print and copy buttons. The three checkbox properties re-run ShowSnapshots on the kept
 * list, so ShowSnapshots must have been called before they change. SelectionChanged records the
 * selected items; a double click then either opens the first selected snapshot's screen image full
 * size, which CloseImage undoes, or hands its id to waveform analysis.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class DetailsViewModel : ViewModelBase
    {
        private Visibility detailsVisibility = Visibility.Hidden;
        private Visibility imageVisibility = Visibility.Hidden;
        private Image screenImage;

        private ObservableCollection<SnapshotModel> snapshots = new ObservableCollection<SnapshotModel>();
        /// <summary>
        /// List from the last ShowSnapshots call, which the checkbox setters redraw from.
        /// </summary>
        private List<SnapshotModel> snapshotModels;
        private List<long> selectedSnapshotIDs = new List<long>();
        /// <summary>
        /// Filled by SelectionChanged in the order the items arrive; ListBoxDoubleClick acts only
        /// on index 0.
        /// </summary>
        private List<SnapshotModel> selectedSnapshotModels = new List<SnapshotModel>();

        private int wrapPanelWidth = 1000;

        /// <summary>
        /// All three sections start checked, and the setters keep at least one of them true.
        /// </summary>
        private bool screenChecked = true;
        private bool waveformChecked = true;
        private bool setupChecked = true;

        private Visibility reportVisibility;
        private Visibility checkboxesVisibility;
        private Visibility checkboxScreenVisibility;
        private Visibility checkboxWaveformVisibility;
        private Visibility checkboxSetupVisibility;

        private Visibility screenVisibility;
        private Visibility setupVisibility;
        private Visibility waveformVisibility;
        private Visibility listboxVisibility;

        /// <summary>
        /// Has a public setter with no change notification. ListBoxDoubleClick reads it to choose
        /// between opening the screen image and opening waveform analysis.
        /// </summary>
        private bool isBitmapClicked;
        private SnapshotModel selectedItem;

        public DetailsViewModel()
        {
            CloseImageCommand = new RelayCommand(CloseImage);
            DoubleClickCommand = new RelayCommand(ListBoxDoubleClick);
            SelectionChangedCommand = new RelayCommand<IList>(SelectionChanged);
        }

        public RelayCommand CloseImageCommand { get; private set; }

        public RelayCommand DoubleClickCommand { get; private set; }

        public RelayCommand<IList> SelectionChangedCommand { get; private set; }

        public Image ScreenImage
        {
            get { return screenImage; }
            set
            {
                screenImage = value;
                RaisePropertyChanged("ScreenImage");
            }
        }

        public SnapshotModel SelectedItem
        {
            get { return selectedItem; }
            set 
            { 
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public bool IsBitmapClicked
        {
            get { return isBitmapClicked; }
            set { isBitmapClicked = value; } 
        }

        public bool ScreenChecked
        {
            get { return screenChecked; }
            set
            {
                screenChecked = value;
                RaisePropertyChanged("ScreenChecked");

                // force at least one checkbox to stay checked
                if (!ScreenChecked && !WaveformChecked && !SetupChecked)
                {
                    // Re-entering the setter stores true, raises the change again and redraws, and
                    // then the outer call redraws a second time. Example: with only Screen
                    // checked, unchecking it ends with Screen checked again and ShowSnapshots run
                    // twice.
                    ScreenChecked = true;
                }

                // Redraws from the kept list so that sections and menu state follow the new
                // checkbox value.
                ShowSnapshots(snapshotModels);
            }
        }

        public bool WaveformChecked
        {
            get { return waveformChecked; }
            set
            {
                waveformChecked = value;
                RaisePropertyChanged("WaveformChecked");

                // force at least one checkbox to stay checked
                if (!ScreenChecked && !WaveformChecked && !SetupChecked)
                {
                    // Same rule as ScreenChecked: unchecking the last checked box puts this one
                    // back.
                    WaveformChecked = true;
                }

                ShowSnapshots(snapshotModels);
            }
        }

        public bool SetupChecked
        {
            get { return setupChecked; }
            set
            {
                setupChecked = value;
                RaisePropertyChanged("SetupChecked");

                // force at least one checkbox to stay checked
                if (!ScreenChecked && !WaveformChecked && !SetupChecked)
                {
                    // Same rule as ScreenChecked: unchecking the last checked box puts this one
                    // back.
                    SetupChecked = true;
                }

                ShowSnapshots(snapshotModels);
            }
        }
        public int WrapPanelWidth
        {
            get { return wrapPanelWidth; }
            set
            {
                wrapPanelWidth = value;
                RaisePropertyChanged("WrapPanelWidth");
            }
        }

        /// <summary>
        /// This and the ExtraInfo properties below translate on every read and never raise a
        /// change, so a new language shows only when the view reads them again.
        /// </summary>
        public string Description
        {
            get { return ViewModelLocator.TranslationControl.Translate("Description"); }
        }

        public string ExtraInfo
        {
            get { return ViewModelLocator.TranslationControl.Translate("ExtraInfo"); }
        }

        public string ExtraInfoTitle
        {
            get { return ViewModelLocator.TranslationControl.Translate("ExtraInfoTitle"); }
        }

        public string ExtraInfoSubTitle
        {
            get { return ViewModelLocator.TranslationControl.Translate("ExtraInfoSubTitle"); }
        }

        public string ExtraInfoCompanyName
        {
            get { return ViewModelLocator.TranslationControl.Translate("ExtraInfoCompanyName"); }
        }

        public string ExtraInfoCompanyInfo
        {
            get { return ViewModelLocator.TranslationControl.Translate("ExtraInfoCompanyInfo"); }
        }

        public string ExtraInfoContactPerson
        {
            get { return ViewModelLocator.TranslationControl.Translate("ExtraInfoContactPerson"); }
        }

        public string ExtraInfoContactInfo
        {
            get { return ViewModelLocator.TranslationControl.Translate("ExtraInfoContactInfo"); }
        }

        public string ExtraInfoTestDevice
        {
            get { return ViewModelLocator.TranslationControl.Translate("ExtraInfoTestDevice"); }
        }

        public Visibility CheckboxesVisibility
        {
            get { return checkboxesVisibility; }
            set
            {
                checkboxesVisibility = value;
                RaisePropertyChanged("CheckboxesVisibility");
            }
        }

        public Visibility CheckboxScreenVisibility
        {
            get { return checkboxScreenVisibility; }
            set
            {
                checkboxScreenVisibility = value;
                RaisePropertyChanged("CheckboxScreenVisibility");
            }
        }

        public Visibility CheckboxWaveformVisibility
        {
            get { return checkboxWaveformVisibility; }
            set
            {
                checkboxWaveformVisibility = value;
                RaisePropertyChanged("CheckboxWaveformVisibility");
            }
        }
        public Visibility CheckboxSetupVisibility
        {
            get { return checkboxSetupVisibility; }
            set
            {
                checkboxSetupVisibility = value;
                RaisePropertyChanged("CheckboxSetupVisibility");
            }
        }

        public Visibility ImageVisibility
        {
            get { return imageVisibility; }
            set
            {
                imageVisibility = value;
                RaisePropertyChanged("ImageVisibility");
            }
        }

        public Visibility ListboxVisibility
        {
            get { return listboxVisibility; }
            set
            {
                listboxVisibility = value;
                RaisePropertyChanged("ListboxVisibility");
            }
        }

        public Visibility DetailsVisibility
        {
            get { return detailsVisibility; }
            set
            {
                detailsVisibility = value;
                RaisePropertyChanged("DetailsVisibility");
            }
        }

        public ObservableCollection<SnapshotModel> Snapshots
        {
            get { return snapshots; }
            set
            {
                snapshots = value;
                RaisePropertyChanged("Snapshots");
            }
        }

        public Visibility ReportVisibility
        {
            get { return reportVisibility; }
            set
            {
                reportVisibility = value;
                RaisePropertyChanged("ReportVisibility");
            }
        }

        public Visibility ScreenVisibility
        {
            get { return screenVisibility; }
            set
            {
                screenVisibility = value;
                RaisePropertyChanged("ScreenVisibility");
            }
        }

        public Visibility SetupVisibility
        {
            get { return setupVisibility; }
            set
            {
                setupVisibility = value;
                RaisePropertyChanged("SetupVisibility");
            }
        }

        public Visibility WaveformVisibility
        {
            get { return waveformVisibility; }
            set
            {
                waveformVisibility = value;
                RaisePropertyChanged("WaveformVisibility");
            }
        }

        public void StoreExtraInfo(long snapshotId, ExtraInfoType infoType, string text)
        {
            // Passes straight through to the data storage and changes nothing in this view model,
            // so the view is not notified.
            ViewModelLocator.DataStorage.StoreExtraInfo(snapshotId, infoType, text);
        }

        public string[] GetAllExtraInfo(ExtraInfoType infoType)
        {
            return ViewModelLocator.DataStorage.GetAllExtraInfo(infoType);
        }

        /// <summary>
        /// A section's checkbox is hidden when no snapshot in the list has that kind of data. The
        /// section itself is collapsed when its checkbox is unchecked or it has no data. The
        /// waveform branch also enables or disables the analyze-waveform menu button.
        /// </summary>
        public void ShowSnapshots(List<SnapshotModel> snapshotModels)
        {
            // Returns to list mode first, so a newly shown list is not left behind an image opened
            // earlier.
            CloseImage();

            this.snapshotModels = snapshotModels;
            // All sections start visible and are collapsed below where needed.
            ScreenVisibility = Visibility.Visible;
            SetupVisibility = Visibility.Visible;
            WaveformVisibility = Visibility.Visible;

            bool hiddenScreen = true;
            bool hiddenWaveform = true;
            bool hiddenSetup = true;
            // Each flag stays true only while no snapshot has that kind of data. Example: one
            // snapshot with a screen and one with a waveform leave hiddenScreen and hiddenWaveform
            // false and hiddenSetup true. An empty list leaves all three true, which hides every
            // checkbox and section and disables the analyze button.
            foreach (SnapshotModel snapshotModel in snapshotModels)
            {
                hiddenScreen = hiddenScreen && !snapshotModel.HasScreen;
                hiddenWaveform = hiddenWaveform && !snapshotModel.HasWaveform;
                hiddenSetup = hiddenSetup && !snapshotModel.HasSetup;
            }

            // hide checkboxes if they don't have anything to display
            CheckboxScreenVisibility = (hiddenScreen) ? Visibility.Collapsed : Visibility.Visible;
            CheckboxWaveformVisibility = (hiddenWaveform) ? Visibility.Collapsed : Visibility.Visible;
            CheckboxSetupVisibility = (hiddenSetup) ? Visibility.Collapsed : Visibility.Visible;

            // hide sections if the section is unchecked or if the section is hidden
            if ((!ScreenChecked) || (hiddenScreen))
            {
                ScreenVisibility = Visibility.Collapsed;
            } 

            if ((!WaveformChecked) || (hiddenWaveform))
            {
                //disable analyze waveform button
                ViewModelLocator.MenuStatic.AnalyzeWaveformEnabled = false;
                WaveformVisibility = Visibility.Collapsed;
            }
            else
            {
                //enable analyze waveform button
                ViewModelLocator.MenuStatic.AnalyzeWaveformEnabled = true;
            }

            if ((!SetupChecked) || (hiddenSetup))
            {
                SetupVisibility = Visibility.Collapsed;
            } 

            // The same collection instance is cleared and refilled, so the view sees item changes
            // without a property change. Each entry is a new SnapshotModel built from the source
            // model's Snapshot, not the model that was passed in.
            Snapshots.Clear();
            foreach (SnapshotModel snapshotModel in snapshotModels)
            {
                SnapshotModel newModel = new SnapshotModel(snapshotModel.Snapshot);
                Snapshots.Add(newModel);
            }
            // The print and copy buttons are updated only while the pane is visible. One snapshot
            // gives (true, true, false), three give (false, true, true), and none gives all false.
            if (detailsVisibility == Visibility.Visible)
            {
                bool isSingleSelectionVisible = (this.snapshotModels.Count == 1);
                bool isMultipleSelectionVisible = (this.snapshotModels.Count >= 1);
                bool isMultipleSelectionEnabled = (this.snapshotModels.Count > 1);
                ViewModelLocator.MenuStatic.EnablePrintCopyButtons(isSingleSelectionVisible, isMultipleSelectionVisible,
                                                                   isMultipleSelectionEnabled);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        private void SelectionChanged(IList items)
        {
            // A null list leaves the previous selection in place; otherwise both lists are rebuilt
            // from scratch. Each item must be a SnapshotModel or the cast throws.
            if (items != null)
            {
                selectedSnapshotIDs.Clear();
                selectedSnapshotModels.Clear();
                int length = items.Count;
                for (int i = 0; i < length; i++)
                {
                    SnapshotModel snapshotModel = (SnapshotModel)items[i];
                    selectedSnapshotIDs.Add(snapshotModel.Snapshot.SnapshotId);
                    selectedSnapshotModels.Add(snapshotModel);
                }
            }
        }

        /// <summary>
        /// Puts the pane back into list mode, the reverse of the image branch in
        /// ListBoxDoubleClick.
        /// </summary>
        private void CloseImage()
        {
            ListboxVisibility = Visibility.Visible;
            ImageVisibility = Visibility.Hidden;
            CheckboxesVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Uses only the first selected snapshot. In bitmap mode it opens that snapshot's screen
        /// full size if it has one. Otherwise it switches the menu and view to waveform analysis
        /// and passes the snapshot's id.
        /// </summary>
        private void ListBoxDoubleClick()
        {
            if (isBitmapClicked)
            {
                // With no selection, or a first item without a screen, the double click changes
                // nothing.
                if (selectedSnapshotModels.Count > 0 && selectedSnapshotModels[0].HasScreen)
                {
                    ListboxVisibility = Visibility.Hidden;
                    ImageVisibility = Visibility.Visible;
                    CheckboxesVisibility = Visibility.Hidden;
 
                    ScreenImage = selectedSnapshotModels[0].Screen;
                }
            }
            else
            {
                if (selectedSnapshotModels.Count > 0)
                {
                    ViewModelLocator.MenuStatic.SetAnalyzeWaveformButton();
                    ViewModelLocator.ShowAnalyzeWaveform();
                    ViewModelLocator.AnalyzeStatic.AddSelectedSnapshotIds(selectedSnapshotModels[0].Snapshot.SnapshotId);
                }
            }
        }
    }
}
