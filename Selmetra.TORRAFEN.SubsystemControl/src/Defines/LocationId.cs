/*
 * Builds folder paths from the app registry entries on each access, each ending with a directory
 * separator so callers can append file names directly.
 */
using System.IO;
using Selmetra.TORRAFEN.AppSettings;

namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
	public static class LocationId
	{
		private static readonly AppRegistryEntries RegistryEntries = AppSettings.AppSettings.AppRegistryEntries;

		public static string CommonFolderPublic => RegistryEntries.DataDir + Path.DirectorySeparatorChar;
		public static string CommonFolderDatabase => RegistryEntries.GetDatabaseDir + Path.DirectorySeparatorChar;
		public static string CommonTempFolder => RegistryEntries.GetTempDir + Path.DirectorySeparatorChar;
	}
}
