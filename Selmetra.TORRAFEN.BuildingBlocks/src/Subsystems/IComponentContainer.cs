/*
 * Contract for a disposable, identifiable group of components that are started, activated, stopped
 * or put in error together, plus an exit check.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Subsystems
{
  public interface IComponentContainer : IDisposable, IDentifialble
	{
		void StartComponents();
		void ActivateComponents(object mode);
		void StopComponents();
		void ErrorComponents();
		bool CanExitComponents();
	}
}
