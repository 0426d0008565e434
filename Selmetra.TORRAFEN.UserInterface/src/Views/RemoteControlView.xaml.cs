/*
 * Sizes and centres a device image on a canvas and lays a screen image over it so the overlay
 * stays aligned at any canvas size. Scope size, screen size and screen corner positions come from
 * properties that fall back to built-in constants while their backing field holds a sentinel: 0
 * for sizes, -1 for positions. The constructor stores the view in the static
 * RemoteControlViewModel.InstanceView. Canvas resizes, SetScopeMeterScreen and
 * ResetScopeMeterScreen all end in UpdateScreenLocation, which rebuilds the layout from the stored
 * canvas size and the current properties.
 */
namespace Selmetra.TORRAFEN.UserInterface.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RemoteControlView.xaml
    /// </summary>
    public partial class RemoteControlView
    {
        /// <summary>
        /// A value of -1 means unset, so the getters return X1, X2, Y1 or Y2 instead; -1 cannot be
        /// kept as a real position.
        /// </summary>
        private double scopeScreenPosX = -1;
        private double scopeScreenPosX1 = -1;
        private double scopeScreenPosY = -1;
        private double scopeScreenPosY1 = -1;

        /// <summary>
        /// X1, Y1 is the left upper corner of the Screen for the original the 190XXX Image.
        /// </summary>
        private const double X1 = 138;
        private const double Y1 = 105;

        /// <summary>
        /// X2, Y2 is the right lower corner of Screen for the original the 190XXX Image.
        /// </summary>
        private const double X2 = 405;
        private const double Y2 = 306;


        /// <summary>
        /// Default scope image size, used while ScopeWidth or ScopeHeight is 0. The default screen
        /// size below matches the corners: X2 - X1 = 267 and Y2 - Y1 = 201.
        /// </summary>
        private const double OriginalScopeWidth = 486;
        private const double OriginalScopeHeight = 602;

        /// <summary>
        /// Screen dimensions for the 190XXX Image
        /// </summary>
        private const double OriginalScreenWidth = 267;
        private const double OriginalScreenHeight = 201;

        /// <summary>
        /// Filled only by MainCanvas_SizeChanged; until then both are 0 and UpdateScreenLocation
        /// produces zero sizes.
        /// </summary>
        private double mainCanvasWidth;
        private double mainCanvasHeight;

        private double scopeWidth;
        private double scopeHeight;
        private double screenWidth;
        private double screenHeight;

        /// <summary>
        /// A stored 0 counts as unset, so assigning 0 brings back the default; the other three size
        /// properties follow the same rule.
        /// </summary>
        public double ScopeWidth 
        {
            get
            {
                if (scopeWidth == 0)
                {
                    return OriginalScopeWidth;
                }

                return scopeWidth;
            }
            set { scopeWidth = value; }
        }

        public double ScopeHeight
        {
            get
            {
                if (scopeHeight == 0)
                {
                    return OriginalScopeHeight;
                }
                return scopeHeight;
            }
            set { scopeHeight = value; }
        }

        public double ScreenWidth
        {
            get
            {
                if (screenWidth == 0)
                {
                    return OriginalScreenWidth;
                }
                return screenWidth;
            }
            set { screenWidth = value; }
        }

        public double ScreenHeight
        {
            get
            {
                if (screenHeight == 0)
                {
                    return OriginalScreenHeight;
                }
                return screenHeight;
            }
            set { screenHeight = value; }
        }

        public double ScopeScreenPosX
        {
            get
            {
                if (scopeScreenPosX == -1)
                {
                    return X1;
                }
                return scopeScreenPosX;
            }
            set { scopeScreenPosX = value; }
        }
        public double ScopeScreenPosX1
        {
            get
            {
                if (scopeScreenPosX1 == -1)
                {
                    return X2;
                }
                return scopeScreenPosX1;
            }
            set { scopeScreenPosX1 = value; }
        }
        public double ScopeScreenPosY
        {
            get
            {
                if (scopeScreenPosY == -1)
                {
                    return Y1;
                }
                return scopeScreenPosY;
            }
            set { scopeScreenPosY = value; }
        }
        public double ScopeScreenPosY1
        {
            get
            {
                if (scopeScreenPosY1 == -1)
                {
                    return Y2;
                }
                return scopeScreenPosY1;
            }
            set { scopeScreenPosY1 = value; }
        }

        public RemoteControlView()
        {
            this.InitializeComponent();
            // Each new view overwrites the static reference, so it always points at the most
            // recently constructed one.
            ViewModel.RemoteControlViewModel.InstanceView = this;
        }

        private void MainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mainCanvasWidth = e.NewSize.Width;
            mainCanvasHeight = e.NewSize.Height;
           UpdateScreenLocation();
        }

        public void UpdateScreenLocation()
        {
            //Calculate scaleFactor and width and height of the 190XXX image
            double height = mainCanvasHeight;
            // Fit to the canvas height first, then fall back to the width if the result is too
            // wide. Defaults on a 300x800 canvas: scale 800/602 ≈ 1.329 gives width ≈ 646 > 300,
            // so width becomes 300, scale 300/486 ≈ 0.617 and height ≈ 371.6.
            double scaleFactor = mainCanvasHeight / ScopeHeight;
            double width = scaleFactor * ScopeWidth;
            if (width > mainCanvasWidth)
            {
                width = mainCanvasWidth;
                scaleFactor = mainCanvasWidth /ScopeWidth;
                height = scaleFactor * ScopeHeight;
            }

            image190XXX.Width = width;
            image190XXX.Height = height;

            //Calculate location of 190XXX Image left edge in canvas
            double image190XXXLeftInCanvas = (mainCanvasWidth / 2) - (width / 2);
            Canvas.SetLeft(image190XXX, image190XXXLeftInCanvas);

            //Calculate screen x and y position in canvas based on image height and scaleFactor
            double screenLeftInCanvas = image190XXXLeftInCanvas + (scaleFactor * ScopeScreenPosX);
            // By precedence the 2 is subtracted after scaling, giving a fixed two-pixel upward
            // shift at any scale. The top is measured from the canvas origin, not centred like the
            // left edge.
            double screenTopInCanvas = 0 + (scaleFactor * ScopeScreenPosY-2);
            Canvas.SetLeft(ImageScreen, screenLeftInCanvas);
            Canvas.SetTop(ImageScreen, screenTopInCanvas);

            // The +1 and +4 are fixed pixel additions that do not scale with the image.
            ImageScreen.Width = scaleFactor*ScreenWidth + 1;
            ImageScreen.Height = scaleFactor*ScreenHeight + 4;
        }

        /// <summary>
        /// Setting every field back to its sentinel makes each getter return its constant again
        /// before the layout is recalculated.
        /// </summary>
        public void ResetScopeMeterScreen()
        {
            ScopeWidth = 0; 
            ScopeHeight = 0;
            ScopeScreenPosX = -1;
            ScopeScreenPosX1 = -1;
            ScopeScreenPosY = -1;
            ScopeScreenPosY1 = -1;
            ScreenWidth = 0;
            ScreenHeight = 0;
            UpdateScreenLocation();
        }

        public void SetScopeMeterScreen(double scopeW, double scopeH, double scopeSX1, double scopeSX2, double scopeSY1, double scopeSY2, double screenW, double screenH)
        {
            ScopeWidth = scopeW;
            ScopeHeight = scopeH;
            ScopeScreenPosX = scopeSX1;
            ScopeScreenPosX1 = scopeSX2;
            ScopeScreenPosY = scopeSY1;
            ScopeScreenPosY1 = scopeSY2;
            // The screen size comes from the corner positions read back through the getters, so a
            // -1 corner falls back to its default. For example, 138 and 405 give 267.
            ScreenWidth = ScopeScreenPosX1 - ScopeScreenPosX;
            ScreenHeight = ScopeScreenPosY1 - ScopeScreenPosY;
            UpdateScreenLocation();
        }
    }
}
