// Stand-in for the SciChart charting library (SciChart.Charting.Visuals), written for TORRAFEN.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals
{
    /// <summary>What modifiers, axes and series see of the chart they belong to.</summary>
    public interface ISciChartSurface : IHitTestable
    {
        /// <summary>
        /// There is one x axis only. SciChart's surface also has an XAxes collection for charts
        /// with several x axes.
        /// </summary>
        IAxis XAxis { get; set; }

        AxisCollection YAxes { get; set; }

        ObservableCollection<IRenderableSeries> RenderableSeries { get; set; }

        ObservableCollection<IRenderableSeries> SelectedRenderableSeries { get; }

        AnnotationCollection Annotations { get; set; }

        IChartModifier ChartModifier { get; set; }

        /// <summary>Holds off Rendered until the returned object is disposed.</summary>
        IUpdateSuspender SuspendUpdates();

        /// <summary>Asks for a redraw: Rendered is raised.</summary>
        void InvalidateElement();
    }

    /// <summary>
    /// The chart as a plain WPF control. It holds its axes, series, annotations and modifiers,
    /// passes mouse input to the modifiers and raises Rendered after changes, but draws nothing.
    /// </summary>
    public class SciChartSurface : Control, ISciChartSurface, IDisposable
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            nameof(XAxis), typeof(IAxis), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnXAxisChanged((IAxis)e.OldValue, (IAxis)e.NewValue)));
        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
            nameof(YAxes), typeof(AxisCollection), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnYAxesChanged((AxisCollection)e.OldValue, (AxisCollection)e.NewValue)));
        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(
            nameof(RenderableSeries), typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnRenderableSeriesChanged(
                (ObservableCollection<IRenderableSeries>)e.OldValue, (ObservableCollection<IRenderableSeries>)e.NewValue)));
        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register(
            nameof(Annotations), typeof(AnnotationCollection), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnAnnotationsChanged((AnnotationCollection)e.OldValue, (AnnotationCollection)e.NewValue)));
        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register(
            nameof(ChartModifier), typeof(IChartModifier), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnChartModifierChanged((IChartModifier)e.OldValue, (IChartModifier)e.NewValue)));
        public static readonly DependencyProperty RenderPriorityProperty = DependencyProperty.Register(
            nameof(RenderPriority), typeof(RenderPriority), typeof(SciChartSurface), new PropertyMetadata(RenderPriority.Normal));

        private int suspendCount;
        private bool renderPending;

        public SciChartSurface()
        {
            // Each surface gets its own collections, as a chart declared in XAML without bindings would.
            YAxes = new AxisCollection();
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            Annotations = new AnnotationCollection();
            Loaded += (s, e) => InvalidateElement();
        }

        /// <summary>Raised after the chart has (notionally) been drawn.</summary>
        public event EventHandler Rendered;

        public IAxis XAxis
        {
            get => (IAxis)GetValue(XAxisProperty);
            set => SetValue(XAxisProperty, value);
        }

        public AxisCollection YAxes
        {
            get => (AxisCollection)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get => (ObservableCollection<IRenderableSeries>)GetValue(RenderableSeriesProperty);
            set => SetValue(RenderableSeriesProperty, value);
        }

        /// <summary>The series whose IsSelected is set, in series order.</summary>
        public ObservableCollection<IRenderableSeries> SelectedRenderableSeries =>
            new ObservableCollection<IRenderableSeries>(RenderableSeries?.Where(s => s != null && s.IsSelected)
                ?? Enumerable.Empty<IRenderableSeries>());

        public AnnotationCollection Annotations
        {
            get => (AnnotationCollection)GetValue(AnnotationsProperty);
            set => SetValue(AnnotationsProperty, value);
        }

        public IChartModifier ChartModifier
        {
            get => (IChartModifier)GetValue(ChartModifierProperty);
            set => SetValue(ChartModifierProperty, value);
        }

        public RenderPriority RenderPriority
        {
            get => (RenderPriority)GetValue(RenderPriorityProperty);
            set => SetValue(RenderPriorityProperty, value);
        }

        /// <summary>Called once the chart is set up; asks for the first render.</summary>
        public void OnLoad()
        {
            InvalidateElement();
        }

        public IUpdateSuspender SuspendUpdates()
        {
            suspendCount++;
            return new UpdateSuspender(() =>
            {
                if (--suspendCount == 0)
                {
                    InvalidateElement();
                }
            });
        }

        /// <summary>
        /// Raises Rendered: at once with RenderPriority.Immediate, otherwise once on the dispatcher
        /// however often it is asked for; nothing while updates are suspended.
        /// </summary>
        public void InvalidateElement()
        {
            if (suspendCount > 0)
            {
                return;
            }
            if (RenderPriority == RenderPriority.Immediate)
            {
                Rendered?.Invoke(this, EventArgs.Empty);
                return;
            }
            if (renderPending)
            {
                return;
            }
            renderPending = true;
            // Nothing is drawn: Rendered is simply raised on the dispatcher at Render priority,
            // and Low behaves like Normal. In SciChart, Rendered follows an actual frame drawn by
            // its renderer.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                renderPending = false;
                if (suspendCount == 0)
                {
                    Rendered?.Invoke(this, EventArgs.Empty);
                }
            }));
        }

        /// <summary>Sets every axis to the range that shows all data (InvalidateParentSurface with ZoomToFit).</summary>
        internal void ZoomExtents()
        {
            // This is internal and sets the ranges at once. SciChart's ZoomExtents is public and
            // has overloads that animate over a duration.
            if (XAxis?.GetMaximumRange() is IRange x)
            {
                XAxis.VisibleRange = (IRange)x.Clone();
            }
            foreach (var axis in YAxes ?? Enumerable.Empty<IAxis>())
            {
                if (axis?.GetMaximumRange() is IRange y)
                {
                    axis.VisibleRange = (IRange)y.Clone();
                }
            }
        }

        /// <summary>Lets go of the axes, series, annotations and modifier.</summary>
        public void Dispose()
        {
            ChartModifier = null;
            Annotations = null;
            RenderableSeries = null;
            YAxes = null;
            XAxis = null;
        }

        public Rect GetBoundsRelativeTo(IHitTestable relativeTo)
        {
            var own = new Rect(0, 0, ActualWidth, ActualHeight);
            if (relativeTo is Visual other && !ReferenceEquals(other, this))
            {
                try
                {
                    return TransformToVisual(other).TransformBounds(own);
                }
                catch (InvalidOperationException)
                {
                }
            }
            return own;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var args = CreateMouseArgs(e, e.ChangedButton);
            ChartModifier?.OnModifierMouseDown(args);
            e.Handled |= args.Handled;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            var args = CreateMouseArgs(e, e.ChangedButton);
            ChartModifier?.OnModifierMouseUp(args);
            e.Handled |= args.Handled;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var args = CreateMouseArgs(e, null);
            ChartModifier?.OnModifierMouseMove(args);
            e.Handled |= args.Handled;
        }

        private ModifierMouseArgs CreateMouseArgs(MouseEventArgs e, MouseButton? changed)
        {
            var buttons = MouseButtons.None;
            if (changed == MouseButton.Left || (changed == null && e.LeftButton == MouseButtonState.Pressed))
                buttons |= MouseButtons.Left;
            if (changed == MouseButton.Right || (changed == null && e.RightButton == MouseButtonState.Pressed))
                buttons |= MouseButtons.Right;
            if (changed == MouseButton.Middle || (changed == null && e.MiddleButton == MouseButtonState.Pressed))
                buttons |= MouseButtons.Middle;
            // The args carry only the position and buttons, with no keyboard modifier keys or
            // wheel delta, both of which SciChart's ModifierMouseArgs provide.
            return new ModifierMouseArgs(e.GetPosition(this), buttons);
        }

        private void OnXAxisChanged(IAxis oldAxis, IAxis newAxis)
        {
            Detach(oldAxis);
            if (newAxis != null)
            {
                newAxis.ParentSurface = this;
                if (newAxis is AxisBase axisBase)
                {
                    axisBase.IsXAxis = true;
                }
                newAxis.VisibleRangeChanged += OnAxisVisibleRangeChanged;
            }
            InvalidateElement();
        }

        private void OnYAxesChanged(AxisCollection oldAxes, AxisCollection newAxes)
        {
            if (oldAxes != null)
            {
                oldAxes.CollectionChanged -= OnYAxesCollectionChanged;
                foreach (var axis in oldAxes)
                    Detach(axis);
            }
            if (newAxes != null)
            {
                newAxes.CollectionChanged += OnYAxesCollectionChanged;
                foreach (var axis in newAxes)
                    AttachYAxis(axis);
            }
            InvalidateElement();
        }

        private void OnYAxesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var axis in e.OldItems?.OfType<IAxis>() ?? Enumerable.Empty<IAxis>())
                Detach(axis);
            // A reset leaves no old items to detach; the axes still in the collection are attached again.
            foreach (var axis in (e.Action == NotifyCollectionChangedAction.Reset ? YAxes : e.NewItems?.OfType<IAxis>()) ?? Enumerable.Empty<IAxis>())
                AttachYAxis(axis);
            InvalidateElement();
        }

        private void AttachYAxis(IAxis axis)
        {
            if (axis == null)
                return;
            axis.ParentSurface = this;
            axis.VisibleRangeChanged -= OnAxisVisibleRangeChanged;
            axis.VisibleRangeChanged += OnAxisVisibleRangeChanged;
        }

        private void Detach(IAxis axis)
        {
            if (axis == null)
                return;
            axis.VisibleRangeChanged -= OnAxisVisibleRangeChanged;
            if (ReferenceEquals(axis.ParentSurface, this))
                axis.ParentSurface = null;
        }

        private void OnAxisVisibleRangeChanged(object sender, Events.VisibleRangeChangedEventArgs e) => InvalidateElement();

        private void OnRenderableSeriesChanged(ObservableCollection<IRenderableSeries> oldSeries, ObservableCollection<IRenderableSeries> newSeries)
        {
            if (oldSeries != null)
            {
                oldSeries.CollectionChanged -= OnRenderableSeriesCollectionChanged;
                foreach (var series in oldSeries)
                    DetachSeries(series);
            }
            if (newSeries != null)
            {
                newSeries.CollectionChanged += OnRenderableSeriesCollectionChanged;
                foreach (var series in newSeries)
                    AttachSeries(series);
            }
            InvalidateElement();
        }

        private void OnRenderableSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var series in e.OldItems?.OfType<IRenderableSeries>() ?? Enumerable.Empty<IRenderableSeries>())
                DetachSeries(series);
            foreach (var series in (e.Action == NotifyCollectionChangedAction.Reset ? RenderableSeries : e.NewItems?.OfType<IRenderableSeries>()) ?? Enumerable.Empty<IRenderableSeries>())
                AttachSeries(series);
            InvalidateElement();
        }

        private void AttachSeries(IRenderableSeries series)
        {
            if (series != null)
                series.ParentSurface = this;
        }

        private void DetachSeries(IRenderableSeries series)
        {
            if (series != null && ReferenceEquals(series.ParentSurface, this))
                series.ParentSurface = null;
        }

        private void OnAnnotationsChanged(AnnotationCollection oldAnnotations, AnnotationCollection newAnnotations)
        {
            oldAnnotations?.Detach();
            newAnnotations?.Attach(this);
            InvalidateElement();
        }

        private void OnChartModifierChanged(IChartModifier oldModifier, IChartModifier newModifier)
        {
            if (oldModifier != null)
                oldModifier.ParentSurface = null;
            if (newModifier != null)
                newModifier.ParentSurface = this;
        }

        private sealed class UpdateSuspender : IUpdateSuspender
        {
            private Action resume;

            public UpdateSuspender(Action resume)
            {
                this.resume = resume;
            }

            public void Dispose()
            {
                resume?.Invoke();
                resume = null;
            }
        }
    }
}
