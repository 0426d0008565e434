// Stand-in for the SciChart charting library (SciChart.Charting.Visuals.Annotations), written for TORRAFEN.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>How the X1..Y2 of an annotation are read.</summary>
    public enum AnnotationCoordinateMode
    {
        /// <summary>Both X and Y are data values.</summary>
        Absolute,
        /// <summary>Both are fractions 0..1 of the chart area.</summary>
        Relative,
        /// <summary>X is a fraction, Y a data value.</summary>
        RelativeX,
        /// <summary>Y is a fraction, X a data value.</summary>
        RelativeY,
    }

    /// <summary>Which point of an annotation X1 refers to.</summary>
    public enum HorizontalAnchorPoint
    {
        Left,
        Center,
        Right,
    }

    /// <summary>Which point of an annotation Y1 refers to.</summary>
    public enum VerticalAnchorPoint
    {
        Top,
        Center,
        Bottom,
    }

    /// <summary>Something drawn over a chart at given coordinates.</summary>
    public interface IAnnotation
    {
        IComparable X1 { get; set; }

        IComparable X2 { get; set; }

        IComparable Y1 { get; set; }

        IComparable Y2 { get; set; }

        /// <summary>The chart showing the annotation; set through its AnnotationCollection.</summary>
        ISciChartSurface ParentSurface { get; set; }
    }

    /// <summary>
    /// An annotation as a plain WPF control: it holds its coordinates and settings, draws nothing.
    /// </summary>
    public abstract class AnnotationBase : ContentControl, IAnnotation, IPublishMouseEvents
    {
        public static readonly DependencyProperty X1Property = Register(nameof(X1), typeof(IComparable), null);
        public static readonly DependencyProperty X2Property = Register(nameof(X2), typeof(IComparable), null);
        public static readonly DependencyProperty Y1Property = Register(nameof(Y1), typeof(IComparable), null);
        public static readonly DependencyProperty Y2Property = Register(nameof(Y2), typeof(IComparable), null);
        public static readonly DependencyProperty XAxisIdProperty = Register(nameof(XAxisId), typeof(string), AxisBase.DefaultAxisId);
        public static readonly DependencyProperty YAxisIdProperty = Register(nameof(YAxisId), typeof(string), AxisBase.DefaultAxisId);
        public static readonly DependencyProperty CoordinateModeProperty = Register(nameof(CoordinateMode), typeof(AnnotationCoordinateMode), AnnotationCoordinateMode.Absolute);
        public static readonly DependencyProperty IsEditableProperty = Register(nameof(IsEditable), typeof(bool), false);
        public static readonly DependencyProperty HorizontalAnchorPointProperty = Register(nameof(HorizontalAnchorPoint), typeof(HorizontalAnchorPoint), HorizontalAnchorPoint.Left);
        public static readonly DependencyProperty VerticalAnchorPointProperty = Register(nameof(VerticalAnchorPoint), typeof(VerticalAnchorPoint), VerticalAnchorPoint.Top);

        protected static DependencyProperty Register(string name, Type type, object defaultValue, Type ownerType = null) =>
            DependencyProperty.Register(name, type, ownerType ?? typeof(AnnotationBase), new PropertyMetadata(defaultValue));

        /// <summary>Raised when a drag of the annotation by the user ends.</summary>
        public event EventHandler<EventArgs> DragEnded;

        public IComparable X1
        {
            get => (IComparable)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public IComparable X2
        {
            get => (IComparable)GetValue(X2Property);
            set => SetValue(X2Property, value);
        }

        public IComparable Y1
        {
            get => (IComparable)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        public IComparable Y2
        {
            get => (IComparable)GetValue(Y2Property);
            set => SetValue(Y2Property, value);
        }

        public string XAxisId
        {
            get => (string)GetValue(XAxisIdProperty);
            set => SetValue(XAxisIdProperty, value);
        }

        public string YAxisId
        {
            get => (string)GetValue(YAxisIdProperty);
            set => SetValue(YAxisIdProperty, value);
        }

        public AnnotationCoordinateMode CoordinateMode
        {
            get => (AnnotationCoordinateMode)GetValue(CoordinateModeProperty);
            set => SetValue(CoordinateModeProperty, value);
        }

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        public HorizontalAnchorPoint HorizontalAnchorPoint
        {
            get => (HorizontalAnchorPoint)GetValue(HorizontalAnchorPointProperty);
            set => SetValue(HorizontalAnchorPointProperty, value);
        }

        public VerticalAnchorPoint VerticalAnchorPoint
        {
            get => (VerticalAnchorPoint)GetValue(VerticalAnchorPointProperty);
            set => SetValue(VerticalAnchorPointProperty, value);
        }

        public ISciChartSurface ParentSurface { get; set; }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>Redraws the annotation; true when it is on a chart.</summary>
        public bool Refresh()
        {
            ParentSurface?.InvalidateElement();
            return ParentSurface != null;
        }

        /// <summary>Raises DragEnded, as the end of a user drag does.</summary>
        protected virtual void OnDragEnded()
        {
            DragEnded?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A filled rectangle from (X1, Y1) to (X2, Y2).</summary>
    public class BoxAnnotation : AnnotationBase
    {
    }

    /// <summary>Text placed at (X1, Y1) by its anchor points.</summary>
    public class TextAnnotation : AnnotationBase
    {
        public static readonly DependencyProperty TextProperty = Register(nameof(Text), typeof(string), null, typeof(TextAnnotation));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    /// <summary>Base of the line annotations: the line's brush, thickness and dashes.</summary>
    public abstract class LineAnnotationBase : AnnotationBase
    {
        public static readonly DependencyProperty StrokeProperty = Register(nameof(Stroke), typeof(Brush), null, typeof(LineAnnotationBase));
        public static readonly DependencyProperty StrokeThicknessProperty = Register(nameof(StrokeThickness), typeof(double), 1.0, typeof(LineAnnotationBase));
        public static readonly DependencyProperty StrokeDashArrayProperty = Register(nameof(StrokeDashArray), typeof(DoubleCollection), null, typeof(LineAnnotationBase));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public DoubleCollection StrokeDashArray
        {
            get => (DoubleCollection)GetValue(StrokeDashArrayProperty);
            set => SetValue(StrokeDashArrayProperty, value);
        }
    }

    /// <summary>A line from (X1, Y1) to (X2, Y2).</summary>
    public class LineAnnotation : LineAnnotationBase
    {
    }

    /// <summary>A line from (X1, Y1) to (X2, Y2) with an arrow head at (X2, Y2).</summary>
    public class LineArrowAnnotation : LineAnnotation
    {
    }

    /// <summary>A label shown beside a line annotation.</summary>
    public class AnnotationLabel : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(AnnotationLabel), new PropertyMetadata(null));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    /// <summary>
    /// A vertical line at X1 across the chart. Setting ShowLabel gives it one label (AnnotationLabels[0]).
    /// </summary>
    public class VerticalLineAnnotation : LineAnnotationBase
    {
        private bool showLabel;

        public ObservableCollection<AnnotationLabel> AnnotationLabels { get; } = new ObservableCollection<AnnotationLabel>();

        public bool ShowLabel
        {
            get => showLabel;
            set
            {
                showLabel = value;
                if (value && AnnotationLabels.Count == 0)
                {
                    AnnotationLabels.Add(new AnnotationLabel());
                }
            }
        }
    }

    /// <summary>The annotations of a chart; items added get the chart as ParentSurface.</summary>
    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
        private ISciChartSurface parentSurface;

        internal void Attach(ISciChartSurface surface)
        {
            parentSurface = surface;
            foreach (var annotation in this.Where(a => a != null))
                annotation.ParentSurface = surface;
        }

        internal void Detach()
        {
            foreach (var annotation in this.Where(a => a != null && ReferenceEquals(a.ParentSurface, parentSurface)))
                annotation.ParentSurface = null;
            parentSurface = null;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            foreach (var annotation in e.NewItems?.OfType<IAnnotation>() ?? Enumerable.Empty<IAnnotation>())
                annotation.ParentSurface = parentSurface;
            foreach (var annotation in e.OldItems?.OfType<IAnnotation>() ?? Enumerable.Empty<IAnnotation>())
                if (ReferenceEquals(annotation.ParentSurface, parentSurface))
                    annotation.ParentSurface = null;
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            foreach (var annotation in this.Where(a => a != null && ReferenceEquals(a.ParentSurface, parentSurface)))
                annotation.ParentSurface = null;
            base.ClearItems();
        }
    }
}
