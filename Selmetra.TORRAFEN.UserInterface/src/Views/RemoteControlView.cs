/*
 * Lays out a scaled scope picture (image190XXX) and a screen overlay (ImageScreen) inside a
 * canvas. SetScopeMeterScreen records the picture's native size and the screen's corner
 * coordinates within it, and canvas resizes record the canvas size. Both then call
 * UpdateScreenLocation. That method fits the picture to the canvas at a fixed aspect ratio,
 * centers it horizontally and maps the screen rectangle with the same scale. The constructor
 * registers this view with RemoteControlViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using Selmetra.TORRAFEN.UserInterface.Views;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces;
using Selmetra.TORRAFEN.UserInterface.Utils;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for RemoteControlView.xaml
    /// </summary>
    public partial class RemoteControlView : UserControl
    {
        /// <summary>
        /// All sizes start at 0; until SetScopeMeterScreen runs, a resize divides by a zero scope
        /// height, so computed sizes are not finite.
        /// </summary>
        double _scopeWidth = 0;
        double _scopeHeight = 0;
        double _screenWidth = 0;
        double _screenHeight = 0;
        double _scopeScreenPosX = 0;
        double _scopeScreenPosY = 0;
        double _mainCanvasWidth = 0;
        double _mainCanvasHeight = 0;

        private double ScopeWidth
        {
            get { return _scopeWidth; }
            set { _scopeWidth = value; }
        }

        private double ScopeHeight
        {
            get{return _scopeHeight;}
            set { _scopeHeight = value; }
        }

        private double ScreenWidth
        {
            get { return _screenWidth; }
            set { _screenWidth = value; }
        }

        private double ScreenHeight
        {
            get { return _screenHeight; }
            set { _screenHeight = value; }
        }

        private double ScopeScreenPosX
        {
            get { return _scopeScreenPosX; }
            set { _scopeScreenPosX = value; }
        }

        private double ScopeScreenPosY
        {
            get { return _scopeScreenPosY; }
            set { _scopeScreenPosY = value; }
        }


        public RemoteControlView()
        {
            InitializeComponent();
            RemoteControlViewModel.InstanceView = this;
        }

        /* Methods*/


        private void MainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _mainCanvasWidth = e.NewSize.Width;
            _mainCanvasHeight = e.NewSize.Height;
            UpdateScreenLocation();         

        }

        private void UpdateScreenLocation()
        {
            double resizedHeight = _mainCanvasHeight;
            // Fits by height first. Example: a canvas of 800 by 400 and a scope of 600 by 400 give
            // scale 1 and width 600, which fits.
            double scale = _mainCanvasHeight / ScopeHeight;
            double resizedWidth = scale * ScopeWidth;

            // Too wide, so it refits by width. With a canvas of 300 by 400 and the same scope,
            // scale becomes 0.5 and the image 300 by 200. Its top is never set here.
            if (resizedWidth > _mainCanvasWidth)
            {
                resizedWidth = _mainCanvasWidth;
                scale = _mainCanvasWidth / ScopeWidth;
                resizedHeight = scale * ScopeHeight;
            }

            image190XXX.Width = resizedWidth;
            image190XXX.Height = resizedHeight;

            //Center the image in the canvas
            double xpos = _mainCanvasWidth / 2 - resizedWidth / 2;
            // Horizontal centering only: a canvas 800 wide and an image 600 wide give xpos 100.
            Canvas.SetLeft(image190XXX, xpos);


            // The overlay uses the image's scale and left offset so it tracks the pictured screen.
            // Y assumes the image top is 0. The -2, +1 and +4 pixel adjustments are added after
            // scaling, so they stay constant at any size.
            double scopeScreenCoordX = xpos + scale * ScopeScreenPosX;
            double scopeScreenCoordY = 0 + scale * ScopeScreenPosY - 2;
            double scopeScreenCoordWidth = scale * ScreenWidth + 1;
            double scopeScreenCoordHeight = scale * ScreenHeight + 4;

            Canvas.SetLeft(ImageScreen, scopeScreenCoordX);
            Canvas.SetTop(ImageScreen, scopeScreenCoordY);
            ImageScreen.Width = scopeScreenCoordWidth;
            ImageScreen.Height = scopeScreenCoordHeight;
            
       
        }

        public void SetScopeMeterScreen(double scopeImageWidth, double scopeImageHeight , double screenPosX , double screenPosY, double screenPosX1, double screenPosY1)
        {

            ScopeWidth = scopeImageWidth;
            ScopeHeight = scopeImageHeight;
            ScopeScreenPosX = screenPosX;
            ScopeScreenPosY = screenPosY;
            // The last two arguments are the screen's opposite corner, so the size is a
            // difference: corners (50,40) and (250,190) give a 200 by 150 screen.
            ScreenWidth = screenPosX1 - screenPosX;
            ScreenHeight = screenPosY1 - screenPosY;

            UpdateScreenLocation();
        }
    }
}
