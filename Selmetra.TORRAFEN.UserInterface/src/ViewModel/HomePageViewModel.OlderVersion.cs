/*
 * Backs the home page of the snapshot browser. It holds the search, dropdown-field, date-range and
 * new-only filters and forwards each change to a lazily created SnapshotCollectionModel, which
 * applies them. Listbox selection arrives through SelectionChangedCommand and is copied into
 * parallel ID and model lists plus a count, which CheckMainMenuButtons turns into enabled states
 * on the shared menu view model. The filter field index is saved to settings on every change and
 * read back in the constructor, and SetFilterField must run after it is set so the visibility
 * getters see the right field. Calls from other threads go through the application dispatcher
 * before touching bound properties.
 */
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// Properties that notify do so by a name string, so renaming a property also means updating
    /// its string, or bindings stop refreshing.
    /// </summary>
    public class HomePageViewModel : ViewModelBase
    {
        #region Data members

        // Activate/deactivate listbox
        private bool listboxSnapshotsEnabled = true;

        // New checkbox transfer
        private bool showNewMeasurements;

        // Delete enabled is checked separately (depends on pane)
        private bool deleteEnabled;

        // The panes are always visible, but disabled when not active
        private bool filterOptionsEnabled = true;

        // To reset overview checkbox values
        private bool[] itemHideOverviewChecked = new bool[3];

        private bool unsavedOnlyEnabled;

        // Determines if home page is visible or not
        private Visibility homePageVisibility;

        // Text box values that are used as filters
        private string textBoxSearchText;

        // Dropdown filter value index

        private int filterFieldIndex;

        // Dropdown filter value
        private ExtraInfoType filterField;

        // Number of selected items in the snapshot listbox
        private int numberOfSelectedSnapshots;

        // Keep old selection of snapshots
        private List<long> selectedSnapshotIDs = new List<long>();

        // Keep new list of selected snapshots
        private List<long> selectedSnapshotIDsNew = new List<long>();

        // Keep list of selected snapshots
        private List<SnapshotModel> selectedSnapshotModels = new List<SnapshotModel>();

        // New or existing snapshots
        private SnapshotCollectionModel model;

        // Dropdown filter items

        private ObservableCollection<string> filterFields = new ObservableCollection<string>();

        // Type of the device
        private DeviceType deviceType;

        // DateTime filter for customizing
        private DateTime datePickerStartDate = DateTime.Now;

        // DateTime filter for customizing
        private DateTime datePickerEndDate = DateTime.Now;

        // Snapshot screen width
        private int snapshotScreenWidth = 150;

        // Snapshot screen height
        private int snapshotScreenHeight = 112;

        // True even when not visible
        // used to turn off the unsaved measurements when filter field is changed
        private bool useExtraInfoFilter = true;

        // For changing the item dropdown
        private int selectedFilterFieldIndex;

        // Snapshot item selected
        private SnapshotModel selectedItem;

        #endregion Data members

        // Listbox change events
        public event EventHandler SetSelectedListEvent = (s, e) => { };

        /// <summary>
        /// Both events start with an empty handler, so CreateNewSelectedList and ResetSelectedList
        /// can raise them with no subscribers and no null check; they pass null as the event args.
        /// </summary>
        public event EventHandler ResetSelectedListEvent = (s, e) => { };

        #region Constructor

        /// <summary>
        /// Order matters here: the commands exist before any binding can fire, the thumbnail size
        /// comes from settings, the dropdown is filled before its index is set, and SetFilterField
        /// then derives the filter field from that index.
        /// </summary>
        public HomePageViewModel()
        {
            DoubleClickCommand = new RelayCommand(ListBoxDoubleClick);
            ShowHomePageCommand = new RelayCommand(ViewModelLocator.ShowHomePage);
            SelectionChangedCommand = new RelayCommand<IList>(SelectionChanged);
            DeleteSnapshotCommand = new RelayCommand(DeleteSnapshot);
            MEditSnapshotCommand = new RelayCommand(EditSelectedSnapshots);
            snapshotScreenWidth = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.SnapshotScreenWidthHome;
            // Height keeps a 4:3 ratio and truncates toward zero, so a width of 150 gives 112
            // (112.5 cut down) and 200 gives 150.
            snapshotScreenHeight = (int)(snapshotScreenWidth * 3.0 / 4.0);
            PopulateTheBoxes();
            // Going through the property writes the same index straight back to settings and
            // clears the search text, which also resets the model's search filter.
            SelectedFilterFieldIndex = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.FilterFieldIndex;
            SetFilterField();

            // Activation key dialog on startup if invalid
            var activationKey = ActivationKey.ReadActivationKey();
            // The startup info dialog opens only when the stored key fails validation; a valid key
            // opens nothing.
            if (!ActivationKey.IsActivationKeyValid(activationKey))
            {
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.DIALOG_StartupInfo);
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Entries are translated labels; SelectedFilterFieldIndex refers to their position, not
        /// their text.
        /// </summary>
        public ObservableCollection<string> MyFilterFields
        {
            get { return filterFields; }
            set
            {
                filterFields = value;
                RaisePropertyChanged("MyFilterFields");
            }
        }

        public int SelectedFilterFieldIndex
        {
            get
            {
                return selectedFilterFieldIndex;
            }
            set
            {
                selectedFilterFieldIndex = value;
                RaisePropertyChanged("SelectedFilterFieldIndex");
                // Saving here lets the choice survive a restart, since the constructor reads this
                // setting back.
                ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.FilterFieldIndex = SelectedFilterFieldIndex;
                // Change the displayed filter menu
                SetFilterField();
                // Switching field clears the search text, and the TextBoxSearchText setter passes
                // that empty string to Model.SearchFilter, so an old search never applies to the
                // new field.
                TextBoxSearchText = string.Empty;
            }
        }

        public bool FilterOptionsEnabled
        {
            get
            {
                return filterOptionsEnabled;
            }
            set
            {
                filterOptionsEnabled = value;
                RaisePropertyChanged("FilterOptionsEnabled");
            }
        }

        public bool UnsavedOnlyEnabled
        {
            get
            {
                return unsavedOnlyEnabled;
            }
            set
            {
                unsavedOnlyEnabled = value;
                RaisePropertyChanged("UnsavedOnlyEnabled");
            }
        }

        /// <summary>
        /// Set only from CheckMainMenuButtons: true when at least one snapshot is selected.
        /// </summary>
        public bool DeleteEnabled
        {
            get
            {
                return deleteEnabled;
            }
            set
            {
                deleteEnabled = value;
                RaisePropertyChanged("DeleteEnabled");
            }
        }

        /// <summary>
        /// The setter raises no change notification, so a view bound to DeviceType does not refresh
        /// when it is set.
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
            }
        }

        public RelayCommand DeleteSnapshotCommand { get; private set; }

        public RelayCommand MEditSnapshotCommand { get; private set; }

        public RelayCommand ShowHomePageCommand { get; private set; }

        public RelayCommand DoubleClickCommand { get; private set; }

        public RelayCommand<IList> SelectionChangedCommand { get; private set; }

        public SnapshotCollectionModel Model
        {
            get
            {
                // Created on first access from the shared data storage and reused afterwards;
                // every filter setter goes through this getter, so the first filter change also
                // creates the model.
                return model ?? (model = new SnapshotCollectionModel(ViewModelLocator.DataStorage));
            }
        }

        public Visibility TitleVisibility
        {
            get
            {
                // With the extra-info filter off, all eight field rows are visible; with it on,
                // only the row whose ExtraInfoType equals filterField is visible. The seven
                // getters below follow the same rule.
                if (!useExtraInfoFilter || filterField == ExtraInfoType.EXTRAINFO_TITLE)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility SubTitleVisibility
        {
            get
            {
                if (!useExtraInfoFilter || filterField == ExtraInfoType.EXTRAINFO_SUBTITLE)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility CompanyNameVisibility
        {
            get
            {
                if (!useExtraInfoFilter || filterField == ExtraInfoType.EXTRAINFO_COMPANYNAME)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility CompanyInfoVisibility
        {
            get
            {
                if (!useExtraInfoFilter || filterField == ExtraInfoType.EXTRAINFO_COMPANYINFO)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility ContactPersonVisibility
        {
            get
            {
                if (!useExtraInfoFilter || filterField == ExtraInfoType.EXTRAINFO_CONTACTPERSON)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility ContactInfoVisibility
        {
            get
            {
                if (!useExtraInfoFilter || filterField == ExtraInfoType.EXTRAINFO_CONTACTINFO)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility TestDeviceVisibility
        {
            get
            {
                if (!useExtraInfoFilter || filterField == ExtraInfoType.EXTRAINFO_TESTDEVICENAME)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility CommentsVisibility
        {
            get
            {
                if (!useExtraInfoFilter || filterField == ExtraInfoType.EXTRAINFO_COMMENTS)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public string LabelFilterField
        {
            get
            {
                // Returns the enum member name for the current index, or null when the index
                // matches no ExtraInfoType member.
                return Enum.GetName(typeof(ExtraInfoType), filterFieldIndex);
            }

            set
            {
                // The assigned value is ignored; setting this property only tells bindings to
                // re-read the getter, which is how SetFilterField refreshes the label.
                RaisePropertyChanged("LabelFilterField");
            }
        }

        /// <summary>
        /// Setting the width does not recompute SnapshotScreenHeight; the 4:3 ratio is applied only
        /// in the constructor.
        /// </summary>
        public int SnapshotScreenWidth
        {
            get
            {
                return snapshotScreenWidth;
            }

            set
            {
                snapshotScreenWidth = value;
                RaisePropertyChanged("SnapshotScreenWidth");
            }
        }

        public int SnapshotScreenHeight
        {
            get
            {
                return snapshotScreenHeight;
            }

            set
            {
                snapshotScreenHeight = value;
                RaisePropertyChanged("SnapshotScreenHeight");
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
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// The getter hands out the live list. SelectionChanged clears and refills it in place, so
        /// a caller holding the reference sees later selections; a list assigned through the setter
        /// is the one SelectionChanged refills from then on.
        /// </summary>
        public List<long> SelectedSnapshotIDs
        {
            get
            {
                return selectedSnapshotIDs;
            }

            set
            {
                selectedSnapshotIDs = value;
            }
        }

        public List<long> SelectedSnapshotIDsNew
        {
            get
            {
                return selectedSnapshotIDsNew;
            }

            set
            {
                selectedSnapshotIDsNew = value;
            }
        }

        /// <summary>
        /// SelectionChanged keeps this in step with SelectedSnapshotIDs and
        /// numberOfSelectedSnapshots, so the same index means the same snapshot in both lists.
        /// </summary>
        public List<SnapshotModel> SelectedSnapshotModels
        {
            get
            {
                return selectedSnapshotModels;
            }
        }

        public bool CheckBoxNewIsChecked
        {
            get
            {
                return showNewMeasurements;
            }

            set
            {
                showNewMeasurements = value;
                RaisePropertyChanged("CheckBoxNewIsChecked");
                // While only new snapshots are shown the other filter panes are disabled;
                // unchecking enables them again.
                FilterOptionsEnabled = !value;
                // The model applies the new-only filter; this class only forwards the flag.
                Model.NewFilter = value;
            }
        }

        public Visibility HomePageVisibility
        {
            get
            {
                return homePageVisibility;
            }

            set
            {
                homePageVisibility = value;
                RaisePropertyChanged("HomePageVisibility");
            }
        }

        public DateTime DatePickerStartDate
        {
            get
            {
                return datePickerStartDate;
            }

            set
            {
                // Equal values are skipped. Otherwise the stored date is cut to midnight, so a
                // picked time of 15:30 becomes 00:00:00 of that day.
                if (datePickerStartDate != (value))
                {
                    // Update filter to start with beginning of day (00:00:00) and go to end of day (23:59:59)
                    datePickerStartDate = new DateTime(value.Year, value.Month, value.Day);
                    RaisePropertyChanged("DatePickerStartDate");
                    // The model receives the date as passed in, not the midnight copy kept in the
                    // field.
                    Model.StartDateFilter = value;
                    // If the model's stored range differs from the value passed in or from the end
                    // date shown, both fields take the model's values and both pickers are
                    // notified, so the view shows the range the model holds.
                    if (Model.StartDateFilter != (value) || Model.EndDateFilter != datePickerEndDate)
                    {
                        datePickerStartDate = Model.StartDateFilter;
                        datePickerEndDate = Model.EndDateFilter;
                        RaisePropertyChanged("DatePickerStartDate");
                        RaisePropertyChanged("DatePickerEndDate");
                    }
                }
            }
        }

        public DateTime DatePickerEndDate
        {
            get
            {
                return datePickerEndDate;
            }

            set
            {
                // The end date is stored as 23:59:59 of the picked day, so a range that starts and
                // ends on the same day covers that whole day.
                if (datePickerEndDate != (value))
                {
                    // Update filter to start with beginning of day (00:00:00) and go to end of day (23:59:59)
                    datePickerEndDate = new DateTime(value.Year, value.Month, value.Day, 23, 59, 59);
                    RaisePropertyChanged("DatePickerEndDate");
                    // As in the start setter, the model gets the raw value, and the check below
                    // copies the model's range back into both fields whenever they differ.
                    Model.EndDateFilter = value;
                    if (Model.StartDateFilter != (value) || Model.EndDateFilter != datePickerEndDate)
                    {
                        datePickerStartDate = Model.StartDateFilter;
                        datePickerEndDate = Model.EndDateFilter;
                        RaisePropertyChanged("DatePickerStartDate");
                        RaisePropertyChanged("DatePickerEndDate");
                    }
                }
            }
        }

        public bool ListboxSnapshotsEnabled
        {
            get { return listboxSnapshotsEnabled; }
            set
            {
                listboxSnapshotsEnabled = value;
                RaisePropertyChanged("ListboxSnapshotsEnabled");
            }
        }

        public string TextBoxSearchText
        {
            get
            {
                return textBoxSearchText;
            }

            set
            {
                textBoxSearchText = value;
                RaisePropertyChanged("TextBoxSearchText");
                // Each text value the binding passes in is forwarded straight to the model's
                // search filter.
                Model.SearchFilter = value;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Besides setting visibility, this re-derives the filter field and refreshes the menu
        /// buttons for the current selection.
        /// </summary>
        public void Show(Visibility visibility)
        {
            HomePageVisibility = visibility;
            SetFilterField();
            CheckMainMenuButtons();
        }

        /// <summary>
        /// Copies the dropdown index, converts it to ExtraInfoType with Enum.ToObject (which also
        /// accepts values that match no member), then sets LabelFilterField only to raise its
        /// change notification.
        /// </summary>
        public void SetFilterField()
        {
            // Set the filter field and reset filter 7860
            // Get index from the control center
            filterFieldIndex = SelectedFilterFieldIndex;

            // Get the filter field depending on the index
            filterField = (ExtraInfoType)Enum.ToObject(typeof(ExtraInfoType), filterFieldIndex);

            // Set TextBlock label filter
            LabelFilterField = string.Empty;
        }

        public void SetNewFilter()
        {
            // Dispatcher.Invoke runs synchronously on the UI thread, so this can be called from a
            // background thread and returns after the checkbox, filter panes and model flag are
            // updated.
            App.Current.Dispatcher.Invoke(() =>
            {
                CheckBoxNewIsChecked = true;
            });
        }

        public void UpdateNewFilter()
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                if (CheckBoxNewIsChecked)
                {
                    // Unchecks new-only once the model has nothing left to show, which also
                    // enables the filter panes again; an unchecked box stays unchecked.
                    CheckBoxNewIsChecked = !Model.FilteredSnapshots.IsEmpty;
                }

                // Fields are assigned directly rather than through the setters, so the model's
                // range is shown without being written back to the model.
                if (datePickerEndDate != Model.EndDateFilter || datePickerStartDate != Model.StartDateFilter)
                {
                    datePickerStartDate = Model.StartDateFilter;
                    datePickerEndDate = Model.EndDateFilter;
                    RaisePropertyChanged("DatePickerStartDate");
                    RaisePropertyChanged("DatePickerEndDate");
                }
            });
        }

        /// <summary>
        /// With refresh, the new list starts as a copy of the current selection and then gets the
        /// ID appended: selection [3, 5] and newId 9 give [3, 5, 9]. Without refresh the ID is
        /// appended to whatever the new list holds, so a later call with 10 gives [3, 5, 9, 10].
        /// Duplicates are not filtered out.
        /// </summary>
        public void CopyAndAddSelectedSnapshotIds(long newId, bool refresh = true)
        {
            if (refresh)
            {
                SelectedSnapshotIDsNew.Clear();
                foreach(var ss in SelectedSnapshotIDs)
                {
                    SelectedSnapshotIDsNew.Add(ss);
                }
            }

            SelectedSnapshotIDsNew.Add(newId);
        }

        /// <summary>
        /// Raises the event with this as sender; the attached subscribers decide how the listbox
        /// selection changes, and this class changes no list itself.
        /// </summary>
        public void CreateNewSelectedList()
        {
            SetSelectedListEvent(this, null);
        }

        public void ResetSelectedList()
        {
            ResetSelectedListEvent(this, null);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Only delegates to the base cleanup; this class releases none of its own state.
        /// </summary>
        public override void Cleanup()
        {
            // Clean up if needed 
            base.Cleanup();
        }

        //Double click an item
        private void ListBoxDoubleClick()
        {
            // Needs a non-empty selection and an enabled menu; the analyze command then runs
            // before the analyze-overview command.
            if (SelectedSnapshotModels.Count > 0 && ViewModelLocator.MenuStatic.MenuEnabled)
            {
                ViewModelLocator.MenuStatic.AnalyzeCommand.Execute(null);
                ViewModelLocator.MenuStatic.AnalyzeOverviewCommand.Execute(null);
            }
        }

        /// <summary>
        /// Derives menu button states from the selection count and from the snapshots in
        /// selectedSnapshotModels. The loop reads indices up to numberOfSelectedSnapshots, so it
        /// relies on SelectionChanged keeping that count equal to the list length.
        /// </summary>
        public void CheckMainMenuButtons()
        {
            // OR
            bool showSetups = numberOfSelectedSnapshots > 0;
            // Each flag starts true only for a non-empty selection, so with nothing selected every
            // flag stays false and the loop does not run.
            bool showScreens = numberOfSelectedSnapshots > 0;
            bool showWaveforms = numberOfSelectedSnapshots > 0;
            bool showOverview = numberOfSelectedSnapshots > 0;

            // AND
            for (int i = 0; i < numberOfSelectedSnapshots; ++i)
            {
                var selectedItem = selectedSnapshotModels[i];
                // The AND keeps a flag true only if every selected snapshot has that content: one
                // snapshot without waveforms disables the waveform buttons for the whole
                // selection.
                showScreens &= selectedItem.Snapshot.HasScreen.Value && selectedItem.Snapshot.Screen != null;
                showWaveforms &= (selectedItem.Snapshot.Waveforms != null && selectedItem.Snapshot.Waveforms.Count > 0);
                showSetups &= (selectedItem.Snapshot.Setups != null  && selectedItem.Snapshot.Setups.Count > 0);
                showOverview |= showScreens || (selectedItem.Snapshot.Comments != null && selectedItem.Snapshot.Comments != "");
            }

            ViewModelLocator.MenuStatic.NumberOfSelectedSnapshots = numberOfSelectedSnapshots;

            // Nothing selected
            DeleteEnabled = numberOfSelectedSnapshots >= 1 ? true : false;
            ViewModelLocator.MenuStatic.SaveEnabled = numberOfSelectedSnapshots >= 1 ? true : false;

            // Three selection-size classes: exactly one, one or more, and more than one. Two
            // selected snapshots give false, true, true; none gives false, false, false.
            bool showAll = (numberOfSelectedSnapshots == 1);

            bool showAny = (numberOfSelectedSnapshots >= 1);

            bool showSomething = (numberOfSelectedSnapshots > 1);

            ViewModelLocator.MenuStatic.EnablePrintCopyButtons(showAll, showAny, showSomething);
            ViewModelLocator.MenuStatic.EnableScreenButtons(showScreens);
            ViewModelLocator.MenuStatic.EnableWaveformButtons(showWaveforms);
            ViewModelLocator.MenuStatic.EnableOverviewButtons(showOverview);
            ViewModelLocator.MenuStatic.CheckMainMenuButtons();
        }

        /// <summary>
        /// A null list is ignored and the previous selection stays; otherwise both lists are
        /// rebuilt from scratch in listbox order.
        /// </summary>
        private void SelectionChanged(IList items)
        {
            if (items == null)
            {
                return;
            }

            selectedSnapshotIDs.Clear();
            selectedSnapshotModels.Clear();
            numberOfSelectedSnapshots = items.Count;
            for (int i = 0; i < numberOfSelectedSnapshots; ++i)
            {
                // Each item must be a SnapshotModel; any other type makes the cast throw
                // InvalidCastException.
                SnapshotModel m = (SnapshotModel)items[i];
                selectedSnapshotIDs.Add(m.Snapshot.SnapshotId);
                selectedSnapshotModels.Add((SnapshotModel)items[i]);
            }

            // Menu states are refreshed right after the lists are rebuilt, so the buttons always
            // match the new selection.
            CheckMainMenuButtons();
        }

        private void PopulateTheBoxes()
        {
            // Eight labels, one per field-visibility property; each label's position is the index
            // that SetFilterField converts to ExtraInfoType.
            MyFilterFields = new ObservableCollection<string>
            {
                ViewModelLocator.TranslationControl.Translate("ExtraInfoTitle"),
                ViewModelLocator.TranslationControl.Translate("ExtraInfoSubTitle"),
                ViewModelLocator.TranslationControl.Translate("ExtraInfoCompanyName"),
                ViewModelLocator.TranslationControl.Translate("ExtraInfoCompanyInfo"),
                ViewModelLocator.TranslationControl.Translate("ExtraInfoContactPerson"),
                ViewModelLocator.TranslationControl.Translate("ExtraInfoContactInfo"),
                ViewModelLocator.TranslationControl.Translate("ExtraInfoTestDevice"),
                ViewModelLocator.TranslationControl.Translate("Description")
            };
        }

        #region Delete Snapshot Command

        /// <summary>
        /// Delete the selected snapshots from the SnapshotList
        /// </summary>
        private void DeleteSnapshot()
        {
            if (ViewModelLocator.MenuStatic.MenuEnabled)
            {
                // Opens the delete dialog only while the menu is enabled; nothing is removed in
                // this method itself.
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.DIALOG_MenuSnapshotDelete);
            }
        }

        #region Edit Snapshot Command

        private void EditSelectedSnapshots()
        {
            if (ViewModelLocator.MenuStatic.MenuEnabled)
            {
                // Opens the multi-edit dialog only while the menu is enabled; no selection is
                // passed to it from here.
                ViewModelLocator.DialogStatic.ShowMultiEditDialog();
            }
        }

        #endregion Edit Snapshot Command

        #endregion Delete Snapshot Command

        #endregion Private methods
    }
}
