/*
 * Backs the home page that lists stored snapshots. It builds a SnapshotCollectionModel over the
 * data storage and exposes its filters: text search on one extra-info field, a start/end date
 * range with an optional locked end, and an unsaved-only switch. It also tracks the list selection
 * and pushes enable flags to the shared menu. SelectionChangedCommand fills selectedSnapshotIDs,
 * selectedSnapshotModels and numberOfSelectedSnapshots, and CheckMainMenuButtons reads that shared
 * state to decide which menu buttons work. Newly created snapshots arrive through
 * SnapshotsCreatedMsg and are added to the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.Tracking;
using Selmetra.TORRAFEN.UserInterface.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CommunityToolkit.Mvvm.Messaging;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
  public class HomePageViewModel : ViewModel
  {

    /// <summary>
    /// Both events start with an empty handler, so CreateNewSelectedList and ResetSelectedList can
    /// raise them without a null check even when nobody has subscribed.
    /// </summary>
    public event EventHandler SetSelectedListEvent = (s, e) => { };
    public event EventHandler ResetSelectedListEvent = (s, e) => { };

    /// <summary>
    /// Initializes a new instance of the HomePageViewModel class.
    /// </summary>
    public HomePageViewModel()
    {
      // The collection is created first because later constructor steps (SearchFilter,
      // SelectedFilterFieldIndex) write into it.
      Snapshots = new SnapshotCollectionModel(ViewModelLocator.DataStorage);

      DoubleClickCommand = new RelayCommand(ListBoxDoubleClick);
      ShowHomePageCommand = new RelayCommand(ViewModelLocator.ShowHomePage);
      DeleteSnapshotCommand = new RelayCommand(DeleteSnapshot);
      MEditSnapshotCommand = new RelayCommand(EditSelectedSnapshots);

      snapshotScreenWidth = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.SnapshotScreenWidthHome;
      // Height follows width at a 4:3 ratio and the cast truncates, e.g. width 150 gives 112.5,
      // stored as 112, the same as the field default.
      snapshotScreenHeight = (int)(snapshotScreenWidth * 3.0 / 4.0);

      PopulateTheBoxes();
      Snapshots.SearchFilter = "";
      // Going through the property setter writes the index back to settings, runs SetFilterField
      // and clears TextBoxSearchText, which resets the collection's SearchFilter again.
      SelectedFilterFieldIndex = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.FilterFieldIndex;
      SetFilterField();
      // The weak-reference messenger does not keep this view model alive; while it lives, each
      // SnapshotsCreatedMsg is routed to OnSnapshotsCreated.
      WeakReferenceMessenger.Default.Register<SnapshotsCreatedMsg>(this, OnSnapshotsCreated);

      OnCreate();
    }

    /// <summary>
    /// Being async void, this returns to the constructor at its first await, so the rest runs later
    /// on the UI context and the caller cannot observe exceptions. Consent is asked only while the
    /// stored value is still the enum default; the chosen value is saved and then passed to the
    /// consent consumer. The activation dialog appears only when no valid key is registered, and
    /// either result is reported to Tracker.OnAppOpen.
    /// </summary>
    private async void OnCreate()
    {
      // Consent
      if (Registry.TrackingConsent == default(TrackingConsent))
      {
        var consent = await ViewModelLocator.DialogStatic.GetTrackingConsent();
        Registry.TrackingConsent = consent;
        var consentConsumer = SimpleIoc.Default.GetInstance<ITrackingConsentConsumer>();
        await consentConsumer.ChangeConsent(consent);
      }

      // Activation
      var activated = SubsystemControl.Classes.ActivationKey.IsValidActivationKeyRegistered();
      if (!activated)
        activated = await ViewModelLocator.DialogStatic.Activate();
      
      await Tracker.OnAppOpen(AppSettings.AppSettings.SelmetraViewVersion, activated,
        ViewModelLocator.TranslationControl.LanguageId);

    }

    #region Filter fields
    public ObservableCollection<string> MyFilterFields
    {
      get => filterFields;
      set
      {
        filterFields = value;
        RaisePropertyChanged("MyFilterFields");
      }
    }

    public int SelectedFilterFieldIndex
    {
      get => selectedFilterFieldIndex;
      set
      {
        selectedFilterFieldIndex = value;
        RaisePropertyChanged("SelectedFilterFieldIndex");
        ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.FilterFieldIndex = SelectedFilterFieldIndex;
        SetFilterField();
        // Switching the search field discards the old search text, and the TextBoxSearchText
        // setter pushes that empty text into the collection's SearchFilter.
        TextBoxSearchText = string.Empty;
      }
    }

    public bool FilterOptionsEnabled { get => filterOptionsEnabled; set => Set(ref filterOptionsEnabled, value); }
    public bool ShowUnsavedOnlyEnabled
    {
      get => showUnsavedOnlyEnabled;
      set
      {
        showUnsavedOnlyEnabled = value;
        RaisePropertyChanged("ShowUnsavedOnlyEnabled");
      }
    }

    public bool DeleteEnabled
    {
      get => deleteEnabled;
      set
      {
        deleteEnabled = value;
        RaisePropertyChanged("DeleteEnabled");
      }
    }
    #endregion

    public DeviceTypeHashLegacy DeviceType { get; set; }

    public RelayCommand DeleteSnapshotCommand { get; }
    public RelayCommand MEditSnapshotCommand { get; }
    public RelayCommand ShowHomePageCommand { get; }
    public RelayCommand DoubleClickCommand { get; }

    /// <summary>
    /// Each read of this property builds a new command. A null list is ignored and keeps the
    /// previous selection; otherwise both selection lists are rebuilt in list order and each item
    /// is cast to SnapshotModel.
    /// </summary>
    public RelayCommand<IList> SelectionChangedCommand => new RelayCommand<IList>(items =>
    {
      if (items == null) return;
      
      selectedSnapshotIDs.Clear();
      selectedSnapshotModels.Clear();
      // This count is the loop bound CheckMainMenuButtons uses, so it must match the number of
      // entries in selectedSnapshotModels.
      numberOfSelectedSnapshots = items.Count;

      for (var i = 0; i < numberOfSelectedSnapshots; i++)
      {
        var item = (SnapshotModel)items[i];
        selectedSnapshotIDs.Add(item.Snapshot.SnapshotId);
        selectedSnapshotModels.Add(item);
      }

      // The menu flags are recomputed after every selection change.
      CheckMainMenuButtons();
    });

    public SnapshotCollectionModel Snapshots { get; }

    #region Extra info
    /// <summary>
    /// When useExtraInfoFilter is false every extra-info field is visible; otherwise only the one
    /// matching the current filterField is shown.
    /// </summary>
    public Visibility TitleVisibility => !useExtraInfoFilter || filterField == ExtraInfoType.Title ? Visibility.Visible : Visibility.Collapsed;
    public Visibility SubTitleVisibility => !useExtraInfoFilter || filterField == ExtraInfoType.SubTitle ? Visibility.Visible : Visibility.Collapsed;
    public Visibility CompanyNameVisibility => !useExtraInfoFilter || filterField == ExtraInfoType.CompanyName ? Visibility.Visible : Visibility.Collapsed;
    public Visibility CompanyInfoVisibility => !useExtraInfoFilter || filterField == ExtraInfoType.CompanyInfo ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ContactPersonVisibility => !useExtraInfoFilter || filterField == ExtraInfoType.ContactPerson ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ContactInfoVisibility => !useExtraInfoFilter || filterField == ExtraInfoType.ContactInfo ? Visibility.Visible : Visibility.Collapsed;
    public Visibility TestDeviceVisibility => !useExtraInfoFilter || filterField == ExtraInfoType.TestDevice ? Visibility.Visible : Visibility.Collapsed;
    public Visibility CommentsVisibility => !useExtraInfoFilter || filterField == ExtraInfoType.Comments ? Visibility.Visible : Visibility.Collapsed;

    #endregion

    #region Properties

    public string LabelFilterField
    {
      // Returns the ExtraInfoType member name for filterFieldIndex. The setter ignores its value
      // and only raises PropertyChanged, which SetFilterField uses to refresh the label.
      get => Enum.GetName(typeof(ExtraInfoType), filterFieldIndex);
      set => RaisePropertyChanged("LabelFilterField");
    }

    public int SnapshotScreenWidth
    {
      get => snapshotScreenWidth;
      set
      {
        snapshotScreenWidth = value;
        RaisePropertyChanged("SnapshotScreenWidth");
      }
    }

    public int SnapshotScreenHeight
    {
      get => snapshotScreenHeight;
      set
      {
        snapshotScreenHeight = value;
        RaisePropertyChanged("SnapshotScreenHeight");
      }
    }

    public SnapshotModel SelectedItem
    {
      get => selectedItem;
      set
      {
        selectedItem = value;
        RaisePropertyChanged("SelectedItem");
      }
    }

    public List<long> SelectedSnapshotIDs
    {
      get => selectedSnapshotIDs;
      set => selectedSnapshotIDs = value;
    }

    public List<long> SelectedSnapshotIDsNew
    {
      get => selectedSnapshotIDsNew;
      set => selectedSnapshotIDsNew = value;
    }

    public List<SnapshotModel> SelectedSnapshotModels => selectedSnapshotModels;

    public bool ShowUnsavedOnly
    {
      get => showUnsavedOnly;
      set
      {
        // Set returns true only when the value really changes. The follow-up runs on the UI
        // dispatcher: while unsaved-only is on, the other filter options are disabled.
        if (Set(ref showUnsavedOnly, value))
        {
          Application.Current.Dispatcher.Invoke(() =>
          {
            FilterOptionsEnabled = !value;
            Snapshots.ShowUnsavedOnly = value;
          });
        }
      }
    }

    public Visibility HomePageVisibility
    {
      get => homePageVisibility;
      set
      {
        homePageVisibility = value;
        RaisePropertyChanged("HomePageVisibility");
      }
    }

    public void RefreshDatePickers()
    {
      RaisePropertyChanged("DatePickerStartDate");
      RaisePropertyChanged("DatePickerEndDate");
    }

    public DateTime DatePickerStartDate
    {
      get => Snapshots.GetStart();
      // lockEnd is passed along so the collection can keep the end date tied to the start in
      // single-day mode.
      set => Snapshots.SetStart(value, lockEnd);
    }

    public DateTime DatePickerEndDate
    {
      get => Snapshots.GetEnd();
      set => Snapshots.SetEnd(value);
    }

    public bool ListboxSnapshotsEnabled
    {
      get => listboxSnapshotsEnabled;
      set
      {
        listboxSnapshotsEnabled = value;
        RaisePropertyChanged("ListboxSnapshotsEnabled");
      }
    }

    public string TextBoxSearchText
    {
      get => textBoxSearchText;
      set
      {
        textBoxSearchText = value;
        RaisePropertyChanged("TextBoxSearchText");
        Snapshots.SearchFilter = value;
      }
    }

    #endregion
    #region Functions

    public void Show(Visibility visibility)
    {
      HomePageVisibility = visibility;
      SetFilterField();
      CheckMainMenuButtons();
    }

    /// <summary>
    /// Copies the selected index into filterFieldIndex and converts it to ExtraInfoType.
    /// Enum.ToObject does not check the range, so an index past the last member gives an undefined
    /// enum value.
    /// </summary>
    public void SetFilterField()
    {
      filterFieldIndex = SelectedFilterFieldIndex;
      filterField = (ExtraInfoType)Enum.ToObject(typeof(ExtraInfoType), filterFieldIndex);
      LabelFilterField = string.Empty;
    }

    /// <summary>
    /// If unsaved-only is active and the filtered set has become empty, the switch is turned off,
    /// which also re-enables the filter options. The date pickers are then told to re-read their
    /// bounds from the collection.
    /// </summary>
    public void UpdateNewFilter()
    {
      if (Application.Current.Dispatcher != null)
      {
        Application.Current.Dispatcher.Invoke(() =>
        {
          if (ShowUnsavedOnly)
            ShowUnsavedOnly = !Snapshots.FilteredSnapshots.IsEmpty;

          RaisePropertyChanged("DatePickerStartDate");
          RaisePropertyChanged("DatePickerEndDate");
        });
      }
    }

    /// <summary>
    /// Builds a new list from the current selection plus one id, e.g. selection [4, 7] and newId 9
    /// give [4, 7, 9]. The old contents of SelectedSnapshotIDsNew are discarded.
    /// </summary>
    public void CopyAndAddSelectedSnapshotIds(long newId)
    {
      SelectedSnapshotIDsNew.Clear();
      foreach (var item in SelectedSnapshotIDs)
      {
        SelectedSnapshotIDsNew.Add(item);
      }
      SelectedSnapshotIDsNew.Add(newId);
    }

    public void CreateNewSelectedList()
    {
      SetSelectedListEvent(this, null);
    }

    public void ResetSelectedList()
    {
      ResetSelectedListEvent(this, null);
    }

    public override void Cleanup()
    {
      base.Cleanup();
    }
    #endregion

    #region Private functions
    private void ListBoxDoubleClick()
    {
      // A double-click does nothing when no snapshot is selected or the menu is disabled.
      // Otherwise Analyze runs before AnalyzeOverview, so the overview opens inside the analyze
      // section.
      if (selectedSnapshotModels.Count <= 0 || !ViewModelLocator.MenuStatic.MenuEnabled) return;
      
      // Change to the analyze overview screen
      ViewModelLocator.MenuStatic.AnalyzeCommand.Execute(null);
      ViewModelLocator.MenuStatic.AnalyzeOverviewCommand.Execute(null);
    }

    /// <summary>
    /// Each capability starts true only when something is selected. The loop then ANDs the screen,
    /// waveform and print flags across all selected snapshots, e.g. two snapshots where one lacks
    /// waveforms leave waveformEnabled false. The overview flag is ORed, so it stays true once any
    /// selection exists. With zero selected the loop does not run and all flags stay false.
    /// </summary>
    public void CheckMainMenuButtons()
    {
      var printEnabled = numberOfSelectedSnapshots > 0;
      var screenEnabled = numberOfSelectedSnapshots > 0;
      var waveformEnabled = numberOfSelectedSnapshots > 0;
      var enableOverviewButton = numberOfSelectedSnapshots > 0;

      for (var index = 0; index < numberOfSelectedSnapshots; index++)
      {
        var selectedSnapshotModel = selectedSnapshotModels[index];
        // Snapshots whose HasScreen is unknown are skipped and do not narrow any flag.
        if (!selectedSnapshotModel.Snapshot.HasScreen.HasValue) continue;
        
        var str = selectedSnapshotModel.Snapshot.Screen;
        screenEnabled = screenEnabled && (selectedSnapshotModel.Snapshot.HasScreen.Value && str != null);
        waveformEnabled = waveformEnabled && selectedSnapshotModel.Snapshot.HasWaveforms;
        printEnabled = printEnabled && selectedSnapshotModel.Snapshot.Setups != null && selectedSnapshotModel.Snapshot.Setups.Count > 0;
        var flag = enableOverviewButton | screenEnabled | !string.IsNullOrEmpty(selectedSnapshotModel.Snapshot.Comments);
        enableOverviewButton = flag;
      }
      ViewModelLocator.MenuStatic.NumberOfSelectedSnapshots = numberOfSelectedSnapshots;
      DeleteEnabled = numberOfSelectedSnapshots >= 1;
      ViewModelLocator.MenuStatic.SaveEnabled = numberOfSelectedSnapshots >= 1;
      // Example: with 3 selected the single, any and multiple flags are false, true and true; with
      // 1 selected they are true, true and false.
      var enableSingleSnapshotMenus = numberOfSelectedSnapshots == 1;
      var enableAnyNumberOfSnapshotMenus = numberOfSelectedSnapshots >= 1;
      var enableMultipleSnapshotMenus = numberOfSelectedSnapshots > 1;
      ViewModelLocator.MenuStatic.EnablePrintCopyButtons(enableSingleSnapshotMenus, enableAnyNumberOfSnapshotMenus,
        enableMultipleSnapshotMenus);
      ViewModelLocator.MenuStatic.EnableScreenButtons(screenEnabled);
      ViewModelLocator.MenuStatic.EnableWaveformButtons(waveformEnabled);
      ViewModelLocator.MenuStatic.EnableOverviewButtons(enableOverviewButton);
      // The menu's own check runs last, after every individual flag above has been set.
      ViewModelLocator.MenuStatic.CheckMainMenuButtons();
    }

    /// <summary>
    /// Labels for the search-field chooser, translated when the view model is built. They are
    /// listed in the same order as the ExtraInfoType members checked by the visibility properties,
    /// with Comments last under the "Description" key.
    /// </summary>
    private void PopulateTheBoxes() => MyFilterFields = new ObservableCollection<string>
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

    /// <summary>
    /// Both dialog commands do nothing while the menu is disabled.
    /// </summary>
    private void DeleteSnapshot()
    {
      if (ViewModelLocator.MenuStatic.MenuEnabled)
        ViewModelLocator.DialogStatic.ShowDialogView(DialogID.DeleteSnapshotDialog);
    }

    private void EditSelectedSnapshots()
    {
      if (ViewModelLocator.MenuStatic.MenuEnabled)
        ViewModelLocator.DialogStatic.ShowMultiEditDialog();
    }

    #region Filter
    /// <summary>
    /// The label shows which mode is active: "=" when the end date is locked to the start, "≠" when
    /// it moves freely.
    /// </summary>
    public string LockEndButtonLabel => LockEnd ? "---=" : "---≠";

    public RelayCommand TriggerLockEndCommand
    {
      get => new RelayCommand(() => { LockEnd = !LockEnd; });
    }

    public bool LockEnd
    {
      get => lockEnd;
      set
      {
        // The guard skips persisting and notifying when the value is unchanged. The new mode is
        // saved to the registry entry that initializes lockEnd, so it survives restarts. Turning
        // the lock on immediately copies the start day to the end.
        if (value != LockEnd)
        {
          AppSettings.AppSettings.AppRegistryEntries.SessionFilterSingleDayMode = value;

          lockEnd = value;
          RaisePropertyChanged("LockEnd");
          RaisePropertyChanged("LockEndButtonLabel");

          if (value)
            Snapshots.SyncEndWithStart();
        }
      }
    }

    /// <summary>
    /// Only the start-date moves pass LockEnd, so the collection can drag the end date along. The
    /// end-date moves below take no such flag.
    /// </summary>
    public RelayCommand SkipToStartStartDateFilter
    {
      get => new RelayCommand(() => { Snapshots.MoveStartToFirstDay(LockEnd); });
    }

    public RelayCommand SkipBackStartDateFilter
    {
      get => new RelayCommand(() => { Snapshots.MoveStartToPreviousDay(LockEnd); });
    }

    public RelayCommand SkipForwardStartDateFilter
    {
      get => new RelayCommand(() => { Snapshots.MoveStartToNextDay(LockEnd); });
    }

    public RelayCommand SkipToEndStartDateFilter
    {
      get => new RelayCommand(() => { Snapshots.MoveStartToLastDay(LockEnd); });
    }

    public RelayCommand SkipToStartEndDateFilter
    {
      get => new RelayCommand(() => { Snapshots.MoveEndToFirstDay(); });
    }

    public RelayCommand SkipBackEndDateFilter
    {
      get => new RelayCommand(() => { Snapshots.MoveEndToPreviousDay(); });
    }

    public RelayCommand SkipForwardEndDateFilter
    {
      get => new RelayCommand(() => { Snapshots.MoveEndToNextDay(); });
    }

    public RelayCommand SkipToEndEndDateFilter
    {
      get => new RelayCommand(() => { Snapshots.MoveEndToLastDay(); });
    }
    #endregion

    /// <summary>
    /// Top-level snapshots are detached from their samples and added to the collection. Nested
    /// snapshots are detached the same way but never added to the list.
    /// </summary>
    private void OnSnapshotsCreated(object receiver, SnapshotsCreatedMsg msg)
    {
      foreach (var snap in msg.Snapshots)
      {
        snap.DetachSamples();
        Snapshots.AddSnapshot(snap);
      }

      foreach (var snap in msg.NestedSnapshots)
      {
        snap.DetachSamples();
      }
    }

    #endregion

    #region Private datamembers
    private bool showUnsavedOnly;
    private bool deleteEnabled;
    private bool showUnsavedOnlyEnabled;
    
    private Visibility homePageVisibility;
    private string textBoxSearchText;
    private int filterFieldIndex;
    private int numberOfSelectedSnapshots;
    /// <summary>
    /// The snapshot list and filter options start enabled; ShowUnsavedOnly later toggles
    /// filterOptionsEnabled.
    /// </summary>
    private bool listboxSnapshotsEnabled = true;
    private bool filterOptionsEnabled = true;

    private List<long> selectedSnapshotIDs = new List<long>();
    private List<long> selectedSnapshotIDsNew = new List<long>();
    private readonly List<SnapshotModel> selectedSnapshotModels = new List<SnapshotModel>();
    
    private int selectedFilterFieldIndex;
    private SnapshotModel selectedItem;
    private ExtraInfoType filterField;
    /// <summary>
    /// These defaults are replaced in the constructor by the width from settings and its 4:3
    /// height.
    /// </summary>
    private int snapshotScreenWidth = 150;
    private int snapshotScreenHeight = 112;
    private bool useExtraInfoFilter = true;
    private ObservableCollection<string> filterFields = new ObservableCollection<string>();
    /// <summary>
    /// Read once from the persisted single-day setting; the LockEnd setter writes it back on
    /// change.
    /// </summary>
    private bool lockEnd = AppSettings.AppSettings.AppRegistryEntries.SessionFilterSingleDayMode;
    #endregion
  }
}
