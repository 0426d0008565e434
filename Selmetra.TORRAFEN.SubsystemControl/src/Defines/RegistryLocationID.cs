using System;
using Microsoft.Win32;

namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Contains all locationID used in entire applications.
    /// </summary>
    public static class LocationID
    {
        #region Fields

        /// <summary>
        /// Registry key for reading the data folder location.
        /// </summary>
        const string DataPathRegistryKey = @"HKEY_CURRENT_USER\SOFTWARE\Selmetra\SelmetraView2\DataPath";

        #endregion

        #region Properties

        /// <summary>
        /// Get the path to "...(C):\Documents and Settings\&lt;User&gt;\Local Settings\Application Data\Selmetra.TORRAFEN\"
        /// </summary>
        static public string CommonFolderHidden
        {
            get
            {
                // The path always ends with a backslash so that callers can append a file or
                // folder name directly.
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+ "\\" + @"Selmetra.TORRAFEN\";
            }
        }
        /// <summary>
        /// Get the path to the path defined in the registry. If the path isn't found, the path is set to: ...(C):\Documents and Settings\&lt;User&gt;\My Documents\Selmetra.TORRAFEN\"
        /// </summary>
        static public string CommonFolderPublic
        {
            get
            {
                // This returns null when either the DataDir value or the whole key is missing. The
                // stored value must be a string for the cast to succeed.
                string path = (string)Registry.GetValue(DataPathRegistryKey, "DataDir", null);
                if (path == null)
                {
                    // With no registry entry, data falls back to the user's Documents folder, with
                    // the same trailing backslash as the registry branch.
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + @"Selmetra.TORRAFEN\";
                }
                else
                {
                    return path + @"\";
                }
            }
        }
        /// <summary>
        /// Get path to "...(C):\Documents and Settings\&lt;User&gt;\My Documents\Selmetra.TORRAFEN\Database\"
        /// </summary>
        static public string CommonFolderDatabase
        {
            get
            {
                // This depends on CommonFolderPublic ending in a backslash, so it yields
                // "<data>\Database\".
                return CommonFolderPublic + @"Database\";
            }
        }
        /// <summary>
        /// Get path to "...(C):\Documents and Settings\&lt;User&gt;\My Documents\Selmetra.TORRAFEN\Database\Temp\"
        /// </summary>
        static public string CommonFolderTemp
        {
            get
            {
                // This nests under the database folder, giving "<data>\Database\Temp\".
                return CommonFolderDatabase + @"Temp\";
            }
        }
		
        #endregion
    }
}
