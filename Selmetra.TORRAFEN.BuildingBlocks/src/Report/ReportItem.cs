namespace Selmetra.TORRAFEN.BuildingBlocks.Report
{
    using System;

    /// <summary>
    /// A single report with its name, file, time stamp, content and image.
    /// </summary>
    public class ReportItem
    {
        /// <summary>
        /// Name of the report.
        /// </summary>
        public string ReportName { get; set; }

        /// <summary>
        /// File name of the report.
        /// </summary>
        public string ReportFilename { get; set; }

        /// <summary>
        /// Time stamp of the report.
        /// </summary>
        public DateTime ReportTimeStamp { get; set; }

        /// <summary>
        /// Textual content of the report.
        /// </summary>
        public string ReportContent { get; set; }

        /// <summary>
        /// Image of the report.
        /// </summary>
        public byte[] ReportImage { get; set; }

        /// <summary>
        /// Regular constructor of ReportItem.
        /// </summary>
        public ReportItem()
        {
            // All reference fields start as null, so consumers must check them before use; the
            // time stamp keeps the default DateTime value.
            this.ReportName = null;
            this.ReportFilename = null;
            this.ReportContent = null;
            this.ReportImage = null;
        }
    }
}
