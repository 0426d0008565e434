namespace Selmetra.TORRAFEN.Applications.MvvmApplication
{
    /// <summary>
    /// The main window: the user interface subsystem fills its grid.
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = AppSettings.AppSettings.AppGuiName;
        }

        public System.Windows.Controls.Grid MainGrid => mainGrid;
    }
}
