using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Application;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;

namespace Selmetra.TORRAFEN.Applications.MvvmApplication
{
    /// <summary>
    /// Start: settings from the registry, logging, the subsystem control with its subsystems and
    /// plug-ins, the main window whose grid the user interface fills, then the Running mode.
    /// Closing: asks the subsystems whether they can exit, then stops and disposes them.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private ISubsystemControl subsystemControl;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AppSettings.AppSettings.InitializeSettings();
            InitializeLogging();
            Log.ForContext<App>().Information(AppSettings.AppSettings.AppFullVersion + " rev " + CodeSourcesRevision.Revision);

            subsystemControl = new SubsystemControl.Control.SubsystemControl();
            subsystemControl.AttachToExitEvent(OnExitApplication);

            var window = new MainWindow();
            MainWindow = window;
            window.Closing += OnMainWindowClosing;
            window.Show();

            subsystemControl.Initialize(window.MainGrid);
            subsystemControl.ActivateMode("Running");
        }

        /// <summary>
        /// Serilog writes to the log folder named in the registry, at its level and size limit;
        /// log4net (App.config) gets its file name from LogFileProvider.
        /// </summary>
        private static void InitializeLogging()
        {
            AppRegistryEntries registry = AppSettings.AppSettings.AppRegistryEntries;
            if (registry.LogEnabled)
            {
                AppSettings.AppSettings.LogFileName = Path.Combine(registry.LogFilePath, registry.LogBaseName + "." + registry.LogFileExtension);
                Log.InitializeSerilog(AppSettings.AppSettings.LogFileName, registry.LogEventLevel, registry.LogFileSizeLimit);
                AppSettings.AppSettings.IsLoggingOk = true;
            }
            else
            {
                Log.DisableLogging();
            }

            BuildingBlocks.Logging.Logger.Configure();
        }

        /// <summary>
        /// Raised on a worker thread; its argument is false when a fatal error ends the program,
        /// which keeps the log files as an error report.
        /// </summary>
        private void OnExitApplication(object sender, EventArgs e)
        {
            if (e is DoWorkEventArgs work && work.Argument is bool orderly && !orderly)
            {
                LogFileProvider.SaveErrorReport();
            }

            Dispatcher.BeginInvoke(new Action(() => MainWindow?.Close()));
        }

        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            if (!subsystemControl.CanExit())
            {
                e.Cancel = true;
                return;
            }

            subsystemControl.ActivateMode("Exit");
            subsystemControl.Dispose();
            Log.CloseAndFlush();
        }
    }
}
