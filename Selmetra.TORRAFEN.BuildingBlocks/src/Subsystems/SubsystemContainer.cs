/*
 * Loads subsystems from assemblies by id and keeps them in a dictionary keyed by that id. It then
 * drives all of them through start, activate, stop, error, exit checks and disposal. Each
 * subsystem is built by an EntryPoint type in its assembly and receives this container and the
 * shared control center. Start, activate and stop skip subsystems in ERROR state, but error and
 * dispose reach every one. Flawless combines the container's own flag with every subsystem's flag.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Settings;
using Selmetra.TORRAFEN.Logger;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Selmetra.TORRAFEN.BuildingBlocks.Subsystems
{
    public class SubsystemContainer : ISubsystemContainer, IDisposable, IDentifialble
    {
        #region Private Fields
        /// <summary>
        /// Passed unchanged to each subsystem created in LoadSubsystem.
        /// </summary>
        private IControlCenter controlCenter;
        private readonly ILogger log = Log.ForContext<SubsystemContainer>();
        /// <summary>
        /// Keys use ordinal string comparison. The bulk operations follow the dictionary's
        /// enumeration order, which is not guaranteed to match load order.
        /// </summary>
        private readonly Dictionary<string, ISubsystem> subsystemMap = new Dictionary<string, ISubsystem>();

        #endregion

        #region Constructors

        public SubsystemContainer(string identification, IControlCenter controlCenter)
        {
            this.Identification = identification;
            this.controlCenter = controlCenter;
        }

        #endregion

        #region Properties

        public string Identification { get; set; }

        /// <summary>
        /// The container's own fault flag. Setting Flawless writes only this field and does not
        /// touch the subsystems, so setting it true still reads false while any subsystem reports a
        /// fault.
        /// </summary>
        private bool flawless = true;
        public bool Flawless
        {
            get
            {
                if (!this.flawless)
                {
                    return false;
                }

                // Check for faulty from subsystems
                foreach (var subsystem in this.subsystemMap)
                {
                    if (!subsystem.Value.Flawless)
                    {
                        return false;
                    }
                }

                return true;
            }
            set { this.flawless = value; }
        }

        public int Count
        {
            get { return subsystemMap.Count; }
        }

        #endregion

        #region Methods
        public bool IsSubsystemAvailable(string subsystemId)
        {
            Assert.NotNullOrEmpty(subsystemId, "SubsystemID not specified");

            ISubsystem subsystem;
            // TryGetValue leaves subsystem null when the id is missing, so an entry stored as null
            // also reads as unavailable.
            subsystemMap.TryGetValue(subsystemId, out subsystem);

            return (subsystem != null);
        }

        public ISubsystem GetSubsystemInterface(string subsystemId)
        {
            Assert.NotNullOrEmpty(subsystemId, "SubsystemID not specified");

            try
            {
                // The indexer throws KeyNotFoundException for an unknown id. That exception and
                // the null assertion are both wrapped in a SmartException with this container
                // attached.
                var subsystemInterface = subsystemMap[subsystemId];
                Assert.NotNull(subsystemInterface, "Failed to get subsystem interface: '" + subsystemId + "'");
                return subsystemInterface;
            }
            catch (Exception e)
            {
                throw new SmartException("GetSubsystemInterface failed", e, this);
            }
        }

        public void LoadSubsystem(string subsystemId, string subsystemDll)
        {
            Assert.NotNullOrEmpty(subsystemId, "SubsystemID not specified");
            Assert.NotNullOrEmpty(subsystemDll, "SubsystemDll not specified");

            log.Debug("Loading: " + subsystemDll);
            // Loading an id that is already present only logs, even if subsystemDll differs from
            // the one loaded before.
            if (!IsSubsystemAvailable(subsystemId))
            {
                try
                {
                    log.Debug("Adding " + subsystemId);
                    // Assembly.Load takes an assembly name, not a file path.
                    var assembly = Assembly.Load(subsystemDll);
                    Assert.NotNull(assembly, "Assembly not available");

                    // The entry type must sit at "<assembly name>.EntryPoint", so "Drives" gives
                    // "Drives.EntryPoint". The true argument below makes the type-name lookup
                    // case-insensitive.
                    string typeName = subsystemDll + ".EntryPoint";
                    // CreateInstance returns null when no such type exists, and the next assertion
                    // catches that. A type that does not implement ISubsystemEntryPoint makes the
                    // cast throw instead.
                    var _entryPoint = (ISubsystemEntryPoint)assembly.CreateInstance(typeName, true);
                    Assert.NotNull(_entryPoint, "EntryPoint not available");

                    // The subsystem is created before Add runs, so if creation throws, nothing is
                    // stored and the id can be loaded again.
                    subsystemMap.Add(subsystemId, _entryPoint.CreateSubsystem(subsystemId, this, this.controlCenter));
                    log.Debug(subsystemId + " added");
                }
                catch (Exception e)
                {
                    throw new SmartException("LoadSubsystem failed", e, this);
                }
            }
            else
            {
                log.Debug("Subsystem already loaded: " + subsystemId);
            }
        }

        public void UnloadSubsystem(string subsystemId)
        {
            Assert.NotNullOrEmpty(subsystemId, "SubsystemID not specified");

            ISubsystem subsystem;
            subsystemMap.TryGetValue(subsystemId, out subsystem);

            // Disposes the subsystem before removing it. Remove on an unknown id just returns
            // false, so unloading a missing id does nothing.
            if (subsystem != null)
            {
                subsystem.Dispose();
            }
            subsystemMap.Remove(subsystemId);
        }

        public void StartSubsystems()
        {
            if (subsystemMap.Count > 0)
            {
                log.Debug("Starting all subsystems");
                // A subsystem in ERROR is skipped with a warning, so it does not keep the others
                // from starting. An exception thrown by Start still ends the loop.
                foreach (var subsystem in subsystemMap)
                {
                    Assert.NotNull(subsystem.Value, "Subsystem not available: '" + subsystem.Key + "'");

                    if (subsystem.Value.State != SubsystemState.ERROR)
                    {
                        subsystem.Value.Start();
                    }
                    else
                    {
                        log.Warning(string.Format("Unable to start subsystem {0} while in error state", subsystem.Value));
                    }
                }
            }
        }

        public void ActivateSubsystems(object mode)
        {
            // The mode is asserted even when no subsystems are loaded.
            Assert.NotNull(mode, "Mode not specified");

            if (subsystemMap.Count > 0)
            {
                log.Debug(string.Format("Activating all subsystems for mode {0}", mode));
                foreach (var subsystem in subsystemMap)
                {
                    Assert.NotNull(subsystem.Value, "Subsystem not available: '" + subsystem.Key + "'");

                    if (subsystem.Value.State != SubsystemState.ERROR)
                    {
                        subsystem.Value.Activate(mode);
                    }
                    else
                    {
                        log.Warning(string.Format("Unable to activate subsystem {0} while in error state", subsystem.Value));
                    }
                }

                log.Debug("All subsystems activated");
            }
        }

        public void StopSubsystems()
        {
            if (subsystemMap.Count > 0)
            {
                log.Debug("Stopping all subsystems");
                foreach (var subsystem in subsystemMap)
                {
                    Assert.NotNull(subsystem.Value, "Subsystem not available: '" + subsystem.Key + "'");

                    if (subsystem.Value.State != SubsystemState.ERROR)
                    {
                        subsystem.Value.Stop();
                    }
                    else
                    {
                        log.Warning(string.Format("Unable to stop subsystem {0} while in error state", subsystem.Value));
                    }
                }

                log.Debug("All subsystems stopped");
            }
        }

        /// <summary>
        /// Calls Error on every subsystem, whatever its current state.
        /// </summary>
        public void ErrorSubsystems()
        {
            if (subsystemMap.Count > 0)
            {
                log.Debug("Erroring all subsystems");
                foreach (var subsystem in subsystemMap)
                {
                    Assert.NotNull(subsystem.Value, "Subsystem not available: '" + subsystem.Key + "'");
                    subsystem.Value.Error();
                }

                log.Debug("All subsystems in error");
            }
        }

        public bool CanExitSubsystems()
        {
            // With no subsystems the result stays true, so an empty container can always exit.
            bool result = true;

            if (subsystemMap.Count > 0)
            {
                log.Debug("Can exit all subsystems");
                foreach (var subsystem in subsystemMap)
                {
                    Assert.NotNull(subsystem.Value, "Subsystem not available: '" + subsystem.Key + "'");
                    // Stops at the first subsystem that refuses. With three subsystems where the
                    // second returns false, the third's CanExit is never called.
                    result &= subsystem.Value.CanExit();
                    if (!result)
                    {
                        break;
                    }
                }

                log.Debug(result ? "All subsystems can exit" : "Not all subsystems can exit");
            }

            return result;
        }

        /// <summary>
        /// Disposes every subsystem, including those in ERROR, then clears the map so a second
        /// Dispose does nothing. If one Dispose throws, the map is not cleared.
        /// </summary>
        public void Dispose()
        {
            if (subsystemMap.Count > 0)
            {
                log.Debug("Disposing all subsystems");
                foreach (var subsystem in subsystemMap)
                {
                    Assert.NotNull(subsystem.Value, "Subsystem not available: '" + subsystem.Key + "'");
                    subsystem.Value.Dispose();
                }
                subsystemMap.Clear();
                log.Debug("All subsystems disposed");
            }
        }

        #endregion
    }
}
