/*
 * Troubleshooting dialog model. It opens the newest log file or the log folder, changes the log
 * level stored in Registry, and shares logs through ShareLogFiles with a progress bar whose cancel
 * button is wired in through the messenger. Refresh must run when the dialog is shown: it records
 * the current log level, and OkCommand compares the live level against that record to decide
 * whether to show a configuration-changed warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using CommunityToolkit.Mvvm.Messaging;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class TroubleshootingViewModel : ViewModel
    {
        /// <summary>
        /// Baseline captured by Refresh and compared by OkCommand.
        /// </summary>
        private LogEventLevel origLogEventLevel;

        bool isIdle;
        private readonly ILogger log = Log.ForContext<TroubleshootingViewModel>();
        private readonly ManualResetCancellationTokenSource cancel = new ManualResetCancellationTokenSource();

        public TroubleshootingViewModel()
        {
            LogEventLevels = new List<LogEventLevel>
            {
                LogEventLevel.Disabled,
                LogEventLevel.Error,
                LogEventLevel.Warning,
                LogEventLevel.Debug,
                LogEventLevel.Verbose
            };

            // Routes the progress bar's cancel button to the token used by ShareAsync.
            WeakReferenceMessenger.Default.Register<ProgressBarCancelButtonPressedMsg>(this, OnCancel);
        }

        private void OnCancel(object recipient, ProgressBarCancelButtonPressedMsg message)
        {
            cancel.Cancel();
        }

        public RelayCommand OpenCommand => new RelayCommand(() =>
        {
            try
            {
                var logDir = new DirectoryInfo(Registry.LogFilePath);
                // The newest file by creation time is opened. An empty directory opens nothing,
                // and errors are only logged.
                FileInfo logFile = logDir.EnumerateFiles().OrderByDescending(b => b.CreationTime).FirstOrDefault();
                if (logFile != null)
                    Process.Start(logFile.FullName);
            }
            catch (Exception e)
            {
                log.Error(e, nameof(OpenCommand));
            }
        });

        public RelayCommand LocationCommand => new RelayCommand(() =>
        {
            CatchException.Invoke(() => Process.Start(Registry.LogFilePath));
        });

        public RelayCommand ShareCommand => new RelayCommand(ShareAsync);

        /// <summary>
        /// Exceptions are all handled inside, which matters for an async void method. The token is
        /// reset before the run, so an earlier cancel does not abort it, and again afterwards.
        /// OperationCanceledException is swallowed, covering both a dismissed save dialog and the
        /// cancel button. Other errors are shown to the user.
        /// </summary>
        public async void ShareAsync()
        {
            try
            {
                IsIdle = false;
                cancel.Reset();

                using (ProgressMonitor progress = ProgressMonitor.Start(
                    new ProgressBarSetter(ViewModelLocator.UserInterfaceControl.ControlCenter.EventControl)))
                {
                    // No description is passed, so the archive gets no description.txt.
                    await ShareLogFiles.Run(progress.AddSegment(), cancel.Token);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.User_1, e.Message, true);
            }
            finally
            {
                IsIdle = true;

                cancel.Reset();
            }
        }

        public bool IsIdle
        {
            get => isIdle;
            set => Set(ref isIdle, value);
        }

        public RelayCommand OkCommand => new RelayCommand(() =>
        {
            ViewModelLocator.DialogStatic.HideAllDialogs();

            // Shows the warning only when the level differs from the value recorded by Refresh.
            if (origLogEventLevel != LogEventLevel)
            {
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.User_1, "ConfigurationChangedWarning", true);
            }
        });

        public void Refresh()
        {
            IsIdle = true;
            origLogEventLevel = Registry.LogEventLevel;
        }

        public List<LogEventLevel> LogEventLevels { get; }

        /// <summary>
        /// Has no backing field; reads and writes go straight to Registry, so a new selection is
        /// stored at once, before OK is pressed.
        /// </summary>
        public LogEventLevel LogEventLevel
        {
            get { return Registry.LogEventLevel; }
            set { Registry.LogEventLevel = value; }
        }
    }
}
