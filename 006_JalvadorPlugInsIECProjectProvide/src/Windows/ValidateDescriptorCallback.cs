using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Defines the delegate used to validate a descriptor
    /// </summary>
    public delegate string ValidateDescriptorCallback(IECDescriptor data);
}
