/*
 * Wraps one XAML theme file and swaps it into an application's merged resource dictionaries. Apply
 * loads the dictionary through ResourceDictionaryFile and looks for an existing merged dictionary
 * that holds a string "ThemeName" entry. It replaces the first such dictionary, or appends the new
 * one when none is found. Errors from loading or merging are logged and not thrown, so a theme
 * file that fails to load leaves the current resources untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Selmetra.TORRAFEN.UserInterface.Utils;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using ILogger = Selmetra.TORRAFEN.Logger.ILogger;

namespace Selmetra.TORRAFEN.UserInterface.Themes
{
    public class Theme
    {
        private readonly ResourceDictionaryFile file;
        /// <summary>
        /// Name matched by ThemeAdapter; the file loaded is this name plus ".xaml" in the "Themes"
        /// folder beside the entry assembly.
        /// </summary>
        public readonly  string                 FileNameWithoutExtension;

        private readonly ILogger logger = Selmetra.TORRAFEN.Logger.Log.ForContext<ThemeAdapter>();

        public Theme(string fileNameWithoutExtension)
        {
            FileNameWithoutExtension = fileNameWithoutExtension;
            // Only the location is stored here; the XAML is read again on each Apply call.
            file                     =                                   file = new ResourceDictionaryFile("Themes", fileNameWithoutExtension + ".xaml");
        }

        public void Apply(Application application)
        {
            
            try
            {
                // Loaded before the merged list is touched, so a missing or malformed file throws
                // before the old theme is removed.
                var dictionary = file.GetResourceDictionary();
                bool dictionnarySet=false;
                // Remove old one if any
                foreach (var mergedDictionary in application.Resources.MergedDictionaries.ToArray())
                {
                    
                    // The loop walks a ToArray snapshot because it removes from the live
                    // collection, and the break means only the first dictionary carrying ThemeName
                    // is replaced.
                    if (TryGetThemeName(mergedDictionary, out var themeName))
                    {
                        application.Resources.MergedDictionaries.Remove(mergedDictionary);
                        // Appending puts the new theme after all other merged dictionaries, so its
                        // keys take precedence over earlier duplicates.
                        application.Resources.MergedDictionaries.Add(dictionary);
                        dictionnarySet = true;
                        break;
                    }
                }
                // Reached on the first apply, or when the current theme has no ThemeName entry, in
                // which case both stay merged.
                if (!dictionnarySet)
                {
                    application.Resources.MergedDictionaries.Add(dictionary);
                }
                
            }
            catch (Exception exception)
            {
                
                logger.Error(exception, "failed to apply theme " + FileNameWithoutExtension);
            }
        }

        /// <summary>
        /// Walks keys and values in lockstep, relying on both enumerators yielding entries in the
        /// same order, and returns the first string value whose key is the string "ThemeName".
        /// </summary>
        private static bool TryGetThemeName(ResourceDictionary dictionary, out string themeName)
        {
            // I can't find any helper methods in .net for this... WPF is insane
            var keyEnumerator = dictionary.Keys.GetEnumerator();
            var valueEnumerator = dictionary.Values.GetEnumerator();
            while (keyEnumerator.MoveNext() && valueEnumerator.MoveNext())
                if (keyEnumerator.Current is string key && key == "ThemeName")
                    if (valueEnumerator.Current is string value)
                    {
                        themeName = value;
                        return true;
                    }

            themeName = null;
            return false;
        }
    }
}
