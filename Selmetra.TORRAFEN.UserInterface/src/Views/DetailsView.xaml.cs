/*
 * Code-behind for the snapshot details list, forwarding edits and hovers from templated text boxes
 * to the static details view model and data storage. Each extra-info box carries a numeric Tag
 * that selects both its ExtraInfoType and its slot in a per-tag cache of the last loaded snapshot
 * id. Hovering reloads suggestions only when the snapshot changes, and losing focus stores the
 * typed value. Description and comment boxes resolve their SnapshotModel from the ContentPresenter
 * that templates them, and a double-click records whether it landed on an image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for DetailsView.xaml
    /// </summary>
    public partial class DetailsView : UserControl
    {
        /// <summary>
        /// Indexed by the Tag of each extra-info box, so tags must fall in 0 to 9, and every slot
        /// starts at zero.
        /// </summary>
        readonly long[] lastSnapshotId = new long[10];

        public DetailsView()
        {
            InitializeComponent();
            ViewModelLocator.TranslationControl.Translate(this.mainGrid);
        }

        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var newSize = e.NewSize;
            // The wrap panel gets 20 pixels less than the grid, so a 500-pixel-wide grid yields
            // 480.
            Selmetra.TORRAFEN.UserInterface.ViewModel.ViewModelLocator.DetailsStatic.WrapPanelWidth = (int)(newSize.Width - 20);
        }

        private void ExtraInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            if(GetInfoFromAutoCompleteTextBox(sender, out var acTextBox, out var infoType, out var tag, out var measurement))
            {
                var measId = measurement.Snapshot.SnapshotId;
                // Suggestions reload only when this box now shows a different snapshot than the
                // last load for the same tag, so repeated hovers over one snapshot do not refetch.
                if(measId != this.lastSnapshotId[tag])
                {
                    // Old suggestions are cleared before the new request, so stale items from
                    // another snapshot are not offered.
                    acTextBox.ClearItems();
                    this.lastSnapshotId[tag] = measId;
                    Selmetra.TORRAFEN.UserInterface.ViewModel.ViewModelLocator.DetailsStatic.GetAllExtraInfo(infoType);
                }
            }
        }

        private void ExtraInfo_FocusLost(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox acTextBox;
            SubsystemControl.Defines.ExtraInfoType infoType = SubsystemControl.Defines.ExtraInfoType.ContactPerson;
            if (GetInfoFromAutoCompleteTextBox(sender, out acTextBox, out infoType, out var tag, out var measurement))
            {
                // The typed text is stored for the snapshot under the info type derived from the
                // box's Tag.
                Selmetra.TORRAFEN.UserInterface.ViewModel.ViewModelLocator.DetailsStatic.StoreExtraInfo(measurement.Snapshot.SnapshotId, infoType, acTextBox.Text);                    
            }
        }

        private void ExtraInfo_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void ExtraInfo_MouseLeaveDescription(object sender, MouseEventArgs e)
        {
            // These casts throw if the sender is not a TextBox templated inside a ContentPresenter
            // whose content is a SnapshotModel.
            var tb = (System.Windows.Controls.TextBox)sender;
            var snapshotModel = (SnapshotModel)((ContentPresenter)tb.TemplatedParent).Content;
            Selmetra.TORRAFEN.UserInterface.ViewModel.ViewModelLocator.DetailsStatic.StoreExtraInfo(snapshotModel.Snapshot.SnapshotId, SubsystemControl.Defines.ExtraInfoType.Comments, tb.Text);
        }

        /// <summary>
        /// Resolves the box, its Tag, the matching ExtraInfoType and the templated SnapshotModel.
        /// It returns false on any cast or conversion failure, leaving the outputs that were not
        /// yet set at tag 0, ContactPerson and null. The Tag maps to the enum by numeric value, so
        /// a Tag of "2" gives the member whose value is 2.
        /// </summary>
        bool GetInfoFromAutoCompleteTextBox(object sender, out AutoCompleteTextBox acTextBox, out SubsystemControl.Defines.ExtraInfoType infoType, out int tag, out SnapshotModel snapshotModel)
        {
            tag = 0;
            snapshotModel = null;
            acTextBox = null;
            infoType = SubsystemControl.Defines.ExtraInfoType.ContactPerson;
            try
            {
                acTextBox = (AutoCompleteTextBox)sender;
                tag = Convert.ToInt32(acTextBox.Tag);
                infoType = (SubsystemControl.Defines.ExtraInfoType)Enum.ToObject(typeof(SubsystemControl.Defines.ExtraInfoType), tag);
                var _ = acTextBox.Parent;
                var cp = (ContentPresenter)acTextBox.TemplatedParent;
                snapshotModel = (SnapshotModel)cp.Content;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void ListBoxSnapshots_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var t = e.MouseDevice.Target;
            // True only when the element under the mouse converts to the full Image type name, so
            // the test depends on that string and not on a type check.
            ViewModelLocator.DetailsStatic.IsBitmapClicked = t.ToString() == "System.Windows.Controls.Image";
        }

        private void TextBoxSetupDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;
            var snapshotModel = (SnapshotModel)((ContentPresenter)tb.TemplatedParent).Content;
            // This runs on every text change, storing the full text through DataStorage each time.
            ViewModelLocator.DataStorage.StoreSetupDescription(snapshotModel.Snapshot.SnapshotId, tb.Text);
        }
    }
}
