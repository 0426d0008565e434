/*
 * Builds the configuration view from its markup, then has the shared translation control translate
 * the texts under its main grid.
 */
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using System.Windows.Controls;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : UserControl
    {
        public ConfigurationView()
        {
            InitializeComponent();
            ViewModelLocator.TranslationControl.Translate(maingrid);
        }
    }
}
