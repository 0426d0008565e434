/*
 * Hosts the storage subsystem's components and creates the SC_DataStorage it exposes. The first
 * ActivateComponents call announces through the control center's event control that the database
 * is available. Before exit, CanExitComponents asks the user what to do with unsaved snapshots
 * through the message control. It then deletes or saves them and allows exit, or raises an event
 * to show them and refuses. Start, stop and error hooks do nothing, and Dispose releases the data
 * storage.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.StorageControl.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using System;

namespace Selmetra.TORRAFEN.StorageControl.Components
{
    public class SC_ComponentContainer : SC_IComponentContainer, IComponentContainer, IDisposable, IDentifialble
    {
        private readonly TORRAFEN_IControlCenter controlCenter;
        private SC_DataStorage dataStorage;
        private readonly ILogger log = Log.ForContext<SC_ComponentContainer>();

        /// <summary>
        /// Stays true until the first ActivateComponents call, which makes the availability event
        /// one-shot for the object's lifetime.
        /// </summary>
        private bool initializing = true;

        /// <summary>
        /// subsystemContainer is asserted non-null but is not kept; only controlCenter is stored
        /// for later event and message calls.
        /// </summary>
        public SC_ComponentContainer(TORRAFEN_ISubsystemContainer subsystemContainer, TORRAFEN_IControlCenter controlCenter)
        {
            Assert.NotNull(subsystemContainer, "SubsystemContainer not specifed");
            Assert.NotNull(controlCenter, "ControlCenter not specifed");

            Flawless = true;
            this.controlCenter = controlCenter;
            // Building SC_DataStorage opens the database wrapper and immediately queries the
            // latest snapshot day, so database access begins at container construction.
            DataStorage = new SC_DataStorage();
        }

        public string Identification { get; private set; }
        public bool Flawless { get; set; }
        public SC_DataStorage DataStorage
        {
            get => dataStorage;
            private set => dataStorage = value;
        }

        public void StartComponents()
        {
        }

        /// <summary>
        /// The mode argument is not used; only the first call has any effect.
        /// </summary>
        public void ActivateComponents(Object mode)
        {
            if (initializing)
            {
                // trigger event only on the first activation
                controlCenter.EventControl.TriggerEvent(EventID.DatabaseAvailableEvent.ToString(), "StorageControlSubsystem", null);
                initializing = false;
            }
        }

        public void StopComponents()
        {
        }

        public void ErrorComponents()
        {
        }

        /// <summary>
        /// Returns true when exit may proceed. With no unsaved snapshots it returns true at once.
        /// Otherwise the Yes/No/Cancel answer decides: No deletes them and allows exit, Yes saves
        /// them and allows exit, and any other answer shows them and blocks exit.
        /// </summary>
        public bool CanExitComponents()
        {
            var hasUnsavedSnapshots = DataStorage.CheckForUnsavedSnapshots();
            var result = true;
            if (hasUnsavedSnapshots)
            {
                var messageResult = controlCenter.MessageControl.HandleMessage("StorageControlSubsystem",
                    MessageID.UnsterSnapshotsToExit.ToString(), MessageButtons.YesNoCancel, MessageIcon.Warning, true);
                // result becomes true only for No, and that branch returns immediately, so the
                // later Yes check handles the save path.
                result = (messageResult == MessageResult.No);
                if (result)
                {
                    log.Debug("Calling DataStorage.DeleteUnsavedSnapshots() from CanExitComponents()");
                    DataStorage.DeleteUnsavedSnapshots();
                    return true;
                }

                if (messageResult == MessageResult.Yes)
                {
                    log.Debug("Calling DataStorage.SaveUnsavedSnapshots() from CanExitComponents()");
                    DataStorage.SaveUnsavedSnapshots();
                    return true;
                }
                // Reached for Cancel or any answer other than Yes or No; the unsaved snapshots are
                // shown instead of being discarded.
                controlCenter.EventControl.TriggerEvent(EventID.ShowUnsavedSnapshots.ToString(), "StorageControlSubsystem", null);
                return false;
            }

            return result;
        }

        /// <summary>
        /// The null-conditional call tolerates a container whose data storage was never assigned.
        /// </summary>
        public void Dispose()
        {
            dataStorage?.Dispose();
        }
    }
}
