using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The kinds of project item known in this controller domain: the native ones and those the
    /// plug-ins install through App.InstallComponent(App.PATH_PROJECT_ITEM_DESCRIPTIONS, ...).
    /// </summary>
    public static class RegistryProjectItemDescriptors
    {
        private static readonly Dictionary<object, IProjectItemDescriptor> _descriptors = new Dictionary<object, IProjectItemDescriptor>();

        public static IEnumerable<IProjectItemDescriptor> Descriptors
        {
            get { return _descriptors.Values; }
        }

        /// <summary>Installing again under the same key replaces the earlier descriptor.</summary>
        public static void Add(object key, IProjectItemDescriptor descriptor)
        {
            _descriptors[key] = descriptor;
        }

        public static bool Remove(object key)
        {
            return _descriptors.Remove(key);
        }

        /// <summary>The descriptor whose ItemType (the name stored in project files) is itemType.</summary>
        public static IProjectItemDescriptor GetDescriptorByType(string itemType)
        {
            return Descriptors.FirstOrDefault(d => d.ItemType == itemType);
        }

        /// <summary>
        /// Descriptors are tried in CanCreateTestOrder order, so fixed-name kinds (order 0) claim
        /// their name before the general kinds of the same type.
        /// </summary>
        public static IProjectItemDescriptor FindDescriptor(string name, ProgramType_t? type, ProgramStorage_t? storage)
        {
            return Descriptors.OrderBy(d => d.CanCreateTestOrder).FirstOrDefault(d => d.IsDescriptorOfItem(name, type, storage));
        }

        /// <summary>
        /// True when name is the fixed name of another kind of item (e.g. MC_CONFIG for a BASIC
        /// program).
        /// </summary>
        public static bool IsNameReserved(string name, IProjectItemDescriptor descriptor)
        {
            return Descriptors.OfType<FixedNameItemDescriptor>().Any(d => d != descriptor
                && string.Equals(d.FixedItemName, d.GetItemName(name), StringComparison.OrdinalIgnoreCase));
        }
    }
}
