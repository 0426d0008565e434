using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// Model view for the details page
    /// </summary>
    public class DetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts hidden, so ShowSnapshots leaves the menu buttons alone until the page has been
        /// made visible.
        /// </summary>
        private Visibility detailsVisibility = Visibility.Hidden;
        private Visibility screenVisibility;
        private Visibility reportVisibility;
        private Visibility setupVisibility;
        private Visibility waveformVisibility;
        private Visibility listboxVisibility;
        /// <summary>
        /// The enlarged preview starts hidden; only a double click on a snapshot with a screen
        /// shows it.
        /// </summary>
        private Visibility imageVisibility = Visibility.Hidden;
        private Image screenImage;
        private ObservableCollection<SnapshotModel> snapshots = new ObservableCollection<SnapshotModel>();
        private List<SnapshotModel> snapshotModels;
        private List<long> selectedSnapshotIDs = new List<long>();
        private List<SnapshotModel> selectedSnapshotModels = new List<SnapshotModel>();
        private int wrapPanelWidth = 1000;
        private bool screenChecked = true;
        private bool waveformChecked = true;
        private bool setupChecked = true;
        private Visibility checkboxesVisibility;
        private Visibility checkboxScreenVisibility;
        private Visibility checkboxWaveformVisibility;
        private Visibility checkboxSetupVisibility;

        /// <summary>
        /// Constructor for Details page viewmodel class
        /// </summary>
        public DetailsViewModel()
        {
            CloseImageCommand = new RelayCommand(CloseImage);
            DoubleClickCommand = new RelayCommand(ListBoxDoubleClick);
            SelectionChangedCommand = new RelayCommand<System.Collections.IList>(SelectionChanged);
        }

        /// <summary>
        /// Button command binding for closing the enlarged image preview
        /// </summary>
        public RelayCommand CloseImageCommand { get; private set; }

        /// <summary>
        /// Mouse block list box item command for invoking analyze waveform
        /// </summary>
        public RelayCommand DoubleClickCommand { get; private set; }

        /// <summary>
        /// Command that handles the binding when then a selection happens in the list box
        /// </summary>
        public RelayCommand<System.Collections.IList> SelectionChangedCommand { get; private set; }

        private bool isBitmapClicked = false;
        private SnapshotModel selectedItem;

        /// <summary>
        /// An image that is displayed big on the details page 
        /// </summary>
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
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Set by the view before a double click. It decides whether the double click enlarges the
        /// screen image or opens waveform analysis.
        /// </summary>
        public bool IsBitmapClicked
        {
            get
            {
                return isBitmapClicked;
            }

            set
            {
                isBitmapClicked = value;
           
            }
        }

        /// <summary>
        /// If the snapshots are a list of screen then this is used to determine if we show them on the screen
        /// </summary>
        public bool ScreenChecked
        {
            get
            {
                return screenChecked;
            }
            set
            {
                screenChecked = value;
                RaisePropertyChanged(nameof(ScreenChecked));

                // At least one of the three filters always stays checked. Clearing the last one
                // turns it straight back on through the setter, which refreshes the list itself.
                if (!ScreenChecked && !WaveformChecked && !SetupChecked)
                {
                    ScreenChecked = true;
                }
                // Redraws with the list from the last ShowSnapshots call, so the filter applies to
                // the same selection.
                ShowSnapshots(snapshotModels);
            }
        }

        /// <summary>
        /// If the snapshots are a list of waveforms then this is used to determine if we show them on the screen
        /// </summary>
        public bool WaveformChecked
        {
            get
            {
                return waveformChecked;
            }
            set
            {
                waveformChecked = value;
                RaisePropertyChanged(nameof(WaveformChecked));

                // Same rule as ScreenChecked: at least one filter stays checked.
                if (!ScreenChecked && !WaveformChecked && !SetupChecked)
                {
                    WaveformChecked = true;
                }
                ShowSnapshots(snapshotModels);
            }
        }

        /// <summary>
        /// If there is any setup info on the screen this is used to determine if we show that info on the screen
        /// </summary>
        public bool SetupChecked
        {
            get
            {
                return setupChecked;
            }
            set
            {
                setupChecked = value;
                RaisePropertyChanged(nameof(SetupChecked));

                // Same rule as ScreenChecked: at least one filter stays checked.
                if (!ScreenChecked && !WaveformChecked && !SetupChecked)
                {
                    SetupChecked = true;
                }
                ShowSnapshots(snapshotModels);
            }
        }

        /// <summary>
        /// A variable used bind the list box in the view so that there are two columns of snapshots
        /// </summary>
        public int WrapPanelWidth
        {
            get
            {
                return wrapPanelWidth;
            }
            set
            {
                wrapPanelWidth = value;
                RaisePropertyChanged("WrapPanelWidth");
            }
        }

        public string Description => ViewModelLocator.TranslationControl.Translate("Description");
        public string ExtraInfo => ViewModelLocator.TranslationControl.Translate("ExtraInfo");
        public string ExtraInfoTitle => ViewModelLocator.TranslationControl.Translate("ExtraInfoTitle");
        public string ExtraInfoSubTitle => ViewModelLocator.TranslationControl.Translate("ExtraInfoSubTitle");
        public string ExtraInfoCompanyName => ViewModelLocator.TranslationControl.Translate("ExtraInfoCompanyName");
        public string ExtraInfoCompanyInfo => ViewModelLocator.TranslationControl.Translate("ExtraInfoCompanyInfo");
        public string ExtraInfoContactPerson => ViewModelLocator.TranslationControl.Translate("ExtraInfoContactPerson");
        public string ExtraInfoContactInfo => ViewModelLocator.TranslationControl.Translate("ExtraInfoContactInfo");
        public string ExtraInfoTestDevice => ViewModelLocator.TranslationControl.Translate("ExtraInfoTestDevice");
        public Visibility CheckboxesVisibility
        {
            get
            {
                return checkboxesVisibility;
            }
            set
            {
                checkboxesVisibility = value;
                RaisePropertyChanged(nameof(CheckboxesVisibility));
            }
        }

        public Visibility CheckboxScreenVisibility
        {
            get
            {
                return checkboxScreenVisibility;
            }
            set
            {
                checkboxScreenVisibility = value;
                RaisePropertyChanged(nameof(CheckboxScreenVisibility));
            }
        }

        public Visibility CheckboxWaveformVisibility
        {
            get
            {
                return checkboxWaveformVisibility;
            }
            set
            {
                checkboxWaveformVisibility = value;
                RaisePropertyChanged(nameof(CheckboxWaveformVisibility));
            }
        }

        public Visibility CheckboxSetupVisibility
        {
            get
            {
                return checkboxSetupVisibility;
            }
            set
            {
                checkboxSetupVisibility = value;
                RaisePropertyChanged(nameof(CheckboxSetupVisibility));
            }
        }

        public Visibility ImageVisibility
        {
            get
            {
                return imageVisibility;
            }
            set
            {
                imageVisibility = value;
                RaisePropertyChanged(nameof(ImageVisibility));
            }
        }

        public Visibility ListboxVisibility
        {
            get
            {
                return listboxVisibility;
            }
            set
            {
                listboxVisibility = value;
                RaisePropertyChanged("ListboxVisibility");
            }
        }

        public Visibility DetailsVisibility
        {
            get
            {
                return detailsVisibility;
            }
            set
            {
                detailsVisibility = value;
                RaisePropertyChanged("DetailsVisibility");
            }
        }

        /// <summary>
        /// The collection of snapshots that are being displayed
        /// </summary>
        public ObservableCollection<SnapshotModel> Snapshots
        {
            get { return snapshots; }
            set
            {
                snapshots = value;
                RaisePropertyChanged("Snapshots");
            }
        }

        /// <summary>
        /// Boolean value indicating whether to show the report or not
        /// </summary>
        public Visibility ReportVisibility
        {
            get { return reportVisibility; }
            set
            {
                reportVisibility = value;
                RaisePropertyChanged("ReportVisibility");
            }
        }
        /// <summary>
        /// Boolean value indicating whether to show the screen or not
        /// </summary>
        public Visibility ScreenVisibility 
        { 
            get { return screenVisibility; } 
            set 
            { 
                screenVisibility = value; 
                RaisePropertyChanged("ScreenVisibility"); 
            } 
        }

        /// <summary>
        /// Boolean value indicating whether to show the setup or not
        /// </summary>
        public Visibility SetupVisibility
        {
            get { return setupVisibility; }
            set
            {
                setupVisibility = value;
                RaisePropertyChanged("SetupVisibility");
            }
        }

        /// <summary>
        /// Boolean value indicating whether to show the waveform or not
        /// </summary>
        public Visibility WaveformVisibility
        {
            get { return waveformVisibility; }
            set
            {
                waveformVisibility = value;
                RaisePropertyChanged("WaveformVisibility");
            }
        }

        /// <summary>
        /// Stores extra info in DB
        /// </summary>
        /// <param name="snapshotId">Snapshot ID</param>
        /// <param name="infoType">Setup infotype</param>
        /// <param name="text">Text to store in database</param>
        public void StoreExtraInfo(long snapshotId, ExtraInfoType infoType, string text)
        {
            ViewModelLocator.DataStorage.StoreExtraInfo(snapshotId, infoType, text);
        }

        public string[] GetAllExtraInfo(ExtraInfoType infoType)
        {
            return ViewModelLocator.DataStorage.GetAllExtraInfo(infoType);
        }

        /// <summary>
        /// Takes the selected snapshot and displays it on the details page
        /// </summary>
        public void ShowSnapshots(List<SnapshotModel> snapshotModels)
        {
            // Any enlarged preview is dismissed and the list and checkboxes are restored before
            // the content changes.
            CloseImage();

            // Kept so the checkbox setters can redraw the same selection later.
            this.snapshotModels = snapshotModels;

            //Set all the visibilities to visible initial, 
            //this is done incase these buttons were hidden by a previous screen
            ScreenVisibility = Visibility.Visible;
            SetupVisibility = Visibility.Visible;
            WaveformVisibility = Visibility.Visible;

            //Changed the check from checking the settings to checking if any of the 
            //snapshots have the specified setting.
            //This is done because we moved the analyze buttons in the multiselect function

            bool noScreens = true;
            bool noWaveforms = true;
            bool noSetups = true;

            // Each flag stays true only while no snapshot has that kind of content. For example,
            // three snapshots where only one has a setup leave noSetups false, so the setup
            // checkbox is shown. An empty list leaves all three true, which collapses every
            // checkbox and section and disables waveform analysis.
            foreach(var item in snapshotModels)
            {
                noScreens &= !item.HasScreen;
                // Waveform presence is read from the underlying Snapshot, while screen and setup
                // come from the model.
                noWaveforms &= !item.Snapshot.HasWaveforms;
                noSetups &= !item.HasSetup;
            }

            // A checkbox is offered only when at least one snapshot has that kind of content.
            CheckboxScreenVisibility = (noScreens) ? Visibility.Collapsed : Visibility.Visible;
            CheckboxWaveformVisibility = (noWaveforms) ? Visibility.Collapsed : Visibility.Visible;
            CheckboxSetupVisibility = (noSetups) ? Visibility.Collapsed : Visibility.Visible;
            
            // A section is shown only when its filter is checked and some snapshot has that
            // content.
            if(!ScreenChecked || noScreens)
                ScreenVisibility = Visibility.Collapsed;

            if(!WaveformChecked || noWaveforms)
            {
                // The analyze-waveform menu entry follows the waveform section: it is enabled only
                // when waveforms are both present and shown.
                ViewModelLocator.MenuStatic.AnalyzeWaveformEnabled = false;

                WaveformVisibility = Visibility.Collapsed;
            }
            else
            {
                ViewModelLocator.MenuStatic.AnalyzeWaveformEnabled = true;
            }

            if(!SetupChecked || noSetups)
                SetupVisibility = Visibility.Collapsed;

            //Create a copy of each snapshot that were selected on previous screen and modify it so that it is finding out if snapshot
            //a has a screen/waveform/setup

            Snapshots.Clear();
            // The list box holds these new wrappers rather than the caller's instances.
            // SelectionChanged and the double click work on the wrappers.
            foreach (SnapshotModel originalSnapshotModel in snapshotModels)
            {
                SnapshotModel ssm = new SnapshotModel(originalSnapshotModel.Snapshot);
                Snapshots.Add(ssm);
            }
            // Menu buttons are only updated while the details page is visible. With one snapshot,
            // analyze and print/copy are on and FTP is off. With three, analyze is off and
            // print/copy and FTP are on. With none, all three are off.
            if(detailsVisibility == Visibility.Visible)
            {
                //we got to this screen by analyzing waveform 
                //we allow analyzing all parameters for only one waveform - modifying flags only avaliable for this case
                //we allow analyzing a subset of parameters for more than one waveform - modifying set flags forbidded for this case
                bool shouldEnableAnalyze = snapshotModels.Count == 1;
                //allow print and copy for a single waveform or a single screen
                bool enablePrintCopy = snapshotModels.Count >= 1;
                //only enable ftp for multiple snapshots
                bool enableFTP = snapshotModels.Count > 1;
                ViewModelLocator.MenuStatic.EnablePrintCopyButtons(shouldEnableAnalyze, enablePrintCopy, enableFTP);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Event handler for when the selection of the listbox changes
        /// </summary>
        private void SelectionChanged(System.Collections.IList items)
        {
            // A null list leaves the previous selection as it was. Otherwise both lists are
            // rebuilt in the same order, so an ID and its model share an index.
            if (items != null)
            {
                selectedSnapshotIDs.Clear();
                selectedSnapshotModels.Clear();

                int count = items.Count;
                for (int i = 0; i != count; ++i)
                {
                    // Every selected item must be a SnapshotModel, or the cast throws.
                    var item = (SnapshotModel)items[i];
                    selectedSnapshotIDs.Add(item.Snapshot.SnapshotId);
                    selectedSnapshotModels.Add(item);
                }
            }
        }

        /// <summary>
        /// Function that is run when the close button is pressed
        /// </summary>
        private void CloseImage()
        {
            ListboxVisibility = Visibility.Visible;
            ImageVisibility = Visibility.Hidden;
            CheckboxesVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Function that is run when there is a double click on the listbox
        /// </summary>
        private void ListBoxDoubleClick()
        {
            //This should always be true at the moment because we do not have access to individual parameter waveforms
            if(IsBitmapClicked)
            {
                // Only the first selected snapshot is enlarged. Nothing happens if it has no
                // screen.
                if(selectedSnapshotModels.Count > 0 && selectedSnapshotModels[0].HasScreen)
                {
                    // Hiding the list and checkboxes while the image shows is undone by
                    // CloseImage.
                    ListboxVisibility = Visibility.Hidden;
                    ImageVisibility = Visibility.Visible;
                    CheckboxesVisibility = Visibility.Hidden;
                    ScreenImage = selectedSnapshotModels[0].Screen;
                }                   
            }
            else if (selectedSnapshotModels.Count > 0)
            {
                // The menu button is set and the analysis page shown before the ID is handed over.
                // Only the first selected snapshot is passed to analysis.
                ViewModelLocator.MenuStatic.SetAnalyzeWaveformButton();
                ViewModelLocator.ShowAnalyzeWaveform();      
                ViewModelLocator.AnalyzeStatic.AddSelectedSnapshotIds(selectedSnapshotModels[0].Snapshot.SnapshotId);
            }
        }
    }
}
