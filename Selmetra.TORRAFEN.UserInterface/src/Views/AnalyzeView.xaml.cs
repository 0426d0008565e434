/*
 * Code-behind for the analyze screen. The constructor subscribes to events on the static analyze
 * view model so that it can select snapshots, print the chart or copy the chart, and it hooks
 * model reloads to reset the FFT state. Chart output renders the chart grid to a bitmap, either
 * for the clipboard or as a PNG file, with the grid background set to white for the duration. The
 * chart layout moves two chart elements between a primary and a secondary container and shows the
 * buttons, data blocks and swap icon that match the chart on top. The fftEnabled flag is shared by
 * FftButtonClick and OnModelReloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for AnalyzeView.xaml
    /// </summary>
    public partial class AnalyzeView : UserControl
    {
        /// <summary>
        /// Pixel height of row 3 taken when the row is collapsed, and put back when it is expanded.
        /// </summary>
        private GridLength _rowHeight;
        /// <summary>
        /// True after the FFT button has put the FFT chart on top. A reload clears it, and
        /// SwapCharts moves the charts without touching it.
        /// </summary>
        private bool fftEnabled;

        public AnalyzeView()
        {
            InitializeComponent();

            // register on ViewModelLocator to set selected items in SciChart
            ViewModelLocator.AnalyzeStatic.SetSelectedListEvent += (s, e) => SetSelectedItems();
            // These lambdas are attached to the static locator instance every time a view is
            // constructed.
            ViewModelLocator.AnalyzeStatic.PrintSciChartEvent += (s, e) => PrintTimeDomainChart();
            ViewModelLocator.AnalyzeStatic.CopySciChartEvent += (s, e) => CopyTimeDomainChartToClipboard();

            // register OnModelReloaded
            ((AnalyzeViewModel)MainGrid.DataContext).HookReload(OnModelReloaded);
        }

        /// <summary>
        /// The cast throws InvalidCastException if DataContext is not an AnalyzeViewModel. The
        /// constructor reads MainGrid.DataContext instead.
        /// </summary>
        private AnalyzeViewModel Model => (AnalyzeViewModel)DataContext;

        private void OnModelReloaded()
        {
            // The flag is cleared together with the layout reset, so the next FFT click toggles it
            // back to true and shows FFT on top.
            fftEnabled = false;
            ExpandTimeDomainChart();
        }

        public void CopyTimeDomainChartToClipboard()
        {
            // The previous brush is put back after the copy. CopyElementToClipboard catches its
            // own exceptions, so the restore line is always reached.
            var backgroundBrush = GridSciChart.Background;
            GridSciChart.Background = Brushes.White;
            CopyElementToClipboard(GridSciChart);
            GridSciChart.Background = backgroundBrush;
        }

        /// <summary>
        /// Creates an image of a screen element and copies it to the clipboard.
        /// </summary>
        /// <param name="element">The WPF element.</param>
        public void CopyElementToClipboard(FrameworkElement element)
        {
            Assert.NotNull(element, "Element not specified");

            try
            {
                // Margins are added, so an element of 400x300 with a margin of 10 on every side
                // gives a 420x320 bitmap. The int casts below truncate fractional sizes.
                var height = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
                var width = element.ActualWidth + element.Margin.Left + element.Margin.Right;

                // first use a drawing visual to create a white background for png
                var rect = new Rect(new Size(width, height));
                var dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    dc.DrawRectangle(Brushes.White, null, rect);
                }

                // now render the actual chart image
                var bmp = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Default);
                bmp.Render(dv); // this gives us the white background ...
                bmp.Render(element); // ... and this adds the actual chart image ontop of it

                // The clipboard is cleared before the bitmap is placed on it.
                Clipboard.Clear();
                Clipboard.SetImage(bmp);
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MessageImageCopiedToClipboard.ToString(), true);
            }
            catch (Exception)
            {
                // Any failure ends up here, for example a zero width or height rejected by
                // RenderTargetBitmap or a clipboard that cannot be opened.
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MessageImageCannotBeCopiedToClipboard.ToString(), true);
            }
        }

        public void PrintTimeDomainChart()
        {
            var backgroundBrush = GridSciChart.Background;
            GridSciChart.Background = Brushes.White;
            // Export errors are not caught here, so finally restores the background before the
            // exception reaches the caller.
            try
            {
                // The path is the folder prefix joined directly to the file name, and
                // FileMode.Create overwrites the previous dump each time.
                ExportElementToPng(GridSciChart, LocationId.CommonFolderDatabase + "SciChartScreenDump.png");
            }
            finally
            {
                GridSciChart.Background = backgroundBrush;
            }
        }

        public void ExportElementToPng(FrameworkElement element, string filename)
        {
            Assert.NotNull(element, "Element not specified");

            // Scale 1:1 and a layout at infinite size make the element render at its desired,
            // unscaled size.
            var oldTransform = element.LayoutTransform;
            element.LayoutTransform = new ScaleTransform(1, 1);
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));

            var height = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
            var width = element.ActualWidth + element.Margin.Left + element.Margin.Right;

            var bmp = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Default);
            bmp.Render(element);

            var img = new PngBitmapEncoder();
            img.Frames.Add(BitmapFrame.Create(bmp));

            using (Stream fs = new FileStream(filename, FileMode.Create))
            {
                img.Save(fs);
            }

            // The original transform is put back and layout runs again, so the on-screen element
            // returns to its normal arrangement.
            element.LayoutTransform = oldTransform;
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));
        }

        /// <summary>
        /// Hack: Set selected items in the snapshot ListBox.
        /// </summary>
        private void SetSelectedItems()
        {
            // Matching items are added to the current selection and nothing is deselected first.
            // Each item is compared with every ID.
            List<long> selectedItems = ViewModelLocator.AnalyzeStatic.SelectedSnapshotIDsNew;

            // Set selected items
            int count = ListBoxSnapshots.Items.Count;
            for (int i = 0; i < count; i++)
            {
                SnapshotModel item = (SnapshotModel)ListBoxSnapshots.Items[i];
                foreach (var selectedItem in selectedItems)
                {
                    if (item.Snapshot.SnapshotId == selectedItem)
                    {
                        ListBoxSnapshots.SelectedItems.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Selection Changed Method for the Analyze Screen,
        /// Purpose: to ensure a max of two Snapshots can be selected at a time.
        /// </summary>
        private void ListBoxSnapshots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Despite its name, this holds the number of selected items.
            var lastSelectedIndex = ListBoxSnapshots.SelectedItems.Count;
            if (lastSelectedIndex >= 3)
            {
                //we have selected a third Snapshot.
                //if we have 10 selected, 10-2=8 so it will remove 8 selected items, back to 2 total.
                for (int i = 0; i < lastSelectedIndex - 2; i++)
                {
                    // Index 2 is removed each time, so the first two entries of SelectedItems
                    // stay. For example, with 4 selected the loop runs twice and 2 remain.
                    if (ListBoxSnapshots.SelectedItems.Count >= 3) ListBoxSnapshots.SelectedItems.RemoveAt(2);
                }
            }
        }

        /// <remarks>Hack: the row height is collapsed and restored by hand.</remarks>
        private void ButtonHorizontal_Click(object sender, RoutedEventArgs e)
        {
            // my row is row 3 ...
            var analyzeViewRow = MainGrid.RowDefinitions[3];
            // A positive height means the row is showing. ActualHeight is stored as a pixel
            // length, so a star-sized row comes back with a fixed pixel height.
            if (analyzeViewRow.Height.Value > 0)
            {
                _rowHeight = new GridLength(analyzeViewRow.ActualHeight);
                analyzeViewRow.Height = new GridLength(0.0);
                ((Button)sender).Content = "5";
            }
            else
            {
                analyzeViewRow.Height = _rowHeight;
                ((Button)sender).Content = "6";
            }
        }

        #region Charts

        private void TimeDomainChartLoaded(object sender, RoutedEventArgs e)
        {
            // Chart surface loading is forwarded to the static analyze view model.
            ViewModelLocator.AnalyzeStatic.SciChartSurface_Loaded();
        }

        private void TimeDomainChartRendered(object sender, EventArgs e)
        {
            // Each render of the chart surface is reported to the static view model.
            ViewModelLocator.AnalyzeStatic.SciChartSurface_Rendered();
        }

        private void ShowCharts(UIElement primary, UIElement secondary)
        {
            // An element can have only one panel parent, so both charts are detached from both
            // containers before being re-added. Removing an element that is not a child has no
            // effect.
            PrimaryChartContainer.Children.Remove(primary);
            PrimaryChartContainer.Children.Remove(secondary);

            SecondaryChartContainer.Children.Remove(primary);
            SecondaryChartContainer.Children.Remove(secondary);

            PrimaryChartContainer.Children.Add(primary);
            SecondaryChartContainer.Children.Add(secondary);

            string iconPath;
            // Only a reference equal to TimeDomainChart selects the time-domain layout. Any other
            // primary element gets the FFT layout.
            if (primary == TimeDomainChart)
            {
                TimeDomainChartButtons.Visibility = Visibility.Visible;
                FftChartButtons.Visibility = Visibility.Hidden;
                iconPath = "/Selmetra.TORRAFEN.Application;component/Images/swap_charts_fft_min.png";
                DataBlock.Visibility = Visibility.Visible;
                CursorBlock.Visibility = Visibility.Visible;
                FftDataBlock.Visibility = Visibility.Hidden;
            }
            else
            {
                TimeDomainChartButtons.Visibility = Visibility.Hidden;
                FftChartButtons.Visibility = Visibility.Visible;
                iconPath = "/Selmetra.TORRAFEN.Application;component/Images/swap_charts_fft_max.png";
                DataBlock.Visibility = Visibility.Hidden;
                CursorBlock.Visibility = Visibility.Hidden;
                FftDataBlock.Visibility = Visibility.Visible;
            }

            // One BitmapImage is shared as the source of both swap buttons.
            var img = new BitmapImage(new Uri(iconPath, UriKind.Relative));
            FftSwapChartsButtonImage.Source = img;
            FftSwapChartsButtonImage2.Source = img;
        }

        /// <summary>
        /// Displays the TimeDomain chart in the upper area, showing the FFT chart in the lower area, creating space for the TimeDomain chart.
        /// </summary>
        private void ExpandTimeDomainChart()
        {
             ShowCharts(TimeDomainChart, FftChart);
        }

        /// <summary>
        /// Displays the FFT chart in the upper area, moving the TimeDomain chart to the lower area.
        /// </summary>
        private void ExpandFftChart()
        {
             ShowCharts(FftChart, TimeDomainChart);
        }

        private void SwapCharts()
        {
            UIElement upperChart; 
            UIElement lowerChart;
            // The current order is read from the container contents, not from fftEnabled.
            if (PrimaryChartContainer.Children.Contains(FftChart))
            {
                upperChart = FftChart;
                lowerChart = TimeDomainChart;
            }
            else
            {
                upperChart = TimeDomainChart; 
                lowerChart = FftChart;
            }

            // Passing the lower chart as primary reverses the current order.
            ShowCharts(lowerChart, upperChart);
        }

        private void SwapChartsButtonClick(object sender, RoutedEventArgs e)
        {
            SwapCharts();

            // blink if necessary
            if (SecondaryChartContainer.Visibility != Visibility.Visible)
            {
                // The blink signals a change in the secondary area while its container is not
                // visible.
                Blinker.Run(SecondaryChartExpanderGrid);
            }
        }

        private void FftButtonClick(object sender, RoutedEventArgs e)
        {
             // Each click flips the flag and applies the matching layout.
             fftEnabled = !fftEnabled;

             if (fftEnabled)
                 ExpandFftChart();
             else
                 ExpandTimeDomainChart();
        }

        private void SecondaryChartExpanderButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The routed event args become the command parameter.
            Model.SecondaryChartExpanderCommand.Execute(e);
        }

        #endregion
    }
}
