/*
 * Locates a XAML file in a named folder beside the entry assembly and parses it into a
 * ResourceDictionary. The path is rebuilt on every load. A missing assembly location or a missing
 * file raises an exception, which Theme.Apply catches and logs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Markup;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.UserInterface.Utils
{
    public class ResourceDictionaryFile
    {
        private readonly string       folderName;
        private readonly string fileName;

        public ResourceDictionaryFile(string folderName, string fileName)
        {
            this.folderName = folderName;
            this.fileName = fileName;
        }

        private string GetXamlFilePath()
        {
            var assemblyDir = Assembly.GetEntryAssembly()?.Location is string location ? Path.GetDirectoryName(location) : null;
            if (assemblyDir is null)
                throw new Exception("assembly dir not found");
            // A null file name yields the folder path itself, which then fails the File.Exists
            // check.
            return Path.Combine(assemblyDir, folderName, fileName ?? "");
        }

        public ResourceDictionary GetResourceDictionary()
        {
            var filePath = GetXamlFilePath();
            if (!File.Exists(filePath))
                throw new Exception("theme file not available: " + filePath);
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The cast throws if the file's root element is not a ResourceDictionary; the
                // stream is needed only while parsing and closes on return.
                return (ResourceDictionary) XamlReader.Load(stream);
            }
        }
    }
}
