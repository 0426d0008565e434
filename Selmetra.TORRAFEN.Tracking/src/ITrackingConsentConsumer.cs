/*
 * Contract for components notified when the user's tracking consent becomes unknown, yes or no.
 */
using System.Threading.Tasks;

namespace Selmetra.TORRAFEN.Tracking
{
    public enum TrackingConsent
    {
        Unknown,
        Yes,
        No,
    }

    public interface ITrackingConsentConsumer
    {
        Task ChangeConsent(TrackingConsent change);
    }
}
