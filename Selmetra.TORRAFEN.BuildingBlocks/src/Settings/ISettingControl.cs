/*
 * Contract for a keyed store of settings that is loaded from a file, read and edited by setting
 * ID, and saved back with a version number.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Settings
{
    public interface ISettingControl
    {
        int Count { get; }
        int Version { get; set; }
				void LoadSettings(String fileName);
		bool ContainsSetting(String settingID);
        Setting GetSetting(String settingID);
        void AddOrReplaceSetting(String settingID, String value);
        void AddOrReplaceSetting(Setting setting);
        void RemoveSetting(String settingID);
        void RemoveSetting(Setting setting);
        /// <summary>
        /// fileName defaults to null when omitted; the version is passed explicitly here.
        /// </summary>
        void SaveSettings(int version, String fileName = null);
        void Resave();

    }
}
