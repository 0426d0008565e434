/*
 * Runs TORRAFEN_SubsystemContainer through a subsystem's life cycle and through plug-in loading.
 * Each test builds a container on a control center with a new plug-in system, event control,
 * message control, loaded settings and translation control, plus its own temporary data folder.
 * The test assembly's RecordingSubsystem records every call it receives, so tests check both its
 * State and the order of its calls. Dispose disposes the container before the folder.
 */
using System;
using System.IO;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.SubsystemControl.Control;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;
using TORRAFEN.TestSubsystem;
using Xunit;
using TranslationControl = Selmetra.TORRAFEN.TranslationControl.TranslationControl;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The subsystem container as SubsystemControl builds it, with the test subsystem assembly standing
    /// where StorageControl, DeviceManagement and UserInterface stand in the program.
    /// </summary>
    public class SubsystemContainerTests : IDisposable
    {
        private readonly TempDataDir data = new TempDataDir();
        private readonly DefaultPluginSystem pluginSystem = new DefaultPluginSystem();
        private readonly TORRAFEN_SubsystemContainer container;

        public SubsystemContainerTests()
        {
            var settings = new TORRAFEN_SettingControl();
            settings.LoadSettings();
            container = new TORRAFEN_SubsystemContainer(new TORRAFEN_ControlCenter(
                pluginSystem, new EventControl("ec"), new MessageControl(), settings, new TranslationControl()));
        }

        public void Dispose()
        {
            container.Dispose();
            data.Dispose();
        }

        private RecordingSubsystem Load()
        {
            // Loads by subsystem name and assembly name, then fetches the interface by that name.
            // The cast throws if the subsystem is not a RecordingSubsystem.
            container.LoadSubsystem("TestSubsystem", "TORRAFEN.TestSubsystem");
            return (RecordingSubsystem)container.GetSubsystemInterface("TestSubsystem");
        }

        [Fact]
        public void ASubsystemLoadedByAssemblyNameIsStartedActivatedStoppedAndDisposed()
        {
            var subsystem = Load();
            Assert.True(container.Flawless);

            // The calls go in the order start, activate, stop, can-exit check, dispose. The
            // subsystem records them in exactly that order, and after Dispose the container holds
            // no subsystems.
            container.StartSubsystems();
            container.ActivateSubsystems("Running");
            Assert.Equal(SubsystemState.ACTIVATED, subsystem.State);
            container.StopSubsystems();
            Assert.True(container.CanExitSubsystems());
            container.Dispose();

            Assert.Equal(SubsystemState.DISPOSED, subsystem.State);
            Assert.Equal(new[] { "start", "activate Running", "stop", "can exit", "dispose" }, subsystem.Components.Calls);
            Assert.Equal(0, container.Count);
        }

        [Fact]
        public void ASubsystemIsNotActivatedBeforeItIsStarted()
        {
            var subsystem = Load();
            // Activating a subsystem that was only constructed throws SmartException, and no call
            // reaches the subsystem.
            Assert.Throws<SmartException>(() => container.ActivateSubsystems("Running"));
            Assert.Equal(SubsystemState.CONSTRUCTED, subsystem.State);
            Assert.Empty(subsystem.Components.Calls);
        }

        [Fact]
        public void AnAssemblyWithoutEntryPointIsNotLoaded()
        {
            // The Common assembly has no entry point, so loading throws and the name is not
            // registered.
            Assert.Throws<SmartException>(() => container.LoadSubsystem("Common", "Selmetra.TORRAFEN.Common"));
            Assert.False(container.IsSubsystemAvailable("Common"));
        }

        [Fact]
        public void APluginInThePluginsFolderIsLoadedAndGivenTheSubsystems()
        {
            var assembly = typeof(EntryPoint).Assembly.Location;
            var plugins = Directory.CreateDirectory(Path.Combine(data.Folder, "Plugins")).FullName;
            File.Copy(assembly, Path.Combine(plugins, "TestPlugin.dll"));
            // not named *Plugin.dll, so not a plug-in
            File.Copy(assembly, Path.Combine(plugins, "TestPluginCopy.dll"));
            // LoadPlugins gets the relative path "Plugins", which resolves against the
            // process-wide current directory. The directory is pointed at the data folder and
            // restored in finally.
            var start = Environment.CurrentDirectory;
            Environment.CurrentDirectory = data.Folder;
            try
            {
                pluginSystem.LoadPlugins("Plugins");
                pluginSystem.StartPlugins(container);
            }
            finally
            {
                Environment.CurrentDirectory = start;
            }

            // Of the two copies, only TestPlugin.dll becomes a plug-in container. Read through
            // reflection, its Subsystems property is the same container that StartPlugins was
            // given.
            var plugin = Assert.Single(pluginSystem.PluginContainers);
            Assert.Equal("TestPlugin.RecordingPluginContainer", plugin.GetType().FullName);
            Assert.Same(container, plugin.GetType().GetProperty("Subsystems").GetValue(plugin));
        }
    }
}
