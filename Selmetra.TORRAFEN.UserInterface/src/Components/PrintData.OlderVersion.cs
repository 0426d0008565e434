/*
 * Prints lists of snapshot records on a printer chosen through a Windows Forms PrintDialog, using
 * a System.Drawing PrintDocument. The public Print methods build and filter the item list, then
 * PrintSnapshotData stores the list, the print type and the page counters in fields and attaches
 * one of two PrintPage handlers. On the first page, DRecalculateDynamicContent computes header,
 * body and footer rectangles from the margins. Later pages reuse these shared fields, while pageNr
 * and reportSnapshotIndex carry progress between PrintPage events. Text goes through PrintText,
 * which moves a shared cursor down the page. Waveform pages are drawn by building an off-screen
 * SciChart surface from the snapshot's waveforms and exporting it to a bitmap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using SciChart.Data.Model;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using Selmetra.TORRAFEN.UserInterface.Model;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals;
using SciChart.Charting;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Annotations;

using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rect = System.Windows.Rect;
using Image = System.Drawing.Image;
using Brushes = System.Drawing.Brushes;
using Brush = System.Drawing.Brush;
using Font = System.Drawing.Font;
using Color = System.Windows.Media.Color;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using Rectangle = System.Drawing.Rectangle;
using Pen = System.Drawing.Pen;
using System.Windows.Forms;
using StringFormat = System.Drawing.StringFormat;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// One instance holds the state of one print job in its fields. The PrintPage handlers read and
    /// advance that state between events, so an instance should not run two jobs at the same time.
    /// </summary>
    public class PrintData
    {
        /// <summary>
        /// When true, the header, footer, screen and report handlers outline their layout
        /// rectangles with coloured pens so the computed layout can be checked on paper.
        /// </summary>
        private readonly bool enableDebugPrint = false; // Enable for diagnostics

        /// <summary>
        /// DPrintDoc_PrintPage writes the page bounds, margin bounds and page settings of every
        /// page through this logger.
        /// </summary>
        static private ILogger log = Logger.GetLogger(LoggingCategory.UserInterface);
        static private ILogger _log = Logger.GetLogger(LoggingCategory.UserInterface);


        /// <summary>
        /// Header and footer each get this share of the margin height, but only when they have
        /// content. For a margin height of 1000 each band is 30 high.
        /// </summary>
        private double partHeaderFooterP = 0.03;     // part of paper height for Header and Footer
        /// <summary>
        /// The three body shares are fractions of insideBodyRectangle height and add up to 0.73.
        /// The rest below info2 gets no region of its own.
        /// </summary>
        private double info1Part = 0.1;      // part of body height for info1
        private double oneScreenPicturePart = 0.33;     // part of body height for Screen picture
        private double info2Part = 0.3;      // part of body height for info2

        /// <summary>
        /// The body is shrunk to 90% of its width and height and centred, which leaves 5% of each
        /// dimension on every side.
        /// </summary>
        private double insideZonePercent = 0.9; // for 90%
        /// <summary>
        /// The share of each report cell's width that the picture area takes. It is also the height
        /// share when the grid has at most 2 rows and 2 columns.
        /// </summary>
        private double insideGridCellPercent = 0.9;
        /// <summary>
        /// The height share used when a report grid has more than 2 rows or columns, which leaves
        /// more room under each picture for its comment text.
        /// </summary>
        private double insideGridCellPercentSmall = 0.7; // for cell with small images

        /// <summary>
        /// PrintSnapshotData sends Report jobs to DPrint_MultiScreenPage and every other value to
        /// DPrintDoc_PrintPage. DRecalculateDynamicContent gives info1, picture and info2 space
        /// only to Screen and Waveform, and builds a grid only for Report.
        /// </summary>
        enum PrintType
        {
            Screen = 0, // print Screen JPG image + Text description
            ScreenDump, // print Screen Dump PNG image
            Waveform,   // print Waveform PNG image (reprint on printer charting)
            Report,     // print Report with several Screen Dumps on one page
        };

        /// <summary>
        /// DInitFonts resets this brush to black whenever it rebuilds the fonts.
        /// </summary>
        private Brush defaultFontBrush = Brushes.Black; // color for print texts

        /// <summary>
        /// Callers pick fonts by position, as set in DInitFonts: index 0 for header and footer
        /// text, 1 and 2 for title and time stamp, 3 and 4 for detail lines, 6 for report comments.
        /// </summary>
        private Font[] fonts; // font set for report

        // all Rectangles calculated from page size
        // Header - if Header content not present - no space for header
        private Rectangle headerRectangle = new System.Drawing.Rectangle();
        /// <summary>
        /// Aligned to the right of the header and centred vertically. All its values are zero when
        /// there is no logo.
        /// </summary>
        private Rectangle headerLogoRectangle = new System.Drawing.Rectangle();
        /// <summary>
        /// Runs from the header's left edge to the logo's left edge, or across the full header when
        /// there is no logo. All its values are zero when there is no header text.
        /// </summary>
        private Rectangle headerTextRectangle = new System.Drawing.Rectangle();

        /// <summary>
        /// Placed directly under the header. Its height is the margin height minus the header and
        /// footer heights.
        /// </summary>
        private Rectangle bodyRectangle; // body=all for HMI part except Header and Footer
        /// <summary>
        /// The 90% inner area of the body. info1, the picture and info2 are stacked inside it, and
        /// the report grid is divided out of it.
        /// </summary>
        private Rectangle insideBodyRectangle; // calculates from 90% body dimensions

        // body consist from 3 parts
        private Rectangle info1Rectangle, oneScreenRectangle, info2Rectangle; // computer part

        /// <summary>
        /// Next snapshot to place in a report grid. DPrintReport advances it across pages, so it
        /// carries the position from one PrintPage event to the next. PrintSnapshotData and the
        /// title page both reset it to 0.
        /// </summary>
        private int reportSnapshotIndex = 0; // current index item for report page print
        /// <summary>
        /// Full report cells in row-major order. DRecalculateDynamicContent sets it to null for
        /// every type except Report.
        /// </summary>
        private Rectangle[] reportGridRectangles; // by page for Report print mode
        /// <summary>
        /// The picture area centred inside each matching cell of reportGridRectangles, at the same
        /// index.
        /// </summary>
        private Rectangle[] reportGridInsideRectangles; // by page for Report print mode

        // Footer - if Footer content not present - no space for footer
        private Rectangle footerRectangle = new System.Drawing.Rectangle();
        /// <summary>
        /// Matches footerRectangle when footer text exists. Otherwise all its values are zero.
        /// </summary>
        private Rectangle footerTextRectangle = new System.Drawing.Rectangle();


        /// <summary>
        /// Helper for the off-screen chart. It supplies the light palettes, axis titles, label
        /// scaling and the tests for reference and persistence traces.
        /// </summary>
        private readonly SciWaveform sciWaveForm;
        /// <summary>
        /// Set in PrintSnapshotData. Single-item modes index it by pageNr; report mode indexes it
        /// by reportSnapshotIndex.
        /// </summary>
        private List<SnapshotModel> snapshotModels;
        /// <summary>
        /// For Screen and Waveform this equals the item count, and DPrintDoc_PrintPage stops on it.
        /// For Report it is the number of grid pages plus one title page, but
        /// DPrint_MultiScreenPage stops on reportSnapshotIndex instead.
        /// </summary>
        private int pagesToPrint;
        /// <summary>
        /// Zero-based index of the page being printed. Page 0 triggers the layout calculation, and
        /// in single-item modes the same number picks the snapshot.
        /// </summary>
        private int pageNr;

        /// <summary>
        /// Callers must keep this at 1 or more. In Report mode PrintSnapshotData divides the
        /// snapshot count by it, and DRecalculateDynamicContent has grid layouts only for values 1
        /// to 5.
        /// </summary>
        public int NumScreensPerPage
        {
            // Values above 5 read as 5. The report grid layouts cover 1 to 5.
            get { return Math.Min(5, numScreensPerPage); }
            // The raw value is stored unchanged; the getter applies the limit of 5 each time it is
            // read.
            set { numScreensPerPage = value; }
        }

        private const float HundredthInchPerPixel = 1.0416666f;
        /// <summary>
        /// Vertical text cursor. Callers set it to the top of a region before a run of PrintText
        /// calls, and each drawn line moves it down by one line height.
        /// </summary>
        private float pageYPos;
        /// <summary>
        /// Horizontal text cursor. PrintText draws every line at this X and never changes it.
        /// </summary>
        private float pageXPos;

        /// <summary>
        /// PrintSnapshotData overwrites this before each job. The PrintPage handlers and
        /// DRecalculateDynamicContent branch on it.
        /// </summary>
        private PrintType printType = PrintType.Screen;
        /// <summary>
        /// Visible time range of the chart being built. CreateSciChartSurfaceWithoutShowingIt sets
        /// it before calling FillData, which passes its Min to WaveformData.GetXandYvalues as the
        /// start of the data.
        /// </summary>
        private DoubleRange xRange;

        private string customPageHeader;
        /// <summary>
        /// Null means no header text. The header band is left out only when both this and
        /// CustomLogoPicture are null; an empty string still reserves the band.
        /// </summary>
        public string CustomPageHeader
        {
            get { return customPageHeader; }
            set { customPageHeader = value; }
        }
        private string customPageFooter;
        /// <summary>
        /// Null means no footer band, and the body then reaches down to the bottom margin.
        /// </summary>
        public string CustomPageFooter
        {
            get { return customPageFooter; }
            set { customPageFooter = value; }
        }
        private string customLogoPath;
        public string CustomLogoPath
        {
            get { return customLogoPath; }
            set { customLogoPath = value; }
        }
        /// <summary>
        /// Drawn at the right of the header. It is shrunk to the header height, keeping its aspect
        /// ratio, only when it is taller than the header.
        /// </summary>
        public Image CustomLogoPicture
        {
            get; set;
        }
        /// <summary>
        /// Line colours indexed by analog channel number. The constructor replaces this array with
        /// the helper's light palette.
        /// </summary>
        private Color[] chartColors = new System.Windows.Media.Color[4];
        /// <summary>
        /// Fill colours for band series, indexed the same way as chartColors and taken from the
        /// helper's light palette.
        /// </summary>
        private Color[] chartBandColors = new System.Windows.Media.Color[4];
        /// <summary>
        /// Four brushes, built in the constructor from chartColors entries 0 to 3. They are used
        /// for the tick text and borders of each channel's Y axis.
        /// </summary>
        private SolidColorBrush[] chartBrushes = new System.Windows.Media.SolidColorBrush[4];
        /// <summary>
        /// Backing field for NumScreensPerPage. By default one screen is printed per report page.
        /// </summary>
        private int numScreensPerPage = 1;
        private bool onlyOneHeader = false;

        /// <summary>
        /// Builds the fonts and the chart helper, then copies the helper's light palettes. Brushes
        /// are created only after chartColors has been replaced, so they match the palette actually
        /// used.
        /// </summary>
        public PrintData()
        {
            DInitFonts(null);
            sciWaveForm = new SciWaveform("PrintData", false, false);
            chartColors = sciWaveForm.ChartColorsLight;
            chartBandColors = sciWaveForm.ChartBandColorsLight;
            CustomLogoPicture = null;
            // Frozen WPF brushes cannot be changed, so the same brush instances can be shared by
            // every axis built for each waveform page.
            for (int i = 0; i < 4; i++)
            {
                chartBrushes[i] = new SolidColorBrush(chartColors[i]);
                chartBrushes[i].Freeze();
            }
        }

        /// <summary>
        /// Replaces the brush and all seven fonts each time it runs. The constructor calls it, and
        /// DRecalculateDynamicContent calls it again at the end of its layout work. Font sizes are
        /// in points.
        /// </summary>
        void DInitFonts(PrintPageEventArgs printArgs)
        {
            defaultFontBrush = Brushes.Black;
            fonts = new Font[7];
            fonts[0] = new Font("Arial", 14);   // default
            fonts[1] = new Font("Arial", 24);   // Title
            fonts[2] = new Font("Arial", 16);   // SubTitle
            fonts[3] = new Font("Arial", 16);   // Time Stamp
            fonts[4] = new Font("Arial", 14);   // Report print
            fonts[5] = new Font("Arial", 12);   // Header
            fonts[6] = new Font("Arial", 10);   // Footer

            if (printArgs != null)
            {
                fonts[1].GetHeight(printArgs.Graphics);
            }
        }

        /// <summary>
        /// Shrinks a source size to fit inside the destination while keeping the aspect ratio, and
        /// never enlarges it. Example: 1920x1080 into 800x600 has ratio 1.78, so it is landscape;
        /// width becomes 800 and height 450.
        /// </summary>
        void FitSize(ref int srcWidth, ref int srcHeight, int destWidth, int destHeight)
        {
            float aspectRatio = srcWidth / (float)srcHeight;
            if (aspectRatio > 1.0f)
            {
                // Landscape picture (>1)
                if (srcWidth > destWidth)
                {
                    srcWidth = destWidth;
                    srcHeight = (int)(srcWidth / aspectRatio);
                }
            }
            else if (aspectRatio < 1.0f)
            {
                // Portrait picture (<1)
                if (srcHeight > destHeight)
                {
                    srcHeight = destHeight;
                    srcWidth = (int)(srcHeight * aspectRatio);
                }
            }
            // on boundaries - additional check
            if (srcWidth > destWidth)
            {
                srcWidth = destWidth;
                srcHeight = (int)(srcWidth / aspectRatio);
            }
            if (srcHeight > destHeight)
            {
                srcHeight = destHeight;
                srcWidth = (int)(srcHeight * aspectRatio);
            }
        }

        /// <summary>
        /// Splits insideBodyRectangle into numRows by numColumns equal cells in row-major order and
        /// centres a picture area in each. Example: an inside area of 900x1200 with 2x2 gives cells
        /// of 450x600 and pictures of 405x540 offset by 22 and 30. With 3 rows and 2 columns, the
        /// 0.7 height share gives cells of 450x400 and pictures 280 high offset by 60.
        /// </summary>
        void DGenerateGrid(int numRows, int numColumns) //!by page
        {
            // full cell
            reportGridRectangles = new Rectangle[numRows * numColumns];
            // picture inside cell
            reportGridInsideRectangles = new Rectangle[numRows * numColumns];

            // for Width
            int allCellWidth = (int)((float)insideBodyRectangle.Width / (float)numColumns);
            int cellInsideWidth = (int)(insideGridCellPercent * allCellWidth);
            int cellInsideWidthX = (int)((allCellWidth - cellInsideWidth) / 2f);
            // for Height
            int allCellHeight = (int)((float)insideBodyRectangle.Height / (float)numRows);
            int cellInsideHeight = (int)(
                (numColumns > 2 || numRows > 2? insideGridCellPercentSmall : insideGridCellPercent) *
                    (float)allCellHeight);
            int cellInsideHeightY = (int)((allCellHeight - cellInsideHeight) / 2f);

            int gridIndex = 0;
            for (int row = 0; row < numRows; row++)
            {
                for (int column = 0; column < numColumns; column++, gridIndex++)
                {
                    // Rectangle is a struct. Setting fields through an array index changes the
                    // array element in place; the arrays above start with zeroed elements.
                    reportGridRectangles[gridIndex].X = insideBodyRectangle.X + column * allCellWidth;
                    reportGridRectangles[gridIndex].Width = allCellWidth;
                    reportGridRectangles[gridIndex].Y = insideBodyRectangle.Y + row * allCellHeight;
                    reportGridRectangles[gridIndex].Height = allCellHeight;

                    reportGridInsideRectangles[gridIndex].X = reportGridRectangles[gridIndex].X + cellInsideWidthX;
                    reportGridInsideRectangles[gridIndex].Width = cellInsideWidth;
                    reportGridInsideRectangles[gridIndex].Y = reportGridRectangles[gridIndex].Y + cellInsideHeightY;
                    reportGridInsideRectangles[gridIndex].Height = cellInsideHeight;
                }
            }
        }

        /// <summary>
        /// Recalculates rectangles and settings depends on current printer config
        /// </summary>
        public void DRecalculateDynamicContent(PrintPageEventArgs printArgs) // print by pages
        {
            // All sizes come from MarginBounds in the printer's page units. The results are stored
            // in fields and reused on later pages, because the handlers call this method only when
            // pageNr is 0.
            int bLeft = printArgs.MarginBounds.Left;
            int bWidth = printArgs.MarginBounds.Width;
            int bTop = printArgs.MarginBounds.Top;
            int bHeight = printArgs.MarginBounds.Height;

            // analyze parts.by current page print style
            double pHeaderFooter = (customPageHeader == null && CustomLogoPicture == null) ? 0 : partHeaderFooterP;
            double pFooter = (customPageFooter == null) ? 0 : partHeaderFooterP;

            // Example: margin height 1000 with both header and footer gives 30 for the header, 30
            // for the footer and 940 for the body; with neither, the body gets all 1000.
            int hHeader = (int)(bHeight * pHeaderFooter);
            int hFooter = (int)(bHeight * pFooter);
            int hBody = bHeight - (hHeader + hFooter);

            // Header
            int hY = bTop;
            headerRectangle.X = bLeft;
            headerRectangle.Width = bWidth;
            headerRectangle.Y = hY;
            headerRectangle.Height = hHeader;
            // Cleared first so that a previous job's logo or text area does not carry over when
            // this job has no logo or header text.
            headerLogoRectangle.X = headerLogoRectangle.Y = headerLogoRectangle.Width = headerLogoRectangle.Height = 0;
            headerTextRectangle.X = headerTextRectangle.Y = headerTextRectangle.Width = headerTextRectangle.Height = 0;
            if (headerRectangle.Height > 0)
            {
                if (CustomLogoPicture != null)
                {
                    // Example: a 400x200 logo in a 30-high header is scaled to 30 high and 400 /
                    // 200 * 30 = 60 wide.
                    int w = CustomLogoPicture.Width;
                    int h = CustomLogoPicture.Height;
                    if (h > headerRectangle.Height)
                    {
                        h = headerRectangle.Height;
                        w = (int)(CustomLogoPicture.Width / (float)CustomLogoPicture.Height * h);
                    }
                    headerLogoRectangle.X = headerRectangle.Right - w;
                    headerLogoRectangle.Width = w;
                    headerLogoRectangle.Y = headerRectangle.Y;
                    headerLogoRectangle.Height = h;
                    // A logo shorter than the header is centred in the remaining height.
                    int dy = headerRectangle.Height - headerLogoRectangle.Height;
                    if (dy > 0)
                    {
                        headerLogoRectangle.Y = headerRectangle.Y + dy / 2;
                    }
                }
                if (customPageHeader != null)
                {
                    headerTextRectangle.X = headerRectangle.X;
                    // The text area stops at the logo's left edge so that text and logo do not
                    // overlap.
                    headerTextRectangle.Width = (headerLogoRectangle.Width > 0) ? (headerLogoRectangle.X - headerTextRectangle.X) : headerRectangle.Width;
                    headerTextRectangle.Y = headerRectangle.Y;
                    headerTextRectangle.Height = headerRectangle.Height;
                }
            }

            // Body
            bodyRectangle.X = bLeft;
            bodyRectangle.Width = bWidth;
            // Header Bottom equals the top margin when the header has no height, so the body then
            // starts at the margin.
            bodyRectangle.Y = headerRectangle.Bottom;
            bodyRectangle.Height = hBody;

            // Example: a body of 800x940 gives an inside area of 720x846, offset by 40 and 47.
            int wInside = (int)(bodyRectangle.Width * insideZonePercent);
            int hInside = (int)(bodyRectangle.Height * insideZonePercent);
            int dwInside = bodyRectangle.Width - wInside;
            int dhInside = bodyRectangle.Height - hInside;
            insideBodyRectangle.X = bodyRectangle.X + (dwInside / 2);
            insideBodyRectangle.Width = bodyRectangle.Width - dwInside;
            insideBodyRectangle.Y = bodyRectangle.Y + (dhInside / 2);
            insideBodyRectangle.Height = bodyRectangle.Height - dhInside;

            // body consist from 3 parts
            // info1 = Name, Timestamp
            info1Rectangle = insideBodyRectangle;
            // Other print types get no info1 height. Each region starts at the Bottom of the one
            // above it, so regions with no height collapse and take no space.
            info1Rectangle.Height = 0;
            if (printType == PrintType.Screen || printType == PrintType.Waveform)
            {
                info1Rectangle.Height = (int)(insideBodyRectangle.Height * info1Part);
            }
            oneScreenRectangle = insideBodyRectangle;
            oneScreenRectangle.Y = info1Rectangle.Bottom;
            oneScreenRectangle.Height = 0;
            // Cleared on every recalculation, so only a Report job has grid arrays after this
            // method.
            reportGridRectangles = null;
            reportGridInsideRectangles = null;

            if (printType == PrintType.Screen || printType == PrintType.Waveform)
            {
                oneScreenRectangle.Height = (int)(insideBodyRectangle.Height * oneScreenPicturePart);
            }
            else if (printType == PrintType.Report)
            {
                // Orientation comes from the page settings chosen in the print dialog, not from
                // the margins.
                bool Landscape = printArgs.PageSettings.Landscape;//!Landscape by print settings
                // Grids per count: 1 gives 1x1; 2 gives 1x2 in landscape or 2x1 in portrait; 3
                // gives 1x3 or 3x1; 4 gives 1x4 or 2x2; 5 gives 3x2 in both orientations. Values
                // below 1 match no case and leave the grids null.
                switch (NumScreensPerPage)
                {
                    case 1: DGenerateGrid(1, 1); break;
                    case 2: if (Landscape) DGenerateGrid(1, 2); else DGenerateGrid(2, 1); break;
                    case 3: if (Landscape) DGenerateGrid(1, 3); else DGenerateGrid(3, 1); break;
                    case 4: if (Landscape) DGenerateGrid(1, 4); else DGenerateGrid(2, 2); break;
                    case 5: if (Landscape) DGenerateGrid(3, 2); else DGenerateGrid(3, 2); break;
                }
            }


            // info2
            info2Rectangle = insideBodyRectangle;
            // info2 starts below the picture area. In Report mode that is the top of the inside
            // area, and its height stays 0.
            info2Rectangle.Y = oneScreenRectangle.Bottom;
            info2Rectangle.Height = 0;
            if (printType == PrintType.Screen || printType == PrintType.Waveform)
            {
                info2Rectangle.Height = (int)(insideBodyRectangle.Height * info2Part);
            }

            // Footer
            footerRectangle.X = bLeft;
            footerRectangle.Width = bWidth;
            footerRectangle.Y = bodyRectangle.Bottom;
            footerRectangle.Height = hFooter;
            // Cleared so that a job without footer text keeps a footer text area with no size.
            footerTextRectangle.X = footerTextRectangle.Y = footerTextRectangle.Width = footerTextRectangle.Height = 0;
            if (footerRectangle.Height > 0)
            {
                var footerTextSizeReal = printArgs.Graphics.MeasureString(customPageFooter, fonts[0]);
                footerTextRectangle.X = footerRectangle.X;
                footerTextRectangle.Width = footerRectangle.Width;
                footerTextRectangle.Y = footerRectangle.Y;
                footerTextRectangle.Height = footerRectangle.Height;
            }
            // The fonts are rebuilt here with the page's Graphics available, which replaces the
            // font objects created earlier.
            DInitFonts(printArgs);
        }

        /// <summary>
        /// Does nothing when there is no header band. Otherwise it draws the logo stretched into
        /// its rectangle and the header text with fonts[0], which DrawString wraps inside
        /// headerTextRectangle.
        /// </summary>
        void DPrintHeader(PrintPageEventArgs printArgs, int pageNr) //!by page
        {
            if (headerRectangle.Height == 0)
                return;

            if (enableDebugPrint)
            {
                var pen = new Pen(System.Drawing.Brushes.DeepSkyBlue) { Width = 4, LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                var pen2 = new Pen(System.Drawing.Brushes.Coral) { Width = 2, LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };

                printArgs.Graphics.DrawRectangle(pen, headerRectangle);
                printArgs.Graphics.DrawRectangle(pen, bodyRectangle);
                printArgs.Graphics.DrawRectangle(pen, footerRectangle);

                printArgs.Graphics.DrawRectangle(pen2, headerLogoRectangle);
                printArgs.Graphics.DrawRectangle(pen2, headerTextRectangle);
            }

            // A header can have a logo without text or text without a logo. Each part is drawn
            // only when it was set.
            if (CustomLogoPicture != null)
            {
                printArgs.Graphics.DrawImage(CustomLogoPicture, headerLogoRectangle.X, headerLogoRectangle.Y, headerLogoRectangle.Width, headerLogoRectangle.Height);
            }

            if (customPageHeader != null)
            {
                printArgs.Graphics.DrawString(customPageHeader, fonts[0], defaultFontBrush, headerTextRectangle);
            }
        }

        /// <summary>
        /// Does nothing when there is no footer band. Otherwise it draws the footer text with
        /// fonts[0], wrapped inside footerTextRectangle.
        /// </summary>
        void DPrintFooter(PrintPageEventArgs printArgs, int pageNr) //!by page
        {
            if (footerRectangle.Height == 0)
                return;

            if (enableDebugPrint)
            {
                var pen = new Pen(Brushes.DeepSkyBlue) { Width = 4, LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                var pen2 = new Pen(Brushes.Coral) { Width = 2, LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };

                printArgs.Graphics.DrawRectangle(pen, footerRectangle);
                printArgs.Graphics.DrawRectangle(pen2, footerTextRectangle);
            }

            if (customPageFooter != null)
            {
                printArgs.Graphics.DrawString(customPageFooter, fonts[0], defaultFontBrush, footerTextRectangle);
            }
        }

        /// <summary>
        /// Draws one snapshot per page, chosen by the pageNr field: title and time stamp in info1,
        /// the stored screen image in the picture area, and the detail lines in info2. Any
        /// exception stops drawing the rest of the body without a message; the caller still prints
        /// the footer and moves to the next page.
        /// </summary>
        void DPrintScreen(PrintPageEventArgs printArgs) //!by page
        {
            if (enableDebugPrint)
            {
                var pen2 = new Pen(System.Drawing.Brushes.Coral) { Width = 2, LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };

                printArgs.Graphics.DrawRectangle(pen2, info1Rectangle);
                printArgs.Graphics.DrawRectangle(pen2, oneScreenRectangle);
                printArgs.Graphics.DrawRectangle(pen2, info2Rectangle);
            }

            try
            {
                pageXPos = info1Rectangle.X;
                pageYPos = info1Rectangle.Y;
                // Only the title is shrunk to fit one line; the time stamp may wrap.
                PrintText(printArgs, fonts[1], defaultFontBrush, snapshotModels[pageNr].Snapshot.Title, info1Rectangle.Width, (int)fonts[1].GetHeight(printArgs.Graphics), true);
                PrintText(printArgs, fonts[2], defaultFontBrush, snapshotModels[pageNr].Snapshot.TimeStamp.ToString(), info1Rectangle.Width, (int)fonts[2].GetHeight(printArgs.Graphics));
                // GDI+ needs the source stream open for as long as the Image exists, so the
                // MemoryStream's using block encloses the image's using block.
                using (MemoryStream ms = new MemoryStream(snapshotModels[pageNr].Snapshot.Screen))
                {
                    using (Image image = Image.FromStream(ms))
                    {
                        int w = image.Width;
                        int h = image.Height;
                        // The image is scaled down to fit and drawn at the top-left corner of the
                        // picture area.
                        FitSize(ref w, ref h, oneScreenRectangle.Width, oneScreenRectangle.Height);

                        if (w <= oneScreenRectangle.Width && h <= oneScreenRectangle.Height)
                        {
                            float dx = 0;
                            printArgs.Graphics.DrawImage(image, oneScreenRectangle.X + (int)((float)dx / (float)2), oneScreenRectangle.Y, w, h);
                        }
                    }
                }

                // The cursor moves to the top of info2, so the detail text starts below the
                // picture area whatever height the image was drawn at.
                pageXPos = info2Rectangle.X;
                pageYPos = info2Rectangle.Y;
                PrintText(printArgs, fonts[3], defaultFontBrush, snapshotModels[pageNr].Snapshot.SubTitle, info2Rectangle.Width, (int)fonts[3].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.CompanyName, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.CompanyInfo, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.ContactPerson, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.ContactInfo, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.TestDevice, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                // ExtractComment takes the comment text out of the stored Comments value before
                // printing it.
                PrintText(printArgs, fonts[4], defaultFontBrush, ExtraInfoTypeHelper.ExtractComment(snapshotModels[pageNr].Snapshot.Comments), info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws the pageNr snapshot with a freshly built chart in place of a stored image. The
        /// title and time stamp are both shrunk to one line, and the chart is rendered at the
        /// picture area's size. As in DPrintScreen, an exception ends this page's body without a
        /// message.
        /// </summary>
        void DPrintWaveform(PrintPageEventArgs printArgs) //!by page
        {
            if (enableDebugPrint)
            {
                var pen2 = new Pen(System.Drawing.Brushes.Coral) { Width = 2, LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };

                printArgs.Graphics.DrawRectangle(pen2, info1Rectangle);
                printArgs.Graphics.DrawRectangle(pen2, oneScreenRectangle);
                printArgs.Graphics.DrawRectangle(pen2, info2Rectangle);
            }

            try
            {
                pageXPos = info1Rectangle.X;
                pageYPos = info1Rectangle.Y;
                PrintText(printArgs, fonts[1], defaultFontBrush, snapshotModels[pageNr].Snapshot.Title, info1Rectangle.Width, (int)fonts[1].GetHeight(printArgs.Graphics), true);
                PrintText(printArgs, fonts[2], defaultFontBrush, snapshotModels[pageNr].Snapshot.TimeStamp.ToString(), info1Rectangle.Width, (int)fonts[2].GetHeight(printArgs.Graphics), true);

                var surface = CreateSciChartSurfaceWithoutShowingIt();
                // The page-unit size of the rectangle is used as WPF device-independent units. At
                // the 96 dpi export, a 650-wide area gives a 650-pixel bitmap, which is drawn 650
                // page units wide.
                Size size = new Size(oneScreenRectangle.Width, oneScreenRectangle.Height);
                surface.Width = size.Width;
                surface.Height = size.Height;
                surface = PrepareSurface(surface, size);
                using (Image image = ExportSciChartToImage(surface))
                {
                    int w = image.Width;
                    int h = image.Height;

                    // The bitmap size comes from the surface's laid-out size plus its margins. If
                    // that is larger than the picture area, the chart is not drawn but the text
                    // below still is.
                    if (w <= oneScreenRectangle.Width && h <= oneScreenRectangle.Height)
                    {
                        float dx = 0;
                        printArgs.Graphics.DrawImage(image, oneScreenRectangle.X + (int)((float)dx / (float)2), oneScreenRectangle.Y, w, h);
                    }
                }

                pageXPos = info2Rectangle.X;
                pageYPos = info2Rectangle.Y;
                PrintText(printArgs, fonts[3], defaultFontBrush, snapshotModels[pageNr].Snapshot.SubTitle, info2Rectangle.Width, (int)fonts[3].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.CompanyName, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.CompanyInfo, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.ContactPerson, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.ContactInfo, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[pageNr].Snapshot.TestDevice, info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                PrintText(printArgs, fonts[4], defaultFontBrush, ExtraInfoTypeHelper.ExtractComment(snapshotModels[pageNr].Snapshot.Comments), info2Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
            }
            catch
            {
            }
        }

        /// <summary>
        /// PrintDocument raises this event once per page for as long as HasMorePages is set to
        /// true. Each page draws header, body and footer in that order and then advances pageNr.
        /// Example: 3 snapshots print pages 0, 1 and 2; after the third, pageNr is 3 and printing
        /// stops.
        /// </summary>
        public void DPrintDoc_PrintPage(Object sender, PrintPageEventArgs printArgs) //!by page
        {
            var printPageBounds = printArgs.PageBounds.ToString();
            var printMarginBounds = printArgs.MarginBounds.ToString();
            var printPageSettings = printArgs.PageSettings.ToString();

            log.Info("PageBounds " + printPageBounds);
            log.Info("MarginBounds " + printMarginBounds);
            log.Info("PageSettings " + printPageSettings);

            if (pageNr < pagesToPrint)
            {
                // Layout is computed only on the first page. Later pages reuse the rectangles, so
                // margins are assumed to stay the same for the whole job.
                if (pageNr == 0)
                {
                    DRecalculateDynamicContent(printArgs);
                }
                DPrintHeader(printArgs, pageNr);
                switch (printType)
                {
                    case PrintType.Screen: DPrintScreen(printArgs); break;
                    case PrintType.Waveform: DPrintWaveform(printArgs); break;
                    // These types get no body from this handler, only header and footer.
                    case PrintType.ScreenDump: case PrintType.Report: break;
                    default: throw new ArgumentOutOfRangeException();
                }
                DPrintFooter(printArgs, pageNr);
                pageNr++;
                // An empty list gives pagesToPrint 0, so the first event takes the else branch and
                // nothing is drawn.
                printArgs.HasMorePages = pageNr < pagesToPrint;
            }
            else
            {
                printArgs.HasMorePages = false;
            }
        }

        /// <summary>
        /// Fills the grid cells of one page with consecutive snapshots, starting at
        /// reportSnapshotIndex. The loop stops when either the cells or the snapshots run out. The
        /// index is not reset here, so the next page continues where this one stopped. Example: 7
        /// snapshots on a 2x2 grid put 0 to 3 on one page and 4 to 6 on the next.
        /// </summary>
        void DPrintReport(PrintPageEventArgs printArgs) //!by page
        {
            if (enableDebugPrint)
            {
                var pen = new Pen(System.Drawing.Brushes.Coral) { Width = 2, LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                printArgs.Graphics.DrawRectangles(pen, reportGridRectangles);
                var pen2 = new Pen(System.Drawing.Brushes.Maroon) { Width = 1, LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel };
                printArgs.Graphics.DrawRectangles(pen2, reportGridInsideRectangles);
            }

            // only one header for all of screens
            for (int grId = 0; reportSnapshotIndex < snapshotModels.Count && grId < reportGridInsideRectangles.Length; grId++, reportSnapshotIndex++)
            {
                // The stream must stay open while the image is in use, as in DPrintScreen.
                using (MemoryStream ms = new MemoryStream(snapshotModels[reportSnapshotIndex].Snapshot.Screen))
                {
                    using (Image image = Image.FromStream(ms))
                    {
                        int w = image.Width;
                        int h = image.Height;
                        // Each screen is scaled down to its cell's picture area and drawn at its
                        // top-left corner.
                        FitSize(ref w, ref h, reportGridInsideRectangles[grId].Width, reportGridInsideRectangles[grId].Height);

                        if (w <= reportGridInsideRectangles[grId].Width && h <= reportGridInsideRectangles[grId].Height)
                        {
                            float dx = 0;
                            printArgs.Graphics.DrawImage(image, reportGridInsideRectangles[grId].X + (int)((float)dx / (float)2), reportGridInsideRectangles[grId].Y, w, h);
                        }

                        pageXPos = reportGridInsideRectangles[grId].X;
                        // The comment starts 5 units below the height the picture was actually
                        // drawn at. It uses fonts[6] but steps lines by the fonts[4] height.
                        pageYPos = reportGridInsideRectangles[grId].Y + h + 5;
                        PrintText(printArgs, fonts[6], defaultFontBrush,
                            ExtraInfoTypeHelper.ExtractComment(snapshotModels[reportSnapshotIndex].Snapshot.Comments),
                            reportGridInsideRectangles[grId].Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    }
                }
            }
        }

        // multi page by one or more screen pictures on page
        public void DPrint_MultiScreenPage(Object sender, PrintPageEventArgs printArgs)
        {
            // Printing ends when every snapshot has been placed, whatever pagesToPrint says. An
            // empty list ends the job on the first event with nothing drawn.
            if (reportSnapshotIndex < snapshotModels.Count) //!stop continue print after last item
            {
                // first page - title, etc
                if (pageNr == 0)
                {
                    // Page 0 is a title page with no pictures. In Report mode info1Rectangle has
                    // no height, but PrintText uses only its X, Y and width, so the text flows
                    // down from the top of the inside area.
                    DRecalculateDynamicContent(printArgs);

                    reportSnapshotIndex = 0; // first snapshot

                    DPrintHeader(printArgs, pageNr);

                    pageXPos = info1Rectangle.X - 2; // << for Report change Title position, depends from font size
                    pageYPos = info1Rectangle.Y;

                    // The title and details come from the first snapshot only. reportSnapshotIndex
                    // stays 0 here, so that snapshot's picture is also printed on the first grid
                    // page.
                    PrintText(printArgs, fonts[1], defaultFontBrush, snapshotModels[reportSnapshotIndex].Snapshot.Title, info1Rectangle.Width, (int)fonts[1].GetHeight(printArgs.Graphics), true);

                    pageXPos = info1Rectangle.X;

                    PrintText(printArgs, fonts[2], defaultFontBrush, snapshotModels[reportSnapshotIndex].Snapshot.TimeStamp.ToString(),
                        info1Rectangle.Width, (int)fonts[2].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[3], defaultFontBrush, snapshotModels[reportSnapshotIndex].Snapshot.SubTitle,
                        info1Rectangle.Width, (int)fonts[3].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[reportSnapshotIndex].Snapshot.CompanyName,
                        info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[reportSnapshotIndex].Snapshot.CompanyInfo,
                        info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[reportSnapshotIndex].Snapshot.ContactPerson,
                        info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[reportSnapshotIndex].Snapshot.ContactInfo,
                        info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));
                    PrintText(printArgs, fonts[4], defaultFontBrush, snapshotModels[reportSnapshotIndex].Snapshot.TestDevice,
                        info1Rectangle.Width, (int)fonts[4].GetHeight(printArgs.Graphics));

                    DPrintFooter(printArgs, pageNr);
                }
                else
                {
                    // Every grid page repeats the header and footer. Only the Report type draws a
                    // body here.
                    DPrintHeader(printArgs, pageNr);

                    switch (printType)
                    {
                        case PrintType.Report: DPrintReport(printArgs); break;
                        case PrintType.Screen: case PrintType.ScreenDump: case PrintType.Waveform: break;
                        default: throw new ArgumentOutOfRangeException();
                    }

                    DPrintFooter(printArgs, pageNr);
                }

                // next recalculate settings for next page or finish print 
                pageNr++;
                // Example: 5 snapshots with 4 per page in portrait print a title page, snapshots 0
                // to 3, then snapshot 4. After that the index equals the count and printing stops.
                printArgs.HasMorePages = reportSnapshotIndex < snapshotModels.Count;
            }
            else
            {
                printArgs.HasMorePages = false;
            }
        }
		
        /// <summary>
        /// Builds a separate print list so the caller's list is not reordered or extended. The
        /// steps are: optional sort, replay expansion, then removal of items marked as having no
        /// screen. The result prints as Screen pages, or as a Report when asReport is true.
        /// </summary>
        public void PrintScreen(List<SnapshotModel> snapshotModels, bool orderByTimeStamp = false, bool asReport = false)
        {
            this.onlyOneHeader = asReport;
            List<SnapshotModel> printItems = new List<SnapshotModel>();
            //Copy all snapshots to print list.
            foreach (var item in snapshotModels)
            {
                printItems.Add(item);
            }
            // Order the list by time stamp if ordering is asked for.
            if (orderByTimeStamp)
            {
                // The sort runs before replay expansion, so the added replay snapshots follow the
                // sorted items in the order GetReplaySnapshots returns them.
                printItems.Sort(new SnashotComparer());
            }
            // Add all the snapshots in a Replay snapshot
            for (int i = 0; i < printItems.Count; i++)
            {
                // A null IsReplay counts as not a replay.
                if ((printItems[i].Snapshot.IsReplay != null)
                    && ((bool)printItems[i].Snapshot.IsReplay))
                {
                    long replaySnapshotId = printItems[i].Snapshot.SnapshotId;
                    var replayList = ViewModelLocator.HomePageStatic.Model.GetReplaySnapshots((int)replaySnapshotId);
                    foreach (var replaySnapshot in replayList)
                    {
                        printItems.Add(replaySnapshot);
                    }
                }
            }
            //Remove all snapshots with no screen dump
            {
                // Only an explicit HasScreen of false removes an item; null keeps it. After a
                // removal, size and i both step back so the item that moved into slot i is checked
                // next.
                int size = printItems.Count;
                for (int i = 0; i < size; i++)
                {
                    if ((printItems[i].Snapshot.HasScreen != null) && ((bool)printItems[i].Snapshot.HasScreen == false))
                    {
                        printItems.Remove(printItems[i]);
                        size--;
                        i--;
                    }
                }
            }
            PrintSnapshotData(printItems, (asReport)? PrintType.Report : PrintType.Screen);
        }

        /// <summary>
        /// Prints a report in time-stamp order: one title page followed by grid pages.
        /// </summary>
        public void PrintScreenAsReport(List<SnapshotModel> snapshotModels)
        {
            PrintScreen(snapshotModels, true, true);
        }

        /// <summary>
        /// Print all selected in the list snapshots.
        /// </summary>
        public void PrintScreenDump(List<SnapshotModel> snapshotModels, bool asreport = false)
        {
            // Passes the caller's list through unchanged, with no copy, sorting or filtering, so
            // PrintSnapshotData keeps a reference to the caller's list.
            this.onlyOneHeader = asreport;
            PrintSnapshotData(snapshotModels, PrintType.ScreenDump);
        }

        /// <summary>
        /// Copies the list, adds replay snapshots as PrintScreen does, and drops items without
        /// waveforms. Every printed item therefore has at least one waveform, which
        /// CreateSciChartSurfaceWithoutShowingIt relies on when it takes the first one. No sorting
        /// is done.
        /// </summary>
        public void PrintWaveform(List<SnapshotModel> snapshotModels, bool asreport = false)
        {
            this.onlyOneHeader = asreport;
            // First create a copy of the input list of snapshots.
            List<SnapshotModel> printItems = new List<SnapshotModel>();
            foreach (var item in snapshotModels)
            {
                printItems.Add(item);
            }
            // Add all the snapshots in Replay snapshot.
            for (int i = 0; i < printItems.Count; i++)
            {
                // Comparing the nullable IsReplay with true treats null as not a replay.
                if (printItems[i].Snapshot.IsReplay == true)
                {
                    long replaySnapshotId = printItems[i].Snapshot.SnapshotId;
                    var replayList = ViewModelLocator.HomePageStatic.Model.GetReplaySnapshots((int)replaySnapshotId);
                    foreach (var replaySnapshot in replayList)
                    {
                        printItems.Add(replaySnapshot);
                    }
                }
            }
            //Remove all snapshots that does not contain a waveform
            {
                int size = printItems.Count;
                for (int i = 0; i < size; i++)
                {
                    // Uses the same remove-and-step-back pattern as PrintScreen, based on the
                    // waveform count instead of HasScreen.
                    if (printItems[i].Snapshot.Waveforms.Count == 0)
                    {
                        printItems.Remove(printItems[i]);
                        size--;
                        i--;
                    }
                }
            }
            PrintSnapshotData(printItems, PrintType.Waveform);
        }

        /// <summary>
        /// Shows the modal print dialog. If the user does not confirm, nothing is printed and no
        /// state changes. Otherwise it resets the job state, picks the handler and prints. Any
        /// exception, including those raised inside the page handlers during Print(), is rethrown
        /// as ErrorException with the original as its inner exception.
        /// </summary>
        private void PrintSnapshotData(List<SnapshotModel> snapshotModels, PrintType type)
        {
            PrintDialog dlg = new PrintDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    printType = type;

                    this.snapshotModels = snapshotModels;
                    // Single-item modes print one page per snapshot.
                    pagesToPrint = snapshotModels.Count;

                    pageNr = 0;
                    reportSnapshotIndex = 0;

                    PrintDocument printDoc;

                    // A new PrintDocument for each job means exactly one handler is attached, so
                    // handlers from earlier jobs never fire.
                    printDoc = new PrintDocument();
                    printDoc.PrinterSettings = dlg.PrinterSettings;

                    if (printType == PrintType.Report)
                    {
                        // Rounds up, then adds the title page. Example: 7 snapshots at 3 per page
                        // gives 7 / 3 = 2; 2 * 3 = 6 is less than 7, so 3 pages, plus the title
                        // page, makes 4.
                        pagesToPrint = snapshotModels.Count / NumScreensPerPage;
                        if (pagesToPrint * NumScreensPerPage < snapshotModels.Count)
                            pagesToPrint++;
                        // include 1 title page
                        pagesToPrint++;
                        // by page processing
                        printDoc.PrintPage += (DPrint_MultiScreenPage);
                    }
                    else
                    {
                        // by pages processing
                        printDoc.PrintPage += new PrintPageEventHandler(DPrintDoc_PrintPage);
                    }
                    // Raises PrintPage for every page before it returns, so all page state is used
                    // up within this call.
                    printDoc.Print();
                }
                catch (Exception ex)
                {
                    throw new ErrorException("PrintSnapshotData failed", ex);
                }
            }
        }

        /// <summary>
        /// Forwards to DPrintHeader with the same arguments.
        /// </summary>
        private void PrintHeader(PrintPageEventArgs printArgs, int pageNr)
        {
            DPrintHeader(printArgs, pageNr);
        }

        /// <summary>
        /// Forwards to DPrintFooter with the same arguments.
        /// </summary>
        private void PrintFooter(PrintPageEventArgs printArgs, int pageNr)
        {
            DPrintFooter(printArgs, pageNr);
        }

        /// <summary>
        /// Draws text at the shared cursor, breaking it into lines that fit the given width (600
        /// when width is 0 or less), and moves pageYPos down one line height per line. Null text
        /// draws nothing and leaves the cursor where it is.
        /// </summary>
        private void PrintText(PrintPageEventArgs printArgs, Font font, Brush brush, string text, int width, int height, bool fitToOneLine = false)
        {
            if (text == null)
            {
                return;
            }
            var currentFont = font;
            var currentHeight = height;

            // In fit mode the font shrinks by one point per step until MeasureString reports at
            // most one line holding every trimmed character. If no size above zero fits, the Font
            // constructor throws and the exception goes to the caller.
            if (fitToOneLine)
            {
                // resize font until one text line
                var isFitToOneLine = false;
                do
                {
                    int calcCharLen; int calcLineLen;
                    // The layout box is one line high plus 4 units, so the measured character
                    // count is what fits on a single line.
                    printArgs.Graphics.MeasureString(text, currentFont, new SizeF(width > 0 ? width : 600, currentHeight + 4), StringFormat.GenericTypographic, out calcCharLen, out calcLineLen);
                    // Trimmed length is compared so that leading or trailing spaces cannot force
                    // extra shrinking.
                    isFitToOneLine = (calcLineLen <= 1 && calcCharLen >= text.Trim().Length);

                    if (!isFitToOneLine)
                    {
                        currentFont = new Font(currentFont.FontFamily, currentFont.Size - 1);
                        currentHeight = (int)(currentFont.GetHeight(printArgs.Graphics));
                    }
                } while (!isFitToOneLine);
            }

            // Text that is only whitespace ends the loop without drawing anything.
            while (text.Length > 0 && text.Trim().Length > 0)
            {
                //# measure dimensions to allow splitting of the text into multiple lines.
                int calcCharLength;
                int calcNumOfLinesFilled;
                // Each pass measures how many characters fit on one line, draws those, cuts them
                // off and repeats. Example: about 40 characters fit per line, so 100 characters
                // draw as roughly 40, 40 and 20 on three lines.
                printArgs.Graphics.MeasureString(text, currentFont, new SizeF(width > 0 ? width : 600, currentHeight + 4), StringFormat.GenericTypographic, out calcCharLength, out calcNumOfLinesFilled);

                //## display text on one line
                printArgs.Graphics.DrawString(text.Substring(0, calcCharLength), currentFont, brush, new PointF(pageXPos, pageYPos));
                // cut out by draw len
                text = text.Substring(calcCharLength);
                // The step is the current font's height, which in fit mode is the shrunk font's
                // height.
                pageYPos += currentHeight;
            }
        }
        #region Print Screen as Bitmap

        // prepare surface for draw
        private SciChartSurface PrepareSurface(SciChartSurface surface, Size size)
        {
            // Runs a full WPF layout pass on a surface that is never shown, so SciChart builds its
            // visual parts before export. It returns the same instance.
            surface.RenderPriority = RenderPriority.Low;
            surface.OnLoad();
            surface.Measure(size);
            surface.Arrange(new Rect(size));
            // Layout runs before and after the template is applied and the element is invalidated,
            // so parts created by the template are also measured and arranged.
            surface.UpdateLayout();
            surface.OnApplyTemplate();
            surface.InvalidateElement();
            surface.UpdateLayout();
            return surface;
        }

        private SciChartSurface CreateSciChartSurfaceWithoutShowingIt()
        {
            // Builds a chart for the snapshot at pageNr: one X axis from the first waveform, one Y
            // axis per trace that is neither reference nor persistence, and series by trace type,
            // with fixed grid lines on top.
            var sciChartSurface = new SciChartSurface();
            ThemeManager.SetTheme(sciChartSurface, "BrightSpark");
            var renderableSeriesCollection = new ObservableCollection<IRenderableSeries>();

            sciChartSurface.Background = System.Windows.Media.Brushes.White;

            Selmetra.TORRAFEN.DatabaseControl.Waveform wf = snapshotModels[pageNr].Snapshot.Waveforms.First();
            // Example: XScale 0.001 with no XDivisions value gives a range from xZero to xZero +
            // 0.012, with a major tick every 0.001, which makes 12 major divisions.
            double xScale = System.Math.Round((double)wf.XScale, 9);
            double XDivisions = xScale * (wf.XDivisions ?? 12);
            double xZero = (double)wf.XZero;
            short xUnit = (short)wf.XUnit;

            // XAxis - Time
            var xAxis = new NumericAxis
            {
                AxisBandsFill = System.Windows.Media.Colors.Transparent,
                AutoRange = AutoRange.Never,
                AutoTicks = false,
                AxisTitle = sciWaveForm.DrawAxisTitle(xUnit, xScale),
                DrawLabels = false,
                DrawMajorGridLines = true,
                DrawMinorGridLines = false
            };

            // Stored in a field because FillData reads its Min when it fetches each trace's
            // samples.
            xRange = new DoubleRange(xZero, xZero + XDivisions);
            xAxis.MajorDelta = xScale;
            xAxis.MinorDelta = xScale / 4;
            xAxis.VisibleRange = xRange;

            sciChartSurface.XAxis = xAxis;

            // YAxes - Amplitudes, etc.
            IEnumerable<Selmetra.TORRAFEN.DatabaseControl.Waveform> waveforms = snapshotModels[pageNr].Snapshot.Waveforms.OrderBy(s => s.TraceId).ThenByDescending(s => s.TraceType);
            int acIndex = -1; //Analog channel Index
            int sciAxisIndex = -1;
            foreach (Selmetra.TORRAFEN.DatabaseControl.Waveform waveform in waveforms)
            {
                int unit = (int)waveform.YUnit;
                double scale = (double)waveform.YScale;
                // The scale comes from each waveform, but the division count comes from the first
                // waveform wf, defaulting to 10. Example: scale 0.5 with 10 divisions shows yAt0
                // up to yAt0 + 5, with ticks every 0.5.
                double YDivisions = scale * (wf.YDivisions ?? 10);
                double yAt0 = (double)waveform.Yat0;
                String sciAxisID = sciAxisIndex.ToString();

                // Only traces that are neither reference nor persistence get their own axis and
                // advance the channel index that picks colours from chartBrushes and chartColors.
                if (!sciWaveForm.WaveformIsReferenceTrace(waveform) && !sciWaveForm.WaveformIsPersistanceTrace(waveform))
                {
                    acIndex++;
                    sciAxisIndex++;
                    sciAxisID = sciAxisIndex.ToString();
                    var axis = new NumericAxis
                    {
                        AxisBandsFill = Colors.Transparent,
                        TickTextBrush = chartBrushes[acIndex],
                        BorderBrush = chartBrushes[acIndex],
                        BorderThickness = new System.Windows.Thickness(0, 0, 1, 0),
                        AutoRange = AutoRange.Once,
                        AxisTitle = sciWaveForm.DrawAxisTitle(unit, scale),
                        Id = sciAxisID,
                        AxisAlignment = AxisAlignment.Left,
                        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                        DrawLabels = true,
                        DrawMajorGridLines = true,
                        DrawMinorGridLines = false
                    };
                    axis.MajorDelta = scale;
                    axis.MinorDelta = scale / 4;
                    axis.VisibleRange = new DoubleRange(yAt0, yAt0 + YDivisions);
                    axis.Visibility = System.Windows.Visibility.Visible;
                    axis.AutoTicks = false;
                    axis.LabelProvider = new CustomLabelFormatter(sciWaveForm.CalculateLabelScalingFactor(scale));
                    axis.TickProvider = new CustomTickProvider(0.0d);
                    sciChartSurface.YAxes.Add(axis);
                }

                // Analog traces become a single line series bound to their axis.
                if (waveform.TraceType == (int)DatabaseControl.Defines.TraceType.Analog)
                {
                    DataSeries<double, double> dataSeries = new XyDataSeries<double, double>();
                    FillData(dataSeries, null, waveform);
                    var lineSeries = new FastLineRenderableSeries()
                    {
                        Stroke = chartColors[acIndex],
                        YAxisId = sciAxisID,
                        DataSeries = dataSeries
                    };
                    renderableSeriesCollection.Add(lineSeries);
                }

                // Persistence bands are drawn as filled bands between two Y series. Reference and
                // persistence traces change to a light gray outline with a translucent dark fill.
                if (waveform.TraceType == (int)DatabaseControl.Defines.TraceType.PersistanceBand)
                {
                    DataSeries<double, double> dataSeriesXYY = new XyyDataSeries<double, double>();
                    FillData(dataSeriesXYY, null, waveform);
                    var bandSeriesMin = new FastBandRenderableSeries()
                    {
                        Stroke = chartColors[acIndex],
                        StrokeY1 = chartColors[acIndex],
                        Fill = chartBandColors[acIndex],
                        FillY1 = chartBandColors[acIndex],
                        YAxisId = sciAxisID,
                        DataSeries = dataSeriesXYY
                    };
                    if (sciWaveForm.WaveformIsReferenceTrace(waveform) || sciWaveForm.WaveformIsPersistanceTrace(waveform))
                    {
                        bandSeriesMin.Stroke = Colors.LightGray;
                        bandSeriesMin.StrokeY1 = Colors.LightGray;
                        bandSeriesMin.Fill = Color.FromArgb(32, 64,64,64);
                        bandSeriesMin.FillY1 = Color.FromArgb(32, 64, 64, 64);
                    }
                    renderableSeriesCollection.Add(bandSeriesMin);
                }

                // Limit bands need two series: a band from the first two Y arrays and a line from
                // the third. FillData fills both in one call.
                if (waveform.TraceType == (int)DatabaseControl.Defines.TraceType.LimitsBand)
                {
                    DataSeries<double, double> dataSeriesXYY = new XyyDataSeries<double, double>();
                    DataSeries<double, double> dataSeriesXY = new XyDataSeries<double, double>();
                    FillData(dataSeriesXYY, dataSeriesXY, waveform);
                    var bandSeriesMin = new FastBandRenderableSeries()
                    {
                        Stroke = chartColors[acIndex],
                        StrokeY1 = chartColors[acIndex],
                        Fill = chartBandColors[acIndex],
                        FillY1 = chartBandColors[acIndex],
                        YAxisId = sciAxisID,
                        DataSeries = dataSeriesXYY
                    };
                    var lineSeriesMin = new FastLineRenderableSeries()
                    {
                        Stroke = chartColors[acIndex],
                        YAxisId = sciAxisID,
                        DataSeries = dataSeriesXY
                    };
                    renderableSeriesCollection.Add(bandSeriesMin);
                    renderableSeriesCollection.Add(lineSeriesMin);
                }
            }
            sciChartSurface.RenderableSeries = renderableSeriesCollection;
            // Grid annotations are added after the series, so they draw over the traces.
            AddGridAnnotations(sciChartSurface);
            return sciChartSurface;
        }

        /// <summary>
        /// Adds 11 vertical and 9 horizontal gray lines in relative coordinates, from 0 to 1 across
        /// the plot area. They split it into 12 by 10 cells, matching the default division counts.
        /// Vertical line i sits at (i + 1) / 12; for example, the sixth is at the centre.
        /// </summary>
        private void AddGridAnnotations(SciChartSurface scs)
        {
            const int VerticalLines = 11;
            const int HorisontalLines = 9;

            LineAnnotation[] VerticalGridLines = new LineAnnotation[VerticalLines];
            for (int i = 0; i < VerticalLines; ++i)
            {
                double val = (double)(i + 1) / (double)(VerticalLines + 1);
                VerticalGridLines[i] = new LineAnnotation()
                {
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    YAxisId = scs.YAxes[0].Id,
                    X1 = val,
                    X2 = val,
                    Y1 = 0,
                    Y2 = 1,
                    StrokeThickness = 1,
                    Stroke = new SolidColorBrush(Colors.Gray)
                };
                scs.Annotations.Add(VerticalGridLines[i]);
            }

            LineAnnotation[] HorisontalGridLines = new LineAnnotation[HorisontalLines];
            for (int i = 0; i < HorisontalLines; ++i)
            {
                double val = (double)(i + 1) / (double)(HorisontalLines + 1);
                HorisontalGridLines[i] = new LineAnnotation()
                {
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    YAxisId = scs.YAxes[0].Id,
                    X1 = 0,
                    X2 = 1,
                    Y1 = val,
                    Y2 = val,
                    StrokeThickness = 1,
                    Stroke = new SolidColorBrush(Colors.Gray)
                };
                scs.Annotations.Add(HorisontalGridLines[i]);
            }
        }

        private System.Drawing.Image ExportSciChartToImage(SciChartSurface element)
        {
            // Encodes the rendered bitmap as BMP into memory and decodes it as a GDI+ Image for
            // the printer's Graphics. The stream stays open because GDI+ needs it for as long as
            // the returned Image exists; the caller disposes the Image.
            BitmapSource bs = ExportToBitmap(element);
            MemoryStream ms = new MemoryStream();
            var enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bs));
            enc.Save(ms);
            ms.Seek(0, SeekOrigin.Begin);
            return System.Drawing.Image.FromStream(ms);
        }

        /// <summary>
        /// Writes the same rendered bitmap to a PNG file. FileMode.Create overwrites any existing
        /// file with that name.
        /// </summary>
        private void ExportBitmapToFile(SciChartSurface element, string filename)
        {
            using (var fileStream = new FileStream(filename, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                var bitmapSource = ExportToBitmap(element);
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(fileStream);
                fileStream.Close();
            }
        }
        /// <summary>
        /// Returns null for a null element. Otherwise it renders the element at its own laid-out
        /// size plus margins, at 96 dpi so that one pixel equals one device-independent unit.
        /// Example: a 650x400 surface with no margin gives a 650x400 bitmap; fractional sizes are
        /// cut to whole pixels.
        /// </summary>
        private BitmapSource ExportToBitmap(SciChartSurface element)
        {
            if (element == null)
            {
                return null;
            }
            var tempTransform = element.LayoutTransform; // backup transform
            // The layout transform is set to identity for the render so the bitmap is not scaled,
            // then restored afterwards.
            element.LayoutTransform = new ScaleTransform(1.0f, 1.0f); // reset transform
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));
            var actHeight = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
            var actWidth = element.ActualWidth + element.Margin.Left + element.Margin.Right;
            var rtb = new RenderTargetBitmap(
                (int)actWidth,
                (int)actHeight,
                96.0,
                96.0,
                System.Windows.Media.PixelFormats.Default);
            // needed otherwise the image output is black
            System.Windows.Shapes.Rectangle renderRectangle = new System.Windows.Shapes.Rectangle()
            {
                Width = actWidth,
                Height = actHeight,
                Fill = System.Windows.Media.Brushes.White
            };
            renderRectangle.Measure(element.RenderSize);
            renderRectangle.Arrange(new Rect(element.RenderSize));

            // The white rectangle is rendered first and the chart on top of it, so areas the chart
            // leaves unpainted come out white.
            rtb.Render(renderRectangle);
            rtb.Render(element);

            element.LayoutTransform = tempTransform; // restore previously saved layout
            // reset back to original size
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));

            return rtb;
        }

        /// <summary>
        /// Fetches x and up to three y arrays for one trace, starting at xRange.Min and using the
        /// trace's overload, underload and invalid markers. It then appends them by trace type. A
        /// missing or empty array leaves the series empty, so the chart shows only axes and grid
        /// for that trace. dataSeries2 is used only for limit bands.
        /// </summary>
        private void FillData(IDataSeries<double, double> dataSeries1, IDataSeries<double, double> dataSeries2, Selmetra.TORRAFEN.DatabaseControl.Waveform waveform)
        {
            double[] xData = null;
            double[] yData1 = null;
            double[] yData2 = null;
            double[] yData3 = null;
            long currentSampleIndex = 0;
            Selmetra.TORRAFEN.DatabaseControl.Waveform w = waveform;
            int overLoad = (int)waveform.OverLoad;
            int underLoad = (int)waveform.UnderLoad;
            int invalid = (int)waveform.Invalid;
            WaveformData.GetXandYvalues(w, xRange.Min, ref xData, ref yData1, ref yData2, ref yData3, ref currentSampleIndex, overLoad, underLoad, invalid);

            if ((DatabaseControl.Defines.TraceType)waveform.TraceType == DatabaseControl.Defines.TraceType.Analog &&
                xData != null && xData.Length != 0 &&
                yData1 != null && yData1.Length != 0
                )
            {
                dataSeries1.Append(xData, yData1);
            }
            if ((DatabaseControl.Defines.TraceType)waveform.TraceType == DatabaseControl.Defines.TraceType.PersistanceBand &&
                xData != null && xData.Length != 0 &&
                yData1 != null && yData1.Length != 0 &&
                yData2 != null && yData2.Length != 0
                )
            {
                dataSeries1.Append(xData, yData1, yData2);
            }
            // Limit bands fill the band from the first two Y arrays and the separate line from the
            // third. Each part is appended only when its own arrays are present and not empty.
            if ((DatabaseControl.Defines.TraceType)waveform.TraceType == DatabaseControl.Defines.TraceType.LimitsBand)
            {
                if (
                    xData != null && xData.Length != 0 &&
                    yData1 != null && yData1.Length != 0 &&
                    yData2 != null && yData2.Length != 0
                    )
                {
                    dataSeries1.Append(xData, yData1, yData2);
                }
                if (
                    xData != null && xData.Length != 0 &&
                    yData3 != null && yData3.Length != 0
                    )
                {
                    dataSeries2.Append(xData, yData3);
                }
            }
        }
        #endregion // Print Screen as Bitmap
    }
}
