/*
 * Keeps the Home page's snapshot list and the filtered WPF view over it. The list loads lazily
 * from IDataStorage for the current date range, newest first. It is rebuilt in place when a date
 * filter changes, and single snapshots can be inserted into it in timestamp order. Search text,
 * the new-only flag and the replay check are applied by ApplyFilter through the default collection
 * view. Every method that changes the list runs its work synchronously on the UI dispatcher and
 * reports exceptions through UserInterfaceControl.HandleError instead of throwing. Adding
 * snapshots can also widen the Home page date pickers and report AUTO_CHANGED_DATE_FILTERFIELD.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    /// <summary>
    /// Class for storing all available Snapshots, which are displayed on the Home page
    /// </summary>
    public class SnapshotCollectionModel
    {
        /// <summary>
        /// Static, so it is shared by every instance; it only writes Debug traces around loading
        /// and rebuilding.
        /// </summary>
        private static ILogger log = Logger.GetLogger(2);

        /// <summary>
        /// Stays null until the Snapshots getter first runs. After that CreateNewCollection clears
        /// and refills this same instance rather than replacing it, so the default view obtained
        /// for it stays the one the UI is bound to.
        /// </summary>
        private ObservableCollection<SnapshotModel> snapshots;
        /// <summary>
        /// Set only while CreateNewCollection writes the date properties back, so that the setters
        /// skip their own rebuild and do not recurse into CreateNewCollection.
        /// </summary>
        private bool isInCreateCollection = false;
        #region Filtering Properties

        /// <summary>
        /// Lower-cased at compare time. An empty value matches every snapshot whose searched field
        /// is not null, because Contains with an empty string is true.
        /// </summary>
        private string searchFilter = string.Empty;

        /// <summary>
        /// When true, ApplyFilter ignores the search text and passes only non-replay snapshots
        /// whose New flag is not false.
        /// </summary>
        private bool newFilter = false;

        /// <summary>
        /// Both date filters start at the current time, not midnight; only the setters normalise
        /// them.
        /// </summary>
        private DateTime startDateFilter = DateTime.Now;

        private DateTime endDateFilter = DateTime.Now;

        #endregion

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="dataStorage">Reference to DataStorage object</param>
        public SnapshotCollectionModel(IDataStorage dataStorage)
        {
            // Only stores the storage reference; nothing is loaded until Snapshots or
            // FilteredSnapshots is first read.
            DataStorage = dataStorage;
        }

        /// <summary>
        /// Property for accessing DataStorage object
        /// </summary>
        public IDataStorage DataStorage { get; private set; }

        #region Properties

        /// <summary>
        /// Accessibility property for setting the search text that is used to filter the displayed Snapshots
        /// </summary>
        public string SearchFilter
        {
            set
            {
                // Refresh makes the view run ApplyFilter again for every item, and reading
                // FilteredSnapshots loads the list first if it is still null.
                searchFilter = value;
                this.FilteredSnapshots.Refresh();
            }
        }

        /// <summary>
        /// Accessibility property for setting whether only new Snapshots should be displayed
        /// </summary>
        public bool NewFilter
        {
            set
            {
                // Same refresh path as SearchFilter; no storage query happens here, because the
                // new-only flag only changes which loaded items pass ApplyFilter.
                newFilter = value;
                this.FilteredSnapshots.Refresh();
            }
        }

        /// <summary>
        /// Accessibility property for setting the start date which is used to filter the displayed Snapshots
        /// </summary>
        public DateTime StartDateFilter
        {
            get { return this.startDateFilter; }
            set
            {
                // Time of day is dropped, so the start filter is always midnight of the chosen
                // day.
                this.startDateFilter = new DateTime(value.Year, value.Month, value.Day);
                // A date change needs fresh data from storage, not just a refilter, so the list is
                // rebuilt before the view refreshes.
                if (!isInCreateCollection)
                {
                    this.CreateNewCollection();
                    this.FilteredSnapshots.Refresh();
                }
            }
        }

        /// <summary>
        /// Accessibility property for setting the end date which is used to filter the displayed Snapshots
        /// </summary>
        public DateTime EndDateFilter
        {
            get { return this.endDateFilter; }
            set
            {                
                // The end filter becomes the last second of the chosen day, so the whole day is
                // inside the range.
                this.endDateFilter = new DateTime(value.Year, value.Month, value.Day, 23, 59, 59);
                if (!isInCreateCollection)
                {
                    this.CreateNewCollection();
                    this.FilteredSnapshots.Refresh();
                }
            }
        }

        /// <summary>
        /// Accessibility peroperty for the collection of all available Snapshots
        /// </summary>
        public ObservableCollection<SnapshotModel> Snapshots
        {
            get
            {
                log.Debug(" GetSnapshots start ");

                // The lazy load happens once; later reads return the cached collection until
                // CreateNewCollection refills it.
                if (this.snapshots == null)
                {
                    log.Debug(" Snapshots needs to be recalculated");
                    var startDate = this.startDateFilter;
                    // The end filter is cut to its date and moved one day on, so storage gets
                    // midnight after the last chosen day. GetSnapshots takes both dates by
                    // ref and may write back the range it used.
                    var endDate = this.endDateFilter.Date.AddDays(1);

                    // Each storage Snapshot is wrapped in a SnapshotModel and sorted newest first,
                    // which is the order the insert code in AddSnapshotToCollection relies on.
                    this.snapshots = new ObservableCollection<SnapshotModel>(
                        from s in this.DataStorage.GetSnapshots(ref startDate, ref endDate)
                        select new SnapshotModel(s)
                        into i
                        orderby i.Snapshot.TimeStamp descending
                        select i);

                    // An end date returned by storage that lies before today is pushed to today
                    // 23:59:59. For example, if storage reports data ending three days ago, the
                    // end filter still ends today.
                    if (endDate < DateTime.Today)
                    {
                        endDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);
                    }

                    // The fields are written directly instead of through the properties, so no
                    // rebuild is triggered from inside the getter.
                    this.startDateFilter = startDate;
                    this.endDateFilter = endDate;

                    log.Debug(" Snapshots are recalculated");
                }

                log.Debug(" GetSnapshots end ");
                return this.snapshots;
            }
        }

        /// <summary>
        /// Accessibility property for the collection of filtered Snapshots
        /// </summary>
        public ICollectionView FilteredSnapshots
        {
            get
            {
                // GetDefaultView returns the same view for the same collection instance, so
                // repeated reads share one view and its sort and selection.
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Snapshots);
                // The predicate is reassigned on every read; setting Filter on a WPF view also
                // refreshes it.
                collectionView.Filter = new Predicate<object>(ApplyFilter);
                return collectionView;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create new collection from existing data
        /// </summary>
        public void CreateNewCollection()
        {           
            // Invoke is synchronous, so callers on other threads block until the rebuild has
            // finished on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        log.Debug(" Snapshots collection - CreateNewCollection start");
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        // Requires that Snapshots has already been read; while the field is null,
                        // Clear throws, and the catch below passes the error to HandleError.
                        this.snapshots.Clear();

                        // The end bound is moved to midnight after the end filter's day, the same
                        // form the Snapshots getter passes to storage.
                        var startDateLocalFilter = this.startDateFilter;
                        var endDateLocalFilter = this.endDateFilter.Date.AddDays(1);
                        // Keeps the start no later than the current end filter. For example, a
                        // start at midnight after the end day's 23:59:59 is pulled back to that
                        // 23:59:59.
                        if (startDateLocalFilter > endDateFilter)
                        {
                            startDateLocalFilter = endDateFilter;
                        }

                        // Built into a separate collection first, so the cleared list receives the
                        // new items only after the date write-back below has run.
                        ObservableCollection<SnapshotModel> newSnapshots = new ObservableCollection<SnapshotModel>(
                        from s in this.DataStorage.GetSnapshots(ref startDateLocalFilter, ref endDateLocalFilter)
                        select new SnapshotModel(s)
                        into i
                        orderby i.Snapshot.TimeStamp descending
                        select i);

                        // Same rule as the lazy load: an end date before today becomes today
                        // 23:59:59.
                        if (endDateLocalFilter < DateTime.Today)
                        {
                            endDateLocalFilter = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);
                        }

                        // The start filter is never moved later by a rebuild; if storage returned
                        // a later start, the current start is kept.
                        if (startDateLocalFilter > this.StartDateFilter)
                        {
                            startDateLocalFilter = this.StartDateFilter;
                        }

                        // The guard must be set before the property writes, otherwise each setter
                        // would call CreateNewCollection again. The setters still normalise the
                        // times (start to midnight, end to 23:59:59).
                        isInCreateCollection = true;
                        this.StartDateFilter = startDateLocalFilter;
                        this.EndDateFilter = endDateLocalFilter;
                        isInCreateCollection = false;

                        // Items are added one at a time to the existing instance so that the bound
                        // view sees change notifications instead of losing its source.
                        foreach (SnapshotModel newSnapshot in newSnapshots)
                        {
                            snapshots.Add(newSnapshot);
                        }

                       
                        // Reached only when no exception occurred; the catch does not reset the
                        // cursor.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        log.Debug(" Snapshots collection - CreateNewCollection end");
                    }
                    catch (Exception ex) { ViewModelLocator.UserInterfaceControl.HandleError("Unable to create new collection, an exception was caught", ex); }
                });

        }

        
        /// <summary>
        /// Apply filter criteria, for filtering the displayed Snapshots
        /// </summary>
        /// <param name="item">Snapshot item that is being processed</param>
        /// <returns>True if the Snapshot item adheres to the criteria, otherwise false</returns>
        public bool ApplyFilter(object item)
        {            
            // Three separate results are kept because the outcome depends on newFilter: either the
            // new-only check alone, or search plus replay check.
            bool isSearchFilterApplied;
            bool isNewFilterApplied = true;
            bool isDateFilterApplied = true;

            // The search field comes from settings on every call, so changing that setting affects
            // the next refresh without reloading.
            var searchFieldIndex = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.FilterFieldIndex;
            // An index with no matching ExtraInfoType member reaches the default branch of
            // SearchSnapshotModel, which rejects every item unless newFilter is on.
            ExtraInfoType searchField = (ExtraInfoType)Enum.ToObject(typeof(ExtraInfoType), searchFieldIndex);

            //Check 1: Does the snapshot fall within the search field 
            SnapshotModel snapshotModel = item as SnapshotModel;

            // Computed even when newFilter is on, although that branch does not use the result.
            isSearchFilterApplied = this.SearchSnapshotModel(snapshotModel, this.searchFilter, searchField);

            //Check 2: Is the snapshot a replay snapshot, which should not be visible in the the snapshot collection
            if (snapshotModel.Snapshot.ReplayId != 0)
            {
                // Any snapshot with a nonzero ReplayId belongs to a replay and is hidden in both
                // filter modes.
                isNewFilterApplied = false;
            }

            //Check 3: Should only new items be returned
            if (newFilter)
            {
                // New is compared with == false, so a snapshot whose New is null is not rejected
                // here. Example: New true and ReplayId 0 passes whatever the search text; ReplayId
                // 3 fails.
                if (snapshotModel.Snapshot.New == false || isNewFilterApplied == false)
                {
                    isDateFilterApplied = false;
                }

                return isDateFilterApplied;
            }
            else
            {
                // With newFilter off, an item passes only if it matches the search text and is not
                // a replay snapshot.
                return isSearchFilterApplied && isNewFilterApplied;
            }
        }

        public void Refresh()
        {
            // Marshals the view refresh to the UI thread and waits for it, so background callers
            // can use it directly.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    FilteredSnapshots.Refresh();
                }
                catch (Exception ex) { ViewModelLocator.UserInterfaceControl.HandleError("Unable to refresh, an exception was caught", ex); }
            });
        }

        public void AddSnapshotsToCollection(Snapshot[] newSnapshots) 
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Only the date parts of the pickers are used as the current visible
                        // range.
                        DateTime dpDateStart = ViewModelLocator.HomePageStatic.DatePickerStartDate.Date;
                        DateTime dpDateEnd = ViewModelLocator.HomePageStatic.DatePickerEndDate.Date;
                        // When both pickers show the same day, the end is stretched to 23:59:59 of
                        // that day, so snapshots taken during it count as inside the range.
                        if (dpDateEnd == dpDateStart)
                        {
                            dpDateEnd = dpDateEnd.AddDays(1).AddSeconds(-1);
                        }

                        bool moveToStartDate = false;
                        bool moveToEndDate = false;
                        // True only for the first processed snapshot, so
                        // CopyAndAddSelectedSnapshotIds gets true once and false for the rest of
                        // the batch.
                        bool newItemCollection = true;

                        foreach (var snapshot in newSnapshots)
                        {
                            // Only snapshots whose Location is null are handled; any other
                            // Location is skipped completely, including selection.
                            if (snapshot.Location == null)
                            {
                                ViewModelLocator.HomePageStatic.CopyAndAddSelectedSnapshotIds(snapshot.SnapshotId, newItemCollection);
                                newItemCollection = false;

                                //Check 1: do the datepickers require changing
                                if (dpDateStart > snapshot.TimeStamp)
                                {
                                    // The range only widens, to the earliest and latest timestamps
                                    // outside it. A null TimeStamp makes both comparisons false,
                                    // so .Value is reached only with a value.
                                    dpDateStart = snapshot.TimeStamp.Value;
                                    moveToStartDate = true;
                                }

                                if (dpDateEnd < snapshot.TimeStamp)
                                {
                                    dpDateEnd = snapshot.TimeStamp.Value;
                                    moveToEndDate = true;
                                }

                                // Once either flag is set, this and every later snapshot in the
                                // array skips the insert step; they are not added to the list
                                // here.
                                if (!moveToStartDate && !moveToEndDate)
                                {
                                    //Check 2: is the snapshot already in the Snapshot list?
                                    bool snapshotFound = true;
                                    // The flag stays true only when no existing model holds a
                                    // Snapshot that compares equal with == to the incoming one, so
                                    // duplicates are not inserted.
                                    foreach (var snapshotModel in this.snapshots)
                                    {
                                        if (snapshotModel.Snapshot == snapshot)
                                        {
                                            snapshotFound = false;
                                            break;
                                        }
                                    }


                                    if (snapshotFound)
                                    {
                                        SnapshotModel sm = null;
                                        // With an empty list there is nothing to compare against,
                                        // and the item goes to the end.
                                        if (snapshots.Count > 0)
                                        {
                                            try
                                            {
                                                Snapshot lSnapshot = snapshot;
                                                // Finds the first item older than the new one. First
                                                // throws when there is none, and the catch turns
                                                // that into an append at the end. Example: times
                                                // 10:00, 09:00, 08:00 and a new 08:30 gives 08:00,
                                                // so it is inserted at index 2.
                                                sm = snapshots.First(x => x.Snapshot.TimeStamp < lSnapshot.TimeStamp) as SnapshotModel;
                                            }
                                            catch
                                            {
                                                sm = null;
                                            }
                                        }

                                        // Inserting before the first older item keeps the
                                        // collection sorted newest first.
                                        if (sm != null)
                                        {
                                            // Insert new item at a specific point
                                            snapshots.Insert(snapshots.IndexOf(sm), new SnapshotModel(snapshot));
                                        }
                                        else
                                        {
                                            // Add new item at the end of the collection
                                            snapshots.Add(new SnapshotModel(snapshot));
                                        }
                                    }

                                }
                            }
                        }

                        // The message is reported once per batch, however many snapshots fell
                        // outside the range.
                        if (moveToEndDate || moveToStartDate)
                        {
                            ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage(
    "UserInterfaceSubsystem",
    MessageID.AUTO_CHANGED_DATE_FILTERFIELD.ToString(),
    true);

                            // Only the pickers whose bound actually moved are written, with the
                            // widened values.
                            if (moveToStartDate)
                            {
                                ViewModelLocator.HomePageStatic.DatePickerStartDate = dpDateStart;
                            }

                            if (moveToEndDate)
                            {
                                ViewModelLocator.HomePageStatic.DatePickerEndDate = dpDateEnd;
                            }
                        }

                        // Runs after every batch, including one where nothing was inserted.
                        ViewModelLocator.HomePageStatic.CreateNewSelectedList();
                    }
                    catch (Exception ex) { ViewModelLocator.UserInterfaceControl.HandleError("Unable to add snapshots to collection, an exception was caught", ex); }
                });
        }

        public void AddSnapshotToCollection(Snapshot snapshot)
        {
            // Handles a single snapshot. Unlike the batch method, it skips only a Location of
            // exactly "Hidden"; any other value, including null, is processed.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        bool newItemCollection = true;
                        {
                            // This return leaves the dispatcher lambda, so CreateNewSelectedList
                            // at the end is not called for hidden snapshots.
                            if (snapshot.Location == "Hidden")
                            {
                                return;
                            }

                            // newItemCollection is always true in this method, so the selection
                            // copy and the date checks below always run.
                            if (newItemCollection)
                            {
                                ViewModelLocator.HomePageStatic.CopyAndAddSelectedSnapshotIds(snapshot.SnapshotId, true);
                            }

                            //check search filters to change if needed
                            bool filtersChanged = false;
                            if (newItemCollection)
                            {
                                // .Value throws when New is null; the catch then reports the error
                                // and the snapshot is not added. Snapshots that are not new skip
                                // the date checks and go straight to insertion.
                                if (snapshot.New.Value)
                                {
                                    //NO Searchtext filter check

                                    //No New filter check

                                    //Check dates
                                    DateTime dpDateStart = ViewModelLocator.HomePageStatic.DatePickerStartDate.Date;
                                    DateTime dpDateEnd = ViewModelLocator.HomePageStatic.DatePickerEndDate.Date;
                                    // Same same-day stretch as in the batch method. With different
                                    // days the end stays at midnight.
                                    if (dpDateEnd == dpDateStart)
                                    {
                                        dpDateEnd = dpDateEnd.AddDays(1).AddSeconds(-1);
                                    }

                                    // Only the date of the snapshot is compared. For example, with
                                    // pickers on two different days and a snapshot at 14:00 on the
                                    // end day, the snapshot date equals the end midnight and no
                                    // change is made.
                                    DateTime snapshotDate = snapshot.TimeStamp.Value.Date;
                                    // Each moved bound reports the message separately, so a single
                                    // snapshot can report at most twice.
                                    if (snapshotDate < dpDateStart)
                                    {
                                        ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage(
    "UserInterfaceSubsystem",
    MessageID.AUTO_CHANGED_DATE_FILTERFIELD.ToString(),
    true);

                                        ViewModelLocator.HomePageStatic.DatePickerStartDate = snapshotDate;

                                        filtersChanged = true;
                                    }

                                    // The end picker is set to the snapshot's date at midnight,
                                    // not the end of that day.
                                    if (snapshotDate > dpDateEnd)
                                    {
                                        ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage(
                                            "UserInterfaceSubsystem",
                                            MessageID.AUTO_CHANGED_DATE_FILTERFIELD.ToString(),
                                            true);

                                        ViewModelLocator.HomePageStatic.DatePickerEndDate = snapshotDate;

                                        filtersChanged = true;
                                    }
                                }
                            }

                            // If a picker was moved, the snapshot is not inserted here.
                            if (!filtersChanged)
                            {
                                bool snapshotFound = true;
                                foreach (var snapshotModel in this.snapshots)
                                {
                                    if (snapshotModel.Snapshot == snapshot)
                                    {
                                        snapshotFound = false;
                                        break;
                                    }
                                }

                                // Same insertion rule as the batch method: before the first older
                                // item, otherwise appended, so the list stays newest first.
                                if (snapshotFound)
                                {
                                    SnapshotModel sm = null;
                                    if (snapshots.Count > 0)
                                    {
                                        try
                                        {
                                            Snapshot lSnapshot = snapshot;
                                            // First throws when no item is older, and the catch
                                            // turns that into an append at the end.
                                            sm = snapshots.First(x => x.Snapshot.TimeStamp < lSnapshot.TimeStamp) as SnapshotModel;
                                        }
                                        catch
                                        {
                                            sm = null;
                                        }
                                    }

                                    if (sm != null)
                                    {
                                        // Insert new item at a specific point
                                        snapshots.Insert(snapshots.IndexOf(sm), new SnapshotModel(snapshot));
                                    }
                                    else
                                    {
                                        // Add new item at the end of the collection
                                        snapshots.Add(new SnapshotModel(snapshot));
                                    }
                                }
                            }
                        }

                        // Called after every non-hidden snapshot, whether or not it was inserted.
                        ViewModelLocator.HomePageStatic.CreateNewSelectedList();
                    }
                    catch (Exception ex) { ViewModelLocator.UserInterfaceControl.HandleError("Unable to add snapshot to collection, an exception was caught", ex); }

                }
                );


        }

        /// <summary>
        /// Create a Snapshotcollection for a specific replay
        /// by requesting the correct snapshots from the database
        /// </summary>
        /// <param name="replayId">The id of the replay for which the snapshots are needed</param>
        /// <returns>Collection of replay items</returns>
        public ObservableCollection<SnapshotModel> GetReplaySnapshots(int replayId)
        {           
            
            // Returns a new collection on every call, ordered by ReplayIndex highest first; it is
            // not cached and does not touch the Home page list.
            return
                new ObservableCollection<SnapshotModel>(
                    from s in this.DataStorage.GetReplaySnapshots(replayId)
                    select new SnapshotModel(s)
                    into i
                    orderby i.Snapshot.ReplayIndex descending
                    select i);
        }
        #endregion
 
        #region Private methods 

        /// <summary>
        /// Search the field of the Snapshotmodel on the requested field
        /// </summary>
        /// <param name="snapshotModel">The snapshotmodel for which is to be searched</param>
        /// <param name="searchFilter">The text in the searchbox</param>
        /// <param name="searchField">The field in which is searched</param>
        private bool SearchSnapshotModel(SnapshotModel snapshotModel, string searchFilter, ExtraInfoType searchField) 
        {
            // Every branch reads the search text from the field this.searchFilter.
            switch (searchField) 
            {
                case ExtraInfoType.Title:
                    bool titleFilterApplied = false;
                    // A null field matches only an empty search text; otherwise the match is a
                    // case-insensitive substring test made by lower-casing both sides. The other
                    // branches below apply the same rule to their own field.
                    if (snapshotModel.Snapshot.Title == null)
                    {
                        if (this.searchFilter == string.Empty)
                        {
                            titleFilterApplied = true;
                        }
                    }
                    else 
                    {
                        titleFilterApplied = snapshotModel.Snapshot.Title.ToLower().Contains(this.searchFilter.ToLower());
                    }
                    return titleFilterApplied;

                case ExtraInfoType.SubTitle:
                    bool subTitleFilterApplied = false;
                    if (snapshotModel.Snapshot.SubTitle == null)
                    {
                        if (this.searchFilter == string.Empty)
                        {
                            subTitleFilterApplied = true;
                        }
                    }
                    else
                    {
                        subTitleFilterApplied = snapshotModel.Snapshot.SubTitle.ToLower().Contains(this.searchFilter.ToLower());
                    }
                    return subTitleFilterApplied;


                case ExtraInfoType.CompanyName:
                    bool companyNameFilterApplied = false;
                    if (snapshotModel.Snapshot.CompanyName == null)
                    {
                        if (this.searchFilter == string.Empty)
                        {
                            companyNameFilterApplied = true;
                        }
                    }
                    else
                    {
                        companyNameFilterApplied = snapshotModel.Snapshot.CompanyName.ToLower().Contains(this.searchFilter.ToLower());
                    }
                    return companyNameFilterApplied;

                case ExtraInfoType.CompanyInfo:
                    bool companyInfoFilterApplied = false;
                    if (snapshotModel.Snapshot.CompanyInfo == null)
                    {
                        if (this.searchFilter == string.Empty)
                        {
                            companyInfoFilterApplied = true;
                        }
                    }
                    else
                    {
                        companyInfoFilterApplied = snapshotModel.Snapshot.CompanyInfo.ToLower().Contains(this.searchFilter.ToLower());
                    }
                    return companyInfoFilterApplied;

                case ExtraInfoType.ContactPerson:
                    bool contactPersonFilterApplied = false;
                    if (snapshotModel.Snapshot.ContactPerson == null)
                    {
                        if (this.searchFilter == string.Empty)
                        {
                            contactPersonFilterApplied = true;
                        }
                    }
                    else
                    {
                        contactPersonFilterApplied = snapshotModel.Snapshot.ContactPerson.ToLower().Contains(this.searchFilter.ToLower());
                    }
                    return contactPersonFilterApplied;

                case ExtraInfoType.ContactInfo:
                    bool contactInfoFilterApplied = false;
                    if (snapshotModel.Snapshot.ContactInfo == null)
                    {
                        if (this.searchFilter == string.Empty)
                        {
                            contactInfoFilterApplied = true;
                        }
                    }
                    else
                    {
                        contactInfoFilterApplied = snapshotModel.Snapshot.ContactInfo.ToLower().Contains(this.searchFilter.ToLower());
                    }
                    return contactInfoFilterApplied;

                case ExtraInfoType.TestDevice:
                    bool testDeviceFilterApplied = false;
                    if (snapshotModel.Snapshot.TestDevice == null)
                    {
                        if (this.searchFilter == string.Empty)
                        {
                            testDeviceFilterApplied = true;
                        }
                    }
                    else
                    {
                        testDeviceFilterApplied = snapshotModel.Snapshot.TestDevice.ToLower().Contains(this.searchFilter.ToLower());
                    }
                    return testDeviceFilterApplied;

                case ExtraInfoType.Comments:
                    bool commentsFilterApplied = false;
                    if (snapshotModel.Snapshot.Comments == null)
                    {
                        if (this.searchFilter == string.Empty)
                        {
                            commentsFilterApplied = true;
                        }
                    }
                    else
                    {
                        commentsFilterApplied = snapshotModel.Snapshot.Comments.ToLower().Contains(this.searchFilter.ToLower());
                    }
                    return commentsFilterApplied;

                // Any search field without a case here rejects every snapshot.
                default:
                    return false;
            }
        
        }
#endregion
    
    }
}
