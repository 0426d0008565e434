/*
 * Renders a snapshot's waveforms into an off-screen chart surface and exports the result, either
 * as an in-memory BMP image or as a PNG file. Both public entry points run synchronously on the
 * application's dispatcher, so the surface is built and rendered on the UI thread as WPF elements
 * require, and they return null or false when there is no dispatcher. CreateSciChartSurface builds
 * and lays out the chart from the snapshot, ExportSciChartToBitmap rasterizes it onto a white
 * background, and the two export helpers encode that bitmap. Render-engine choices come from the
 * application's registry settings.
 */
using SciChart.Charting;
using SciChart.Charting.Visuals;
using SciChart.Drawing.HighQualityRasterizer;
using SciChart.Drawing.HighSpeedRasterizer;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface;
using Selmetra.TORRAFEN.UserInterface.Model;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class PreviewData : IPreviewData
    {
        ILogger log = Log.ForContext<PreviewData>();
        private readonly AppRegistryEntries registryEntries;

        public PreviewData()
        {
            // Holds the settings object whose render-engine flags each new surface reads.
            registryEntries = AppSettings.AppSettings.AppRegistryEntries;
        }


        private SciChartSurface CreateSciChartSurface(Size size, Snapshot snapshot)
        {
            SciChartSurface ret = new SciChartSurface
            {
                Width = size.Width,
                Height = size.Height
            };

            // Applies the render-engine flags: hardware acceleration on or off, high-quality or
            // high-speed software fallback, whether a downgrade happens without throwing, and the
            // impossible-mode flag.
            VisualXcceleratorEngine.SetIsEnabled(ret, registryEntries.IsDirectXEnabled);
            VisualXcceleratorEngine.SetFallbackType(ret, registryEntries.HighQualityFallbackEngine ? typeof(HighQualityRenderSurface) : typeof(HighSpeedRenderSurface));
            VisualXcceleratorEngine.SetDowngradeWithoutException(ret, registryEntries.IsRenderEngineDowngradeExceptionEnabled);
            VisualXcceleratorEngine.SetEnableImpossibleMode(ret, registryEntries.IsImpossibleModeEnabled);

            // A fixed theme and white background give every preview the same look.
            ThemeManager.SetTheme(ret, "BrightSpark");
            ret.Background = Brushes.White;

            var sciChartModel = new SciChart(false, false);
            SlimSnapshot slimSnapshot = new SlimSnapshot(snapshot);
            // Each waveform is reduced to its slim form and wrapped with Side.Left alignment
            // against one shared slim copy of the snapshot; the model then supplies the axes and
            // series assigned below.
            sciChartModel.SetWaveforms(snapshot.Waveforms.Select(b => new AlignedWaveform(slimSnapshot, SlimWaveform.FromWaveform(b), Side.Left)).ToArray());

            ret.XAxis = sciChartModel.XAxis;
            ret.YAxes = sciChartModel.YAxes;
            ret.RenderableSeries = sciChartModel.RenderableSeries;
            // Immediate priority asks the surface to draw without waiting, since it is rendered
            // straight away and never shown.
            ret.RenderPriority = RenderPriority.Immediate;
            
            // The surface is never placed in a window, so load, layout and template application
            // are driven by hand; the second UpdateLayout picks up the invalidation before export.
            ret.OnLoad();

            ret.Measure(size);
            ret.Arrange(new Rect(size));
            ret.UpdateLayout();
            ret.OnApplyTemplate();
            ret.InvalidateElement();
            ret.UpdateLayout();
            return ret;
        }

        private System.Drawing.Image ExportSciChartToImage(SciChartSurface element)
        {
            BitmapSource bmp = ExportSciChartToBitmap(element);

            // The stream is not disposed because Image.FromStream needs it open for the lifetime
            // of the returned image; rewinding to 0 lets it read from the start.
            MemoryStream stream = new MemoryStream();
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            encoder.Save(stream);
            stream.Seek(0, SeekOrigin.Begin);

            return System.Drawing.Image.FromStream(stream);
        }

        private BitmapSource ExportSciChartToBitmap(SciChartSurface element)
        {
            if (element == null)
            {
                return null; 
            }

            // The current transform is set aside so the bitmap is taken at unscaled size, then
            // restored and laid out again at the end.
            var currentTransform = element.LayoutTransform;

            element.LayoutTransform = new ScaleTransform();

            element.Measure(new System.Windows.Size(System.Double.PositiveInfinity, System.Double.PositiveInfinity)); //Force all elements to fit into the actual size.
            element.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), element.DesiredSize));

            // Bitmap size is the arranged size plus margins, truncated to whole pixels at 96 DPI:
            // 800.6 by 600 becomes 800 by 600.
            var actualHeight = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
            var actualWidth = element.ActualWidth + element.Margin.Left + element.Margin.Right;

            var rtb = new RenderTargetBitmap((int)actualWidth, (int)actualHeight, 96d, 96d, System.Windows.Media.PixelFormats.Default);

            Rectangle backgroundRect = new Rectangle
            {
                Width = actualWidth,
                Height = actualHeight,
                Fill = Brushes.White
            };

            // The white rectangle is drawn first so areas the chart leaves transparent come out
            // white.
            backgroundRect.Measure(element.RenderSize);
            backgroundRect.Arrange(new System.Windows.Rect(element.RenderSize));

            rtb.Render(backgroundRect);
            rtb.Render(element);

            element.LayoutTransform = currentTransform;

            element.Measure(new System.Windows.Size(System.Double.PositiveInfinity, System.Double.PositiveInfinity)); 
            element.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), element.DesiredSize));

            return rtb;
        }

        private bool SaveToFile(SciChartSurface element, string filename)
        {
            try
            {
                // FileMode.Create replaces any existing file of that name. Any exception while
                // rendering or writing is logged at information level and reported as false.
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();

                    BitmapSource bmp = ExportSciChartToBitmap(element);

                    encoder.Frames.Add(BitmapFrame.Create(bmp));
                    encoder.Save(fs);
                    fs.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                log.Information("Inner exception: " + e.Message);
            }

            return false;
        }

        public System.Drawing.Image GeneratePreviewToImage(Snapshot snapshot, int width, int height)
        {
            System.Drawing.Image ret = null;

            if (Application.Current.Dispatcher != null)
            {
                // Invoke blocks until the work finishes on the UI thread, so ret is set before it
                // is returned.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Size size = new Size(width, height);
                    var element = CreateSciChartSurface(size, snapshot);
                    ret = ExportSciChartToImage(element);
                });

            }
            return ret;
        }

        public bool GeneratePreviewToFile(Snapshot snapshot, int width, int height, string filename)
        {
            bool ret = false;
            // Same pattern as the image export, writing a PNG file instead of returning an image.
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Size size = new Size(width, height);
                    var element = CreateSciChartSurface(size, snapshot);
                    ret = SaveToFile(element, filename);
                });
            }
            return ret;
        }
    }
}
