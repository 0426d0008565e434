/*
 * Flashes a grid for about one second by toggling its visibility from a background task, then
 * restores the visibility it had before.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    class Blinker
    {
        /// <summary>
        /// Declared async void, so callers cannot await the flash and it keeps running after Run
        /// returns.
        /// </summary>
        public static async void Run(Grid grid)
        {
            TimeSpan span = TimeSpan.FromMilliseconds(1000);

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var orig = grid.Visibility;
            await Task.Run(() =>
            {
                // Starts false, so the first toggle hides the grid.
                bool visible = false;

                while (stopwatch.Elapsed < span)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {                        
                        grid.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                        visible = !visible;
                    });
                    System.Threading.Thread.Sleep(100);
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    grid.Visibility = orig;
                });
            });
        }
    }
}
