/*
 * Hosts the data log screen: it translates its root grid after the markup loads and passes each
 * chart render to the shared data log view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using SciChart.Charting.Visuals;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for DataLogView.xaml
    /// </summary>
    public partial class DataLogView : UserControl
    {
        public DataLogView()
        {
            InitializeComponent();

            // InitializeComponent must run first, because mainGrid is only assigned while the
            // markup is loaded.
            ViewModelLocator.TranslationControl.Translate(mainGrid);
        }

        private void SciChartSurface_Rendered(object sender, EventArgs e)
        {
            ViewModelLocator.DataLogStatic.SciChartSurface_Rendered();
        }
    }
}
