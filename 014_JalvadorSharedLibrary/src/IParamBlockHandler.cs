/*
 * Allocates parameter blocks from a bounded pool. It exposes maximum block and parameter counts,
 * the number of free blocks and an initialization flag.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IParamBlockHandler
    {
        bool NotInitialised { get; }

        int MaxBlocks { get; }
        int MaxParams { get; }
        int FreeBlocks { get; }
        IParamBlock AllocateBlock(PRMBLK.ItemsList_t items, ICommunicationsContext context);
    }
}
