/*
 * Shows the database file size as a tooltip on the maintenance button each time the mouse enters
 * it. The size is requested by message, scaled to a readable unit and written to the button's
 * ToolTip, and any failure is logged without changing the tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using GalaSoft.MvvmLight.Threading;

namespace Selmetra.TORRAFEN.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : UserControl
    {
        readonly ILogger log = Log.ForContext<ConfigurationView>();

        /// <summary>
        /// ConfigurationView
        /// </summary>
        public ConfigurationView()
        {
            InitializeComponent();
            // Translation runs on maingrid once the XAML elements exist, so it must come after
            // InitializeComponent.
            ViewModelLocator.TranslationControl.Translate(maingrid);
        }

        private void RunDbMaintenanceButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Asks for the size synchronously on every hover; a request that gets no response
                // throws and is logged below.
                double byteCount = CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new GetDatabaseFileSizeReqMsg()).Response;
                // The loop divides by 1024 until the value drops below 1024 or the largest unit is
                // reached, so 1572864 bytes becomes 1536 KB, then 1.5 MB, and sizes beyond the TB
                // range stay in TB.
                var suf = new[] { "B", "KB", "MB", "GB", "TB" };
                int place = 0;
                while (byteCount >= 1024.0 && place < suf.Length - 1)
                {
                    ++place;
                    byteCount /= 1024.0;
                }
                // The format shows at most one decimal place, so 1536.0 KB would show as "1536 KB"
                // and 1.25 MB as roughly "1.3 MB".
                var s = $"{byteCount:0.#} {suf[place]}";
                this.RunDbMaintenanceButton.ToolTip = s;
            }
            catch (Exception ex)
            {
                log.Error(ex, "db file size tooltip");
            }
        }
    }
}
