/*
 * Base lifecycle for a subsystem. The constructor checks its dependencies, builds an event
 * dispatcher and puts the subsystem in CONSTRUCTED. Start, Activate, Stop, Error and Dispose then
 * move State between CONSTRUCTED, STARTED, ACTIVATED, STOPPED, ERROR and DISPOSED, throwing
 * SmartException on any transition they do not accept. Each transition drives the shared
 * EventDispatcher and the ComponentContainer. Derived classes must assign ComponentContainer
 * through its protected setter before Start, Activate, Stop, CanExit, Dispose or Flawless use it.
 * Dispose follows the dispose pattern, and the finalizer path leaves the container untouched.
 */
using System;
using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Translating;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.BuildingBlocks.Subsystems
{
    /// <summary>
    /// Abstract from which all other subsystems are derived
    /// </summary>
    public abstract class Subsystem : ISubsystem
    {
        #region Common

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identification"></param>
        /// <param name="subsystemContainer"></param>
        /// <param name="controlCenter"></param>
        public Subsystem(string identification, ISubsystemContainer subsystemContainer,
                         IControlCenter controlCenter)
        {
            // The arguments are checked before controlCenter is dereferenced below for
            // TranslationControl and MessageControl.
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            Assert.NotNull(subsystemContainer, "SubsystemContainer not specified");
            Assert.NotNull(controlCenter, "ControlCenter not specified");
            //
            Identification = identification;
            SubsystemContainer = subsystemContainer;
            ControlCenter = controlCenter;
            // Cached in a protected field so derived classes can translate texts without going
            // through ControlCenter each time.
            translator = controlCenter.TranslationControl;
            // CONSTRUCTED is one of the two states Start accepts, and one of the three from which
            // Dispose is allowed without ever starting.
            State = SubsystemState.CONSTRUCTED;
            //
            EventDispatcher = new EventDispatcher(Identification + "::EventDispatcher",
                                                  this.ControlCenter.MessageControl);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Subsystem()
        {
            // Passing false means the ComponentContainer is not touched from the finalizer. After
            // a successful Dispose() this finalizer is suppressed and never runs.
            Dispose(false);
        }

        /// <summary>
        /// Is Disposed
        /// </summary>
        public bool IsDisposed { get; protected set; }


        /// <summary>
        /// State of the subsystem
        /// </summary>
        public SubsystemState State { get; set; }

        /// <summary>
        /// Container of Subsystems
        /// </summary>
        public ISubsystemContainer SubsystemContainer { get; private set; }

        /// <summary>
        /// ControlCenter
        /// </summary>
        public IControlCenter ControlCenter { get; private set; }

        /// <summary>
        /// Component Container
        /// </summary>
        public IComponentContainer ComponentContainer { get; protected set; }

        /// <summary>
        /// EventDispatcher
        /// </summary>
        public EventDispatcher EventDispatcher { get; private set; }

        #region IDentifialble

        /// <summary>
        /// Identification of the subsystem
        /// </summary>
        public string Identification { get; private set; }

        /// <summary>
        /// The identification under the name the subsystems send their events and messages with.
        /// </summary>
        public string SubsystemID => Identification;

        #endregion

        private readonly ILogger log = Log.ForContext<Subsystem>();
        protected Translating.ITranslationControl translator;

        /// <summary>
        /// Flawless
        /// </summary>
        private bool flawless = true;

        /// <summary>
        /// The getter combines four checks and returns false if any fails. For example, the local
        /// flag is true but State is ERROR, so it returns false. The setter writes only the local
        /// flag, so setting true cannot hide an error state or an unhealthy dispatcher or
        /// container.
        /// </summary>
        public bool Flawless
        {
            get
            {
                if (!flawless) return false;
                if (State == SubsystemState.ERROR) return false;
                if (!EventDispatcher.Flawless) return false;
                if (!ComponentContainer.Flawless) return false;
                return true;
            }

            set { flawless = value; }
        }

        #endregion

        #region Control

        /// <summary>
        /// Start, setup the the event dispatcher and components
        /// </summary>
        public void Start()
        {
            Assert.IsFalse(IsDisposed, "Subsystem already disposed");
            //
            log.Debug(Identification + ": starting");
            // Accepting STOPPED lets a stopped subsystem be restarted. Every other state throws
            // below. The dispatcher is started before the components.
            if (State == SubsystemState.CONSTRUCTED
                || State == SubsystemState.STOPPED)
            {
                EventDispatcher.Start();
                ComponentContainer.StartComponents();
                State = SubsystemState.STARTED;
                log.Debug(Identification + ": started");
                return;
            }
            throw new SmartException(String.Format("Not allowed to start subsystem while in state: {0}", State), this);
        }

        /// <summary>
        /// Activate, activate the components
        /// </summary>
        public void Activate(Object mode)
        {
            Assert.IsFalse(IsDisposed, "Subsystem already disposed");
            //
            log.Debug(String.Format("{0}: activating for mode {1}", Identification, mode));
            // ACTIVATED is accepted again so the subsystem can be reactivated with another mode.
            // The mode object is passed unchanged to the container.
            if (State == SubsystemState.STARTED || State == SubsystemState.ACTIVATED)
            {
                ComponentContainer.ActivateComponents(mode);
                State = SubsystemState.ACTIVATED;
                log.Debug(Identification + ": activated");
                return;
            }
            throw new SmartException(String.Format("Not allowed to activate subsystem while in state: {0}", State),
                                     this);
        }

        /// <summary>
        /// Stop, stop the event dispatcher and components
        /// </summary>
        public void Stop()
        {
            Assert.IsFalse(IsDisposed, "Subsystem already disposed");
            // From ERROR, Stop always throws. From STARTED or ACTIVATED, it stops the components
            // and then the dispatcher, the reverse of Start's order. STOPPED is a silent no-op.
            // CONSTRUCTED throws.
            if (State != SubsystemState.ERROR)
            {
                log.Debug(Identification + ": stopping");
                if (State == SubsystemState.STARTED || State == SubsystemState.ACTIVATED)
                {
                    ComponentContainer.StopComponents();
                    EventDispatcher.Stop();
                    State = SubsystemState.STOPPED;
                    log.Debug(Identification + ": stopped");
                    return;
                }
                if (State == SubsystemState.STOPPED)
                    // Already stopped do not throw exception
                    return;
                throw new SmartException(String.Format("Not allowed to stop subsystem while in state: {0}", State),
                                         this);
            }
            
                throw new SmartException(String.Format("Not allowed to stop subsystem while in state: {0}", State),
                                         this);
        }

        /// <summary>
        /// Error
        /// </summary>
        public void Error()
        {
            Assert.IsFalse(IsDisposed, "Subsystem already disposed");
            // Stop is called only while running, so entering ERROR from CONSTRUCTED, STOPPED or
            // ERROR skips it; calling Stop from ERROR would throw. Once in ERROR, Start, Activate
            // and Stop all throw, and Dispose is the way out.
            if (State == SubsystemState.STARTED || State == SubsystemState.ACTIVATED)
            {
                Stop();
            }
            State = SubsystemState.ERROR;
            log.Error(Identification + ": error state");
        }

        /// <summary>
        /// Determines if the subsystem is ready to exit/dispose
        /// </summary>
        /// <returns>bool</returns>
        public bool CanExit()
        {
            // Whether the subsystem may exit is decided entirely by the container's components.
            Assert.IsFalse(IsDisposed, "Subsystem already disposed");
            //
            return ComponentContainer.CanExitComponents();
        }

        /// <summary>
        /// Dispose the subsystem, dispose the components
        /// </summary>
        public void Dispose()
        {
            Assert.IsFalse(IsDisposed, "Subsystem already disposed");
            //
            log.Debug(Identification + ": disposing");
            // A running subsystem must be stopped first. For example, ACTIVATED goes through Stop
            // to STOPPED, and then Dispose moves it to DISPOSED.
            if (State == SubsystemState.CONSTRUCTED
                || State == SubsystemState.STOPPED || State == SubsystemState.ERROR)
            {
                Dispose(true);
                // Dispose(true) has already set IsDisposed, so any later lifecycle call fails its
                // disposed assertion.
                State = SubsystemState.DISPOSED;
                // Placed after Dispose(true) so the finalizer does not run Dispose(false) on an
                // object already released.
                GC.SuppressFinalize(this);
                log.Debug(Identification + ": disposed");
                return;
            }
            throw new SmartException(String.Format("Not allowed to dispose subsystem while in state: {0}", State), this);
        }

        #region Dispose pattern

        /// <summary>
        /// The core part of the dispose pattern
        /// </summary>
        /// <param name="disposing">
        /// Dispose call originates from a method (true) or the Finalizer (false)
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes a repeated call skip disposing the container again. IsDisposed is
            // set outside the if, so it ends true on every path.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    ComponentContainer.Dispose();
                }
                //
                log.Debug(String.Format("Subsystem disposed ({0})", disposing));
            }

            IsDisposed = true;
        }

        #endregion

        #endregion
    }
}
