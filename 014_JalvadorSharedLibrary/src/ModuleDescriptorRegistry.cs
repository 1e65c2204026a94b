/*
 * Keeps a process-wide list of module descriptors and picks one by module id to build the control
 * object for a ControllerModule, falling back to UnknownModuleControl when none applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    public static class ModuleDescriptorRegistry
    {
        private static List<IModuleDescriptor> _descriptors = new List<IModuleDescriptor>();

        public static void Add(IModuleDescriptor descriptor)
        {
            if (null == descriptor)
                throw new ArgumentNullException("descriptor");

            // Contains uses the descriptor's equality, so re-adding an equal instance throws
            // instead of being stored twice.
            if (_descriptors.Contains(descriptor))
                throw new ArgumentException(String.Format(Properties.Localizable.StrModuleDescriptorAlreadyRegistered), "descriptor");
            
            _descriptors.Add(descriptor);
        }

        public static void Remove(IModuleDescriptor descriptor)
        {
            if (null == descriptor)
                throw new ArgumentNullException("descriptor");

            if (!_descriptors.Contains(descriptor))
                throw new ArgumentException(String.Format(Properties.Localizable.StrModuleDescriptorNotRegistered), "descriptor");
            
            _descriptors.Remove(descriptor);
        }

        public static IModuleDescriptor SafeGetDescriptor(int id)
        {
            // When several descriptors claim the same id, the earliest registered one wins; null
            // when none does.
            return _descriptors.FirstOrDefault((d) => d.IsDescriptorOf(id));
        }

        public static IControllerModuleControl SafeCreateModuleControl(ControllerModule module)
        {
            var descriptor = module == null ? null : ModuleDescriptorRegistry.SafeGetDescriptor(module.Id);
            var moduleControl = descriptor == null ? null : descriptor.CreateModule(module);
            // A null module, no matching descriptor, or a descriptor that returns null all end
            // here with an UnknownModuleControl.
            return moduleControl ?? new UnknownModuleControl(module);
        }
    }
}
