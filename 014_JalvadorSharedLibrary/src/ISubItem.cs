using System;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents a sub item of project item.
    /// </summary>
    public interface ISubItem : IItemBase, INamedItem, IDisposable
    {
        /// <summary>
        /// A sub item always belongs to the project item given in Parent.
        /// </summary>
        ISubItemDescriptor Descriptor { get;  }
        IProjectItem Parent { get; }
    }
}
