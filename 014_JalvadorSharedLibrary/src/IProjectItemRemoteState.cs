/*
 * A named view of an item as it exists on a controller, with its descriptor, program type, storage
 * and a Remove operation.
 */
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IProjectItemRemoteState : INamedItem, INotifyPropertyChanged
    {
        IProjectItemDescriptor Descriptor { get; }
        ProgramType_t Type { get; }
        ProgramStorage_t Storage { get; }

        IController Controller { get; }

        void Remove();
    }
}
