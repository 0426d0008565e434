/*
 * Holds the snapshot list shown on the home page and the day range that selects it. Navigation
 * methods pick a target day from the storage's snapshot times and hand it to SetStart or SetEnd.
 * Those methods update the shared date range and, only if it changed, reload the list and ask the
 * home page to refresh its date pickers. ReloadSnapshots replaces the contents of the backing
 * collection. FilteredSnapshots exposes that collection through its default WPF view, filtered by
 * ApplyFilter, which hides replay snapshots and applies the text search. In unsaved-only mode the
 * date range is ignored and every snapshot flagged New is loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Cursors;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using CommunityToolkit.Mvvm.Messaging;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
	public class SnapshotCollectionModel
	{
		private readonly ILogger log = Log.ForContext<SnapshotCollectionModel>();

		private readonly ObservableCollection<SnapshotModel> snapshots
			= new ObservableCollection<SnapshotModel>();

		/// <summary>
		/// An empty value means no text search, so ApplyFilter then only hides replay snapshots.
		/// </summary>
		private string searchFilter = string.Empty;

		private bool showUnsavedOnly;

		/// <summary>
		/// Shared start/end range read by every navigation method and by ReloadSnapshots.
		/// </summary>
		private readonly DateFilterRange dateFilterRange = new DateFilterRange(1);

		public SnapshotCollectionModel(IDataStorage dataStorage)
		{
			DataStorage = dataStorage;
			var lastSnapshotTime = DataStorage.LastStoredSnapshotTime();
			// A default timestamp means storage reports no snapshot, so the range is set to today
			// and nothing is loaded. Otherwise the range is set to the latest snapshot's day and
			// that day is loaded.
			if (lastSnapshotTime == default(DateTime))
			{
				dateFilterRange.SetDay(DateTime.Now);
			}
			else
			{
				dateFilterRange.SetDay(lastSnapshotTime);
				ReloadSnapshots();
			}
		}

		public IDataStorage DataStorage { get; }

		/// <summary>
		/// Write-only: a new text only re-runs the view filter and does not query storage again.
		/// </summary>
		public string SearchFilter
		{
			set
			{
				searchFilter = value;
				FilteredSnapshots.Refresh();
			}
		}

		public bool ShowUnsavedOnly
		{
			get => showUnsavedOnly;
			set
			{
				if (showUnsavedOnly != value)
				{
					showUnsavedOnly = value;
					// The mode change reloads because unsaved mode queries all dates, while the
					// normal mode queries only the range.
					ReloadSnapshots();
				}
			}
		}

		public DateTime GetStart() => dateFilterRange.Start;

		/// <summary>
		/// Moves the range end to the current start value; failures are logged, not thrown.
		/// </summary>
		public void SyncEndWithStart()
		{
			try
			{
				SetEnd(dateFilterRange.Start);
			}
			catch (Exception e)
			{
				log.Error(e, "SetStart failed");
			}
		}

		public void MoveStartToPreviousDay(bool lockEnd)
		{
			try
			{
				// Times are cut to their date before comparing. With a start of 5 March and
				// snapshots on 1 and 4 March, 4 March is picked. If there is no earlier day,
				// FirstOrDefault gives default(DateTime), which SetStart ignores.
				var snapshotTimeStamps =
					DataStorage.GetAllSnapshotTimes()
						.Select(b => b.Date).OrderByDescending(b => b)
						.Where(b => b < dateFilterRange.Start);
				var first = snapshotTimeStamps.FirstOrDefault();
				SetStart(first, lockEnd);
			}
			catch (Exception e)
			{
				log.Error(e, "MoveStartToPreviousDay failed");
			}
		}

		public void MoveStartToFirstDay(bool lockEnd)
		{
			try
			{
				var snapshotTimeStamps =
					DataStorage.GetAllSnapshotTimes()
						.Select(b => b.Date).OrderBy(b => b);
				var first = snapshotTimeStamps.FirstOrDefault();
				SetStart(first, lockEnd);
			}
			catch (Exception e)
			{
				log.Error(e, "MoveStartToFirstDay failed");
			}
		}

		public void MoveStartToNextDay(bool lockEnd)
		{
			try
			{
				var snapshotTimeStamps =
					DataStorage.GetAllSnapshotTimes()
						.Select(b => b.Date).OrderBy(b => b)
						.Where(b => b > dateFilterRange.Start);
				var first = snapshotTimeStamps.FirstOrDefault();
				SetStart(first, lockEnd);
			}
			catch (Exception e)
			{
				log.Error(e, "MoveStartToNextDay failed");
			}
		}

		public void MoveStartToLastDay(bool lockEnd)
		{
			try
			{
				var snapshotTimeStamps =
					DataStorage.GetAllSnapshotTimes()
						.Select(b => b.Date).OrderBy(b => b);
				// LastOrDefault over the ascending order gives the latest snapshot day.
				var first = snapshotTimeStamps.LastOrDefault();
				SetStart(first, lockEnd);
			}
			catch (Exception e)
			{
				log.Error(e, "MoveStartToFirstDay failed");
			}
		}

		public void MoveEndToPreviousDay()
		{
			try
			{
				// End candidates are mapped to the last moment of their day before they are
				// compared with End. If no earlier day exists the result is default(DateTime), and
				// SetEnd then does nothing.
				var snapshotTimeStamps =
					DataStorage.GetAllSnapshotTimes()
						.Select(DateTimeExt.GetLastMomentOfDay)
						.OrderByDescending(b => b)
						.Where(b => b < dateFilterRange.End);
				var first = snapshotTimeStamps.FirstOrDefault();
				SetEnd(first);
			}
			catch (Exception e)
			{
				log.Error(e, "MoveEndToPreviousDay failed");
			}
		}

		public void MoveEndToFirstDay()
		{
			try
			{
				var snapshotTimeStamps =
					DataStorage.GetAllSnapshotTimes()
						.Select(DateTimeExt.GetLastMomentOfDay)
						.OrderBy(b => b);
				var first = snapshotTimeStamps.FirstOrDefault();
				SetEnd(first);
			}
			catch (Exception e)
			{
				log.Error(e, "MoveEndToFirstDay failed");
			}
		}

		public void MoveEndToNextDay()
		{
			try
			{
				var snapshotTimeStamps =
					DataStorage.GetAllSnapshotTimes()
						.Select(DateTimeExt.GetLastMomentOfDay)
						.OrderBy(b => b)
						.Where(b => b > dateFilterRange.End);
				var first = snapshotTimeStamps.FirstOrDefault();
				SetEnd(first);
			}
			catch (Exception e)
			{
				log.Error(e, "MoveEndToNextDay failed");
			}
		}

		public void MoveEndToLastDay()
		{
			try
			{
				var snapshotTimeStamps =
					DataStorage.GetAllSnapshotTimes()
						.Select(DateTimeExt.GetLastMomentOfDay)
						.OrderBy(b => b);
				var first = snapshotTimeStamps.LastOrDefault();
				SetEnd(first);
			}
			catch (Exception e)
			{
				log.Error(e, "MoveEndToLastDay failed");
			}
		}

		public void SetStart(DateTime date, bool lockEnd)
		{
			// default(DateTime) is the "no day found" result of the navigation methods and is
			// skipped. The range setters return whether they changed anything. The |= runs SetEnd
			// in every case and keeps a start change even when the end stayed the same.
			if (date != default(DateTime))
			{
				var changed = dateFilterRange.SetStart(date);
				if (lockEnd)
				{
					changed |= dateFilterRange.SetEnd(date);
				}

				if (changed)
				{
					ReloadSnapshots();
					ViewModelLocator.HomePageStatic.RefreshDatePickers();
				}
			}
		}

		public void SetEnd(DateTime date)
		{
			if (date != default(DateTime) && dateFilterRange.SetEnd(date))
			{
				ReloadSnapshots();
				ViewModelLocator.HomePageStatic.RefreshDatePickers();
			}
		}

		public DateTime GetEnd() => dateFilterRange.End;

		public void ReloadSnapshots()
		{
			// The wait cursor is disposed only when the method returns, after the reload, the view
			// refresh and the log line.
			using var cursor = SimpleIoc.Default.GetInstance<ICursors>().StartWait();
			log.Debug("reloading snapshots");
			try
			{
				if (ShowUnsavedOnly)
				{
					// Both branches sort newest first; the unsaved branch reads the full time span
					// and keeps only snapshots with New set to true.
					snapshots.SetRange(DataStorage.GetSnapshots(DateTime.MinValue, DateTime.MaxValue)
						.Where(b => b.New == true).Select(b => new SnapshotModel(b))
						.OrderByDescending(i => i.Snapshot.TimeStamp));
				}
				else
				{
					snapshots.SetRange(DataStorage.GetSnapshots(dateFilterRange.Start, dateFilterRange.End)
						.Select(b => new SnapshotModel(b))
						.OrderByDescending(i => i.Snapshot.TimeStamp));
				}
			}
			catch (Exception ex)
			{
				// Load errors go to the UI error handler, and the finally still refreshes the view
				// so it shows whatever the collection now holds.
				ViewModelLocator.UserInterfaceControl.HandleError("ReloadSnapshots failed", ex);
			}
			finally
			{
				FilteredSnapshots.Refresh();
			}

			log.Debug($"{snapshots.Count} snapshots loaded");
		}

		public ICollectionView FilteredSnapshots
		{
			get
			{
				// GetDefaultView returns the same view for the same collection, so each access
				// sets the filter again on that one shared view.
				var snapshotCollection = System.Windows.Data.CollectionViewSource.GetDefaultView(snapshots);
				snapshotCollection.Filter = ApplyFilter;
				return snapshotCollection;
			}
		}

		private bool SearchSnapshotModel(SnapshotModel snapshotModel, string searchText,
			ExtraInfoType searchField)
		{
			switch (searchField)
			{
				case ExtraInfoType.Title:
					bool resultTitle = false;

					// A null field matches only an empty search text. Otherwise the match is a
					// case-insensitive substring test done with ToLower on both sides. Every case
					// below repeats this for its own field.
					if (snapshotModel.Snapshot.Title != null)
					{
						resultTitle = snapshotModel.Snapshot.Title.ToLower().Contains(searchText.ToLower());
					}
					else if (searchText == string.Empty)
					{
						resultTitle = true;
					}

					return resultTitle;

				case ExtraInfoType.SubTitle:
					bool resultSubTitle = false;
					if (snapshotModel.Snapshot.SubTitle != null)
					{
						resultSubTitle = snapshotModel.Snapshot.SubTitle.ToLower().Contains(searchText.ToLower());
					}
					else if (searchText == string.Empty)
					{
						resultSubTitle = true;
					}

					return resultSubTitle;

				case ExtraInfoType.CompanyName:
					bool resultCompany = false;
					if (snapshotModel.Snapshot.CompanyName != null)
					{
						resultCompany = snapshotModel.Snapshot.CompanyName.ToLower().Contains(searchText.ToLower());
					}
					else if (searchText == string.Empty)
					{
						resultCompany = true;
					}

					return resultCompany;

				case ExtraInfoType.CompanyInfo:
					bool resultCompanyInfo = false;
					if (snapshotModel.Snapshot.CompanyInfo != null)
					{
						resultCompanyInfo = snapshotModel.Snapshot.CompanyInfo.ToLower().Contains(searchText.ToLower());
					}
					else if (searchText == string.Empty)
					{
						resultCompanyInfo = true;
					}

					return resultCompanyInfo;

				case ExtraInfoType.ContactPerson:
					bool resultContactPerson = false;
					if (snapshotModel.Snapshot.ContactPerson != null)
					{
						resultContactPerson =
							snapshotModel.Snapshot.ContactPerson.ToLower().Contains(searchText.ToLower());
					}
					else if (searchText == string.Empty)
					{
						resultContactPerson = true;
					}

					return resultContactPerson;

				case ExtraInfoType.ContactInfo:
					bool resultContactInfo = false;

					if (snapshotModel.Snapshot.ContactInfo != null)
					{
						resultContactInfo = snapshotModel.Snapshot.ContactInfo.ToLower().Contains(searchText.ToLower());
					}
					else if (searchText == string.Empty)
					{
						resultContactInfo = true;
					}

					return resultContactInfo;

				case ExtraInfoType.TestDevice:
					bool resultTestDevice = false;

					if (snapshotModel.Snapshot.TestDevice != null)
					{
						resultTestDevice = snapshotModel.Snapshot.TestDevice.ToLower().Contains(searchText.ToLower());
					}
					else if (searchText == string.Empty)
					{
						resultTestDevice = true;
					}

					return resultTestDevice;

				case ExtraInfoType.Comments:
					bool resultComment = false;

					if (snapshotModel.Snapshot.Comments != null)
					{
						resultComment = snapshotModel.Snapshot.Comments.ToLower().Contains(searchText.ToLower());
					}
					else if (searchText == string.Empty)
					{
						resultComment = true;
					}

					return resultComment;
			}

			// A field type with no case above matches nothing.
			return false;
		}

		public bool ApplyFilter(object item)
		{
			// With no search text, only SnapshotModel items with ReplayId 0 pass, and the
			// unsaved-only branch below is not reached.
			if (string.IsNullOrEmpty(searchFilter))
			{
				return item is SnapshotModel snapshotModel1 && snapshotModel1.Snapshot.ReplayId == 0;
			}

			if (!(item is SnapshotModel snapshotModel))
			{
				return false;
			}

			var retVal = true;
			bool retSearchFilter = true;
			var retShowUnsavedOnly = true;
			// The index from the settings becomes the ExtraInfoType member whose numeric value
			// equals it, and that member chooses the field to search.
			var searchTypeToIndex =
				ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.FilterFieldIndex;
			var enSearchType = (ExtraInfoType)Enum.ToObject(typeof(ExtraInfoType), searchTypeToIndex);
			if (!string.IsNullOrEmpty(searchFilter))
			{
				retSearchFilter = SearchSnapshotModel(snapshotModel, searchFilter, enSearchType);
			}

			if (snapshotModel.Snapshot.ReplayId != 0)
			{
				retVal = false;
			}

			// In unsaved-only mode the search result is not used: an item passes only if it is not
			// a replay and is flagged New.
			if (ShowUnsavedOnly)
			{
				if (retVal == false || snapshotModel.Snapshot.New == false)
				{
					retShowUnsavedOnly = false;
				}

				return retShowUnsavedOnly;
			}

			return retSearchFilter && retVal;
		}

		/// <summary>
		/// Runs on the UI thread and waits for it through Dispatcher.Invoke. Unsaved mode must
		/// reload from storage, while the normal mode only re-filters the current list.
		/// </summary>
		public void Refresh()
		{
			if (System.Windows.Application.Current.Dispatcher != null)
			{
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					try
					{
						if (ShowUnsavedOnly)
						{
							ReloadSnapshots();
						}
						else
						{
							FilteredSnapshots.Refresh();
						}
					}
					catch (Exception ex)
					{
						ViewModelLocator.UserInterfaceControl.HandleError(
							"Unable to refresh, an exception was caught", ex);
					}
				});
			}
		}

		public void AddSnapshot(Snapshot snapshot)
		{
			// A snapshot whose Location is "Hidden" never reaches the list.
			if (snapshot.Location == "Hidden") return;
			System.Windows.Application.Current.Dispatcher?.Invoke(() =>
			{
				try
				{
					// The selected ids are copied, with the new snapshot's id, before the reload
					// replaces the list, and the selected list is rebuilt after it. The date
					// pickers are refreshed even when a step fails.
					ViewModelLocator.HomePageStatic.CopyAndAddSelectedSnapshotIds(snapshot.SnapshotId);
					// A missing timestamp passes default(DateTime) to AddDay.
					dateFilterRange.AddDay(snapshot.TimeStamp ?? default(DateTime));
					ReloadSnapshots();
					ViewModelLocator.HomePageStatic.CreateNewSelectedList();
				}
				catch (Exception ex)
				{
					ViewModelLocator.UserInterfaceControl.HandleError(
						"Unable to add snapshot to collection, an exception was caught", ex);
				}
				finally
				{
					ViewModelLocator.HomePageStatic.RefreshDatePickers();
				}
			});
		}

		/// <summary>
		/// Replay snapshots come back in a new, unfiltered collection, ordered by ReplayIndex from
		/// highest to lowest, and do not touch the main list.
		/// </summary>
		public ObservableCollection<SnapshotModel> GetReplaySnapshots(int replayId) =>
			new ObservableCollection<SnapshotModel>(
				DataStorage.GetReplaySnapshots(replayId).Select(s => new SnapshotModel(s))
					.OrderByDescending(i => i.Snapshot.ReplayIndex));
	}
}
