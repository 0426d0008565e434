/*
 * Bundles the shared services: events, messages, settings, translation and the plugin system.
 * ISubsystemEntryPoint receives it when creating each subsystem, so subsystems reach these
 * services through it.
 */
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Settings;
using Selmetra.TORRAFEN.BuildingBlocks.Translating;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;

namespace Selmetra.TORRAFEN.BuildingBlocks.Subsystems
{
  public interface IControlCenter
  {
    EventControl EventControl { get; }
    IMessageControl MessageControl{ get; }
    ISettingControl SettingControl { get; }
    ITranslationControl TranslationControl { get; }
    IPluginSystem PluginControl { get; }
  }
}
