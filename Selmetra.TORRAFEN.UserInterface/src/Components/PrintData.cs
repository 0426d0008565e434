/*
 * Prints snapshot screens and waveform charts with System.Drawing printing. A public entry point
 * filters the snapshot models and replaces replay entries with their replay snapshots.
 * PrintSnapshotData then shows a print dialog, remembers the chosen paper kind, stores the list,
 * print type and counters in fields, and attaches one of two PrintPage handlers. On the first page
 * each handler builds the layout rectangles (header, body, info sections, grid cells, footer) from
 * the margin bounds, and later pages reuse them. Single mode prints one snapshot per page with
 * text above and below its image; report mode prints a text cover page, then several scaled
 * screens per grid page. The handlers share pageNr, reportSnapshotIndex and the text cursor
 * pageXPos/pageYPos as instance fields, so each print job resets them before printing.
 */
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.Tracking;
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Model.DataSeries;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using System.Windows.Controls;
using System.Xml.Linq;
using System.IO;
using Selmetra.TORRAFEN.DatabaseControl;
using Microsoft.Win32;
using SciChart;
using SciChart.Charting;
using SciChart.Charting.Model;
using System.Diagnostics;
using Selmetra.TORRAFEN.SubsystemControl;
using SciChart.Charting.Model.ChartSeries;
using GalaSoft.MvvmLight.Ioc;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows;
using SciChart.Charting.Visuals.TradeChart;
using Selmetra.TORRAFEN.UserInterface.Model;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Windows.Media.Imaging;
using Img = System.Drawing.Image;
using SciChart.Charting.Numerics.TickProviders;
using System.Drawing;
using System.Drawing.Printing;
using Brushes = System.Drawing.Brushes;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// Keeps layout settings, cached fonts and per-job printing state. PrintSnapshotData resets the
    /// job fields before each run, and the PrintPage handlers read and advance them one page at a
    /// time.
    /// </summary>
    public class PrintData
    {
        private readonly ILogger log = Log.ForContext<PrintData>();
        /// <summary>
        /// Captured once in the constructor. The Registry property further down re-reads the
        /// entries on every access.
        /// </summary>
        private AppRegistryEntries registryEntries;

        /// <summary>
        /// The WPF device-independent unit is 1/96 inch. Dividing a resolution by 96 turns
        /// device-independent sizes into pixel counts and back.
        /// </summary>
        private const double StdDpi = 96;
        /// <summary>
        /// Subtracted from both the width and the height of oneScreenRectangle before an image is
        /// fitted into it.
        /// </summary>
        private const int Margin = 20;
        /// <summary>
        /// Shrinks each grid cell's fit box on both axes. It is also the vertical gap between a
        /// report image and its comment text.
        /// </summary>
        private const int ReportImgMargin = 10;

        // vars to control graphical layout
        double partHeaderFooterP = 0.03;
        /// <summary>
        /// Fractions of the inside body height used in single mode: 10% for title and timestamp,
        /// 33% for the picture, 30% for the descriptive fields. Together they use 73% of the
        /// height, starting from the top.
        /// </summary>
        double info1Part = 0.10;
        double oneScreenPicturePart = 0.33;
        double info2Part = 0.30;
        /// <summary>
        /// The body is shrunk to 90% of its width and height and centered, so 5% of each dimension
        /// stays empty on each side.
        /// </summary>
        double insideZonePercent = 0.90;
        /// <summary>
        /// Width share of a report grid cell that holds the image. The height uses this value only
        /// for grids of at most 2 rows and 2 columns.
        /// </summary>
        double insideGridCellPercent = 0.90;
        /// <summary>
        /// Height share of a grid cell used once the grid has more than two rows or more than two
        /// columns.
        /// </summary>
        double insideGridCellPercentSmall = 0.7;
        private int numScreensPerPage = 1;

        // cfg vars
        public int NumScreensPerPage
        {
            // Only the upper bound is clamped. For example, a stored value of 8 reads back as 5,
            // which matches the largest grid case in DRecalculateDynamicContent.
            get => Math.Min(5, numScreensPerPage);
            set => numScreensPerPage = value;
        }
        /// <summary>
        /// A null header together with a null logo collapses the header band to zero height. An
        /// empty string still reserves the band.
        /// </summary>
        public string CustomPageHeader { get; set; }
        public string CustomPageFooter { get; set; }
        public string CustomLogoPath { get; set; }
        public System.Drawing.Image CustomLogoPicture { get; set; }

        //vars
        private System.Drawing.Brush defaultFontBrush;
        /// <summary>
        /// Index order follows DInitFonts: 0 header/footer text, 1 title, 2 timestamp, 3 subtitle,
        /// 4 description, 5 report timestamp, 6 report comment.
        /// </summary>
        private Font[] fonts; //[7] in use

        /// <summary>
        /// Layout rectangles are in the page units of PrintPageEventArgs. They are filled by
        /// DRecalculateDynamicContent on the first page of a job and reused by every later page.
        /// </summary>
        private System.Drawing.Rectangle headerRectangle;
        private System.Drawing.Rectangle headerLogoRectangle;
        private System.Drawing.Rectangle headerTextRectangle;

        private System.Drawing.Rectangle bodyRectangle;
        private System.Drawing.Rectangle insideBodyRectangle;

        private System.Drawing.Rectangle info1Rectangle;
        private System.Drawing.Rectangle oneScreenRectangle;
        private System.Drawing.Rectangle info2Rectangle;

        /// <summary>
        /// Next snapshot to place in a report grid. DPrintReport advances it across pages, and
        /// DPrint_MultiScreenPage uses it to decide whether more pages follow.
        /// </summary>
        private int reportSnapshotIndex = 0;
        /// <summary>
        /// Grid arrays exist only for ScreenReport. The layout pass sets them to null for other
        /// print types.
        /// </summary>
        private System.Drawing.Rectangle[] reportGridRectangles = null;
        private System.Drawing.Rectangle[] reportGridInsideRectangles = null;
        
        private System.Drawing.Rectangle footerRectangle;
        private System.Drawing.Rectangle footerTextRectangle;

        /// <summary>
        /// Holds a reference to the caller's list for the duration of the job. Single-mode pages
        /// index it by pageNr.
        /// </summary>
        private List<SnapshotModel> snapshotModels = null;

        /// <summary>
        /// In single mode this is the page limit. In report mode it is computed and reported to
        /// tracking, but the handler stops when reportSnapshotIndex reaches the list count.
        /// </summary>
        private int pagesToPrint = 0;
        /// <summary>
        /// Zero marks the first page, which triggers the layout pass. In single mode it is also the
        /// index of the snapshot being printed.
        /// </summary>
        private int pageNr = 0;
        /// <summary>
        /// Text cursor. PrintText draws at this point and moves it down one line height per drawn
        /// line, so each section sets it before printing.
        /// </summary>
        private float pageYPos = 0;
        private float pageXPos = 0;
        private PrintType printType;

        #region constructors
        /// <summary>
        /// Fonts are created here so the object is usable at once. The logo starts as null, so no
        /// header band is reserved until a header text or logo is set.
        /// </summary>
        public PrintData()
        {
            registryEntries = AppSettings.AppSettings.AppRegistryEntries;
            DInitFonts();
            CustomLogoPicture = null;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Reads the font family and every size from the current registry entries each time it
        /// runs. Because the layout pass calls it again, setting changes apply to the next print
        /// job.
        /// </summary>
        private void DInitFonts()
        {
            defaultFontBrush = Brushes.Black;

            string fontFamily = Registry.PrintFontFamily;

            fonts = new Font[7];
            fonts[0] = new Font(fontFamily, (float)Registry.PrintHeaderFontSize);
            fonts[1] = new Font(fontFamily, (float)Registry.PrintTitleFontSize);
            fonts[2] = new Font(fontFamily, (float)Registry.PrintTimestampFontSize);
            fonts[3] = new Font(fontFamily, (float)Registry.PrintSubTitleFontSize);
            fonts[4] = new Font(fontFamily, (float)Registry.PrintDescriptionFontSize);
            fonts[5] = new Font(fontFamily, (float)Registry.PrintReportTimestampFontSize);
            fonts[6] = new Font(fontFamily, (float)Registry.PrintReportDescriptionFontSize);
        }

        /// <summary>
        /// Shrinks size to fit inside screenSize while keeping its aspect ratio, and never enlarges
        /// it. Example: 2000x1000 into 800x600 gives ratio 2, width clamped to 800, height 400.
        /// </summary>
        private System.Drawing.Size FitSize(System.Drawing.Size size, System.Drawing.Size screenSize)
        {
            double targetWidth = size.Width;
            double targetHeight = size.Height;

            double ratio = targetWidth / targetHeight;

            // Wide images are first clamped by width, tall ones by height. A ratio of exactly 1
            // skips both branches and is handled by the two checks below.
            if (ratio > 1)
            {
                if (targetWidth > screenSize.Width)
                {
                    targetWidth = screenSize.Width;
                    targetHeight = (int)(targetWidth / ratio);
                }
            }
            else if (ratio < 1)
            {
                if (targetHeight > screenSize.Height)
                {
                    targetHeight = screenSize.Height;
                    targetWidth = (int)(targetHeight * ratio);
                }
            }
            // The second pair of checks handles a first clamp that still leaves the other side too
            // large, and square images. Example: 1000x1000 into 800x600 becomes 800x800, then
            // 600x600.
            if (targetWidth > screenSize.Width)
            {
                targetWidth = screenSize.Width;
                targetHeight = (int)(targetWidth / ratio);
            }
            if (targetHeight > screenSize.Height)
            {
                targetHeight = screenSize.Height;
                targetWidth = (int)(targetHeight * ratio);
            }
            return new System.Drawing.Size((int)targetWidth, (int)targetHeight);
        }

        /// <summary>
        /// Splits insideBodyRectangle into numRows x numColumns cells in row-major order, so index
        /// = r*numColumns + c. Each cell also gets a centered inner rectangle for the image.
        /// Example: width 700 with 2 columns gives deltaW 350, calcW 315 and calcX 17.
        /// </summary>
        private void DGenerateGrid(int numRows, int numColumns)
        {
            reportGridRectangles = new System.Drawing.Rectangle[numRows * numColumns];
            reportGridInsideRectangles = new System.Drawing.Rectangle[numRows * numColumns];

            // Integer division, so any remainder pixels on the right or bottom are left unused.
            int deltaW = (int)(insideBodyRectangle.Width / numColumns);
            int calcW = (int)(insideGridCellPercent * deltaW);
            int calcX = (int)((deltaW - calcW)/2f);

            int deltaH = (int)(insideBodyRectangle.Height / numRows);
            // Example: 3 rows of height 300 use 0.7, giving calcH 210 and calcY 45. A 2x2 grid
            // keeps 0.9.
            double gridPerCent = numColumns > 2 || numRows > 2 ? insideGridCellPercentSmall : insideGridCellPercent;
            int calcH = (int)(gridPerCent * (float)deltaH);
            int calcY = (int)((deltaH - calcH) / 2f);

            int index = 0;
            for (int r=0; r< numRows; r++)
            {
                for (int c=0; c<numColumns; c++)
                {
                    reportGridRectangles[index].X = insideBodyRectangle.X + c * deltaW;
                    reportGridRectangles[index].Width = deltaW;
                    reportGridRectangles[index].Y = insideBodyRectangle.Y + r * deltaH;
                    reportGridRectangles[index].Height = deltaH;

                    reportGridInsideRectangles[index].X = reportGridRectangles[index].X + calcX;
                    reportGridInsideRectangles[index].Width = calcW;
                    reportGridInsideRectangles[index].Y = reportGridRectangles[index].Y + calcY;
                    reportGridInsideRectangles[index].Height = calcH;

                    index++;
                }
            }
        }

        /// <summary>
        /// Builds every layout rectangle from the page's margin bounds: header, body and footer
        /// stacked vertically, an inset body, then either the three single-mode sections or the
        /// report grid. Example: margin height 1000 with both header and footer set gives header
        /// 30, footer 30 and body 940.
        /// </summary>
        private void DRecalculateDynamicContent(PrintPageEventArgs printArgs)
        {
            int x = printArgs.MarginBounds.Left;
            int width = printArgs.MarginBounds.Width;

            int tempY = printArgs.MarginBounds.Top;
            int tempH = printArgs.MarginBounds.Height;

            // The header band exists when either the header text or the logo is set. The footer
            // band exists only when footer text is set.
            double headerFactor = CustomPageHeader == null && CustomLogoPicture == null ? 0 : partHeaderFooterP;
            double footerFactor = CustomPageFooter == null ? 0 : partHeaderFooterP;
            int headerH = (int)(tempH*headerFactor);
            int footerH = (int)(tempH*footerFactor);
            int bodyH = tempH - headerH - footerH;

            int y =tempY;
            int h = headerH;
            headerRectangle.X = x;
            headerRectangle.Width = width;
            headerRectangle.Y = y;
            headerRectangle.Height = h;
            // Cleared first so rectangles from a previous job don't survive when the header or
            // logo is now absent.
            headerLogoRectangle.X = headerLogoRectangle.Y = headerLogoRectangle.Height = headerLogoRectangle.Width = 0;
            headerTextRectangle.X = headerTextRectangle.Y = headerTextRectangle.Height = headerTextRectangle.Width = 0;
            if (headerRectangle.Height > 0)
            {
                if (CustomLogoPicture != null)
                {
                    // The logo keeps its aspect ratio when scaled down to the band height.
                    // Example: 200x100 in a 30-high header becomes 60x30. It is right-aligned and
                    // vertically centered when shorter than the band.
                    int w = CustomLogoPicture.Width;
                    int hh = CustomLogoPicture.Height;
                    if (hh > headerRectangle.Height)
                    {
                        hh = headerRectangle.Height;
                        w = (int)((float)CustomLogoPicture.Width / (float)CustomLogoPicture.Height * hh);
                    }
                    headerLogoRectangle.X = headerRectangle.Right - w;
                    headerLogoRectangle.Width = w;
                    headerLogoRectangle.Y = headerRectangle.Y;
                    headerLogoRectangle.Height = hh;
                    int logoSpareHeight = headerRectangle.Height - headerLogoRectangle.Height;
                    if (logoSpareHeight > 0)
                    {
                        headerLogoRectangle.Y = headerRectangle.Y + logoSpareHeight / 2;
                    }
                }

                if (CustomPageHeader != null)
                {
                    headerTextRectangle.X = headerRectangle.X;
                    // Header text takes the space left of the logo, or the full width when there
                    // is no logo.
                    headerTextRectangle.Width = headerLogoRectangle.Width > 0 ? (headerLogoRectangle.X - headerTextRectangle.X) : headerRectangle.Width;
                    headerTextRectangle.Y = headerRectangle.Y;
                    headerTextRectangle.Height = headerRectangle.Height;
                }
            }

            y = headerRectangle.Bottom;
            h = bodyH;
            bodyRectangle.X = x;
            bodyRectangle.Width = width;
            bodyRectangle.Y = y;
            bodyRectangle.Height = h;

            // Example: body width 700 gives calcW 630, spare 70 and an X offset of 35. The inside
            // width then equals calcW.
            int calcW = (int)(bodyRectangle.Width * insideZonePercent);
            int calcH = (int)(bodyRectangle.Height * insideZonePercent);
            int spareWidth = bodyRectangle.Width - calcW;
            int spareHeight = bodyRectangle.Height - calcH;
            int calcX = bodyRectangle.X + spareWidth / 2;
            int calcY = bodyRectangle.Y + spareHeight / 2;
            insideBodyRectangle.X = calcX;
            insideBodyRectangle.Width = bodyRectangle.Width - spareWidth;
            insideBodyRectangle.Y = calcY;
            insideBodyRectangle.Height = bodyRectangle.Height - spareHeight;

            // Rectangle is a struct, so this copies insideBodyRectangle. In report mode the height
            // stays 0 and only the position is used, by the cover page text.
            info1Rectangle = insideBodyRectangle; info1Rectangle.Height = 0;
            if (printType == PrintType.SingleSnapshot || printType == PrintType.SingleWaveform)
            {
                info1Rectangle.Height = (int)(insideBodyRectangle.Height * info1Part);
            }

            oneScreenRectangle = insideBodyRectangle;
            oneScreenRectangle.Y = info1Rectangle.Bottom; oneScreenRectangle.Height = 0;
            // Cleared here so that only ScreenReport jobs get grid arrays.
            reportGridRectangles = null; reportGridInsideRectangles = null;
            if (printType == PrintType.SingleSnapshot || printType == PrintType.SingleWaveform)
            {
                oneScreenRectangle.Height = (int)(insideBodyRectangle.Height * oneScreenPicturePart);
            }
            else if (printType == PrintType.ScreenReport)
            {
                bool landscape = printArgs.PageSettings.Landscape;
                // Landscape pages put screens side by side, and portrait pages stack them. Four
                // screens become 1x4 or 2x2, and five use 3 rows by 2 columns in both
                // orientations.
                switch (NumScreensPerPage)
                {
                    case 1: DGenerateGrid(1, 1); break;
                    case 2: if (landscape) DGenerateGrid(1, 2); else DGenerateGrid(2, 1); break;
                    case 3: if (landscape) DGenerateGrid(1, 3); else DGenerateGrid(3, 1); break;
                    case 4: if (landscape) DGenerateGrid(1, 4); else DGenerateGrid(2, 2); break;
                    case 5: if (landscape) DGenerateGrid(3, 2); else DGenerateGrid(3, 2); break;
                }
            }

            // Starts at the bottom of the picture section. In report mode both sections above have
            // zero height, so it sits at the top of the inside body with zero height.
            info2Rectangle = insideBodyRectangle;
            info2Rectangle.Y = oneScreenRectangle.Bottom; info2Rectangle.Height = 0;
            if (printType == PrintType.SingleSnapshot || printType == PrintType.SingleWaveform)
            {
                info2Rectangle.Height = (int)(insideBodyRectangle.Height * info2Part);
            }

            y = bodyRectangle.Bottom;
            h = footerH;
            footerRectangle.X = x;
            footerRectangle.Width = width;
            footerRectangle.Y = y;
            footerRectangle.Height = h;

            footerTextRectangle.X = footerTextRectangle.Y = footerTextRectangle.Height = footerTextRectangle.Width = 0;
            if (footerRectangle.Height > 0)
            {
                footerTextRectangle.X = footerRectangle.X;
                footerTextRectangle.Width = footerRectangle.Width;
                footerTextRectangle.Y = footerRectangle.Y;
                footerTextRectangle.Height = footerRectangle.Height;
            }

            // Fonts are rebuilt from the registry at each layout pass, which happens once per job.
            DInitFonts();
        }

        /// <summary>
        /// Does nothing when the header band has zero height. The PrintPageLayout setting adds
        /// colored outlines of the header, body, footer, logo and text rectangles.
        /// </summary>
        private void DPrintHeader(PrintPageEventArgs printArgs)
        {
            if (headerRectangle.Height == 0)
            {
                return;
            }
            if (registryEntries.PrintPageLayout)
            {
                var pen = new Pen(Brushes.DeepSkyBlue, 4) { LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                var pen2 = new Pen(Brushes.Coral, 2) { LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                printArgs.Graphics.DrawRectangle(pen, headerRectangle);
                printArgs.Graphics.DrawRectangle(pen, bodyRectangle);
                printArgs.Graphics.DrawRectangle(pen, footerRectangle);
                printArgs.Graphics.DrawRectangle(pen2, headerLogoRectangle);
                printArgs.Graphics.DrawRectangle(pen2, headerTextRectangle);
            }

            if (CustomLogoPicture != null)
            {
                // The logo is stretched to headerLogoRectangle, which already holds its
                // aspect-correct size.
                printArgs.Graphics.DrawImage(CustomLogoPicture,
                    headerLogoRectangle.X, headerLogoRectangle.Y,
                    headerLogoRectangle.Width, headerLogoRectangle.Height);
            }
            if (CustomPageHeader != null)
            {
                // DrawString with a rectangle wraps the text inside it and clips whatever does not
                // fit.
                printArgs.Graphics.DrawString(CustomPageHeader, fonts[0], defaultFontBrush, headerTextRectangle);
            }
        }

        /// <summary>
        /// Same pattern as DPrintHeader. The footer text uses fonts[0], the header font.
        /// </summary>
        private void DPrintFooter(PrintPageEventArgs printArgs)
        {
            if (footerRectangle.Height == 0)
            {
                return;
            }
            if (registryEntries.PrintPageLayout)
            {
                var pen = new Pen(Brushes.DeepSkyBlue, 4) { LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                var pen2 = new Pen(Brushes.Coral, 2) { LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                printArgs.Graphics.DrawRectangle(pen, footerRectangle);
                printArgs.Graphics.DrawRectangle(pen2, footerTextRectangle);
            }

            if (CustomPageFooter != null)
            {
                printArgs.Graphics.DrawString(CustomPageFooter, fonts[0], defaultFontBrush, footerTextRectangle);
            }
        }

        /// <summary>
        /// Prints the snapshot at pageNr: title and timestamp, the decoded screen bytes, then the
        /// descriptive fields. An exception is only logged, so the caller still draws the footer
        /// and moves to the next page.
        /// </summary>
        private void DPrintScreen(PrintPageEventArgs printArgs)
        {
            try
            {
                PrintInformationSection1(printArgs);

                byte[] imagePixels = snapshotModels[pageNr].Snapshot.Screen;
                using (var m = new MemoryStream(imagePixels))
                {
                    using (var image = Img.FromStream(m))
                    {
                        PrintImage(printArgs, image);
                    }
                }
                PrintInformationSection2(printArgs);
            }
            catch (Exception e)
            {
                log.Error("Exception in DPrintScreen() fnc, message: " + e.Message);
            }
        }

        /// <summary>
        /// Draws the image at the top-left of oneScreenRectangle, scaled by FitSize into the
        /// rectangle minus Margin on each axis. With PrintPageLayout on, the sections are outlined
        /// in coral and the fitted image area in red.
        /// </summary>
        private void PrintImage(PrintPageEventArgs printArgs, Img image)
        {            
            System.Drawing.Size screenSize = new System.Drawing.Size(oneScreenRectangle.Width - Margin, oneScreenRectangle.Height - Margin);
            System.Drawing.Size targetSize = FitSize(image.Size, screenSize);

            printArgs.Graphics.DrawImage(image, oneScreenRectangle.X, oneScreenRectangle.Y, targetSize.Width, targetSize.Height);

            if (registryEntries.PrintPageLayout) {
                var resizedRectangle = new System.Drawing.Rectangle(oneScreenRectangle.X, oneScreenRectangle.Y, targetSize.Width, targetSize.Height);
                var pen = new Pen(Brushes.Coral, 2) { LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                printArgs.Graphics.DrawRectangle(pen, info1Rectangle);
                printArgs.Graphics.DrawRectangle(pen, oneScreenRectangle);
                printArgs.Graphics.DrawRectangle(pen, info2Rectangle);

                pen.Color = System.Drawing.Color.Red;
                printArgs.Graphics.DrawRectangle(pen, resizedRectangle);
            }            
        }

        /// <summary>
        /// Produces a bitmap whose pixel size fits screenSize once it is drawn unscaled at its own
        /// resolution. Images at or below 96 DPI on either axis are fitted by pixel size directly.
        /// Otherwise the size goes through the Scale built from 96 divided by each resolution, is
        /// fitted with FitSize, and is converted back with Div.
        /// </summary>
        private Img FitImage(Img image, System.Drawing.Size screenSize)
        {
            System.Drawing.Size fitSize;
            if (image.HorizontalResolution <= StdDpi || image.VerticalResolution <= StdDpi)
            {
                fitSize = FitSize(image.Size, screenSize);
            }
            else
            {
                var scaledScreen = new Scale(StdDpi / image.HorizontalResolution, StdDpi / image.VerticalResolution);
                var origSize = scaledScreen.Mul(image.Size);
                var fit = FitSize(origSize, screenSize);
                fitSize = scaledScreen.Div(fit);
            }
            if (fitSize.Equals(image.Size))
            {
                // Returns the input instance itself when no resize is needed, so the result is not
                // always a new object.
                return image;
            }
            var rect = new System.Drawing.Rectangle(0, 0, fitSize.Width, fitSize.Height);
            var resizedImage = new Bitmap(fitSize.Width, fitSize.Height);
            // Keeping the source resolution means DrawImageUnscaled in DPrintReport sizes the
            // result from the same DPI that the fit above assumed.
            resizedImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using ( var graphics = System.Drawing.Graphics.FromImage(resizedImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Tiling with flipped edges stops the bicubic filter from sampling transparent
                    // pixels outside the source, which would otherwise darken the borders of the
                    // resized image.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            return resizedImage;
        }

        /// <summary>
        /// Renders the waveforms of the snapshot at pageNr on an offscreen chart sized to
        /// oneScreenRectangle. It exports the chart to an image and prints it between the two text
        /// sections. Failures are logged and the page continues.
        /// </summary>
        private void DPrintWaveform(PrintPageEventArgs printArgs)
        {
            try
            {
                PrintInformationSection1(printArgs);

                using (var surface = CreateSciChartSurfaceWithoutShowingIt())
                {
                    Size size = new Size(oneScreenRectangle.Width, oneScreenRectangle.Height);
                    // The printer rectangle's numbers are used directly as WPF device-independent
                    // units for the chart size.
                    surface.Width = size.Width;
                    surface.Height = size.Height;

                    PrepareSurface(surface, size);

                    int dpiSetting = AppSettings.AppSettings.AppRegistryEntries.PrintDpi;
                    // A PrintDpi of 0 takes the resolution from the print event; any other value
                    // is used for both axes.
                    Dpi dpi = dpiSetting == 0 ? new Dpi(printArgs) : new Dpi(dpiSetting, dpiSetting);
                    using (var image = ExportSciChartToImage(surface, dpi))
                    {
                        PrintImage(printArgs, image);
                    }
                }

                PrintInformationSection2(printArgs);
            }
            catch (Exception e)
            {
                log.Error("Exception in DPrintWaveform() fnc, message: " + e.Message);
            }
        }
        /// <summary>
        /// Moves the text cursor to the top-left of info1Rectangle, then prints the title and
        /// timestamp, each shrunk to fit on one line.
        /// </summary>
        private void PrintInformationSection1(PrintPageEventArgs printArgs)
        {
            pageXPos = info1Rectangle.X; pageYPos = info1Rectangle.Y;

            PrintText(printArgs, fonts[1], defaultFontBrush,
                snapshotModels[pageNr].Snapshot.Title, info1Rectangle.Width, (int)fonts[1].GetHeight(printArgs.Graphics), true);
            PrintText(printArgs, fonts[2], defaultFontBrush,
                snapshotModels[pageNr].Snapshot.TimeStamp.ToString(), info1Rectangle.Width, (int)fonts[2].GetHeight(printArgs.Graphics), true);
        }
        /// <summary>
        /// Prints the descriptive fields one below another, wrapping long values. Null fields are
        /// skipped by PrintText without moving the cursor.
        /// </summary>
        private void PrintInformationSection2(PrintPageEventArgs printArgs)
        {
            pageXPos = info2Rectangle.X; pageYPos = info2Rectangle.Y;

            PrintText(printArgs, fonts[3], defaultFontBrush,
                snapshotModels[pageNr].Snapshot.SubTitle, info2Rectangle.Width, (int)fonts[3].GetHeight(printArgs.Graphics));
            PrintText(printArgs, fonts[4], defaultFontBrush,
                snapshotModels[pageNr].Snapshot.CompanyName, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
            PrintText(printArgs, fonts[4], defaultFontBrush,
                snapshotModels[pageNr].Snapshot.CompanyInfo, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
            PrintText(printArgs, fonts[4], defaultFontBrush,
                snapshotModels[pageNr].Snapshot.ContactPerson, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
            PrintText(printArgs, fonts[4], defaultFontBrush,
                snapshotModels[pageNr].Snapshot.ContactInfo, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
            PrintText(printArgs, fonts[4], defaultFontBrush,
                snapshotModels[pageNr].Snapshot.TestDevice, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
            PrintText(printArgs, fonts[4], defaultFontBrush,
                ExtraInfoTypeHelper.ExtractComment(snapshotModels[pageNr].Snapshot.Comments), info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
        }

        /// <summary>
        /// PrintPage handler for single-snapshot and single-waveform jobs. Each call prints the
        /// snapshot at pageNr between header and footer and then advances pageNr. The layout is
        /// computed only on the first page, so every page uses those rectangles.
        /// </summary>
        private void DPrintDoc_PrintPage(object sender, PrintPageEventArgs printArgs)
        {
            // The check skips formatting the page bounds when debug logging is off.
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("DPrintDoc_PrintPage(), info:");
                log.Debug($"\tPageBounds {printArgs.PageBounds}");
                log.Debug($"\tMarginBounds {printArgs.MarginBounds}");
                log.Debug($"\tPageSettings {printArgs.PageSettings}");
            }

            if (pageNr < pagesToPrint)
            {
                if (pageNr == 0)
                {
                    DRecalculateDynamicContent(printArgs);
                }

                DPrintHeader(printArgs);
                switch (printType)
                {
                    case PrintType.SingleSnapshot:
                        DPrintScreen(printArgs);
                        break;
                    case PrintType.SingleWaveform:
                        DPrintWaveform(printArgs);
                        break;
                    // An unknown print type throws out of the handler. ScreenDump and ScreenReport
                    // draw only the header and footer here.
                    default:
                        throw new ArgumentOutOfRangeException();
                    case PrintType.ScreenDump:
                    case PrintType.ScreenReport:
                        break;
                }
                DPrintFooter(printArgs);
                pageNr++;
                // Example: with 3 snapshots, pages 0 to 2 print, and after the third pageNr is 3,
                // so HasMorePages becomes false.
                printArgs.HasMorePages = pageNr < pagesToPrint;
            }
            else
            {
                printArgs.HasMorePages = false;
            }
        }

        /// <summary>
        /// Fills the grid cells with consecutive snapshots starting at reportSnapshotIndex. Each
        /// screen is fitted to its cell minus ReportImgMargin, drawn unscaled at the cell's
        /// top-left, and followed by its comment.
        /// </summary>
        private void DPrintReport(PrintPageEventArgs printArgs)
        {
            if (registryEntries.PrintPageLayout) {
                var pen = new Pen(Brushes.Coral, 2) { LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                var pen2 = new Pen(Brushes.Maroon, 1) { LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                printArgs.Graphics.DrawRectangles(pen, reportGridRectangles);
                printArgs.Graphics.DrawRectangles(pen2, reportGridInsideRectangles);
            }

            // r walks the cells and reportSnapshotIndex walks the list together. The loop stops
            // when either runs out, and the index carries over to the next page.
            for (int r =0; reportSnapshotIndex < snapshotModels.Count && r < reportGridInsideRectangles.Length; r++, reportSnapshotIndex++)
            {
                var sm = reportGridInsideRectangles[r];

                byte[] imagePixels = snapshotModels[reportSnapshotIndex].Snapshot.Screen;
                using (var m = new MemoryStream(imagePixels))
                {
                    using (var originalImage = Img.FromStream(m))
                    {
                        System.Drawing.Size screenSize = new System.Drawing.Size(sm.Width - ReportImgMargin, sm.Height - ReportImgMargin);
                        var image = FitImage(originalImage, screenSize);

                        printArgs.Graphics.DrawImageUnscaled(image, sm.X, sm.Y);

                        pageXPos = sm.X;
                        // The comment starts just below the image. It uses the report comment font
                        // with the line height of fonts[4].
                        pageYPos = sm.Y + image.Height + ReportImgMargin;
                        PrintText(printArgs, fonts[6], defaultFontBrush,
                            ExtraInfoTypeHelper.ExtractComment(snapshotModels[reportSnapshotIndex].Snapshot.Comments), sm.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    }
                }
            }
        }

        /// <summary>
        /// PrintPage handler for report jobs. Page 0 is a text-only cover showing the first
        /// snapshot's title, timestamp and descriptive fields; later pages print grids of screens.
        /// The job ends when reportSnapshotIndex reaches the list count, so an empty list prints
        /// nothing.
        /// </summary>
        private void DPrint_MultiScreenPage(object sender, PrintPageEventArgs printArgs)
        {
            if (reportSnapshotIndex < snapshotModels.Count)
            {
                if (pageNr == 0)
                {
                    // inicializar
                    DRecalculateDynamicContent(printArgs);

                    // The cover does not advance the index, so snapshot 0 also appears as the
                    // first cell on the next page.
                    reportSnapshotIndex = 0;
                    DPrintHeader(printArgs);

                    // In report mode info1Rectangle has zero height, but PrintText draws at a
                    // point and does not clip. The text therefore flows down from the top of the
                    // inside body.
                    pageXPos = info1Rectangle.X-2; pageYPos = info1Rectangle.Y;
                    PrintText(printArgs, fonts[1], defaultFontBrush,
                        snapshotModels[reportSnapshotIndex].Snapshot.Title, info1Rectangle.Width, (int)fonts[1].GetHeight(printArgs.Graphics), true);

                    pageXPos = info1Rectangle.X;
                    PrintText(printArgs, fonts[2], defaultFontBrush,
                        snapshotModels[reportSnapshotIndex].Snapshot.TimeStamp.ToString(), info1Rectangle.Width, (int)fonts[2].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[3], defaultFontBrush,
                                    snapshotModels[reportSnapshotIndex].Snapshot.SubTitle, info1Rectangle.Width, (int)fonts[3].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush,
                                    snapshotModels[reportSnapshotIndex].Snapshot.CompanyName, info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush,
                    snapshotModels[reportSnapshotIndex].Snapshot.CompanyInfo, info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush,
                    snapshotModels[reportSnapshotIndex].Snapshot.ContactPerson, info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush,
                    snapshotModels[reportSnapshotIndex].Snapshot.ContactInfo, info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush,
                    snapshotModels[reportSnapshotIndex].Snapshot.TestDevice, info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));

                    DPrintFooter(printArgs);

                } else
                {
                    DPrintHeader(printArgs);
                    switch (printType)
                    {
                        case PrintType.ScreenReport:
                            DPrintReport(printArgs);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                        case PrintType.SingleSnapshot:
                        case PrintType.SingleWaveform:
                        case PrintType.ScreenDump:
                            break;
                    }
                    DPrintFooter(printArgs);
                }

                pageNr++;
                // On the cover page the index is still 0, so more pages follow whenever the list
                // is non-empty.
                printArgs.HasMorePages = reportSnapshotIndex < snapshotModels.Count;
            }
            else
            {
                printArgs.HasMorePages = false;
            }
        }

        #endregion

        #region public facade
        /// <summary>
        /// Reads the application's registry entries on every access, unlike the registryEntries
        /// field cached at construction.
        /// </summary>
        private AppRegistryEntries Registry => AppSettings.AppSettings.AppRegistryEntries;
        /// <summary>
        /// Finds the printer's paper size whose Kind matches the stored kind. SingleOrDefault
        /// throws when two sizes share that kind; the exception is logged and null returned, and
        /// the dialog then keeps the printer default.
        /// </summary>
        private PaperSize LoadPreferredPaperSize(PrinterSettings.PaperSizeCollection sizes)
        {
            try
            {
                var selectedKind = Registry.PrintPaperKind;
                return sizes.Cast<PaperSize>().SingleOrDefault(b => b.Kind == selectedKind);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(LoadPreferredPaperSize));
                return null;
            }
        }

        /// <summary>
        /// Only the paper Kind is stored. A failure, including a null size, is logged and not
        /// rethrown, so printing continues.
        /// </summary>
        private void SavePreferredPaperSize(PaperSize size)
        {
            try
            {
                Registry.PrintPaperKind = size.Kind;
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SavePreferredPaperSize));
            }
        }

        /// <summary>
        /// Keeps only models that have a screen and can sort them with PrintDataSnapshotComparer.
        /// Each replay entry is replaced by those of its replay snapshots that have screens. A
        /// replay entry with no such snapshots stays in the list.
        /// </summary>
        public void PrintScreen(List<SnapshotModel> snapshotsModels, bool orderByTimeStamp = false, bool asReport = false)
        {
            bool Pass(SnapshotModel s) => s.HasScreen;
            var list = snapshotsModels.Where(Pass).ToList();
            if (orderByTimeStamp)
            {
                list.Sort(new PrintDataSnapshotComparer());
            }

            // ToArray takes a copy first, so the list can be modified inside the loop.
            foreach (var listItem in list.Where(b => b.Snapshot.IsReplay == true).ToArray())
            {
                var replays = ViewModelLocator.HomePageStatic.Snapshots.GetReplaySnapshots((int)listItem.Snapshot.SnapshotId)
                    .Where(Pass).ToArray();
                if (replays.Any())
                {
                    list.Remove(listItem);
                    // Replays are appended at the end rather than in place, after any sorting has
                    // already run.
                    list.AddRange(replays);
                }
            }

            PrintSnapshotData(list, asReport ? PrintType.ScreenReport : PrintType.SingleSnapshot);
        }

        /// <summary>
        /// Reports are always sorted by PrintDataSnapshotComparer before printing.
        /// </summary>
        public void PrintScreenAsReport(List<SnapshotModel> snapshotsModels)
        {
            PrintScreen(snapshotsModels, true, true);
        }

        /// <summary>
        /// Passes the list unfiltered with the ScreenDump type.
        /// </summary>
        public void PrintScreenDump(List<SnapshotModel> snapshotsModels, bool asReport = false)
        {
            PrintSnapshotData(snapshotsModels, PrintType.ScreenDump);
        }

        /// <summary>
        /// Keeps only snapshots with waveforms, but looks up replays from the unfiltered input. For
        /// a replay entry without waveforms, Remove finds nothing and its waveform replays are
        /// still appended.
        /// </summary>
        public void PrintWaveform(List<SnapshotModel> snapshotsModels)
        {
            bool Pass(SnapshotModel s) => s.Snapshot.HasWaveforms;
            var list = snapshotsModels.Where(Pass).ToList();

            foreach (var listItem in snapshotsModels.Where(b => b.Snapshot.IsReplay == true).ToArray())
            {
                var replays = ViewModelLocator.HomePageStatic.Snapshots.GetReplaySnapshots((int)listItem.Snapshot.SnapshotId)
                    .Where(Pass).ToArray();
                if (replays.Any())
                {
                    list.Remove(listItem);
                    list.AddRange(replays);
                }
            }

            PrintSnapshotData(list, PrintType.SingleWaveform);
        }

        /// <summary>
        /// Shows the print dialog, pre-set to the stored paper kind; cancelling prints nothing. On
        /// OK it stores the chosen kind, resets the job state, attaches the page handler for the
        /// type, reports the job to tracking and prints. Any failure, including exceptions from the
        /// page handlers during Print, is rethrown wrapped in ErrorException.
        /// </summary>
        private void PrintSnapshotData(List<SnapshotModel> snapshotsModels, PrintType type)
        {
            System.Windows.Forms.PrintDialog printDialog1 = new System.Windows.Forms.PrintDialog();
            var preferredSize = LoadPreferredPaperSize(printDialog1.PrinterSettings.PaperSizes);
            if (preferredSize != null)
            {
                printDialog1.PrinterSettings.DefaultPageSettings.PaperSize = preferredSize;
            }
            if (printDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var chosenSize = printDialog1.PrinterSettings.DefaultPageSettings.PaperSize;
                    SavePreferredPaperSize(chosenSize);

                    printType = type;
                    snapshotModels = snapshotsModels;
                    pagesToPrint = snapshotsModels.Count;
                    pageNr = 0;
                    reportSnapshotIndex = 0;

                    PrintDocument pd = new PrintDocument();
                    pd.PrinterSettings = printDialog1.PrinterSettings;
                    if (printType == PrintType.ScreenReport) {
                        // Rounds up to full grid pages, then adds one for the cover. Example: 7
                        // snapshots at 3 per page gives 2, raised to 3, then 4.
                        pagesToPrint = snapshotsModels.Count / NumScreensPerPage;
                        while (pagesToPrint* NumScreensPerPage < snapshotsModels.Count)
                        {
                            pagesToPrint++;
                        }
                        pagesToPrint++;
                        pd.PrintPage += DPrint_MultiScreenPage;
                    } else {
                        // Handlers are attached to a new PrintDocument for each job, so none is
                        // subscribed twice.
                        pd.PrintPage += DPrintDoc_PrintPage;
                    }

                    SimpleIoc.Default.GetInstance<ITrackingEventConsumer>().OnPrint(printType, chosenSize.Kind, pagesToPrint);
                    pd.Print();
                }
                catch (Exception ex)
                {
                    throw new BuildingBlocks.Exceptions.ErrorException($"{nameof(PrintSnapshotData)} failed", ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// Draws text at the cursor, wrapping it to the given width (600 when width is not
        /// positive) and moving pageYPos down one line per drawn line. Null text returns without
        /// moving the cursor.
        /// </summary>
        private void PrintText(PrintPageEventArgs printArgs, Font font, System.Drawing.Brush brush, string text, int width, int height, bool fitToOneLine = false)
        {
            if (text == null)
            {
                return;
            }

            var adjustedFont = font;
            int adjustedHeight = height;
            if (fitToOneLine)
            {
                //estimate optimal font size so that only one line fits
                bool broken;
                do
                {
                    // The measuring box is only one line high (plus 4), so charactersFit tells how
                    // much of the text fits on a single line with the current font.
                    printArgs.Graphics.MeasureString(text, adjustedFont, new SizeF(width > 0 ? width : 600, adjustedHeight + 4), StringFormat.GenericTypographic, out var charactersFit, out var linesFilled);
                    // broken is true once the text fills at most one line and all its trimmed
                    // characters fit. Until then the font shrinks by one point per pass and the
                    // line height is re-measured.
                    broken = linesFilled <= 1 && charactersFit >= text.Trim().Length;
                    if (!broken)
                    {
                        adjustedFont = new Font(adjustedFont.FontFamily, adjustedFont.Size - 1);
                        adjustedHeight = (int)adjustedFont.GetHeight(printArgs.Graphics);
                    }
                } while (!broken);
            }

            // Each pass draws the longest prefix that fits on one line and drops it. Example: 120
            // characters with 50 fitting per line draw 50, 50 and 20, and pageYPos grows by three
            // line heights.
            while (text.Trim().Length > 0)
            {
                printArgs.Graphics.MeasureString(text, adjustedFont, new SizeF(width > 0 ? width : 600, adjustedHeight + 4), StringFormat.GenericTypographic, out var charactersFit, out _);
                printArgs.Graphics.DrawString(text.Substring(0, charactersFit), adjustedFont, brush, new PointF(pageXPos, pageYPos));
                text = text.Substring(charactersFit);
                pageYPos += adjustedHeight;
            }
        }

        /// <summary>
        /// Forces an offscreen chart through load, measure, arrange, template application and a
        /// second layout. It can then be rendered without ever being placed in a window.
        /// </summary>
        private void PrepareSurface(SciChartSurface surface, Size size)
        {
            surface.RenderPriority = RenderPriority.Immediate;

            surface.OnLoad();

            surface.Measure(size);
            surface.Arrange(new Rect(size));
            surface.UpdateLayout();

            // Ensure visuals applied
            surface.OnApplyTemplate();
            surface.InvalidateElement();
            surface.UpdateLayout();
        }

        /// <summary>
        /// Builds a chart surface with the render-engine options from the registry, the BrightSpark
        /// theme and a white background. It takes its axes and series from a SciChart loaded with
        /// the waveforms of the snapshot at pageNr, each aligned to the left side.
        /// </summary>
        private SciChartSurface CreateSciChartSurfaceWithoutShowingIt()
        {
            var surface = new SciChartSurface();
            VisualXcceleratorEngine.SetIsEnabled(surface, registryEntries.IsDirectXEnabled);
            VisualXcceleratorEngine.SetFallbackType(surface,
                registryEntries.HighQualityFallbackEngine
                    ? typeof(global::SciChart.Drawing.HighQualityRasterizer.HighQualityRenderSurface)
                    : typeof(global::SciChart.Drawing.HighSpeedRasterizer.HighSpeedRenderSurface));
            VisualXcceleratorEngine.SetDowngradeWithoutException(surface, registryEntries.IsRenderEngineDowngradeExceptionEnabled);
            VisualXcceleratorEngine.SetEnableImpossibleMode(surface, registryEntries.IsImpossibleModeEnabled);
            ThemeManager.SetTheme(surface, "BrightSpark");

            surface.Background = System.Windows.Media.Brushes.White;

            var sciChart = new SciChart(false, false);

            var snapshot = snapshotModels[pageNr].Snapshot;
            sciChart.SetWaveforms(snapshot.Waveforms.Select(b => new AlignedWaveform(snapshot, b, Side.Left)).ToArray());

            surface.XAxis = sciChart.XAxis;
            surface.YAxes = sciChart.YAxes;
            surface.RenderableSeries = sciChart.RenderableSeries;

            return surface;
        }

        /// <summary>
        /// Renders the surface to a bitmap, encodes it as BMP into memory, rewinds the stream and
        /// loads it as a GDI+ image for printing.
        /// </summary>
        private Img ExportSciChartToImage(SciChartSurface element, Dpi dpi)
        {
            var bitmapSource = ExportToBitmap(element, dpi);
            // The stream is left open because a GDI+ image loaded from a stream needs that stream
            // for the image's whole lifetime.
            var imageBytes = new MemoryStream();
            
            var encoder = new BmpBitmapEncoder
            {
                Frames =
                {
                    BitmapFrame.Create(bitmapSource)
                }
            };

            encoder.Save(imageBytes);
            imageBytes.Seek(0, SeekOrigin.Begin);

            return Img.FromStream(imageBytes);
        }

        /// <summary>
        /// Renders the element at the requested DPI on a white background. The pixel size is its
        /// laid-out size times DPI/96, so 800 units at 300 DPI give 2500 pixels. The layout
        /// transform is reset to identity during rendering and restored afterwards. A null element
        /// gives null.
        /// </summary>
        private BitmapSource ExportToBitmap(SciChartSurface element, Dpi dpi)
        {
            if (element == null)
            {
                return null;
            }

            var oldTransform = element.LayoutTransform;
            element.LayoutTransform = new System.Windows.Media.ScaleTransform(1d, 1d);
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new System.Windows.Rect(new Point(0, 0), element.DesiredSize));

            double height = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
            double width = element.ActualWidth + element.Margin.Left + element.Margin.Right;

            var rtb = new RenderTargetBitmap((int)(width * dpi.DpiX / StdDpi), (int)(height * dpi.DpiY / StdDpi), dpi.DpiX, dpi.DpiY, System.Windows.Media.PixelFormats.Default);

            var rectangle = new System.Windows.Shapes.Rectangle
            {
                Width = width,
                Height = height,
                Fill = System.Windows.Media.Brushes.White
            };

            rectangle.Measure(element.RenderSize);
            rectangle.Arrange(new Rect(element.RenderSize));

            // Rendering the white rectangle first gives the bitmap an opaque background under any
            // transparent parts of the chart.
            rtb.Render(rectangle);
            rtb.Render(element);

            // Restores the original transform and re-runs layout so the element's state matches
            // what it was before the export.
            element.LayoutTransform = oldTransform;
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new System.Windows.Rect(new Point(0, 0), element.DesiredSize));
            return rtb;
        }
    }
}
