/*
 * Exposes typed accessors over a versioned settings XML file kept by the base class, with a few
 * values held in the app registry entries instead. LoadSettings reads Settings.xml from the public
 * data folder and then calls UpdateSettings. UpdateSettings brings an older or unreadable file up
 * to the current version by adding defaults step by step, and saves only when something changed.
 */
using System.IO;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.Settings;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;

namespace Selmetra.TORRAFEN.SubsystemControl.Control
{
	public class TORRAFEN_SettingControl : SettingControl, TORRAFEN_ISettingControl, ISettingControl
	{
		private readonly ILogger log = Log.ForContext<TORRAFEN_SettingControl>();
		private const int CurrentSettingsVersion = 6;

		// Behaviors
		public int FilterFieldIndex { get { return GetSetting("FilterFieldIndex").ToInt(); } set { GetSetting("FilterFieldIndex").SetValue(value); } }

		// Language preferences settings
		public string Languages { get { return GetSetting("Languages").ToString(); } set { GetSetting("Languages").SetValue(value); } }
		public string LanguageIDs { get { return GetSetting("LanguageIDs").ToString(); } set { GetSetting("LanguageIDs").SetValue(value); } }
		/// <summary>
		/// Setting the selected language also writes the trimmed value to the registry UI language,
		/// which UpdateSettings later reads back into this setting.
		/// </summary>
		public string LanguageIdSelected { get { return GetSetting("LanguageIDSelected").ToString(); } set { registryEntries.UiLanguage = value.Trim(); GetSetting("LanguageIDSelected").SetValue(value); } }

		/// <summary>
		/// Read and written straight through the registry entries; this value is not part of
		/// Settings.xml.
		/// </summary>
		public int DefaultCountOfHarm { get { return registryEntries.CountOfHarmonics; } set { registryEntries.CountOfHarmonics = value; } }
		public string ScreensPerPageValue { get { return GetSetting("ScreensPerPageValue").ToString(); } set { GetSetting("ScreensPerPageValue").SetValue(value); } }
		public int SnapshotScreenWidthHome { get { return GetSetting("SnapshotScreenWidthHome").ToInt(); } set { GetSetting("SnapshotScreenWidthHome").SetValue(value); } }
		public string ThemeSelected { get { return GetSetting("ThemeSelected").ToString(); } set { GetSetting("ThemeSelected").SetValue(value); } }
		public string PrintHeaderText { get => GetSetting("PrintHeaderText").ToString(); set => GetSetting("PrintHeaderText").SetValue(value); }
		public string PrintFooterText { get => GetSetting("PrintFooterText").ToString(); set => GetSetting("PrintFooterText").SetValue(value); }
		public string CustomLogoImagePath { get => GetSetting("CustomLogoImagePath").ToString(); set => GetSetting("CustomLogoImagePath").SetValue(value); }

		private readonly AppRegistryEntries registryEntries = AppSettings.AppSettings.AppRegistryEntries;

		public void LoadSettings()
		{
			string file = "Settings.xml";

			string path = LocationId.CommonFolderPublic;
			if (!Directory.Exists(path))
				if (path.Length != 0)
					Directory.CreateDirectory(path);

			// CommonFolderPublic ends with a directory separator, so the file name is appended
			// directly.
			LoadSettings(path + file);

			UpdateSettings();
		}

		public void UpdateSettings()
		{
			bool saveNeeded = false;

			try
			{
				// Check whether xml reading raises some exceptions
				var test = Languages;
			}
			catch
			{
				log.Warning("Corrupted settings file :: restored default settings");
				Version = 0;
				saveNeeded = true;
			}

			// Each step runs only when Version is below its number and then raises it, so a file
			// at version 3 receives steps 4, 5 and 6 in order.
			if (Version < 1)
			{
				AddOrReplaceSetting("Languages", "English,French,German");
				AddOrReplaceSetting("LanguageIDs", "ENU,FRA,GER");
				AddOrReplaceSetting("LanguageIDSelected", "ENU");
				Version = 1;

				saveNeeded = true;
			}

			if (Version < 2)
			{
				AddOrReplaceSetting("ThemeSelected", "ExpressionDark");
				Version = 2;

				saveNeeded = true;
			}

			if (Version < 3)
			{
				AddOrReplaceSetting("SnapshotScreenWidthHome", "150");
				Version = 3;

				saveNeeded = true;
			}

			if (Version < 4)
			{
				AddOrReplaceSetting("FilterFieldIndex", "0");
				Version = 4;

				saveNeeded = true;
			}

			if (Version < 5)
			{
				AddOrReplaceSetting("ScreensPerPageValue", "3");
				Version = 5;

				saveNeeded = true;
			}

			// A three-character registry UI language replaces the selected language when it
			// matches an entry of LanguageIDs, compared trimmed and case-insensitively. This runs
			// after step 1, so a reset file already has LanguageIDs. Any match forces a save on
			// every call.
			string languageId = registryEntries.UiLanguage;
			if (languageId != null && languageId.Length == 3)
			{
				foreach (string id in LanguageIDs.Split(','))
					if (id.Trim().ToLower().Equals(languageId.ToLower()))
					{
						AddOrReplaceSetting("LanguageIDSelected", languageId);
						saveNeeded = true;

						break;
					}
			}

			if (Version < 6)
			{
				AddOrReplaceSetting(nameof(PrintHeaderText), "");
				AddOrReplaceSetting(nameof(PrintFooterText), "");
				AddOrReplaceSetting(nameof(CustomLogoImagePath), "");

				Version = 6;
				saveNeeded = true;
			}


			if (saveNeeded)
			{
				SaveSettings();
			}
		}

		/// <summary>
		/// Both save calls pass CurrentSettingsVersion, which matches the highest migration step
		/// above.
		/// </summary>
		public void SaveSettings() => base.SaveSettings(CurrentSettingsVersion);
		public void ResaveSettings() => base.SaveSettings(CurrentSettingsVersion);
	}
}
