using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>What the IDE knows about a kind of item: its names, file extensions, icon and related kinds.</summary>
    public interface IItemDescriptorBase : JalvadorURN
    {
        string FriendlyName { get; }
        Uri IconUri { get; }
        IEnumerable<string> FileExtensions { get; }
        IEnumerable<IItemDescriptorBase> DependencyTypes { get; }
        IEnumerable<IItemDescriptorBase> SubItemDescriptors { get; }
        IItemDescriptorBase ParentItemDescriptor { get; }

        string GetItemName(string name);
        string GetFileName(string name);
        string GetDisplayName(string name);
    }
}
