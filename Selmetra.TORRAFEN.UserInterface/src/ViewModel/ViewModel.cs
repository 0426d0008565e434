/*
 * Base class that gives view models shared access to translation, message reporting, registry
 * settings and the tracking consumer.
 */
using System.Runtime.CompilerServices;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.Tracking;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public abstract class ViewModel : ViewModelBase
    {
        /// <summary>
        /// The key defaults to the caller's member name, so a property AllLabel calling Translate()
        /// looks up "AllLabel".
        /// </summary>
        protected string Translate([CallerMemberName] string keyName = null)
        {
            return ViewModelLocator.TranslationControl.Translate(keyName);
        }

        protected string Translate(MessageID messageId)
        {
            return Translate(messageId.ToString());
        }

        protected AppRegistryEntries Registry => Selmetra.TORRAFEN.AppSettings.AppSettings.AppRegistryEntries;

        /// <summary>
        /// The message ID's enum name is sent as the message, translated unless translate is false.
        /// </summary>
        protected void ReportMessage(string sender, MessageID messageId, bool translate = true)
        {
            ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage(sender, messageId.ToString(), translate);
        }

        /// <summary>
        /// Free-text messages are always reported untranslated.
        /// </summary>
        protected void ReportMessage(string sender, string message)
        {
            ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage(sender, message, false);
        }

        /// <summary>
        /// Resolved from the IoC container on every access instead of being cached.
        /// </summary>
        protected ITrackingEventConsumer Tracker => SimpleIoc.Default.GetInstance<ITrackingEventConsumer>();
    }
}
