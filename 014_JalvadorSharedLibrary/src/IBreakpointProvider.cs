using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>Something that holds breakpoints (a program, the IEC breakpoint manager).</summary>
    public interface IBreakpointProvider
    {
        IEnumerable<IBreakpoint> AllBreakpoints { get; }
        void DeleteBreakpoint(IBreakpoint bp);
        void DeleteAllBreakpoints();
    }
}
