/*
 * Keeps an in-memory list of settings that SettingFile loads from and saves to a file. It offers
 * lookup, add-or-replace and removal by id. LoadSettings replaces both the whole list and the
 * version number, so changes made before it are lost unless they were saved. SaveSettings writes
 * the list under a given version, and Resave writes again with the last known version.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Settings
{
    public class SettingControl : ISettingControl
    {
        #region Private Fields

        private SettingFile settingFile = new SettingFile();
        private Collection<Setting> settings = new Collection<Setting>();

        #endregion

        #region Properties

        public int Count { get { return settings.Count; } }

        public int Version { get; set; }

        #endregion

        #region Public implementation of ISettingControl

        public void LoadSettings(string fileName)
        {
            int version;
            settings = settingFile.LoadSettings(fileName, out version);
            Version = version;
        }

        public bool ContainsSetting(string settingID)
        {
            return (Lookup(settingID) != null);
        }

        public Setting GetSetting(string settingID)
        {
            Setting setting = Lookup(settingID);
            Assert.NotNull(setting, string.Format("Setting does not exist: '{0}'", settingID));

            return setting;
        }

        /// <summary>
        /// Updates Value in place on an existing Setting, so anyone else holding that object sees
        /// the change. The Setting overload below swaps in a new object instead.
        /// </summary>
        public void AddOrReplaceSetting(string settingID, string value)
        {
            Setting setting = Lookup(settingID);

            if (setting != null)
            {
                setting.Value = value;
            }
            else
            {
                settings.Add(new Setting(settingID, value));
            }
        }

        public void AddOrReplaceSetting(Setting setting)
        {
            Setting oldSetting = Lookup(setting.SettingID);
            if (oldSetting != null)
            {
                // Removing the old entry before adding moves the replacement to the end of the
                // list.
                settings.Remove(oldSetting);
            }

            settings.Add(setting);
        }

        public void RemoveSetting(string settingID)
        {
            Setting setting = Lookup(settingID);
            // An unknown id trips the assertion instead of being ignored.
            Assert.NotNull(setting, string.Format("Setting does not exist: '{0}'", settingID));

            settings.Remove(setting);
        }

        public void RemoveSetting(Setting setting)
        {
            RemoveSetting(setting.SettingID);
        }

        public void SaveSettings(int version, string fileName = null)
        {
            settingFile.SaveSettings(version, settings, fileName);
            Version = version;
        }

        public void Resave()
        {
            // Passing null as the file name leaves the choice of file to SettingFile.
            SaveSettings(Version, null);
        }

        #endregion

        #region Private Methods

        private Setting Lookup(string settingID)
        {
            // Linear search with ordinal, case-sensitive equality. If two settings share an id,
            // the first one wins. A null id matches settings whose id is null.
            return settings.FirstOrDefault(x => x.SettingID == settingID);
        }

        #endregion
    }
}
