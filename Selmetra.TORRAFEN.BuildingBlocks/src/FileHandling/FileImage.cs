/*
 * Loads an image by name from an Images folder, trying the current working directory first and
 * then up to five parent directories in turn. Each deeper level is tried only after the previous
 * one throws FileNotFoundException, and the first image that loads is returned. Any other
 * exception from Image.FromFile is not caught and reaches the caller. If all six locations miss,
 * an ErrorException naming the file is thrown.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.BuildingBlocks.FileHandling
{
    /// <summary>
    /// Utility class to get ressources from disk.
    /// </summary>
    public static class FileImage
    {
        /// <summary>
        /// Search an image file on disk.
        /// </summary>
        /// <param name="name">The name of the file.</param>
        /// <returns>The file.</returns>
        public static System.Drawing.Image FromFile(string name)
        {
            // The path is relative, so it resolves against the process's current working
            // directory. The name is appended unchanged, so a name such as "icons\a.png" gives
            // ".\Images\icons\a.png".
            string path = @".\Images\" + name;
            try
            {
                // The caller owns the returned Image and should dispose it, since Image.FromFile
                // keeps the file locked until then.
                return System.Drawing.Image.FromFile(path);
            }
            catch (System.IO.FileNotFoundException)
            {
                try
                {
                    // Try one directory higher
                    path = @"..\Images\" + name;
                    return System.Drawing.Image.FromFile(path);
                }
                catch (System.IO.FileNotFoundException)
                {
                    try
                    {
                        // Try two directories higher
                        path = @"..\..\Images\" + name;
                        return System.Drawing.Image.FromFile(path);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        try
                        {
                            // Try three directories higher
                            path = @"..\..\..\Images\" + name;
                            return System.Drawing.Image.FromFile(path);
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                            try
                            {
                                // Try four directories higher
                                path = @"..\..\..\..\Images\" + name;
                                return System.Drawing.Image.FromFile(path);
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                                try
                                {
                                    // Try five directories higher
                                    path = @"..\..\..\..\..\Images\" + name;
                                    return System.Drawing.Image.FromFile(path);
                                }
                                catch (System.IO.FileNotFoundException)
                                {
                                    // This is reached only after all six paths fail. The message
                                    // gives the bare name, not any of the paths that were tried.
                                    throw new ErrorException(String.Format(
                                        "Images not found: {0}", name));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
