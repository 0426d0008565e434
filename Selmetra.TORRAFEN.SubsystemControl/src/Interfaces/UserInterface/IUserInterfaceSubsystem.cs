using System;

using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface
{
	/// <summary>
	/// Interface for the user interface subsystem.
	/// </summary>
	public interface IUserInterfaceSubsystem : ISubsystem, IDentifialble, IMessageUserInterface
	{
		/// <summary>
		/// Initialize the management System of the user interfaces.
		/// </summary>
		void Initialize(Object mainGrid);

		/// <summary>
		/// Create an Interface used to generate previews of snapshots.
		/// </summary>
		/// <returns>Preview generator interface.</returns>
		IPreviewData CreatePreviewGenerator();
	}
}
