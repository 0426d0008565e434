/*
 * Code-behind for the data log view: translates its grid on creation and forwards the chart's
 * Rendered event to the shared data log view model.
 */
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    public partial class DataLogView
    {
        public DataLogView()
        {
            InitializeComponent();

            ViewModelLocator.TranslationControl.Translate(mainGrid);
                      
        }

        private void SciChartSurface_Rendered(object sender, System.EventArgs e)
        {
            ViewModelLocator.DataLogStatic.SciChartSurface_Rendered();
        }
    }
}
