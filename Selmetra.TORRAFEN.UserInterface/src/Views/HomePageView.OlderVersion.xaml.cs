/*
 * Hosts the home page snapshot list. After translating its root grid, it subscribes to the shared
 * home page view model, which can ask it to select given snapshots or to clear the selection. Only
 * the view holds the list box, so the view model asks for these changes through events.
 */
using System.Windows;
using System.Windows.Controls;
using Selmetra.TORRAFEN.BuildingBlocks.Utilities;
using Selmetra.TORRAFEN.DatabaseControl.Models;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for HomePageView.xaml
    /// </summary>
    public partial class HomePageView : UserControl
    {
        public HomePageView()
        {
            InitializeComponent();

            ViewModelLocator.TranslationControl.Translate(mainGrid);

            ViewModelLocator.HomePageStatic.SetSelectedListEvent += (s, e) =>
            {
                SetSelectedItems();
            };

            ViewModelLocator.HomePageStatic.ResetSelectedListEvent += (s, e) =>
            {
                ResetSelectedItems();
            };
        }

        private void ResetSelectedItems()
        {
            // Setting SelectedIndex to -1 clears every selected item, including one that is part
            // of a multi-selection.
            listBoxSnapshots.SelectedIndex = -1;
        }

        /// <summary>
        /// Selects each list item whose snapshot ID appears in the view model's list. Earlier
        /// selections are kept, so a ResetSelectedItems call beforehand is needed to replace the
        /// selection rather than add to it.
        /// </summary>
        private void SetSelectedItems()
        {
            var selectedSnapshotIDs = ViewModelLocator.HomePageStatic.SelectedSnapshotIDsNew;

            int count = listBoxSnapshots.Items.Count;

            for (int i = 0; i < count; i++)
            {
                var snapshotModel = (SnapshotModel) listBoxSnapshots.Items[i];

                foreach (var id in selectedSnapshotIDs)
                {
                    if (snapshotModel.Snapshot.SnapshotId == id)
                    {
                        listBoxSnapshots.SelectedItems.Add(snapshotModel);
                    }
                }
            }
        }
    }
}
