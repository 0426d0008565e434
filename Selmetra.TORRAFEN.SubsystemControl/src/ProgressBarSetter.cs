/*
 * Turns a progress fraction into a progress event raised through EventControl under the
 * ProgressEvent id, with "StorageControlSubsystem" as the sender name. Show and Hide differ in the
 * third Progress argument.
 */
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.SubsystemControl
{
    public class ProgressBarSetter : IProgressBarSetter
    {
        private readonly EventControl eventControl;
        private readonly int size;

        public ProgressBarSetter(EventControl eventControl, int size = 5000)
        {
            this.eventControl = eventControl;
            this.size = size;
        }

        public void Show(float progress)
        {
            // The fraction is scaled to the bar size and truncated. With size 5000, a progress of
            // 0.25 gives 1250 and 0.9999 gives 4999.
            int current = (int)(progress * size);
            ParameterEventArgs args = new ParameterEventArgs(new object[] { new Progress(size, current, true, true) });
            eventControl.TriggerEvent(EventID.ProgressEvent.ToString(), "StorageControlSubsystem", args);
        }

        public void Hide()
        {
            ParameterEventArgs args = new ParameterEventArgs(new object[] { new Progress(1, 0, false, true) });
            eventControl.TriggerEvent(EventID.ProgressEvent.ToString(), "StorageControlSubsystem", args);
        }
    }
}
