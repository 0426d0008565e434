// Stand-in for the SciChart charting library (SciChart.Charting.ChartModifiers), written for TORRAFEN.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;
using SciChart.Charting.Visuals;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// Several modifiers acting as one: mouse input goes to each enabled child in turn; once one
    /// marks it handled, only children with ReceiveHandledEvents still get it.
    /// </summary>
    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            ChildModifiers = new ObservableCollection<IChartModifier>();
            ChildModifiers.CollectionChanged += OnChildModifiersChanged;
        }

        public ModifierGroup(params IChartModifier[] childModifiers) : this()
        {
            foreach (var modifier in childModifiers)
            {
                ChildModifiers.Add(modifier);
            }
        }

        public ObservableCollection<IChartModifier> ChildModifiers { get; }

        public override ISciChartSurface ParentSurface
        {
            get => base.ParentSurface;
            set
            {
                base.ParentSurface = value;
                foreach (var child in ChildModifiers)
                {
                    child.ParentSurface = value;
                }
            }
        }

        /// <summary>
        /// Only mouse down, up and move are forwarded. SciChart's ModifierGroup also passes its
        /// children the wheel and double-click events, which this stub's modifiers do not have.
        /// </summary>
        public override void OnModifierMouseDown(ModifierMouseArgs e) => Forward(e, m => m.OnModifierMouseDown(e));

        public override void OnModifierMouseUp(ModifierMouseArgs e) => Forward(e, m => m.OnModifierMouseUp(e));

        public override void OnModifierMouseMove(ModifierMouseArgs e) => Forward(e, m => m.OnModifierMouseMove(e));

        private void Forward(ModifierMouseArgs e, Action<IChartModifier> action)
        {
            // A copy, so a modifier may change the group while handling the event.
            foreach (var modifier in ChildModifiers.ToList())
            {
                if (modifier != null && modifier.IsEnabled && (!e.Handled || modifier.ReceiveHandledEvents))
                {
                    action(modifier);
                }
            }
        }

        private void OnChildModifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var modifier in e.NewItems?.OfType<IChartModifier>() ?? Enumerable.Empty<IChartModifier>())
            {
                modifier.ParentSurface = ParentSurface;
            }
            foreach (var modifier in e.OldItems?.OfType<IChartModifier>() ?? Enumerable.Empty<IChartModifier>())
            {
                if (ReferenceEquals(modifier.ParentSurface, ParentSurface))
                    modifier.ParentSurface = null;
            }
        }
    }
}
