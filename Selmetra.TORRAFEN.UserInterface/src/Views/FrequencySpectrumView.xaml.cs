/*
 * Hosts the frequency spectrum screen. It keeps the snapshot list selection in step with the
 * shared FFT view model, caps that selection at two items, and lets the lower grid row be
 * collapsed and restored. On request from the view model, it saves the chart area to an image
 * file. For that capture it briefly gives the chart a white background and hides the menu, then
 * puts both back. Chart load and render events are passed straight to the view model.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.IO;
using Selmetra.TORRAFEN.DatabaseControl.Entities;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Controls;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using Selmetra.TORRAFEN.UserInterface.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using Selmetra.TORRAFEN.UserInterface.ViewModel.Commands;
using Selmetra.TORRAFEN.DatabaseControl.Models;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for FrequencySpectrumView.xaml
    /// </summary>
    public partial class FrequencySpectrumView : UserControl
    {
        /// <summary>
        /// Keeps the row height from the moment of collapsing, so ButtonHorizontal_Click can
        /// restore the same height later.
        /// </summary>
        private GridLength rowHeight;

        public FrequencySpectrumView()
        {
            InitializeComponent();

            // The view model raises these events and the view does the work, since only the view
            // can reach the list box and the chart grid.
            ViewModelLocator.FFTStatic.SetSelectedListEvent += (s, e) =>
            {
                SetSelectedItems();
            };

            ViewModelLocator.FFTStatic.PrintSciChartEvent += (s, e) =>
            {
                PrintSciChart();
            };
        }

        public void PrintSciChart()
        {
            Brush backgroundBrush = gridSciChart.Background;
            // The white background and hidden menu only last for the capture. The finally block
            // restores them even if the export throws.
            gridSciChart.Background = Brushes.White;

            borderMenu.Visibility = System.Windows.Visibility.Hidden;

            try
            {
                // FileMode.Create in the export overwrites the same dump file on every print.
                ExportElementToPng(gridSciChart, LocationID.CommonFolderDatabase + @"SciChartScreenDump.png");
            }
            finally
            {
                borderMenu.Visibility = System.Windows.Visibility.Visible;
                gridSciChart.Background = backgroundBrush;
            }
        }

        public void ExportElementToPng(FrameworkElement element, string filename)
        {
            // Check for null or invalid arguments
            Assert.NotNull(element, "Element not specified");

            // Save the current layout transform
            Transform transform = element.LayoutTransform;

            // Reset the layout transform, so we can capture it ‘full size’
            element.LayoutTransform = new ScaleTransform(1.0, 1.0);

            // Get the native size of the element
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Measuring with infinite space and arranging at DesiredSize lays the element out at
            // its natural size with no scaling, so the bitmap captures it in full.
            element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));

            // Workaround for clipped image when rendering controls with Margin 
            double height = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;

            // Create a new RenderTargetBitmap, with the native size
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
                  (int)(element.ActualWidth + element.Margin.Left + element.Margin.Right),
                  (int)height,
                  96d, 96d, PixelFormats.Default);

            // Render out
            renderTargetBitmap.Render(element);

            // Create ‘Bitmap Encoder’
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();

            // Add a frame from the RenderTargetBitmap
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            // Save out to the file
            using (FileStream stream = new FileStream(filename, FileMode.Create))
                encoder.Save(stream);
                
            // Restore previously saved layout
            element.LayoutTransform = transform;
            // Running layout again after putting back the saved transform returns the element to
            // its on-screen size.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));
        }

        /// <summary>
        /// Adds every list item whose snapshot ID is in the view model's list to the current
        /// selection. Nothing is deselected first, and an ID that appears twice in the list is
        /// added twice.
        /// </summary>
        private void SetSelectedItems()
        {
            var selectedSnapshotIDs = ViewModelLocator.FFTStatic.SelectedSnapshotIDsNew;

            int count = listBoxSnapshots.Items.Count;

            for (int i = 0; i < count; i++)
            {
                var snapshotModel = (SnapshotModel)listBoxSnapshots.Items[i];

                foreach (var id in selectedSnapshotIDs)
                {
                    if (snapshotModel.Snapshot.SnapshotId == id)
                    {
                        listBoxSnapshots.SelectedItems.Add(snapshotModel);
                    }
                }
            }
        }

        private void ListBoxSnapshots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int count = listBoxSnapshots.SelectedItems.Count;

            // Keeps only the first two selected items. Example: with 5 selected, the loop runs 3
            // times and removes index 2 each time, leaving items 0 and 1.
            if (count >= 3)
            {
                for (int i = 0; i < (count - 2); i++)
                {
                    // This check is repeated on every pass because each removal changes
                    // SelectedItems, which may already hold fewer than three.
                    if (listBoxSnapshots.SelectedItems.Count >= 3)
                    {
                        listBoxSnapshots.SelectedItems.RemoveAt(2);
                    }
                }
            }
        }

        private void ButtonHorizontal_Click(object sender, RoutedEventArgs e)
        {
            var row = mainGrid.RowDefinitions[3];

            // A row with a height above zero is open. Its actual rendered height is stored before
            // the row is set to zero, so a star or auto height comes back as a fixed pixel height.
            if (row.Height.Value > 0)
            {
                rowHeight = new GridLength(row.ActualHeight);

                row.Height = new GridLength(0);

                ((Button)sender).Content = "5";
            }
            else
            {
                row.Height = rowHeight;

                ((Button)sender).Content = "6";
            }
        }

        /// <summary>
        /// Both chart lifecycle events go straight to the FFT view model, which owns the chart
        /// logic.
        /// </summary>
        private void SciChartSurface_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.FFTStatic.SciChartSurface_Loaded();
        }

        private void SciChartSurface_Rendered(object sender, EventArgs e)
        {
            ViewModelLocator.FFTStatic.SciChartSurface_Rendered();
        }
    }
}
