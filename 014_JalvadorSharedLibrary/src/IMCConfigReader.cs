/*
 * A source that yields a sequence of configuration parameters.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigReader
    {
        IEnumerable<IMCConfigParameter> ReadParameters();
    }
}
