/*
 * Presents the stored setups of a SelmetraSetupStoreInfo as checkable items, newest first, with a
 * select-all box and start and cancel commands that run the callbacks given to the constructor.
 * Toggling one item calls back into the list to recompute the select-all state. The select-all
 * setter pushes its value to every item through ChangeSelection, which skips that callback. After
 * each such change, Any, StartCommand and IsAllSelected are re-raised so bound controls refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class SelectStoredSnapshotViewModel : ViewModelBase
    {
        private readonly Action startCallback;
        private readonly Action cancelCallback;
        private bool isAllSelected;

        public ObservableCollection<Item> Snapshots { get; } = new ObservableCollection<Item>();

        public SelectStoredSnapshotViewModel() { }

        public SelectStoredSnapshotViewModel(Action startCallback, Action cancelCallback)
        {
            this.startCallback = startCallback;
            this.cancelCallback = cancelCallback;
        }
        private void RaisePropertiesChanged()
        {
            RaisePropertyChanged(nameof(Any));
            // Raising StartCommand makes bindings fetch a new command, which re-evaluates whether
            // any item is selected.
            RaisePropertyChanged(nameof(StartCommand));
            RaisePropertyChanged(nameof(IsAllSelected));
        }

        public void Set(SelmetraSetupStoreInfo memoryInfo)
        {
            var setups = new List<Item>();
            // A null store info or a null StoredSetups produces an empty list.
            var storedSetups = memoryInfo?.StoredSetups;
            if (storedSetups != null)
            {
                foreach (var snapshot in storedSetups)
                {
                    setups.Add(new Item(
                        snapshot.Key,
                        snapshot.Value,
                        () =>
                        {
                            // True only when every item is now selected.
                            isAllSelected = Snapshots.All(b => b.IsSelected);
                            RaisePropertiesChanged();
                        }));
                }
            }
            Snapshots.Clear();
            // Items whose Setup is null get a null sort key and end up last in descending order.
            Snapshots.AddRange(setups.OrderByDescending(b => b.Setup?.TimeStamp));
            // Newly built items start unselected, so select-all is reset to match.
            isAllSelected = false;
            RaisePropertiesChanged();
        }

        public string AllLabel => ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("AllStoredSnapshots");

        public string NoSnapshotAvailableLabel => ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("NoSnapshotsAvailable");

        public bool IsAllSelected {
            get
            {
                return isAllSelected;
            }
            set
            {
                // Items are touched only on a real change, but notifications are raised on every
                // set.
                if (isAllSelected != value)
                {
                    isAllSelected = value;
                    foreach (var snapshot in Snapshots)
                        snapshot.ChangeSelection(value);
                }
                RaisePropertiesChanged();
            }
        }

        public bool Any => Snapshots.Any();

        public RelayCommand StartCommand
        {
            get
            {
                // A new command is built on each read, and it can execute only while at least one
                // item is selected.
                return new RelayCommand(
                    () => startCallback.Invoke(),
                    () => Snapshots.Count(b => b.IsSelected) > 0);
            }
        }

        /// <summary>
        /// Has no can-execute condition, so cancel is always available.
        /// </summary>
        public RelayCommand CancelCommand => new RelayCommand(() => cancelCallback.Invoke(), false);

        public class Item : ViewModelBase
        {
            private readonly Action selectionChangedCallback;
            private bool isSelected;

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    if (isSelected != value)
                    {
                        isSelected = value;
                        // Fires only on an actual change made through this setter, not through
                        // ChangeSelection.
                        selectionChangedCallback.Invoke();
                    }
                }
            }

            public void ChangeSelection(bool isSelected)
            {
                this.isSelected = isSelected;
                RaisePropertyChanged(nameof(IsSelected));
            }

            public int Key { get; }

            public string Name => Setup.Description;

            public SelmetraSetup Setup { get; }

            /// <summary>
            /// False when there is no setup; otherwise the timestamp's IsSet check decides.
            /// </summary>
            public bool HasTimestamp => Setup?.TimeStamp.IsSet() ?? false;

            /// <summary>
            /// default(DateTime) when no setup is attached.
            /// </summary>
            public DateTime Timestamp => Setup?.TimeStamp ?? default;

            public Item(int key, SelmetraSetup setup, Action selectionChangedCallback)
            {
                this.selectionChangedCallback = selectionChangedCallback;
                Key = key;
                Setup = setup;
            }
        }
    }
}
