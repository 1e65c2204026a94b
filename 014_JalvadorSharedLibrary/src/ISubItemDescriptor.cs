/*
 * Describes a kind of sub-item. It creates one, or imports one from a file name, within a project
 * with optional storage.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Describes a specific sub-item.
    /// </summary>
    public interface ISubItemDescriptor : IItemDescriptorBase
    {
        ISubItem CreateSubItem(IProject project, string name, ProgramStorage_t? storage);

        ISubItem ImportSubItem(IProject project, string name, string fileName, ProgramStorage_t? storage);
    }

}
