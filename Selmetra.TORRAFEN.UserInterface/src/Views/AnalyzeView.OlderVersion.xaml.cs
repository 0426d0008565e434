/*
 * Code-behind for the analyze screen. It reacts to events from the static analyze view model by
 * selecting snapshots in the list, copying the chart area to the clipboard, or saving the chart
 * area as a PNG file. Both image paths paint the chart grid white and hide the menu border for a
 * moment. They then render the grid to a 96 DPI bitmap sized to include its margins, report
 * through the message control (the PNG path only on failure), and restore the grid. The list
 * selection is capped at two snapshots, and a button collapses or restores a grid row, keeping its
 * height in a field between clicks.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for AnalyzeView.xaml
    /// </summary>
    public partial class AnalyzeView : UserControl
    {
        /// <summary>
        /// Pixel height of the snapshot row, saved when the row is collapsed so the next click can
        /// restore it. It is only assigned on the collapsing click.
        /// </summary>
        private GridLength rowHeight;

        public AnalyzeView()
        {
            InitializeComponent();
            // The handlers ignore sender and arguments and just run the matching view method. The
            // subscriptions go to a static view model and are not removed anywhere in this class.
            ViewModelLocator.AnalyzeStatic.SetSelectedListEvent += (s, e) => SetSelectedItems();
            ViewModelLocator.AnalyzeStatic.PrintSciChartEvent += (s, e) => PrintSciChart();
            ViewModelLocator.AnalyzeStatic.CopySciChartEvent += (s, e) => CopySciChartToClippboard();
        }

        /// <summary>
        /// Walks the visual tree below element depth first, descending only into children that have
        /// children of their own.
        /// </summary>
        private void ChangeBrushInTree(DependencyObject element)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject childElement = VisualTreeHelper.GetChild(element, i);
                if (VisualTreeHelper.GetChildrenCount(childElement) > 0)
                {
                    ChangeBrushInTree(childElement);
                }
            }
        }

        /// <summary>
        /// Lazily yields every descendant of type T in depth-first pre-order: a matching child
        /// comes before its own descendants, and a child's whole subtree comes before its next
        /// sibling. Nested matches are all returned, and a null root yields nothing.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        /// <summary>
        /// Each type needs its own tree walk because FindVisualChildren filters on one type per
        /// call.
        /// </summary>
        private void SetWhiteBg(DependencyObject parent)
        {
            var borders = FindVisualChildren<Border>(parent);
            foreach (var border in borders)
            {
                border.Background = Brushes.White;
            }
            var grids = FindVisualChildren<Grid>(parent);
            foreach (var grid in grids)
            {
                grid.Background = Brushes.White;
            }

            var labels = FindVisualChildren<Label>(parent);
            foreach (var label in labels)
            {
                label.Background = Brushes.White;
            }

            var textBlocks = FindVisualChildren<TextBlock>(parent);
            foreach (var textBlock in textBlocks)
            {
                textBlock.Background = Brushes.White;
            }
        }


        /************************************************************************/
        /*                                                                      */
        /* PRINT SCICHART                                                       */
        /*                                                                      */
        /************************************************************************/

        /// <summary>
        /// Take a snapshot of the sciChart with menu hidden and add it to the 
        /// clippboard and write a message
        /// </summary>
        public void CopySciChartToClippboard()
        {
            // The old brush is kept so the grid gets it back once the white, menu-free image has
            // been taken. Exceptions raised inside the copy's try block are caught there, so these
            // restore steps still run after a failed copy.
            Brush oldColor = gridSciChart.Background;
            gridSciChart.Background = Brushes.White;
            borderMenu.Visibility = Visibility.Hidden;
            CopyElementToClipboard(gridSciChart);
            borderMenu.Visibility = Visibility.Visible;
            gridSciChart.Background = oldColor;
        }

        public void CopyElementToClipboard(FrameworkElement element)
        {
            Assert.NotNull(element, "Element not specified");

            try
            {
                // Margins are added so the bitmap covers the element's whole layout slot. The int
                // casts below truncate: ActualHeight 300.6 with top and bottom margins of 5 gives
                // 310.6, which becomes a 310 pixel high bitmap.
                double actualHeight = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
                double actualWidth = element.ActualWidth + element.Margin.Left + element.Margin.Right;
                Rect bounds = new Rect(new System.Windows.Size(actualWidth, actualHeight));
                // A white rectangle over the full bounds is drawn first and the element is
                // rendered on top of it, so transparent areas come out white on the clipboard.
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    Brush brush = Brushes.White;
                    dc.DrawRectangle(brush, null, bounds);
                }

                RenderTargetBitmap renderTaget = new RenderTargetBitmap((int)actualWidth,
                                                                        (int)actualHeight,
                                                                        96, 96, PixelFormats.Default);
                renderTaget.Render(dv);
                renderTaget.Render(element);
                // PRINTED is reported only after the image is on the clipboard. Any exception
                // while sizing, rendering or using the clipboard reports SNAPSHOT_FAILED instead.
                Clipboard.Clear();
                Clipboard.SetImage(renderTaget);
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem",
                                                                                                 MessageID.PRINTED.ToString(),
                                                                                                 true);
            }
            catch (Exception)
            {
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem",
                                                                                                 MessageID.SNAPSHOT_FAILED.ToString(),
                                                                                                 true);
            }
        }

        public void PrintSciChart()
        {
            // Same temporary white background and hidden menu as the clipboard copy, restored
            // after the file is written or the write fails.
            Brush oldColor = gridSciChart.Background;
            gridSciChart.Background = Brushes.White;
            borderMenu.Visibility = Visibility.Hidden;
            try
            {
                // The file name is appended directly to the folder value. Because the file is
                // opened with FileMode.Create, each print replaces the previous dump.
                ExportElementToPng(gridSciChart, LocationID.CommonFolderDatabase + "SciChartScreenDump.png");
            }
            catch (Exception)
            {
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem",
                                                                                                 MessageID.SNAPSHOT_FAILED.ToString(),
                                                                                                 true);
            }
            finally
            {
                borderMenu.Visibility = Visibility.Visible;
                gridSciChart.Background = oldColor;
            }
        }

        public void ExportElementToPng(FrameworkElement element, string filename)
        {
            Assert.NotNull(element, "Element not specified");

            // The layout transform is swapped for an identity scale so the bitmap has the
            // element's unscaled size. The saved transform is put back after the file is written.
            Transform currentTransform = element.LayoutTransform;
            element.LayoutTransform = new ScaleTransform(1, 1);

            // Measuring with infinite space and arranging at the origin lays the element out at
            // its desired size, so the ActualWidth and ActualHeight read below match what gets
            // rendered.
            element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), element.DesiredSize));

            double actualHeight = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
            double actualWidth = element.ActualWidth + element.Margin.Left + element.Margin.Right;

            RenderTargetBitmap renderTaget = new RenderTargetBitmap((int)actualWidth, (int)actualHeight, 96, 96, PixelFormats.Default);
            renderTaget.Render(element);

            using (System.IO.FileStream outStream = new System.IO.FileStream(filename, System.IO.FileMode.Create))
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTaget));
                encoder.Save(outStream);
            }

            // The layout pass is repeated with the original transform so the element returns to
            // its on-screen layout.
            element.LayoutTransform = currentTransform;
            element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), element.DesiredSize));
        }


        /************************************************************************/
        /*                                                                      */
        /* SNAPSHOTS                                                            */
        /*                                                                      */
        /************************************************************************/
        private void SetSelectedItems()
        {
            // Every list item whose snapshot id appears in the view model's id list is added to
            // the selection. Nothing is cleared first, so items already selected stay selected.
            // Each addition raises SelectionChanged, which trims the selection to its first two
            // entries.
            List<long> snapshotIds = ViewModelLocator.AnalyzeStatic.SelectedSnapshotIDsNew;
            int count = listBoxSnapshots.Items.Count;
            for (int i = 0; i < count; i++)
            {
                SnapshotModel snapshotModell = (SnapshotModel)listBoxSnapshots.Items[i];
                foreach (long snapshotId in snapshotIds)
                {
                    if (snapshotModell.Snapshot.SnapshotId == snapshotId)
                    {
                        listBoxSnapshots.SelectedItems.Add(snapshotModell);
                    }
                }

            }
        }

        private void ListBoxSnapshots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps at most two snapshots selected by removing the entry at index 2 repeatedly.
            // For example, with 5 selected the loop runs 3 times and leaves the first 2.
            int selectedCount = listBoxSnapshots.SelectedItems.Count;
            if (selectedCount >= 3)
            {
                for (int i = 0; i < (selectedCount - 2); i++)
                {
                    // Each removal raises this handler again, and that inner call may already trim
                    // the list. The count is therefore checked before every removal so RemoveAt
                    // never goes past the end.
                    if (listBoxSnapshots.SelectedItems.Count >= 3)
                    {
                        listBoxSnapshots.SelectedItems.RemoveAt(2);
                    }
                }
            }
        }

        /// <summary>
        /// Minimizes or normalises the Snapshot list=bottom grid panel on Analyze panel. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonHorizontal_Click(object sender, RoutedEventArgs e)
        {
            // Row 3 holds the snapshot list. If it has a height, its rendered height is saved as a
            // pixel length and the row is set to zero; otherwise the saved length is put back. A
            // star-sized row therefore returns as a fixed pixel height.
            RowDefinition rowSecondDef = mainGrid.RowDefinitions[3];
            double gridActualHeight;
            if (rowSecondDef.Height.Value > 0)
            {
                gridActualHeight = rowSecondDef.ActualHeight;
                this.rowHeight = new GridLength(gridActualHeight);
                rowSecondDef.Height = new GridLength(0);
                ((Button)sender).Content = "5";
            }
            else
            {
                rowSecondDef.Height = this.rowHeight;
                ((Button)sender).Content = "6";
            }
        }

        /// <summary>
        /// Générée en XAML
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SciChartSurface_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded and Rendered are passed unchanged to the static analyze view model.
            ViewModelLocator.AnalyzeStatic.SciChartSurface_Loaded();
        }

        private void SciChartSurface_Rendered(object sender, EventArgs e)
        {
            ViewModelLocator.AnalyzeStatic.SciChartSurface_Rendered();
        }
    }
}
