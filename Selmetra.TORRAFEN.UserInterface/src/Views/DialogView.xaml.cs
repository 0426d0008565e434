/*
 * Hosts the snapshot dialog and copies each extra-info text box into the shared dialog view model
 * when the box loses focus. Each box carries a number in its Tag, and that number picks which of
 * the seven snapshot fields in the view model receives the text. The view model is only updated on
 * focus loss, so text still being typed has not reached it yet. The mouse enter and leave handlers
 * do nothing.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selmetra.TORRAFEN.DatabaseControl;
using Microsoft.Win32;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for DialogView.xaml
    /// </summary>
    public partial class DialogView : UserControl
    {
        public DialogView()
        {
            InitializeComponent();

            // Translation runs after InitializeComponent, because mainGrid only exists once the
            // markup is loaded.
            ViewModelLocator.TranslationControl.Translate(mainGrid);
        }

        private void ExtraInfo_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void ExtraInfo_FocusLost(object sender, RoutedEventArgs e)
        {
            // The cast assumes the handler is only wired to AutoCompleteTextBox controls; any
            // other sender throws InvalidCastException.
            var textBox = (AutoCompleteTextBox)sender;

            // A null Tag converts to 0. A Tag that cannot be read as a number throws here, before
            // the switch runs.
            var tag = Convert.ToInt32(textBox.Tag);

            // Enum.ToObject accepts any integer. A tag that matches none of the cases below falls
            // through the switch and the text is dropped.
            switch ((ExtraInfoType)Enum.ToObject(typeof(ExtraInfoType), tag))
            {
                case ExtraInfoType.Title:

                    ViewModelLocator.DialogStatic.MeSnapshotTitle = textBox.Text;
                    break;

                case ExtraInfoType.SubTitle:

                    ViewModelLocator.DialogStatic.MeSnapshotSubTitle = textBox.Text;
                    break;

                case ExtraInfoType.CompanyName:

                    ViewModelLocator.DialogStatic.MeSnapshotCompanyName = textBox.Text;
                    break;

                case ExtraInfoType.CompanyInfo:

                    ViewModelLocator.DialogStatic.MeSnapshotCompanyInfo = textBox.Text;
                    break;

                case ExtraInfoType.ContactPerson:

                    ViewModelLocator.DialogStatic.MeSnapshotContactPerson = textBox.Text;
                    break;

                case ExtraInfoType.ContactInfo:

                    ViewModelLocator.DialogStatic.MeSnapshotContactInfo = textBox.Text;
                    break;

                case ExtraInfoType.TestDevice:

                    ViewModelLocator.DialogStatic.MeSnapshotTestDevice = textBox.Text;
                    break;
            }
        }

        private void ExtraInfo_MouseLeave(object sender, MouseEventArgs e)
        {
        }
    }
}
