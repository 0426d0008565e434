/*
 * The view model drives a remote-control panel. It shows a device picture chosen by device type,
 * displays a screen image supplied from outside, and maps pointer positions on the picture to key
 * identifiers. The mouse commands take the position relative to the Image that raised the event
 * and ask the current key-location object which key lies there; only a press on a real key is
 * forwarded to UserInterfaceControl from ViewModelLocator. Making the panel visible starts remote
 * polling through that object, and hiding it stops polling. Scope-meter screen calls are handed to
 * the static view when one is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using global::Selmetra.TORRAFEN.UserInterface.Views;
using global::Selmetra.TORRAFEN.SubsystemControl.Defines;
using global::Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation;
using global::Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.UserInterface.Components;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class RemoteControlViewModel : ViewModelBase
    {
        private static ILogger log = Logger.GetLogger(Logger.LoggerID.RemoteControl);

        /// <summary>
        /// Passed to StartRemoteControl each time RemoteControlVisibility is set to Visible.
        /// </summary>
        private const int IntervalTime = 1000;

        private Visibility remoteControlVisibility = Visibility.Hidden;

        /// <summary>
        /// Shown as the key text until the first mouse event replaces it with a key identifier's
        /// name.
        /// </summary>
        private string keyPressed = "----";
        private int xpos;
        private int ypos;

        private string imageSource = string.Empty;
        private string imageXX4 = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X4.png";
        private string imageXX2 = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X2.png";
        private string imageXX4MDA = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X4-MDA.png";

        private ISelmetraKeyLocation keyLocation;
        /// <summary>
        /// When non-null this overrides keyLocation in DeviceKeyLocation; setting DeviceType clears
        /// it for XX21, XX40 and XXTI but not for XX_UNKNOWN.
        /// </summary>
        private ISelmetraKeyLocation activeKeyLocation;

        private System.Drawing.Image imageScreen;

        private DeviceType deviceType;

        /// <summary>
        /// Starts non-empty, so DeviceImageSource returns this path instead of ImageSource until it
        /// is set to an empty string.
        /// </summary>
        private string deviceImageSource = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X4-MDA.png";



        public RemoteControlViewModel()
        {

            MouseDownCommand = new RelayCommand<MouseButtonEventArgs>(MouseDown);
            MouseMoveCommand = new RelayCommand<MouseEventArgs>(MouseMove);

            // The DeviceType setter has not run yet, so the key map is built from the enum's
            // default value of deviceType.
            keyLocation = new Selmetra190KeyLocation(deviceType);

        }

        public RelayCommand<MouseButtonEventArgs> MouseDownCommand { get; private set; }
        public RelayCommand<MouseEventArgs> MouseMoveCommand { get; private set; }
        public static RemoteControlView InstanceView { get; set; }

        public DeviceType DeviceType 
        { 
            set 
            { 
                deviceType = value;

                // XX_UNKNOWN clears both the picture and the received screen image. The three
                // known types pick their picture and drop any override key map. A value matching
                // no case leaves ImageSource unchanged.
                switch (deviceType)
                {
                    case DeviceType.XX_UNKNOWN:
                        ImageSource = String.Empty;
                        ImageScreen = null;
                        break;
                    case DeviceType.XX21:
                        ImageSource = imageXX2;
                        activeKeyLocation = null;
                        break;
                    case DeviceType.XX40:
                        ImageSource = imageXX4;
                        activeKeyLocation = null;
                        break;
                    case DeviceType.XXTI:
                        ImageSource = imageXX4MDA;
                        activeKeyLocation = null;
                        break;
                } 

                // Rebuilt after the switch on every assignment, including XX_UNKNOWN, so the
                // default map always follows the current type.
                keyLocation = new Selmetra190KeyLocation(deviceType);
            } 
            get { return deviceType; }
        }

        public ISelmetraKeyLocation  DeviceKeyLocation 
        { 
            set  { activeKeyLocation = value; }
            // Falls back to the map built for the current device type when no override has been
            // assigned.
            get { return (activeKeyLocation == null) ? keyLocation : activeKeyLocation; }
        }


        public string DeviceImageSource
        {
            set {

                deviceImageSource = value;
                RaisePropertyChanged("DeviceImageSource");
            }
            get
            {
                // Only an exact empty string falls back to ImageSource; a null value is returned
                // as null.
                return (deviceImageSource == "") ? ImageSource : deviceImageSource;
            }
        }



        public System.Drawing.Image ImageScreen
        {
            set 
            { 
                imageScreen = value;
                RaisePropertyChanged("ImageScreen"); 
            }
            get { return imageScreen; }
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
                RaisePropertyChanged("ImageSource");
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
                RaisePropertyChanged("KeyPressed");
            }
        }


        public int Xpos
        {
            set
            {
                xpos = value;
                RaisePropertyChanged("Xpos");
            }
            get { return xpos; }
        }

        public int Ypos
        {
            set
            {
                ypos = value;
                RaisePropertyChanged("Ypos");
            }
            get { return ypos; }
        }


        public Visibility RemoteControlVisibility
        {
            set 
            { 
                remoteControlVisibility = value;

                // Start or stop is called on every assignment, even when the value does not
                // change. Hidden and Collapsed both stop polling.
                if (remoteControlVisibility == Visibility.Visible)
                {
                    ViewModelLocator.UserInterfaceControl.StartRemoteControl(IntervalTime);
                }
                else
                {
                    ViewModelLocator.UserInterfaceControl.StopRemoteControl();
                }

                RaisePropertyChanged("RemoteControlVisibility"); 
            }
            get { return remoteControlVisibility; }
        }



        public void ResetScopeMeterScreen()
        {
            // While no view has been registered in the static InstanceView, the call does nothing.
            if (InstanceView != null)
            {
                InstanceView.ResetScopeMeterScreen();
            }
        }

        public void SetScopeMeterScreen(double scopeW, double scopeH, double scopeSX1, double scopeSX2, double scopeSY1, double scopeSY2, double screenW, double screenH)
        {
            if (InstanceView != null)
            {
                InstanceView.SetScopeMeterScreen(scopeW, scopeH, scopeSX1, scopeSX2, scopeSY1, scopeSY2, screenW, screenH);
            }
        }


        public void ShowRemoteControlView()
        {
            // Goes through the property setter so that remote polling starts together with the
            // display.
            RemoteControlVisibility = Visibility.Visible;
        }

        public void UpdateRemoteScreen(System.Drawing.Image image)
        {
            ImageScreen = image;
        }

        ///<summary>
        ///Clean up any resources being used.
        ///</summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }


        private void MouseDown(MouseButtonEventArgs e)
        {
            // The event source is cast to Image, so the command must be bound on an Image element
            // or the cast throws.
            int margin = (int)((Image)e.Source).Margin.Left;
            int width = (int)((Image)e.Source).ActualWidth;
            Point position = e.GetPosition((Image)e.Source);

            Xpos = (int)position.X;
            Ypos = (int)position.Y;

            // Reads the fields the Xpos and Ypos setters just assigned, and passes the rendered
            // width of the image with the point.
            SelmetraKeyID key = DeviceKeyLocation.CheckKeyPressed(xpos, ypos, width);
           
            KeyPressed = key.ToString();

            // NONE means the point is over no key; only real keys reach UserInterfaceControl and
            // get a log line.
            if (key != SelmetraKeyID.NONE)
            {
                ViewModelLocator.UserInterfaceControl.RemoteKeyPressed(key);
                
                // keyPressed holds the same key.ToString() text that was just published.
                log.Debug("User key pressed: " + keyPressed);

            }
            else
            {
                log.Debug("No key pressed");
            }

        }


        /// <summary>
        /// Runs the same hit test as MouseDown but forwards nothing; it only updates the position
        /// and key text and picks the cursor.
        /// </summary>
        private void MouseMove(MouseEventArgs e)
        {
            Image image = (Image)e.Source;
            int margin = (int)image.Margin.Left;
            int width = (int)((Image)e.Source).ActualWidth;
            Point position = e.GetPosition((Image)e.Source);

            Xpos = (int)position.X;
            Ypos = (int)position.Y;

            SelmetraKeyID key = DeviceKeyLocation.CheckKeyPressed(xpos, ypos, width);

            KeyPressed = key.ToString();

            // A hand cursor shows that the pointer is over a key that MouseDown would forward.
            image.Cursor = (key != SelmetraKeyID.NONE) ? Cursors.Hand : Cursors.Arrow;

        }

    }
}
