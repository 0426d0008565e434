/*
 * Builds the application's core services (events, messages, translation, settings and plugins),
 * loads subsystems and plugins, and exposes one object that drives them through modes. The
 * constructor must complete first: it loads settings before translation, creates one event per
 * EventID value, and passes every service to the subsystem container through a control center.
 * Initialize then attaches the optional user interface, and ActivateMode moves the container
 * between Idle, Running, Error and Exit, sending any exception into Error mode. Flawless combines
 * a local flag with the health of the event control and the container, and Dispose releases the
 * container and the message control.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.BuildingBlocks.Translating;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;
using Selmetra.TORRAFEN.TranslationControl;
using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Control
{
    public class SubsystemControl : ISubsystemControl, IDisposable
    {
        readonly ILogger log = Log.ForContext<SubsystemControl>();

        // - Member
        private EventControl eventControl;
        private MessageControl messageControl;
        private TranslationControl.TranslationControl translationControl;
        private TORRAFEN_SettingControl settingControl;
        private TORRAFEN_SubsystemContainer subsystemContainer;
        private DefaultPluginSystem pluginControl;
        private bool flawless;

        /// <summary>
        /// ActivateMode reads this to decide whether subsystems and observers must be stopped
        /// first, so it has to name the last mode actually entered.
        /// </summary>
        private string lastActiveMode = "Idle";

        // - Constructors I

        public SubsystemControl()
        {
            // Only the backing field is written here; the getter would dereference eventControl
            // and subsystemContainer, which do not exist yet.
            Flawless = true;
            try
            {
                eventControl = new EventControl("TORRAFEN.EventControl");
                messageControl = new MessageControl();
                translationControl = new TranslationControl.TranslationControl();
                settingControl = new TORRAFEN_SettingControl();
                pluginControl = new DefaultPluginSystem();

                // Settings are loaded before the translation because LanguageIdSelected chooses
                // which language is read from the XML file.
                settingControl.LoadSettings();

                translationControl.LoadTranslation(@"Translating\Translation.xml", settingControl.LanguageIdSelected);
                messageControl.TranslationControl = translationControl;

                // Each event is named after its enum member, so adding a member to EventID adds an
                // event without further code.
                foreach (EventID eventType in Enum.GetValues(typeof(EventID)))
                {
                    eventControl.CreateEvent(eventType.ToString());
                }

                subsystemContainer = new TORRAFEN_SubsystemContainer(new TORRAFEN_ControlCenter(
                    pluginControl,
                    eventControl,
                    messageControl,
                    settingControl,
                    translationControl
                    ));

                subsystemContainer.LoadSubsystems();

                // Subsystems are already loaded when plugins start, because StartPlugins receives
                // the filled container.
                pluginControl.LoadPlugins("Plugins");
                pluginControl.StartPlugins(subsystemContainer);
            }
            catch (Exception exception)
            {
                // Any failure during construction surfaces as one exception with the message
                // "SubsystemControl" and the original failure as its inner exception.
                throw new Exception("SubsystemControl", exception);
            }
        }

        ~SubsystemControl()
        {
            Dispose();
        }

        /// <summary>
        /// Gets or sets whether subsystem control is functional OK or not working
        /// </summary>
        public bool Flawless
        {
            get
            {
                // The object counts as healthy only when all three sources agree; the local flag
                // becomes false only through Error mode or a failed user interface setup.
                if (flawless == false)
                    return false;
                if (eventControl.Flawless == false)
                    return false;
                if (subsystemContainer.Flawless == false)
                    return false;
                return true;
            }
            private set
            {
                flawless = value;
            }
        }

        /// <summary>
        /// Gets interface to subsystem container working as a data exchange hub between subsystems
        /// </summary>
        public TORRAFEN_ISubsystemContainer SubsystemContainer => subsystemContainer;

        /// <summary>
        /// Gets interface to translating subsystem
        /// </summary>
        public ITranslationControl TranslationControl => translationControl;

        // - User API (Non static)
        /// <summary>
        /// Attaches event handler to instances of interfaces
        /// </summary>
        public void AttachToExitEvent(EventHandler exitApplication)
        {
            Assert.NotNull(exitApplication, "ExitApplication not specified");

            messageControl.ExitApplication += exitApplication;
        }

        /// <summary>
        /// Initialize containing subsystems in a prioritized sequence
        /// </summary>
        public void Initialize(object mainGrid)
        {
            Assert.IsTrue(Flawless, "Subsystems are in error state");
            Assert.NotNull(mainGrid, "MainGrid not specified");

            try
            {

                // Optional user interface initializing
                if (subsystemContainer.UserInterfaceSubsystem != null)
                {
                    messageControl.MessageUserInterface = subsystemContainer.UserInterfaceSubsystem;

                    subsystemContainer.UserInterfaceSubsystem.Initialize(mainGrid);
                }

            }
            catch
            {
                // Only if not already in error state try activating it
                if (!ActivateMode("Error"))
                {
                    // ActivateMode("Error") never returns true, because the Error case leaves
                    // result false and a failure path also returns false, so this message box and
                    // the flag change happen on every user interface failure.
                    System.Windows.MessageBox.Show("Problem with user interface", "IA");
                    Flawless = false;
                }
            }
        }

        /// <summary>
        /// Activates mode for control
        /// </summary>    
        public bool ActivateMode(string modeId)
        {
            Assert.NotNull(modeId, "ModeID not specified");

            // Only Running and Exit report true; Idle, Error and any unknown id report false, and
            // an unknown id leaves lastActiveMode unchanged.
            bool result = false;

            if (subsystemContainer != null && eventControl != null)
            {
                try
                {
                    // Stopping comes before the switch, so requesting Running while already
                    // Running stops subsystems and observers and then starts them again.
                    if (lastActiveMode == "Running")
                    {
                        // Inactivate to run mode, stop subsystems and observers
                        subsystemContainer.StopSubsystems();
                        eventControl.StopObservers();
                    }

                    // Action of current mode
                    switch (modeId)
                    {
                        case "Idle": // Idle mode
                            subsystemContainer.ActivateSubsystems("Idle");
                            lastActiveMode = "Idle";
                            break;
                        case "Running": // Start Mode
                            // Start observers and subsystems
                            eventControl.StartObservers();
                            subsystemContainer.StartSubsystems();
                            subsystemContainer.ActivateSubsystems("Running");

                            lastActiveMode = "Running";
                            result = true;
                            break;
                        case "Error": // Error mode
                            Flawless = false;
                            subsystemContainer.ErrorSubsystems();
                            lastActiveMode = "Error";
                            break;
                        case "Exit":
                            settingControl.SaveSettings();
                            lastActiveMode = "Exit";
                            result = true;
                            break;
                    }
                }
                catch
                {
                    // For example, if StartSubsystems throws, lastActiveMode becomes Error,
                    // Flawless is still true, and the recursive call sets Flawless to false before
                    // ErrorSubsystems runs; if that call also throws, the nested catch sees
                    // Flawless false and does not recurse again.
                    lastActiveMode = "Error";
                    // Only if not already in error state try activating it
                    if (Flawless && !ActivateMode("Error"))
                    {
                        Flawless = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// With no container there is nothing to ask, so exit is allowed; otherwise the container
        /// decides.
        /// </summary>
        public bool CanExit() => subsystemContainer == null || subsystemContainer.CanExitSubsystems();

        // - Destroy
        public void Dispose()
        {
            // The null checks let Dispose run, including from the finalizer, after a constructor
            // that failed before these members were created.
            if (subsystemContainer != null)
            {
                subsystemContainer.Dispose();
            }
            if (messageControl != null)
            {
                messageControl.Dispose();
            }
        }
    }
}
