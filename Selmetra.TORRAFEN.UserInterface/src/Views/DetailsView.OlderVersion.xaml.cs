/*
 * Code-behind for the details screen, whose list shows each snapshot through a template with
 * auto-complete extra-info fields and a setup description box. Handlers find the snapshot behind a
 * control through the Content of the control's templated parent. Suggestions are reloaded when the
 * pointer enters a field for a different snapshot than last time. Text is stored through the
 * details view model on focus loss or mouse leave, and through data storage on every description
 * change. The list width is pushed to the view model on resize.
 */
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for DetailsView.xaml
    /// </summary>
    public partial class DetailsView : UserControl
    {
        /// <summary>
        /// Last snapshot id whose suggestions were loaded, one slot per field tag. A Tag of 10 or
        /// more would throw IndexOutOfRangeException.
        /// </summary>
        private readonly long[] lastSnapshotId = new long[10];

        public DetailsView()
        {
            InitializeComponent();
            ViewModelLocator.TranslationControl.Translate(mainGrid);
        }

        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size newSize = e.NewSize;
            // The view model gets the grid width less 20, truncated to int; for example, a width
            // of 815.5 gives 795.
            ViewModelLocator.DetailsStatic.WrapPanelWidth = (int)(newSize.Width - 20);
        }

        private void ExtraInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            int tag;
            SnapshotModel snapshotModel;
            AutoCompleteTextBox acTextBox;
            ExtraInfoType infoType;
            GetInfoFromAutoCompleteTextBox(sender, out acTextBox, out infoType, out tag, out snapshotModel);

            // Suggestions are cleared and reloaded only when this field is entered for a different
            // snapshot than last time. Moving the pointer out and back over the same snapshot
            // keeps the loaded list.
            long snapshotId = snapshotModel.Snapshot.SnapshotId;
            if (snapshotId != lastSnapshotId[tag])
            {
                acTextBox.ClearItems();
                lastSnapshotId[tag] = snapshotId;
                ViewModelLocator.DetailsStatic.GetAllExtraInfo(infoType);
            }
        }

        private void ExtraInfo_FocusLost(object sender, RoutedEventArgs e)
        {
            int tag;
            SnapshotModel snapshotModel;
            AutoCompleteTextBox acTextBox = new AutoCompleteTextBox();
            ExtraInfoType infoType = new ExtraInfoType();
            // Whatever the field holds when it loses focus is stored for its snapshot, under the
            // info type given by its Tag.
            GetInfoFromAutoCompleteTextBox(sender, out acTextBox, out infoType, out tag, out snapshotModel);
            ViewModelLocator.DetailsStatic.StoreExtraInfo(snapshotModel.Snapshot.SnapshotId, infoType, acTextBox.Text);
        }

        private void ExtraInfo_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void ExtraInfo_MouseLeaveDescription(object sender, MouseEventArgs e)
        {
            SnapshotModel snapshotModel;
            TextBox textBox = (TextBox)sender;
            // The text box sits in a data template, so its templated parent is a ContentPresenter
            // whose Content is the SnapshotModel. A box outside such a template fails these casts.
            ContentPresenter contentPresenter = (ContentPresenter)textBox.TemplatedParent;
            snapshotModel = (SnapshotModel)contentPresenter.Content;

            ViewModelLocator.DetailsStatic.StoreExtraInfo(snapshotModel.Snapshot.SnapshotId, ExtraInfoType.SetupDescription, textBox.Text);
        }

        private void GetInfoFromAutoCompleteTextBox(object sender, out AutoCompleteTextBox acTextBox, out ExtraInfoType infoType, out int tag, out SnapshotModel snapshotModel)
        {
            tag = 0;
            snapshotModel = null;
            acTextBox = null;
            infoType = ExtraInfoType.WorkOrder;

            acTextBox = (AutoCompleteTextBox)sender;
            // Tag serves twice, as the index into lastSnapshotId and as the numeric ExtraInfoType
            // value. A Tag of "2", for example, selects slot 2 and the info type whose value is 2.
            tag = Convert.ToInt32(acTextBox.Tag);
            infoType = (ExtraInfoType)Enum.ToObject(typeof(ExtraInfoType), tag);
            ContentPresenter contentPresenter = (ContentPresenter)acTextBox.TemplatedParent;
            snapshotModel = (SnapshotModel)contentPresenter.Content;
        }

        private void ListBoxSnapshots_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement element = e.MouseDevice.Target;
            // The double-click counts as being on the bitmap only when the element under the mouse
            // returns the WPF Image type name from ToString.
            ViewModelLocator.DetailsStatic.IsBitmapClicked = element.ToString() == "System.Windows.Controls.Image";
        }

        private void TextBoxSetupDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            SnapshotModel snapshotModel;
            TextBox textBoxDescription = (TextBox)sender;
            ContentPresenter contentPresenter = (ContentPresenter)textBoxDescription.TemplatedParent;
            snapshotModel = (SnapshotModel)contentPresenter.Content;

            // Runs on every text change, so each keystroke stores the whole current description
            // for the snapshot.
            ViewModelLocator.DataStorage.StoreSetupDescription(snapshotModel.Snapshot.SnapshotId, textBoxDescription.Text);
        }
    }
}
