using SciChart.Charting.Visuals.Annotations;

namespace Selmetra.TORRAFEN.UserInterface.Components.Annotations
{
    /// <summary>
    /// The trigger marker of the analyse chart: an arrow at the trigger position (X 0), set up and
    /// placed by AnalyzeViewModel; its own type lets AnnotationCollection.Trigger() find it.
    /// </summary>
    public class TriggerAnnotation : LineArrowAnnotation
    {
    }
}
