using System.Linq;
using SciChart.Charting.Visuals.Annotations;

namespace Selmetra.TORRAFEN.UserInterface.Components.Annotations
{
    /// <summary>
    /// Finds the analyse chart's own annotations in its collection; each is there at most once, and
    /// null comes back while it has not been added.
    /// </summary>
    public static class AnnotationCollectionExtension
    {
        public static VerticalCursorAnnotation LeftCursor(this AnnotationCollection annotations)
        {
            return annotations.OfType<VerticalCursorAnnotation>().FirstOrDefault(b => b.Side == Side.Left);
        }

        public static VerticalCursorAnnotation RightCursor(this AnnotationCollection annotations)
        {
            return annotations.OfType<VerticalCursorAnnotation>().FirstOrDefault(b => b.Side == Side.Right);
        }

        public static TriggerAnnotation Trigger(this AnnotationCollection annotations)
        {
            return annotations.OfType<TriggerAnnotation>().FirstOrDefault();
        }

        public static FftTimeDomain FftTimeDomain(this AnnotationCollection annotations)
        {
            return annotations.OfType<FftTimeDomain>().FirstOrDefault();
        }
    }
}
