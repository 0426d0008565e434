namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using System;
    using System.Globalization;
    using System.IO;
    using Selmetra.TORRAFEN.BuildingBlocks.FileHandling;
    using Selmetra.TORRAFEN.DatabaseControl;

    /// <summary>
    /// Info.xml of a snapshot file: the snapshot's report details, its timestamp, whether it has a
    /// screen, and how many replays it has with the first replay index. The layout is the one of
    /// the first version's Info.xml (timestamp as year-month-day-hour-minute-second), so files of
    /// both versions are read alike.
    /// </summary>
    internal class InfoFile
    {
        private const string FileName = "Info.xml";
        private const string Version = "2.0";

        public void Save(SlimSnapshot snapshot, SlimSnapshot[] replays, string directory)
        {
            int count = replays?.Length ?? 0;
            long first = count > 0 ? replays[0].ReplayIndex ?? 0 : 0;
            DateTime time = snapshot.TimeStamp ?? DateTime.Now;

            var xmlFile = new XmlFile((System.Xml.XmlDocument)null);
            xmlFile.AddNode("Info");
            xmlFile.AddValue(Version, "Version", "Info");
            Add(xmlFile, "Title", snapshot.Title);
            Add(xmlFile, "SubTitle", snapshot.SubTitle);
            Add(xmlFile, "CompanyName", snapshot.CompanyName);
            Add(xmlFile, "CompanyInfo", snapshot.CompanyInfo);
            Add(xmlFile, "ContactPerson", snapshot.ContactPerson);
            Add(xmlFile, "ContactInfo", snapshot.ContactInfo);
            Add(xmlFile, "TestDevice", snapshot.TestDevice);
            Add(xmlFile, "Comments", snapshot.Comments);
            xmlFile.AddValue(count.ToString(CultureInfo.InvariantCulture), "Count", "Info");
            xmlFile.AddValue(first.ToString(CultureInfo.InvariantCulture), "First", "Info");
            xmlFile.AddValue(string.Join("-", time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second), "TimeStamp", "Info");
            xmlFile.AddValue((snapshot.HasScreen == true).ToString(), "HasScreen", "Info");
            xmlFile.SaveDocument(Path.Combine(directory, FileName), true, "1.0", "utf-8", "no");
        }

        /// <summary>
        /// Fills the snapshot's details from Info.xml in directory; false if there is none or it
        /// has no version. count and first give the replays' indexes, first..first+count-1.
        /// </summary>
        public bool Load(Snapshot snapshot, string directory, out int count, out long first)
        {
            count = 0;
            first = 0;

            string path = Path.Combine(directory, FileName);
            if (!File.Exists(path))
            {
                return false;
            }

            var xmlFile = new XmlFile(path);
            if (string.IsNullOrEmpty(xmlFile.ReadValue("Version")))
            {
                return false;
            }

            snapshot.Title = xmlFile.ReadValue("Title");
            snapshot.SubTitle = xmlFile.ReadValue("SubTitle");
            snapshot.CompanyName = xmlFile.ReadValue("CompanyName");
            snapshot.CompanyInfo = xmlFile.ReadValue("CompanyInfo");
            snapshot.ContactPerson = xmlFile.ReadValue("ContactPerson");
            snapshot.ContactInfo = xmlFile.ReadValue("ContactInfo");
            snapshot.TestDevice = xmlFile.ReadValue("TestDevice");
            snapshot.Comments = xmlFile.ReadValue("Comments");

            count = int.Parse(xmlFile.ReadValue("Count"), CultureInfo.InvariantCulture);
            first = long.Parse(xmlFile.ReadValue("First"), CultureInfo.InvariantCulture);

            string[] parts = (xmlFile.ReadValue("TimeStamp") ?? string.Empty).Split('-');
            if (parts.Length == 6)
            {
                int[] t = Array.ConvertAll(parts, a => int.Parse(a, CultureInfo.InvariantCulture));
                snapshot.TimeStamp = new DateTime(t[0], t[1], t[2], t[3], t[4], t[5]);
            }

            return true;
        }

        private static void Add(XmlFile xmlFile, string name, string value)
        {
            if (value != null)
            {
                xmlFile.AddValue(value, name, "Info");
            }
        }
    }
}
