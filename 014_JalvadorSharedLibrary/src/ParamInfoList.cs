/*
 * Declares three callback shapes for parameter blocks: block reset, a single parameter updated and
 * block updated.
 */
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public delegate void ParamBlockResetDelegate(IParamBlock block);
    public delegate void ParamUpdatedDelegate(IParamBlock block, ParamInfo param);
    public delegate void ParamBlockUpdatedDelegate(IParamBlock block);
}
