using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace Selmetra.TORRAFEN.UserInterface.Interfaces
{
    /// <summary>
    /// The component container of the user interface subsystem (UI_ComponentContainer); UI_Control
    /// hands it to the subsystem base as its IComponentContainer.
    /// </summary>
    public interface UI_IComponentContainer : IComponentContainer
    {
    }
}
