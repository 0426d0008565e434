/*
 * Bundles the event, message, setting, translation and plugin controls into one object.
 * SubsystemContainer passes it to every subsystem it creates, so each subsystem reaches these
 * shared services through a single reference.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Settings;
using Selmetra.TORRAFEN.BuildingBlocks.Translating;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;

namespace Selmetra.TORRAFEN.BuildingBlocks.Subsystems
{
    public class ControlCenter : IControlCenter
    {

        public ControlCenter(IPluginSystem pluginControl, EventControl eventControl, IMessageControl messageControl, ISettingControl settingControl, ITranslationControl translationControl)
        {
            // Only four of the five controls are asserted. The plugin system is not checked, so
            // PluginControl may be null.
            Assert.NotNull(eventControl, "Event control not specified");
            Assert.NotNull(messageControl, "Message control not specified");
            Assert.NotNull(settingControl, "Setting control not specified");
            Assert.NotNull(translationControl, "Translation control not specified");

            // The setters are private and set only here, so the services stay the same for the
            // object's whole lifetime.
            EventControl = eventControl;
            MessageControl = messageControl;
            SettingControl = settingControl;
            TranslationControl = translationControl;
            PluginControl = pluginControl;
        }

        public EventControl EventControl { get; private set; }

        public IMessageControl MessageControl { get; private set; }

        public ISettingControl SettingControl { get; private set; }

        public ITranslationControl TranslationControl { get; private set; }

        public IPluginSystem PluginControl { get; private set; }
    }
}
