/*
 * Thin file-system helpers: free space on the drive of a path, the files of a folder that match a
 * pattern, and writing a byte array to a file. A missing folder gives an empty array, so
 * LoadPlugins simply finds no plugins, and a failed save returns false instead of throwing.
 */
using Selmetra.TORRAFEN.Logger;
using System;
using System.IO;

namespace Selmetra.TORRAFEN.SubsystemControl.Utils
{
	public static class FileUtils
	{
		public static long GetDiskSpace(string path)
		{
			DriveInfo d = new DriveInfo(path);
			return d.TotalFreeSpace;
		}
		
		public static string[] GetFilesFromFolder(string folder, string searchPattern = "*.*")
		{
			if (Directory.Exists(folder))
				return Directory.GetFiles(folder, searchPattern);
			else
				return new string[0];
		}

		public static bool SaveBinaryFile(string filename, byte[] arrayToSave)
		{
			try
			{
				// File.Create truncates an existing file, so its old contents are replaced.
				FileStream fs = File.Create(filename);
				BinaryWriter writer = new BinaryWriter(fs);

				writer.Write(arrayToSave);
				writer.Close();
				fs.Close();
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}

	}
}
