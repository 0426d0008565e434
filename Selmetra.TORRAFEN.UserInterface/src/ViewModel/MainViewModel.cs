/*
 * Main-window view-model that turns device-detection events into display state and drives the
 * progress bar and the download action. Callers use the four OnDevice* methods, each of which sets
 * all four detection flags. Each flag setter updates the detecting text and the image visibility
 * only when it is set to true, so the one flag set to true decides what is shown. The download
 * command resets the home and menu state through ViewModelLocator and then starts the download.
 * Initialize must be given the host grid before the view appears.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.UserInterface.Views;
using GalaSoft.MvvmLight.Command;
using CommunityToolkit.Mvvm.Messaging;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// Bindable state for the main view; most setters store the value and raise PropertyChanged
    /// under the property's literal name, so renaming a property also needs that string changed.
    /// </summary>
    public class MainViewModel : ViewModel
    {
        /// <summary>
        /// Grid that hosts the view; it is set only by Initialize.
        /// </summary>
        private Grid mainGrid;
        private DetectedDeviceInfo deviceInfo;

        /// <summary>
        /// Backing flags for the four detection states. The OnDevice* methods keep at most one of
        /// them true.
        /// </summary>
        private bool deviceDetecting;
        private bool deviceDetected;
        private bool deviceDisconnected;
        private bool deviceNotDetected;

        private Visibility deviceImageVisibility = Visibility.Collapsed;
        /// <summary>
        /// An empty string stored here is read back through DeviceImageSource as this same default
        /// path.
        /// </summary>
        private string deviceImageSource = "/Selmetra.TORRAFEN.UserInterface;component/Images/device_small.png";
        private Visibility deviceDetectingVisibility = Visibility.Collapsed;
        private Visibility progressBarVisibility = Visibility.Hidden;
        private Visibility progressBarCancelButtonVisibility = Visibility.Hidden;

        private string deviceDetectingText = string.Empty;

        /// <summary>
        /// Starting progress is 75 of a maximum of 100, so the bar shows three quarters when first
        /// made visible.
        /// </summary>
        private int progressBarValue = 75;
        private int progressBarMaximum = 100;

        public MainViewModel()
        {
            DownloadActiveCommand = new RelayCommand(DownloadActive);
        }

        public RelayCommand ProgressBarCancelCommand
        { get
            {
                // A new command object is built on every read. Pressing it cancels the download
                // first and then broadcasts the cancel message, so listeners react after the
                // cancel request has been made.
                return new RelayCommand(() =>
                {
                    ViewModelLocator.UserInterfaceControl.DownloadCancel();
                    WeakReferenceMessenger.Default.Send(new ProgressBarCancelButtonPressedMsg());
                });
            }
        }

        public RelayCommand DownloadActiveCommand { get; private set; }

        public Visibility ProgressBarVisibility
        {
            get { return progressBarVisibility; }
            set
            {
                progressBarVisibility = value;
                // Only Hidden also hides the cancel button; Collapsed or Visible leave it as it
                // was.
                if (progressBarVisibility == Visibility.Hidden)
                {
                    ProgressBarCancelButtonVisibility = Visibility.Hidden;
                }
                RaisePropertyChanged("ProgressBarVisibility");
            }
        }

        public Visibility ProgressBarCancelButtonVisibility
        {
            get { return progressBarCancelButtonVisibility; }
            set
            {
                progressBarCancelButtonVisibility = value;
                RaisePropertyChanged("ProgressBarCancelButtonVisibility");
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
            get
            {
                return deviceDetectingText;
            }

            set
            {
                deviceDetectingText = value;
                RaisePropertyChanged("DeviceDetectingText");
            }
        }

        public bool DeviceDetecting
        {
            get
            {
                return deviceDetecting;
            }

            set
            {
                // Setting true blanks the image source, which the getter maps to the default
                // image. It shows the detecting indicator and the translated "DeviceDetecting"
                // text and hides the image. Setting false changes nothing on screen. No change
                // notification is raised for this property itself.
                deviceDetecting = value;
                if (value)
                {
                    DeviceImageSource = "";
                    DeviceDetectingVisibility = Visibility.Visible;
                    DeviceDetectingText = ViewModelLocator.TranslationControl.Translate("DeviceDetecting");
                    DeviceImageVisibility = Visibility.Collapsed;
                }
            }
        }

        public DetectedDeviceInfo DeviceInfo
        {
            get
            {
                return deviceInfo;
            }

            set
            {
                // Only DeviceConnectionDescription is announced as changed, because that computed
                // text depends on this value.
                deviceInfo = value;
                RaisePropertyChanged("DeviceConnectionDescription");
            }
        }

        public string DeviceConnectionDescription
        {
            get
            {
                // Builds space-joined words from connection type, protocol and optional port id;
                // for example a USB device using HTTP with no port gives "Serial HTTP". A null
                // device gives an empty string.
                var segments = new List<string>();

                if (deviceInfo != null)
                {
                    switch (deviceInfo.DeviceIdLegacy.GetConnectionType())
                    {
                        case ConnectionType.USB:
                            segments.Add("Serial");
                            break;

                        case ConnectionType.WiFi:
                            segments.Add("Wireless");
                            break;

                        default:
                            // Any connection type other than USB or WiFi throws instead of
                            // producing text.
                            throw new ArgumentOutOfRangeException();
                    }

                    switch (deviceInfo.DeviceIdLegacy.GetProtocolType())
                    {
                        case ProtocolType.Tcpip:
                            segments.Add("TCP/IP");
                            break;

                        case ProtocolType.Http:
                            segments.Add("HTTP");
                            break;

                        default:
                            // Any protocol other than TCP/IP or HTTP throws as well.
                            throw new ArgumentOutOfRangeException();
                    }

                    var port = deviceInfo.Port;
                    if (port != null)
                    {
                        segments.Add(port.Id);
                    }
                }

                return string.Join(" ", segments);
            }
        }

        public string DeviceImageSource
        {
            get
            {
                // Maps an empty source to the default small device image, so the view always gets
                // a usable path.
                if (deviceImageSource == "")
                {
                    return "/Selmetra.TORRAFEN.UserInterface;component/Images/device_small.png";
                }
                return deviceImageSource;
            }
            set
            {
                deviceImageSource = value;
                RaisePropertyChanged("DeviceImageSource");
            }
        }

        public bool DownloadActiveEnabled
        {
            get
            {
                // Enabled only while the device is ready and the menu is enabled; the download
                // action sets DeviceReady to false, which disables it.
                return ViewModelLocator.MenuStatic.DeviceReady && ViewModelLocator.MenuStatic.MenuEnabled;
            }
            set
            {
                // The assigned value is ignored. Assigning anything only raises the notification
                // so bindings read the computed getter again.
                RaisePropertyChanged("DownloadActiveEnabled");
            }
        }

        public Visibility DeviceImageVisibility
        {
            get
            {
                return deviceImageVisibility;
            }

            set
            {
                deviceImageVisibility = value;
                RaisePropertyChanged("DeviceImageVisibility");
            }
        }

        public Visibility DeviceDetectingVisibility
        {
            get
            {
                return deviceDetectingVisibility;
            }

            set
            {
                deviceDetectingVisibility = value;
                RaisePropertyChanged("DeviceDetectingVisibility");
            }
        }

        public void OnDeviceDetecting()
        {
            // Order matters: DeviceDetecting set to true writes the detecting text. The three
            // flags below are then set to false, which leaves that text untouched.
            DeviceDetecting = true;
            // Clearing the device also refreshes the connection description to an empty string.
            DeviceInfo = null;

            DeviceDetected = false;
            DeviceDisconnected = false;
            NoDeviceDetected = false;
        }

        public void OnNoDeviceDetected()
        {
            DeviceDetecting = false;
            DeviceInfo = null;

            DeviceDetected = false;
            DeviceDisconnected = false;
            NoDeviceDetected = true;
        }

        public void OnDeviceDisconnected()
        {
            DeviceDetecting = false;
            DeviceInfo = null;

            DeviceDetected = false;
            DeviceDisconnected = true;
            NoDeviceDetected = false;
        }

        public void OnDeviceDetected(DetectedDeviceInfo deviceInfo)
        {
            DeviceDetecting = false;
            // DeviceInfo must be assigned before DeviceDetected is set to true, because that
            // setter reads DeviceInfo.Id.Model and would fail on a null device.
            DeviceInfo = deviceInfo;

            DeviceDetected = true;
            DeviceDisconnected = false;
            NoDeviceDetected = false;
        }

        public bool DeviceDetected
        {
            get { return deviceDetected; }
            set
            {
                deviceDetected = value;
                if (value)
                {
                    string safeModel = DeviceInfo.Id.Model;
                    // Upper-cases the listed model suffixes wherever they occur, so a model
                    // containing "124b" is shown with "124B".
                    safeModel = safeModel.Replace("123b", "123B").Replace("124b", "124B").Replace("125b", "125B");
                    // Text is the adjusted model name followed by the translated "DeviceDetected"
                    // phrase, and the device image becomes visible.
                    DeviceDetectingText = safeModel + " " + ViewModelLocator.TranslationControl.Translate("DeviceDetected");
                    DeviceImageVisibility = Visibility.Visible;
                }
            }
        }

        public bool DeviceDisconnected
        {
            get { return deviceDisconnected; }
            set
            {
                deviceDisconnected = value;
                if (value)
                {
                    // Hides the device image and shows the translated disconnected message; the
                    // detecting indicator keeps its current visibility.
                    DeviceDetectingText = ViewModelLocator.TranslationControl.Translate("DeviceDisconnected");
                    DeviceImageVisibility = Visibility.Collapsed;
                }
            }
        }

        public bool NoDeviceDetected
        {
            get { return deviceNotDetected; }
            set
            {
                deviceNotDetected = value;
                if (value)
                {
                    // Same display change as a disconnect, with the translated "DeviceNotDetected"
                    // text.
                    DeviceDetectingText = ViewModelLocator.TranslationControl.Translate("DeviceNotDetected");
                    DeviceImageVisibility = Visibility.Collapsed;
                }
            }
        }

        public string TooltipDownloadActiveText
        {
            // Translated on every read, so the tooltip follows the active translation when the
            // binding refreshes.
            get { return ViewModelLocator.TranslationControl.Translate("TooltipDownloadActive"); }
        }

        public void Initialize(Grid mGrid)
        {
            // A null grid is rejected through the assertion before anything is stored. Each call
            // adds another MainView to the grid's children.
            Assert.NotNull(mGrid, "MainGrid not specified");
            mainGrid = mGrid;
            mainGrid.Children.Add(new MainView());
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        private void DownloadActive()
        {
            // Clears the home-page selection and menu button states, highlights the download
            // button and marks the device not ready before starting the download. The menu is then
            // collapsed.
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ViewModelLocator.MenuStatic.DeselectAllButtons();
            ViewModelLocator.MenuStatic.DownloadActiveForeground = true;
            ViewModelLocator.MenuStatic.DeviceReady = false;
            ViewModelLocator.UserInterfaceControl.DownloadActive();
            ViewModelLocator.MenuStatic.CollapseAll();
        }
    }
}
