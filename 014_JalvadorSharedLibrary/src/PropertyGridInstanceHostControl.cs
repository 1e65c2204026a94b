/*
 * Hosts one property grid and feeds it rows built from a set of object instances. The instances
 * and two provider delegates, one for property rows and one for event rows, are dependency
 * properties. A change to the instances refreshes both row sources, while a change to a provider
 * refreshes only its own. A provider is called only with a non-empty instance array; otherwise the
 * grid gets null. The static helpers let providers match members by name across all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Shows the members the given instances share in a PropertyGridControl. The rows come from
    /// the descriptor providers, called again whenever the instances or a provider change.
    /// </summary>
    public class PropertyGridInstanceHostControl : ContentControl
    {
        /// <summary>
        /// Created once and set as Content in the constructor; every refresh only replaces its
        /// descriptor sources.
        /// </summary>
        private readonly PropertyGridControl _grid = new PropertyGridControl();

        public PropertyGridInstanceHostControl()
        {
            Content = _grid;
        }

        public static readonly DependencyProperty InstancesProperty =
            DependencyProperty.Register("Instances", typeof(object[]), typeof(PropertyGridInstanceHostControl));

        public object[] Instances
        {
            get { return GetValue(InstancesProperty) as object[]; }
            set { SetValue(InstancesProperty, value); }
        }

        public static readonly DependencyProperty PropertyDescriptorsProviderProperty =
            DependencyProperty.Register("PropertyDescriptorsProvider", typeof(PropertyItemDescriptorsProviderDelegate), typeof(PropertyGridInstanceHostControl));

        public PropertyItemDescriptorsProviderDelegate PropertyDescriptorsProvider
        {
            get { return GetValue(PropertyDescriptorsProviderProperty) as PropertyItemDescriptorsProviderDelegate; }
            set { SetValue(PropertyDescriptorsProviderProperty, value); }
        }

        public static readonly DependencyProperty EventDescriptorsProviderProperty =
            DependencyProperty.Register("EventDescriptorsProvider", typeof(EventItemDescriptorsProviderDelegate), typeof(PropertyGridInstanceHostControl));

        public EventItemDescriptorsProviderDelegate EventDescriptorsProvider
        {
            get { return GetValue(EventDescriptorsProviderProperty) as EventItemDescriptorsProviderDelegate; }
            set { SetValue(EventDescriptorsProviderProperty, value); }
        }

        /// <summary>
        /// The properties are registered without change callbacks, so this override is where their
        /// changes are noticed. Each delegate is wrapped in a Func so that Provide can handle both
        /// row kinds the same way.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == InstancesProperty || e.Property == PropertyDescriptorsProviderProperty)
                _grid.PropertyDescriptorsSource = Provide(PropertyDescriptorsProvider == null ? null : new Func<object[], IPropertyItemDescriptor[]>(PropertyDescriptorsProvider));
            if (e.Property == InstancesProperty || e.Property == EventDescriptorsProviderProperty)
                _grid.EventDescriptorsSource = Provide(EventDescriptorsProvider == null ? null : new Func<object[], IEventItemDescriptor[]>(EventDescriptorsProvider));
        }

        /// <summary>Asks the property provider again once the dispatcher is idle (the described members changed).</summary>
        public void DeferredUpdateProperties()
        {
            // Instances and the provider are read when the queued action runs at Background
            // priority, not at the time of this call, so the query uses the values current by
            // then.
            Dispatcher.BeginInvoke(new Action(() => _grid.PropertyDescriptorsSource = Provide(PropertyDescriptorsProvider == null ? null : new Func<object[], IPropertyItemDescriptor[]>(PropertyDescriptorsProvider))),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>Asks the event provider again once the dispatcher is idle.</summary>
        public void DeferredUpdateEvents()
        {
            Dispatcher.BeginInvoke(new Action(() => _grid.EventDescriptorsSource = Provide(EventDescriptorsProvider == null ? null : new Func<object[], IEventItemDescriptor[]>(EventDescriptorsProvider))),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns null, leaving the grid without rows, when there is no provider or the instance
        /// array is null or empty.
        /// </summary>
        private T[] Provide<T>(Func<object[], T[]> provider)
        {
            var instances = Instances;
            return provider == null || instances == null || instances.Length == 0 ? null : provider(instances);
        }

        /// <summary>
        /// Returns one array per member found on every instance, matched by name; element i
        /// belongs to instance i, and the order is the first instance's. Null for no instances.
        /// </summary>
        public static IEnumerable<TD[]> CreateMemberIntersectionCollection<TD>(object[] instances, Func<object, IEnumerable<TD>> provider)
            where TD : MemberDescriptor
        {
            if (instances == null || instances.Length == 0)
                return null;
            // A provider that returns null for an instance counts as that instance having no
            // members, which empties the whole result.
            var perInstance = instances.Select(i => (provider(i) ?? Enumerable.Empty<TD>()).ToList()).ToArray();
            // Example: A lists X, Y, Z and B lists Y, X; the rows are [A.X, B.X] and [A.Y, B.Y],
            // and Z is dropped because B lacks it. Names are compared with case-sensitive ordinal
            // equality, and a name that the first instance lists twice gives two identical rows.
            return perInstance[0]
                .Select(first => perInstance.Select(list => list.FirstOrDefault(d => d.Name == first.Name)).ToArray())
                .Where(row => row.All(d => d != null))
                .ToArray();
        }

        /// <summary>The properties every instance has that pass the filter.</summary>
        protected static IEnumerable<PropertyDescriptor[]> CreatePropertyIntersectionCollection(object[] instances, Func<object, PropertyDescriptor, bool> filter)
        {
            // Properties are fetched for the object rather than its type, so per-instance
            // descriptors take part; the filter also sees which instance is being asked.
            return CreateMemberIntersectionCollection(instances,
                obj => TypeDescriptor.GetProperties(obj).Cast<PropertyDescriptor>().Where(pd => filter(obj, pd)));
        }
    }
}
