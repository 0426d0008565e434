/*
 * Code-behind for the home page: translates the grid, then listens to the shared home page view
 * model to clear or restore the snapshot list selection.
 */
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for HomePageView.xaml
    /// </summary>
    public partial class HomePageView
    {
        public HomePageView()
        {
            InitializeComponent();
            
            ViewModelLocator.TranslationControl.Translate(mainGrid);

            ViewModelLocator.HomePageStatic.SetSelectedListEvent += (s, e) => { SetSelectedItems(); };
            ViewModelLocator.HomePageStatic.ResetSelectedListEvent += (s, e) => { ResetSelectedItems(); };

        }

        private void ResetSelectedItems()
        {
            // An index of -1 clears the whole selection.
            listBoxSnapshots.SelectedIndex = -1;
        }

        private void SetSelectedItems()
        {
            var selectedItems = ViewModelLocator.HomePageStatic.SelectedSnapshotIDsNew;
            var fst = true;
            // Compares each list item with every selected ID, adds matches to the selection, and
            // scrolls only the first match into view; items with IDs 3, 5, 7 and selected IDs {7,
            // 3} select 3 and 7 and scroll to 3.
            for (int i = 0, count = listBoxSnapshots.Items.Count; i < count; i++)
            {
                var snap = (SnapshotModel)listBoxSnapshots.Items[i];
                foreach (var id in selectedItems)
                {
                    if (snap.Snapshot.SnapshotId == id)
                    {
                        listBoxSnapshots.SelectedItems.Add(snap);
                        if (fst)
                        {
                            listBoxSnapshots.ScrollIntoView(snap);
                            fst = false;
                        }
                    }
                }
            }
        }
    }    
}
