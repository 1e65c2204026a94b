/*
 * Registers each supplied item descriptor as an application component under
 * "App.ProjectItemDescriptions", keyed by its ItemType. Unregistering removes the entries by the
 * same ItemType keys.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class ItemFactoryBase : FactoryBase
    {
        private ItemDescriptor[] _itemDescriptions;
        protected IEnumerable<ItemDescriptor> ItemDescriptions { get { return _itemDescriptions; } }

        public ItemFactoryBase(params ItemDescriptor[] itemDescriptions)
        {
            _itemDescriptions = itemDescriptions;
        }

        protected override void OnRegister()
        {
            foreach (var itemDescription in this.ItemDescriptions)
                MPSingletons.App.InstallComponent("App.ProjectItemDescriptions", itemDescription.ItemType, itemDescription);
        }

        protected override void OnUnregister()
        {
            // Removal goes by ItemType alone, so an entry is removed only if the descriptor array
            // still holds that type when unregistering.
            foreach (var itemDescription in this.ItemDescriptions)
                MPSingletons.App.UninstallComponent("App.ProjectItemDescriptions", itemDescription.ItemType);
        }
    }
}
