/*
 * Reads and writes flat name/value settings, stored as child elements of a Settings node in an XML
 * file next to a Version entry. Both public methods go through OpenSettingFile. It either opens an
 * existing file and reads its version, or deletes any existing file and writes a fresh skeleton
 * that holds only the version. The last file name passed in is kept in a field, so a later save
 * without a name writes back to the file that was loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.FileHandling;

namespace Selmetra.TORRAFEN.BuildingBlocks.Settings
{
    public class SettingFile
    {
        /// <summary>
        /// This is the default target; it is replaced by each LoadSettings call and by SaveSettings
        /// when a non-empty name is given.
        /// </summary>
        private string fileName = "Settings.xml";
        /// <summary>
        /// Loads the settings from file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="version">Version of the file</param>
        /// <returns>Settings</returns>
        public Collection<Setting> LoadSettings(string fileName, out int version)
        {
            version = 0;
            Collection<Setting> settings = new Collection<Setting>();

            // Any failure, such as unreadable XML, yields the settings gathered so far instead of
            // throwing.
            try
            {
                this.fileName = fileName;
                // If the file does not exist, this writes a new one with Version 0, so loading a
                // missing file leaves an empty settings file on disk.
                XmlFile xmlFile = this.OpenSettingFile(ref version, false);

                XmlNode settingsNode;
                // Files from version 5 on that lack a ScreensPerPageValue entry get one added with
                // value 3. Older files, and files that already hold the entry, are returned as
                // read.
                bool optionsVersion = version >= 5;
                if (xmlFile.TryToFindNode(out settingsNode, "Settings"))
                {
                    foreach (XmlNode node in settingsNode.ChildNodes)
                    {
                        string value = xmlFile.ReadValue(node.Name);
                        // Version is stored inside Settings but is returned through the out
                        // parameter, not as a setting.
                        if (node.Name != "Version")
                        {
                            settings.Add(new Setting(node.Name, value));
                            if (node.Name == "ScreensPerPageValue")
                            {
                                optionsVersion = false;
                            }
                        }
                    }

                    if (optionsVersion)
                    {
                        settings.Add(new Setting("ScreensPerPageValue", "3"));
                    }
                }
                return settings;
            }
            catch
            {
                return settings;
            }
        }

        /// <summary>
        /// Saves the settings to xml file.
        /// </summary>
        /// <param name="version">Version</param>
        /// <param name="settings">Settings</param>
        /// <param name="fileName">File name, if null the current filename is used</param>
        public void SaveSettings(int version, Collection<Setting> settings, string fileName = null)
        {
            Assert.NotNull(settings, "Settings not specified");
            if (!string.IsNullOrEmpty(fileName))
            {
                this.fileName = fileName;
            }

            try
            {
                // The create path rewrites the file from scratch, so any setting not in this
                // collection is dropped from it.
                XmlFile xmlFile = this.OpenSettingFile(ref version, true);
                foreach (Setting setting in settings)
                {
                    xmlFile.AddValue(setting.Value, setting.SettingID, "Settings");
                }
                xmlFile.SaveDocument(this.fileName);
            }
            catch (Exception exc)
            {
                throw new ErrorException("SaveSettings failed", exc);
            }
        }

        /// <summary>
        /// Opens the settings file.
        /// </summary>
        /// <param name="version">Version</param>
        /// <param name="create">Create new</param>
        /// <returns>Opened file</returns>
        private XmlFile OpenSettingFile(ref int version, bool create)
        {
            Assert.NotNull(fileName, "File name not specified");

            if (!create)
            {
                if (File.Exists(fileName))
                {
                    XmlFile xmlFile = new XmlFile(fileName);
                    // int.Parse throws on a missing or non-numeric Version; LoadSettings catches
                    // that and returns an empty collection.
                    version = int.Parse(xmlFile.ReadValue("Version"));
                    return xmlFile;
                }
                // A missing file falls through to the create path, which writes a new file with
                // the version passed in.
                return this.OpenSettingFile(ref version, true);
            }

            // create
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            XmlFile file = new XmlFile((XmlDocument)null);
            file.AddNode("Settings");
            file.AddNode("Version", "Settings");
            file.WriteValue(version.ToString(), "Version");
            file.SaveDocument(fileName, true);

            return file;
        }
    }
}
