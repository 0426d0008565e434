using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Ioc;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Common.Cursors;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.Tracking;
using Selmetra.TORRAFEN.UserInterface.Interfaces;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class UI_ComponentContainer : UI_IComponentContainer
    {
        private readonly Tracker tracker;
        private readonly Stopwatch uptime = Stopwatch.StartNew();

        public UI_ComponentContainer(TORRAFEN_ISubsystemContainer subsystemContainer, TORRAFEN_IControlCenter controlCenter)
        {
            // The arguments are only checked and never stored.
            Assert.NotNull(subsystemContainer, "SubsystemContainer not specifed");
            Assert.NotNull(controlCenter, "ControlCenter not specifed");

            // This class never clears Flawless.
            Flawless = true;

            // The usage tracker is registered before the views are built, because their view models
            // resolve it from SimpleIoc, and started at once so that the first events are stored.
            var reg = AppSettings.AppSettings.AppRegistryEntries;
            if (reg.TrackingId == null) reg.TrackingId = Tracker.GenerateTrackingId();
            tracker = new Tracker(reg.TrackingId, reg.TrackingConsent, reg.TrackingUrl);
            SimpleIoc.Default.Register<ITrackingEventConsumer>(() => tracker);
            SimpleIoc.Default.Register<ITrackingConsentConsumer>(() => tracker);
            Task.Run(() => tracker.StartAsync(CancellationToken.None)).Wait();

            // The wait cursor and the user interface thread the view models get from SimpleIoc.
            SimpleIoc.Default.Register<ICursors, WpfCursors>();
            SimpleIoc.Default.Register<IUIThread, UIThread>();
        }

        public string Identification
        {
            get;
            private set;
        }

        public bool Flawless
        {
            get;
            set;
        }

        public void StartComponents()
        {
        }

        public void ActivateComponents(object mode)
        {
            // The mode must be a string or null, because any other type fails the cast. The menu
            // connects only for "Running".
            if ((string)mode == "Running")
            {
                ViewModelLocator.MenuStatic.TryToConnect();
            }
        }

        public void StopComponents()
        {
        }

        public void ErrorComponents()
        {
        }

        public bool CanExitComponents()
        {
            // Exit is never blocked.
            return true;
        }

        public void Dispose()
        {
            // Closing: the app-close event, then the uploader is stopped and the tracker released.
            Task.Run(async () =>
            {
                await tracker.OnAppClose(uptime.Elapsed);
                await tracker.StopAsync();
            }).Wait();
            tracker.Dispose();
        }
    }
}
