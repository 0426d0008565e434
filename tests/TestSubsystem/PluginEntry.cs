/*
 * Supplies the plug-in DefaultPluginSystem loads from Plugins\TestPlugin.dll. The entry creates a
 * PluginDll, and each PluginDll owns one RecordingPluginContainer. Every lifecycle call on the
 * PluginDll succeeds without doing anything. The container overrides InjectSubsystems so that it
 * only keeps the SubsystemContainer it is handed, and a test can read it from Subsystems.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;

namespace TestPlugin
{
    /// <summary>The entry DefaultPluginSystem looks for in Plugins\TestPlugin.dll.</summary>
    public class PluginEntry : IPluginEntry
    {
        public IPluginDll Create(string dllName, IPluginSystem parent) => new PluginDll(dllName, parent);
    }

    public class PluginDll : IPluginDll
    {
        public PluginDll(string dllName, IPluginSystem parent)
        {
            DllName = dllName;
            PluginMaster = parent;
            // The container is given this dll as its parent, so it can reach the plug-in that owns
            // it.
            PluginContainer = new RecordingPluginContainer(this);
        }

        /// <summary>
        /// Always active; Initialize, Destroy and Dispose always report success.
        /// </summary>
        public bool IsActive => true;

        public IPluginContainer PluginContainer { get; }

        public IPluginSystem PluginMaster { get; }

        public string DllName { get; }

        public bool Initialize() => true;

        public bool Destroy() => true;

        public bool Dispose() => true;
    }

    /// <summary>Keeps the subsystems the plug-in system hands over at start.</summary>
    public class RecordingPluginContainer : DefaultPluginContainer
    {
        public RecordingPluginContainer(IPluginDll parent) : base(parent)
        {
        }

        public SubsystemContainer Subsystems { get; private set; }

        /// <summary>
        /// Replaces the base behaviour with storing the reference; Subsystems stays null until the
        /// plug-in system injects.
        /// </summary>
        public override void InjectSubsystems(SubsystemContainer subsystems) => Subsystems = subsystems;
    }
}
