/*
 * Holds a named report with a timestamp and a list of files. Each file carries an id, a name and
 * raw byte content that can be read back as ASCII text or recognised as PNG by its name.
 */
#region [Namespaces]
using System;
using System.Collections.Generic;
using System.Text;
#endregion

namespace Selmetra.BuildingBlocks.Report
{
    public class QrFile
    {
        public QrFile(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public int Id { get; }
        public string Name { get; }
        public byte[] Content { get; set; }
        /// <summary>
        /// Returns null while Content is unset. Otherwise every byte is decoded as ASCII, so bytes
        /// above 127 come back as '?'.
        /// </summary>
        public string ContentAsString 
        { 
            get 
            {
                if (this.Content == null)
                {
                    return null;
                }

                return Encoding.ASCII.GetString(this.Content);
            } 
        }
        public bool IsPng 
        {
            get 
            {
                // Because the name is lowered first, "SCAN.PNG" also counts as PNG. A null Name
                // throws here.
                return this.Name.ToLower().EndsWith(".png");
            } 
        }
    }


    public class QrReport
    {
        #region [Properties]

        /// <summary>
        /// The list is created once and never replaced, so callers add files to it directly.
        /// </summary>
        public List<QrFile> Files { get; } = new List<QrFile>();

        public int Id { get; }
        public string Name { get; }
        public DateTime TimeStamp { get; set; }
        #endregion

        #region [Constructor]
        public QrReport(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        #endregion End: [Constructor]
    }
}
