using System.Drawing;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface
{
	/// <summary>
	/// Interface to generate data preview images.
	/// </summary>
	public interface IPreviewData
	{
		/// <summary>
		/// Converts snapshot data to images
		/// </summary>
		/// <param name="snapshot">Pass the snapshot</param>
		Image GeneratePreviewToImage(DatabaseControl.Snapshot snapshot, int width, int height);


		/// <summary>
		/// Generate the preview images and save in file
		/// </summary>
		/// <param name="snapshot">Pass the snapshot.</param>
		/// <param name="width">TargetImage width</param>
		/// <param name="height">TargetImage height</param>
		/// <param name="filename">Target filename</param>
		bool GeneratePreviewToFile(Selmetra.TORRAFEN.DatabaseControl.Snapshot snapshot, int width, int height, string filename);

	}
}
