/*
 * Code-behind for the FFT chart view: resets zoom on double-click, switches X axis labels between
 * spectrum and harmonics, and moves focus on Enter.
 */
using SciChart.Charting.Common.MarkupExtensions;
using System.Windows;
using System.Windows.Input;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using Selmetra.TORRAFEN.UserInterface.Model;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    public partial class FftChartView
    {
        public FftChartView()
        {
            InitializeComponent();

            EffectManager.EnableDropShadows = false;
        }

        private void FftSciChart_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Without a DataContext there is no view model to reset, so the click is ignored.
            if (DataContext == null)
            {
                return;
            }

            var vm = (FftChartViewModel)this.DataContext;
            vm.ZoomToBaseView();
        }

        #region Modifiers

        public void OnXAxisHarmUnchecked(object sender, RoutedEventArgs e)
        {
            // Each check change installs a new label provider, replacing the previous one.
            FftSciChart.XAxis.LabelProvider = new XAxisSpectrumLabelProvider();
        }

        public void OnXAxisHarmChecked(object sender, RoutedEventArgs e)
        {
            FftSciChart.XAxis.LabelProvider = new XAxisHarmonicsLabelProvider();
        }

        private void CountOfHarm_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var ctlFocused = e.OriginalSource as FrameworkElement;
            if (e.Key != Key.Return) return;

            // Marking the key handled keeps Enter from reaching the focused control; focus then
            // moves to the next element in tab order.
            e.Handled = true;
            ctlFocused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }


        #endregion // Modifiers
    }
}
