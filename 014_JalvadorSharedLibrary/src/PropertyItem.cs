/*
 * Callback shape that maps an array of object instances to an array of property item descriptors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Jalvador.SharedLibrary
{
    public delegate IPropertyItemDescriptor[] PropertyItemDescriptorsProviderDelegate(object[] instances);
}
