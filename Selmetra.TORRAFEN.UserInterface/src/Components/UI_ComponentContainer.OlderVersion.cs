/*
 * Implements the UI component container lifecycle. Of its lifecycle methods, only activation does
 * work: in the "Running" mode it asks the static menu view model to try to connect. Construction
 * asserts both dependencies and marks the container Flawless. Start, stop, error and dispose do
 * nothing, and exiting is always allowed.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.UserInterface.Interfaces;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class UI_ComponentContainer : UI_IComponentContainer
    {
        public string Identification { get; private set; }

        public bool Flawless { get; set; }

        public UI_ComponentContainer(TORRAFEN_ISubsystemContainer subsystemContainer, TORRAFEN_IControlCenter controlCenter)
        {
            Assert.NotNull(subsystemContainer, "SubsystemContainer not specifed");
            Assert.NotNull(controlCenter, "ControlCenter not specifed");

            this.Flawless = true;
        }
        public void StartComponents()
        {
        }
        public void ActivateComponents(object mode)
        {
            // mode is cast to string, so a non-string value throws InvalidCastException, while
            // null compares unequal and does nothing.
            if (((string)mode) == "Running")
            {
                ViewModelLocator.MenuStatic.TryToConnect();
            } 
        }
        public void StopComponents()
        {
        }
        public void ErrorComponents()
        {
        }
        public bool CanExitComponents()
        {
            return true;
        }
        public void Dispose()
        {
        }
    }
}
