/*
 * Supplies delegates that produce property and event descriptors, with an event for when either
 * set changes.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public interface IPropertyGridDescriptorsProvider
    {
        PropertyItemDescriptorsProviderDelegate PropertyDescriptorsProvider { get; }
        EventItemDescriptorsProviderDelegate EventDescriptorsProvider { get; }
        event EventHandler PropertyDescriptorsChanged;
        event EventHandler EventDescriptorsChanged;
    }
}
