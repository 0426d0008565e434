/*
 * Consent dialog model for usage tracking. It shows a short translated message, and MoreCommand
 * can swap in a detailed list of the collected data. GetConsent sets the result to Unknown and
 * blocks on a ManualResetEvent until AgreeCommand or DisagreeCommand stores Yes or No and signals
 * it. A further command opens a translated privacy-policy link.
 */
using Selmetra.TORRAFEN.Tracking;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Threading;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class TrackingConsentViewModel : ViewModel
    {
        #region Members

        /// <summary>
        /// Written by the Agree and Disagree commands before they signal, and read by GetConsent
        /// after it wakes.
        /// </summary>
        private TrackingConsent result;
        private string message;
        /// <summary>
        /// Starts true, and MoreCommand sets it false once the detailed text is shown.
        /// </summary>
        private bool isMoreVisible;

        public string TrackingConsentMore { get => Translate(nameof(TrackingConsentMore)); }        

        readonly ManualResetEvent finished = new ManualResetEvent(false);

        #endregion

        [SuppressMessage("ReSharper", "LocalizableElement")]
        public TrackingConsentViewModel()
        {
            message = Translate("TrackingConsentMessage");
            isMoreVisible = true;
        }

        public string Message
        {
            get => message;
            set => Set(ref message, value);
        }

        public bool IsMoreVisible
        {
            get => isMoreVisible;
            set => Set(ref isMoreVisible, value);
        }

        public RelayCommand AgreeCommand => new RelayCommand(() =>
        {
            result = TrackingConsent.Yes;
            finished.Set();
        });

        public RelayCommand DisagreeCommand => new RelayCommand(() =>
        {
            result = TrackingConsent.No;
            finished.Set();
        });

        public RelayCommand MoreCommand => new RelayCommand(() =>
        {
            IsMoreVisible = false;
            // The detailed text begins with the same short message, so the original wording stays
            // at the top.
            Message = GetDetailed();
        });

        /// <summary>
        /// Alternates translated paragraphs with literal bullet lines, separated by blank lines.
        /// The bullet lines are fixed text, not translation keys.
        /// </summary>
        private string GetDetailed()
        {
            var sb = new StringBuilder();
            sb.AppendLine(Translate("TrackingConsentMessage"));
            sb.AppendLine();
            sb.AppendLine(Translate("TrackingConsentDetail1"));
            sb.AppendLine();
            sb.AppendLine(Translate("TrackingConsentDetail2"));
            sb.AppendLine();
            sb.AppendLine("• Pseudomous user ID (one per Windows account that the software is utilized with).");
            sb.AppendLine("• Date and time of the event, and of the synchronization.");
            sb.AppendLine("• Region (city, country).");
            sb.AppendLine("• Windows culture settings.");
            sb.AppendLine();
            sb.AppendLine(Translate("TrackingConsentDetail3"));
            sb.AppendLine();
            sb.AppendLine("• Application start");
            sb.AppendLine("\t+ CPU details.");
            sb.AppendLine("\t+ RAM, available and utilized.");
            sb.AppendLine("\t+ Screen resolution.");
            sb.AppendLine("\t+ Selected language.");
            sb.AppendLine("\t+ Demo mode.");
            sb.AppendLine("• Application close");
            sb.AppendLine("\t+ Uptime.");
            sb.AppendLine("• Connect to instrument");
            sb.AppendLine("\t+ Connection type(USB, WiFi).");
            sb.AppendLine("\t+ Instrument type, serial number, firmware version.");
            sb.AppendLine("• Open from file");
            sb.AppendLine("\t+ File extension, size, number of entities.");
            sb.AppendLine("• Save to file");
            sb.AppendLine("\t+ File extension, number of entities).");
            sb.AppendLine("• Print");
            sb.AppendLine("\t+ paper size, data type, number of pages.");
            sb.AppendLine("• Analyze | Waveform");
            sb.AppendLine("\t+ data type.");
            sb.AppendLine("\t+ number of entities.");
            sb.AppendLine("• Analyze | Waveform | FFT");
            sb.AppendLine("\t+ number of samples.");
            sb.AppendLine("• Log Readings");
            sb.AppendLine("\t+ duration.");
            sb.AppendLine("• Remote Control");
            sb.AppendLine("\t- <no additional data>.");
            sb.AppendLine();
            sb.AppendLine(Translate("TrackingConsentDetailHint"));
            return sb.ToString();
        }

        /// <summary>
        /// Label text for the privacy-policy link, taken from the translation of the property's own
        /// name.
        /// </summary>
        public string FlukesPrivacyPolicy
        {
            get => Translate(nameof(FlukesPrivacyPolicy));

        }

        public RelayCommand FlukesPrivacyPolicyCommand => new RelayCommand(() =>
        {
            // The address itself comes from a translation key, so it can differ by language.
            Process.Start(Translate("FlukesPrivacyPolicyUrl"));
        });

        /// <summary>
        /// Blocks the calling thread until a command signals the event, so Agree or Disagree must
        /// be executed on a different thread. Resetting first keeps a signal from an earlier call
        /// from returning immediately.
        /// </summary>
        public async Task<TrackingConsent> GetConsent()
        {
            result = TrackingConsent.Unknown;

            finished.Reset();
            finished.WaitOne();

            return await Task.FromResult(result);
        }
    }
}
