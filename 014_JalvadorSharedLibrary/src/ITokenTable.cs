/*
 * Exposes tokens as a flat sequence and as named groups in a read-only dictionary, plus a uint
 * mask looked up by modifier name.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.SharedLibrary
{
    public interface ITokenTable
    {
        IEnumerable<TokenBase_t> Tokens { get; }
        uint GetModifierMask(string modifierName);
        ReadOnlyDictionary<string, IEnumerable<TokenBase_t>> TokenGroups { get; }
    }
}
