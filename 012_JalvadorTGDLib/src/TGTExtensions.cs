/*
 * Extension walks over a TGT's component descriptions. Each browsable, used Property or Event is
 * paired with the runtime PropertyDescriptor or EventDescriptor of the same name on the actual
 * type, and each pair is passed to a callback. The callback returns false to stop the walk. That
 * false is returned up through every level, while true means the walk finished.
 */
using System;
using System.ComponentModel;

namespace Jalvador.TGDLib
{
    public static class TGTExtensions
    {
		public static bool EnumeratePropertiesOf(this TGT tgt, Type type, Func<Component, Property, PropertyDescriptor, bool> enumerator)
        {
            // A null type, or a type with no component found under its ToString() full name,
            // counts as nothing to enumerate. It returns true, not a stop.
            if (type == null) return true;
            var component = tgt.FindComponent(type.ToString());
            if (component == null) return true;
            var properties = TypeDescriptor.GetProperties(type);
            foreach (var member in component.Properties)
            {
                if (!member.IsBrowsable || !member.IsUsed) continue;
                // Members with no descriptor on the runtime type are skipped silently.
                var p = properties[member.Name];
                if (p == null) continue;
                if (!enumerator(component, member, p)) return false;
            }
            return true;
        }

        public static bool EnumeratePropertiesOf(this TGT tgt, object instance, Func<Component, Property, PropertyDescriptor, bool> enumerator)
        {
            if (instance == null) return true;
            return EnumeratePropertiesOf(tgt, instance.GetType(), enumerator);
        }

        public static bool EnumerateAllProperties(this TGT tgt, Func<Component, Property, PropertyDescriptor, bool> enumerator)
        {
            foreach (var component in tgt.Components)
            {
                // Components whose type cannot be resolved from the assembly-qualified name are
                // skipped. For a resolved type, the component is looked up again by type name
                // inside EnumeratePropertiesOf.
                var type = Type.GetType(component.AssemblyQualifiedTypeName);
                if (type == null) continue;
                if (!EnumeratePropertiesOf(tgt, type, enumerator)) return false;
            }
            return true;
        }

		public static bool EnumerateEventsOf(this TGT tgt, Type type, Func<Component, Event, EventDescriptor, bool> enumerator)
        {
            if (type == null) return true;
            var component = tgt.FindComponent(type.ToString());
            if (component == null) return true;
            // Follows the same rules as the property walk, applied to Events through
            // TypeDescriptor.GetEvents.
            var events = TypeDescriptor.GetEvents(type);
            foreach (var member in component.Events)
            {
                if (!member.IsBrowsable || !member.IsUsed) continue;
                var evt = events[member.Name];
                if (evt == null) continue;
                if (!enumerator(component, member, evt)) return false;
            }
            return true;
        }

        public static bool EnumerateEventsOf(this TGT tgt, object instance, Func<Component, Event, EventDescriptor, bool> enumerator)
        {
            if (instance == null) return true;
            return EnumerateEventsOf(tgt, instance.GetType(), enumerator);
        }

        public static bool EnumerateAllEvents(this TGT tgt, Func<Component, Event, EventDescriptor, bool> enumerator)
        {
            foreach (var component in tgt.Components)
            {
                var type = Type.GetType(component.AssemblyQualifiedTypeName);
                if (type == null) continue;
                if (!EnumerateEventsOf(tgt, type, enumerator)) return false;
            }
            return true;
        }
    }
}
