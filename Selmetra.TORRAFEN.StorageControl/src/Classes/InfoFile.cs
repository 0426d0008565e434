/*
 * Reads and writes Info.xml in the shared temp folder, which carries a snapshot's descriptive text
 * fields, its time stamp, its screen flag and the count and first replay index of its nested
 * snapshots. Save builds a fresh XML document with one child of the Info root per field and writes
 * it to the same path that Open reads. Open fills the given snapshot from the file and returns the
 * count, first index and version through out parameters. The file is deleted only when Open
 * reaches its end.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Globalization;

using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.BuildingBlocks.FileHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;

namespace Selmetra.TORRAFEN.StorageControl.Classes
{
    public class InfoFile
    {
        /// <summary>
        /// Written into the Version node and read back by Open as a double, so "1.0" comes back as
        /// 1.0.
        /// </summary>
        private const String Version = "1.0";

        private static ILogger log = Logger.GetLogger(2);

        #region File handling
        //
        // [Open]
        //
        public static bool Open(Snapshot parentSnapshot, out Int32 count, out Int32 first, out double version)
        {
            count   = 0;
            first   = 0;
            version = 0.0;
            
            String fileName = LocationID.CommonFolderTemp + "Info.xml";

            if (!File.Exists(fileName))
                return false;

            XmlFile xmlFile = new XmlFile(fileName);

            String tmp = xmlFile.ReadValue("Version");
            // An empty or absent Version makes Open return false with all outputs zero. This check
            // runs before any snapshot field is assigned, so parentSnapshot is left untouched.
            if (!String.IsNullOrEmpty(tmp))
            {
                // Makes sure DOT is used as default decimal separator
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // Under a culture that uses '.' as a group separator, such as de-DE, "1.0" could
                // parse as 10 instead of 1.0.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

                version = Double.Parse(tmp);

                // Restore...
                Thread.CurrentThread.CurrentCulture = culture;
            }
            else
            {
                // No setup version available, so abort...
                count = 0;
                first = 0;
                version = 0.0;
                return false;
            }

            parentSnapshot.Title        = xmlFile.ReadValue("Title");
            parentSnapshot.SubTitle     = xmlFile.ReadValue("SubTitle");
            parentSnapshot.CompanyName  = xmlFile.ReadValue("CompanyName");
            parentSnapshot.CompanyInfo  = xmlFile.ReadValue("CompanyInfo");
            parentSnapshot.ContactPerson    = xmlFile.ReadValue("ContactPerson");
            parentSnapshot.ContactInfo  = xmlFile.ReadValue("ContactInfo");
            parentSnapshot.TestDevice   = xmlFile.ReadValue("TestDevice");
            parentSnapshot.Comments     = xmlFile.ReadValue("Comments");

            tmp = xmlFile.ReadValue("Count");
            // Int32.Parse throws on null, empty or non-numeric text, so a Count or First node that
            // is missing or bad throws out of Open.
            count = Int32.Parse(tmp, NumberStyles.Any, CustomFormatProvider.NumberFormat);

            tmp = xmlFile.ReadValue("First");
            first = Int32.Parse(tmp, NumberStyles.Any, CustomFormatProvider.NumberFormat);

            tmp = xmlFile.ReadValue("TimeStamp");
            // Save joins six unpadded parts with '-', so a valid stamp always splits into exactly
            // six parts. Any other count returns false after the text fields have already been
            // assigned, and the file is left on disk.
            String[] ar = tmp.Split(new char[] { '-' });
            if(ar.Length != 6)
            {
                log.Warning("Invalid time stamp in snapshot info file");
                return false;
            }
            
            Int32 year = Int32.Parse(ar[0], NumberStyles.Any, CustomFormatProvider.NumberFormat);
            Int32 month = Int32.Parse(ar[1], NumberStyles.Any, CustomFormatProvider.NumberFormat);
            Int32 day = Int32.Parse(ar[2], NumberStyles.Any, CustomFormatProvider.NumberFormat);
            Int32 hour = Int32.Parse(ar[3], NumberStyles.Any, CustomFormatProvider.NumberFormat);
            Int32 minute = Int32.Parse(ar[4], NumberStyles.Any, CustomFormatProvider.NumberFormat);
            Int32 second = Int32.Parse(ar[5], NumberStyles.Any, CustomFormatProvider.NumberFormat);
            // The DateTime constructor throws on parts out of range, such as month 13 or second
            // 60.
            parentSnapshot.TimeStamp = new DateTime(year, month, day, hour, minute, second);

            // for Log export (screenshot)
            // SS release 2.20 added this option...
            tmp = xmlFile.ReadValue("HasScreen");

            bool result;
            // TryParse accepts "True" and "False" in any letter case, which matches what
            // bool.ToString writes in Save.
            if(Boolean.TryParse(tmp, out result))
            {
                parentSnapshot.HasScreen = result;
            }
            else
            {
                // If viewing a LOG from a previous release...
                log.Warning("InfoFile has no HasScreen field!");
                // Files without the node get HasScreen false and a default bitmap as Screen. Files
                // that do have the node leave Screen unchanged.
                parentSnapshot.HasScreen = false;
                // The path is relative to the application base directory, so this throws if the
                // file cannot be found there.
                parentSnapshot.Screen = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\default_screen.bmp"));
            }

            // Clean up...
            File.Delete(fileName);

            // Getting here means Info.xml was deleted. Every earlier return false leaves the file
            // in place.
            return true;
        }

        //
        // [Save]
        //
        public static void Save(Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            // The document starts empty, with Info as its root. Each field below adds its node
            // under Info first and then writes its value by node name.
            XmlFile xmlFile = new XmlFile((XmlDocument)null);
            xmlFile.AddNode("Info");

            // To check for missing nested Snaphots...
            Int32 count = (nestedSnapshots != null) ? nestedSnapshots.Length : 0;
            // A null or empty array gives Count 0 and First 0. Otherwise First is the first
            // element's ReplayIndex: nested indices 4, 5, 6 give Count 3 and First 4.
            Int32 first = (count > 0) ? (Int32)nestedSnapshots[0].ReplayIndex : 0;

            // Store date & time as part of name
            String year     = parentSnapshot.TimeStamp.Value.Year.ToString();
            String month    = parentSnapshot.TimeStamp.Value.Month.ToString();
            String day      = parentSnapshot.TimeStamp.Value.Day.ToString();
            String hour     = parentSnapshot.TimeStamp.Value.Hour.ToString();
            String minute   = parentSnapshot.TimeStamp.Value.Minute.ToString();
            String second   = parentSnapshot.TimeStamp.Value.Second.ToString();
            // The parts are not zero-padded, so minute 5 is written as "5". Open parses each part
            // back as an integer, so padding is not needed.
            String timeStamp = year + "-" + month + "-" + day + "-" + hour + "-" + minute + "-" + second;

            xmlFile.AddNode("Version", "Info");
            xmlFile.WriteValue(Version, "Version");

            xmlFile.AddNode("Title", "Info");
            xmlFile.WriteValue(parentSnapshot.Title, "Title");

            xmlFile.AddNode("SubTitle", "Info");
            xmlFile.WriteValue(parentSnapshot.SubTitle, "SubTitle");

            xmlFile.AddNode("CompanyName", "Info");
            xmlFile.WriteValue(parentSnapshot.CompanyName, "CompanyName");

            xmlFile.AddNode("CompanyInfo", "Info");
            xmlFile.WriteValue(parentSnapshot.CompanyInfo, "CompanyInfo");

            xmlFile.AddNode("ContactPerson", "Info");
            xmlFile.WriteValue(parentSnapshot.ContactPerson, "ContactPerson");

            xmlFile.AddNode("ContactInfo", "Info");
            xmlFile.WriteValue(parentSnapshot.ContactInfo, "ContactInfo");

            xmlFile.AddNode("TestDevice", "Info");
            xmlFile.WriteValue(parentSnapshot.TestDevice, "TestDevice");

            xmlFile.AddNode("Comments", "Info");
            xmlFile.WriteValue(parentSnapshot.Comments, "Comments");

            xmlFile.AddNode("Count", "Info");
            xmlFile.WriteValue(count.ToString(), "Count");

            xmlFile.AddNode("First", "Info");
            xmlFile.WriteValue(first.ToString(), "First");

            xmlFile.AddNode("TimeStamp", "Info");
            xmlFile.WriteValue(timeStamp, "TimeStamp");

            // for Log export (screenshot)
            // SS release 2.20 added this option...
            xmlFile.AddNode("HasScreen", "Info");
            // bool.ToString writes "True" or "False", which Open reads back with Boolean.TryParse.
            xmlFile.WriteValue(parentSnapshot.HasScreen.Value.ToString(), "HasScreen");

            xmlFile.SaveDocument(LocationID.CommonFolderTemp + "Info.xml", true, Version, "utf-8", "no");
        }

        #endregion
    }
}
