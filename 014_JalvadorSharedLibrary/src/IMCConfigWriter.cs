/*
 * A sink that receives a sequence of configuration parameters to write.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigWriter
    {
        void WriteParameters(IEnumerable<IMCConfigParameter> parameters);
    }
}
