/*
 * Holds the main window's device status and download progress for binding, and hosts the main view
 * once Initialize receives the root grid. The four device-state setters act only when set to true,
 * rewriting the status text and the device image visibility; setting one to false just stores it
 * and raises nothing. Hiding the progress bar also hides the download cancel button. The two
 * commands forward download start and cancel to the user interface control, and DownloadActive
 * first resets selection and menu state.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.UserInterface.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// This class contains properties and commands for Main Page.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private Grid mainGrid;
        private bool deviceDetecting;
        private bool deviceDetected;
        private bool deviceDisconnected;
        private bool deviceNotDetected;

        private Visibility progressBarVisibility = Visibility.Hidden;
        private Visibility downloadCancelVisibility = Visibility.Hidden;

        private string deviceDetectingText = string.Empty;
        private int progressBarValue = 75;
        private int progressBarMaximum = 100;

        private Visibility deviceImageVisibility = Visibility.Collapsed;
        /// <summary>
        /// Path also returned whenever the stored source is empty; see the DeviceImageSource
        /// getter.
        /// </summary>
        private string deviceImageSource = "/Selmetra.TORRAFEN.UserInterface;component/Images/device_small.png";
        private Visibility deviceDetectingVisibility = Visibility.Collapsed;

        private Brush selmetraYellow = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFC20E");

        /// <summary>
        /// Constructor, used to initialize MainViewModel.
        /// </summary>
        public MainViewModel()
        {
            DownloadCancelCommand = new RelayCommand(DownloadCancel);
            DownloadActiveCommand = new RelayCommand(DownloadActive);
        }

        public RelayCommand DownloadCancelCommand { get; private set; }
        public RelayCommand DownloadActiveCommand { get; private set; }

        public Visibility ProgressBarVisibility
        {
            get { return progressBarVisibility; }
            set
            {
                progressBarVisibility = value;
                // Only Hidden also hides the cancel button. Collapsed and Visible leave it as it
                // is.
                if (progressBarVisibility == Visibility.Hidden)
                {
                    DownloadCancelVisibility = Visibility.Hidden;
                }
                RaisePropertyChanged("ProgressBarVisibility");
            }
        }

        public Visibility DownloadCancelVisibility
        {
            get { return downloadCancelVisibility; }
            set
            {
                downloadCancelVisibility = value;
                RaisePropertyChanged("DownloadCancelVisibility");
            }
        }

        public int ProgressBarMaximum
        {
            get { return progressBarMaximum; }
            set
            {
                progressBarMaximum = value;
                RaisePropertyChanged("ProgressBarMaximum");
            }
        }

        public int ProgressBarValue
        {
            get { return progressBarValue; }
            set
            {
                progressBarValue = value;
                RaisePropertyChanged("ProgressBarValue");
            }
        }

        public string DeviceDetectingText
        {
            get { return deviceDetectingText; }
            set
            {
                deviceDetectingText = value;
                RaisePropertyChanged("DeviceDetectingText");
            }
        }

        public bool DeviceDetecting
        {
            get { return deviceDetecting; }
            set {
                deviceDetecting = value;
                // Clearing the source makes the getter fall back to the default image path, and
                // the image stays collapsed while detection text is shown.
                if (value == true)
                {
                    DeviceImageSource = "";
                    DeviceDetectingVisibility = Visibility.Visible;
                    DeviceDetectingText = ViewModelLocator.TranslationControl.Translate("DeviceDetecting");
                    DeviceImageVisibility = Visibility.Collapsed;
                }
            }
        }

        public string DeviceImageSource
        {
            get
            {
                // An empty source, as set by DeviceDetecting, falls back to the default device
                // image.
                if (deviceImageSource == "")
                    return "/Selmetra.TORRAFEN.UserInterface;component/Images/device_small.png";
                return deviceImageSource;
            }
            set {
                deviceImageSource = value;
                RaisePropertyChanged("DeviceImageSource");
            }
        }

        public Visibility DeviceImageVisibility
        {
            get { return deviceImageVisibility; }
            set {
                deviceImageVisibility = value;
                RaisePropertyChanged("DeviceImageVisibility");
            }
        }

        public Visibility DeviceDetectingVisibility
        {
            get { return deviceDetectingVisibility; }
            set {
                deviceDetectingVisibility = value;
                RaisePropertyChanged("DeviceDetectingVisibility");
            }
        }

        public bool DeviceDetected
        {
            get { return deviceDetected; }
            set {
                deviceDetected = value;
                // Shows the image again after DeviceDetecting collapsed it; the image source
                // itself is left as it is.
                if (value == true)
                {
                    DeviceDetectingText = ViewModelLocator.TranslationControl.Translate("DeviceDetected");
                    DeviceImageVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// when the device is disconnect without a detach notification
        /// </summary>
        public bool DeviceDisconnected
        {
            get { return deviceDisconnected; }
            set
            {
                deviceDisconnected = value;
                // Status text and image change only on true; setting false just stores the flag.
                if (value == true)
                {
                    DeviceDetectingText = ViewModelLocator.TranslationControl.Translate("DeviceDisconnected");
                    DeviceImageVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// when the device is waiting for device and device is not detected
        /// </summary>
        public bool NoDeviceDetected
        {
            get { return deviceNotDetected; }
            set
            {
                deviceNotDetected = value;
                // Same pattern as DeviceDisconnected, with the not-detected text.
                if (value == true)
                {
                    DeviceDetectingText = ViewModelLocator.TranslationControl.Translate("DeviceNotDetected");
                    DeviceImageVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Initialize the MainViewModel.
        /// </summary>
        /// <param name="mainGrid">main panel to be loaded</param>
        public void Initialize(Grid mainGrid)
        {
            // The grid is required. Each call adds another MainView to its children, so calling it
            // twice shows two views.
            Assert.NotNull(mainGrid, "MainGrid not specified");
            this.mainGrid = mainGrid;
            this.mainGrid.Children.Add(new MainView());
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Cancel downloading of previously selected snapshots
        /// </summary>
        private void DownloadCancel()
        {
            ViewModelLocator.UserInterfaceControl.DownloadCancel();
        }

        /// <summary>
        /// Initiate downloading of snapshots
        /// </summary>
        private void DownloadActive()
        {      
            // The download starts only after the home page selection and the last active menu
            // button have been reset, the download button recoloured and the device marked not
            // ready. The menus are collapsed last.
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ViewModelLocator.MenuStatic.ResetLastActiveButton();
            ViewModelLocator.MenuStatic.DownloadActiveForeground = selmetraYellow;
            ViewModelLocator.MenuStatic.DeviceReady = false;
            ViewModelLocator.UserInterfaceControl.DownloadActive();
            ViewModelLocator.MenuStatic.CollapseAll();
        }
    }
}
