/*
 * Drives a remote-control panel that shows a picture of the connected device and turns mouse
 * positions on that picture into key presses. Setting DeviceType picks the picture and builds a
 * key-location map for that type, and DeviceKeyLocation returns that map unless another one has
 * been assigned. Clicks forward a hit key through RemoteKeyPressed, while moves only update the
 * readout and the cursor. Showing the panel starts periodic remote control and hiding it stops it,
 * and frames pushed through UpdateRemoteScreen are exposed as ImageScreen.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Input;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Point = System.Windows.Point;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class RemoteControlViewModel : ViewModelBase
    {
        private readonly ILogger log = Log.ForContext<RemoteControlViewModel>();

        /// <summary>
        /// Interval passed to StartRemoteControl whenever the panel is made visible.
        /// </summary>
        private const int IntervalTime = 1000;
        private int xpos;
        private int ypos;
        private Visibility remoteControlVisibility = Visibility.Hidden;
        private ISelmetraKeyLocation keyLocation;
        /// <summary>
        /// Optional override for the key map: while non-null, DeviceKeyLocation returns it instead
        /// of keyLocation, and selecting any listed device type clears it.
        /// </summary>
        private ISelmetraKeyLocation activeKeyLocation;
        /// <summary>
        /// Shown in the key readout until the first hit test replaces it with a key name.
        /// </summary>
        private string keyPressed = "----";
        private string imageSource = string.Empty;
        private Image imageScreen;
        private DeviceTypeHashLegacy deviceType;

        private string image2X4 = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-XX4.png";

        private string image2X2 = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X2.png";

        private string imageXX2_Series3 = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-XX2-Series3.png";

        private string imageXX4_Series3 = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-XX4-Series3.png";

        private string imageXX4MDA = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X4-MDA.png";

        /// <summary>
        /// Starts with the same path as imageXX4MDA, so DeviceImageSourceOrNull returns it and only
        /// falls back to ImageSource once it is set blank.
        /// </summary>
        private string deviceImageSource = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X4-MDA.png";

        /// <summary>
        /// Screen coordinates that ResetScopeMeterScreen passes after the image size when isSeries3
        /// is false; the series3 set below is used when it is true.
        /// </summary>
        private const double series2_X = 138;
        private const double series2_Y = 105;
        private const double series2_X1 = 405;
        private const double series2_Y1 = 306;

        private const double series3_X = 79;
        private const double series3_Y = 87;
        private const double series3_X1 = 405;
        private const double series3_Y1 = 308;

        private const double scopeImageWidth = 486;
        private const double scopeImageHeight = 602;

        /// <summary>
        /// Static, so every instance forwards screen-layout calls to the same view; while it is
        /// null those calls do nothing.
        /// </summary>
        public static RemoteControlView InstanceView { get; set; }

        public RelayCommand<MouseButtonEventArgs> MouseDownCommand { get; private set; }

        public RelayCommand<MouseEventArgs> MouseMoveCommand { get; private set; }

        public RemoteControlViewModel()
        {
            MouseDownCommand = new RelayCommand<MouseButtonEventArgs>(MouseDown);
            MouseMoveCommand = new RelayCommand<MouseEventArgs>(MouseMove);
        }
        public DeviceTypeHashLegacy DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
                // Each listed type swaps the picture and drops any overriding key map; enum values
                // not listed leave ImageSource unchanged.
                switch (deviceType)
                {
                    // Clears the picture and the remote screen frame but keeps activeKeyLocation.
                    case DeviceTypeHashLegacy.Unknown:
                        ImageSource = string.Empty;
                        ImageScreen = null;
                        break;
                    case DeviceTypeHashLegacy.Selmetra190_VoltScope_2X2:
                        ImageSource = image2X2;
                        activeKeyLocation = null;
                        break;
                    case DeviceTypeHashLegacy.Selmetra190_VoltScope_2X4:
                        ImageSource = image2X4;
                        activeKeyLocation = null;
                        break;
                    case DeviceTypeHashLegacy.Selmetra190_XXII_AD2:
                        ImageSource = imageXX2_Series3;
                        activeKeyLocation = null;
                        break;
                    case DeviceTypeHashLegacy.Selmetra190_XXIV_AD6:
                        ImageSource = imageXX4_Series3;
                        activeKeyLocation = null;
                        break;
                    case DeviceTypeHashLegacy.Selmetra190_MDA_AD5:
                        ImageSource = imageXX4MDA;
                        activeKeyLocation = null;
                        break;
                }
                // Runs for every value, Unknown included, so the default key map always follows
                // the latest device type.
                keyLocation = new Selmetra190KeyLocation(deviceType);
            }
        }

        public ISelmetraKeyLocation DeviceKeyLocation
        {
            // Both mouse handlers hit-test through this getter, so an assigned override wins until
            // the next DeviceType change clears it.
            get { return activeKeyLocation != null ? activeKeyLocation : keyLocation; }
            set { activeKeyLocation = value; }
        }

        public string DeviceImageSourceOrNull
        {
            get
            {
                string ValidOrNull(string path)
                {
                    return !string.IsNullOrWhiteSpace(path) ? path : null;
                }
                // Null, empty and whitespace paths all count as missing; with DeviceImageSource
                // blank and a 2X2 device selected the result is the image2X2 path, and it is null
                // when both are blank.
                return ValidOrNull(DeviceImageSource) ?? ValidOrNull(ImageSource);
            }
        }

        public string DeviceImageSource
        {
            get
            {
                return deviceImageSource;
            }
            set
            {
                deviceImageSource = value;
                RaisePropertyChanged(nameof(DeviceImageSource));
                // The derived property depends on this value, so its bindings are told to re-read
                // as well.
                RaisePropertyChanged(nameof(DeviceImageSourceOrNull));
            }
        }

        public Image ImageScreen
        {
            get
            {
                return imageScreen;
            }
            set
            {
                imageScreen = value;
                RaisePropertyChanged(nameof(ImageScreen));
            }
        }

        public string ImageSource
        {
            get
            {
                return imageSource;
            }
            set
            {
                imageSource = value;
                RaisePropertyChanged(nameof(ImageSource));
            }
        }

        public string KeyPressed
        {
            get
            {
                return keyPressed;
            }
            set
            {
                keyPressed = value;
                RaisePropertyChanged(nameof(KeyPressed));
            }
        }

        public int Xpos
        {
            get
            {
                return xpos;
            }
            set
            {
                xpos = value;
                RaisePropertyChanged(nameof(Xpos));
            }
        }

        public int Ypos
        {
            get
            {
                return ypos;
            }
            set
            {
                ypos = value;
                RaisePropertyChanged(nameof(Ypos));
            }
        }

        public Visibility RemoteControlVisibility {
            get
            {
                return remoteControlVisibility;
            }
            set
            {
                // Every assignment calls start or stop, even when the value is unchanged; both
                // Hidden and Collapsed stop remote control.
                remoteControlVisibility = value;
                if (remoteControlVisibility == Visibility.Visible)
                    ViewModelLocator.UserInterfaceControl.StartRemoteControl(IntervalTime);
                else
                    ViewModelLocator.UserInterfaceControl.StopRemoteControl();
                RaisePropertyChanged(nameof(RemoteControlVisibility));
            }
        }
        public void ResetScopeMeterScreen(bool isSeries3)
        {
            // Both branches pass the same image size and differ only in the four screen
            // coordinates.
            if (isSeries3)
                InstanceView?.SetScopeMeterScreen(scopeImageWidth, scopeImageHeight, series3_X, series3_Y, series3_X1, series3_Y1);
            else
                InstanceView?.SetScopeMeterScreen(scopeImageWidth, scopeImageHeight, series2_X, series2_Y, series2_X1, series2_Y1);
        }

        public void SetScopeMeterScreen(double scopeW, double scopeH, double scopeSX1, double scopeSX2, double scopeSY1, double scopeSY2)
        {
            InstanceView?.SetScopeMeterScreen(scopeW, scopeH, scopeSX1, scopeSX2, scopeSY1, scopeSY2);
        }

        public void ShowRemoteControlView()
        {
            // Goes through the property setter, so it also starts remote control.
            RemoteControlVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Update remote control display screen.
        /// </summary>
        /// <param name="image">remote control image</param>
        public void UpdateRemoteScreen(Image image)
        {
            ImageScreen = image;
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        private void MouseDown(MouseButtonEventArgs e)
        {
            // Assumes the event source is a WPF Image; any other element makes the cast throw.
            var imageMargin = ((System.Windows.Controls.Image)e.Source).Margin;
            var imageWidth = (int)(((System.Windows.Controls.Image)e.Source).ActualWidth);

            // The position is relative to the image and cast to int, so (120.7, 45.2) becomes Xpos
            // 120 and Ypos 45.
            var position = e.GetPosition((System.Windows.Controls.Image)e.Source);
            Xpos = (int)position.X;
            Ypos = (int)position.Y;

            // Reads the fields just assigned through Xpos and Ypos, together with the image's
            // rendered width.
            SelmetraKeyID key = DeviceKeyLocation.CheckKeyPressed(xpos, ypos, imageWidth);
            KeyPressed = key.ToString();
            // A miss shows "NONE" in the readout and is only logged; nothing is forwarded.
            if (key != SelmetraKeyID.NONE)
            {
                ViewModelLocator.UserInterfaceControl.RemoteKeyPressed(key);
                // keyPressed already holds the new key name because KeyPressed was set above.
                log.Debug("User key pressed: " + keyPressed);
            }
            else
            {
                log.Debug("No key pressed");
            }
        }

        private void MouseMove(MouseEventArgs e)
        {
            var source = ((System.Windows.Controls.Image)e.Source);
            var imageMargin = source.Margin;
            var imageWidth = (int)(((System.Windows.Controls.Image)e.Source).ActualWidth);

            var position = e.GetPosition((System.Windows.Controls.Image)e.Source);
            Xpos = (int)position.X;
            Ypos = (int)position.Y;

            // Same hit test as MouseDown, but nothing is sent, so the readout follows the key
            // under the pointer while hovering.
            SelmetraKeyID key = DeviceKeyLocation.CheckKeyPressed(xpos, ypos, imageWidth);
            KeyPressed = key.ToString();
            // Hand cursor over any key, arrow elsewhere.
            source.Cursor = key != SelmetraKeyID.NONE ? Cursors.Hand : Cursors.Arrow;
        }
    }
}
