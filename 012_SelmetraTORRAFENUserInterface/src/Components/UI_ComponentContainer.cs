using System.Windows;
using System.Xml.Serialization;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.UserInterface.Interfaces;
using Selmetra.TORRAFEN.UserInterface.Startup;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class UI_ComponentContainer : UI_IComponentContainer
    {
        public UI_ComponentContainer(TORRAFEN_ISubsystemContainer subsystemContainer, TORRAFEN_IControlCenter controlCenter)
        {
            // The arguments are only checked and never stored.
            Assert.NotNull(subsystemContainer, "SubsystemContainer not specifed");
            Assert.NotNull(controlCenter, "ControlCenter not specifed");

            // This class never clears Flawless.
            Flawless = true;
        }

        public string Identification
        {
            get;
            private set;
        }

        public bool Flawless
        {
            get;
            set;
        }

        public void StartComponents()
        {
        }

        public void ActivateComponents(object mode)
        {
            // The mode must be a string or null, because any other type fails the cast. The menu
            // connects only for "Running".
            if ((string)mode == "Running")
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
            // Exit is never blocked.
            return true;
        }

        public void Dispose()
        {
        }
    }
}
