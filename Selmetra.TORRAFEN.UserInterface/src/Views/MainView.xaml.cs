/*
 * Main view code-behind whose button collapses the first grid column to zero width and restores it
 * on the next click, keeping the column's rendered width in a field between clicks.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Pixel width of the first column, saved and assigned only on the collapsing click.
        /// </summary>
        private GridLength colWidth;

        public MainView()
        {
            InitializeComponent();
        }

        private void ButtonVertical_Click(object sender, RoutedEventArgs e)
        {
            ColumnDefinition colFirstDef = mainGrid.ColumnDefinitions[0];
            if (colFirstDef.Width.Value > 0)
            {
                double gridActualWidth = colFirstDef.ActualWidth;
                this.colWidth = new GridLength(gridActualWidth);
		        colFirstDef.Width = new GridLength(0);
                ((Button)sender).Content = "4";
            }
	        else
            {
                colFirstDef.Width = this.colWidth;
                ((Button)sender).Content = "3";
            }
        }
    }
}
