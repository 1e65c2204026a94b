/*
 * COM binding of the shell's item-ID enumerator; its methods are declared in the order of the
 * interface's vtable.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
    /// <summary>COM import of the shell's item-ID enumerator (IShellFolder.EnumObjects).</summary>
    [ComImport, Guid("000214F2-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumIDList
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT, so the end of the enumeration (S_FALSE) arrives as a
        /// value, not an exception.
        /// </summary>
        [PreserveSig]
        Int32 Next(int celt, out IntPtr rgelt, out int pceltFetched);

        [PreserveSig]
        Int32 Skip(int celt);

        [PreserveSig]
        Int32 Reset();

        [PreserveSig]
        Int32 Clone(out IEnumIDList ppenum);
    }
}
