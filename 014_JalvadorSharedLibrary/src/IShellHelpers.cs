/*
 * Managed COM declarations of the Windows shell interfaces IShellFolder and IShellItem. ComImport
 * with the interface Guid and InterfaceIsIUnknown binds each one to the native vtable, so member
 * order must match the native declaration. PreserveSig keeps every method returning the raw
 * HRESULT as Int32 instead of throwing, so callers must check the code themselves.
 */
using System;
    // ReSharper disable InconsistentNaming
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The Guid must equal the native interface id; otherwise casting a COM object to this type
    /// fails.
    /// </summary>
    [ComImport, Guid("000214E6-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellFolder
    {
        /// <summary>
        /// pchEaten returns how many characters were parsed. ppidlRel receives a shell-allocated
        /// PIDL as a raw pointer. pdwAttributes goes in as a mask and comes back filled.
        /// </summary>
        [PreserveSig]
        Int32 ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] String pszDisplayName,
                               out UInt32 pchEaten, out IntPtr ppidlRel, ref ShellAPI.SFGAO pdwAttributes);

        /// <summary>
        /// The enumerator comes back as a managed IEnumIDList reference rather than a raw pointer.
        /// </summary>
        [PreserveSig]
        Int32 EnumObjects(IntPtr hwnd, ShellAPI.SHCONTF grfFlags, out IEnumIDList enumIDList);

        [PreserveSig]
        Int32 BindToObject(IntPtr pidlRel, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        Int32 BindToStorage(IntPtr pidlRel, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        Int32 CompareIDs(uint flags, IntPtr pidlRel1, IntPtr pidlRel2);

        /// <summary>
        /// riid is marshalled as a pointer to the Guid, as the native REFIID expects.
        /// </summary>
        [PreserveSig]
        Int32 CreateViewObject(IntPtr hwndOwner, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);

        /// <summary>
        /// LPArray sends the IntPtr array as a native array of PIDLs, and cidl must give its
        /// length. rgfInOut is both mask and result.
        /// </summary>
        [PreserveSig]
        Int32 GetAttributesOf(UInt32 cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidlChild,
                              ref ShellAPI.SFGAO rgfInOut);

        [PreserveSig]
        Int32 GetUIObjectOf(IntPtr hwndOwner, UInt32 cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidlChild,
                            ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);

        /// <summary>
        /// STRRET is a native union returned through out, and it still has to be turned into a
        /// string.
        /// </summary>
        [PreserveSig]
        Int32 GetDisplayNameOf(IntPtr pidlChild, ShellAPI.SHGNO uFlags, out ShellAPI.STRRET lpName);

        [PreserveSig]
        Int32 SetNameOf(IntPtr hwnd, IntPtr pidlChild,
                        [MarshalAs(UnmanagedType.LPWStr)] String pszName,
                        ShellAPI.SHGNO uFlags, out IntPtr ppidlOutChild);
    }

    /// <summary>
    /// A separate interface id, declared the same IUnknown-based way.
    /// </summary>
    [ComImport,
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    public interface IShellItem
    {
        [PreserveSig]
        Int32 BindToHandler(IntPtr pbc,
                            ref Guid bhid,
                            ref Guid riid,
                            out IntPtr ppv);

        [PreserveSig]
        Int32 GetParent(
            out IntPtr ppsi);

        /// <summary>
        /// As an out LPWStr, the marshaller copies the native string into a managed String and
        /// frees the native buffer with CoTaskMemFree.
        /// </summary>
        [PreserveSig]
        Int32 GetDisplayName(ShellAPI.SHGNO uFlags,
                             [MarshalAs(UnmanagedType.LPWStr)] out String pszName);

        [PreserveSig]
        Int32 GetAttributes(ShellAPI.SFGAO rgfMask,
                            out ShellAPI.SFGAO rgfOut);

        /// <summary>
        /// The other item is passed as a raw IntPtr, and the order comes back in piOrder.
        /// </summary>
        [PreserveSig]
        Int32 Compare(IntPtr psi,
                      ShellAPI.SICHINT hint,
                      out Int32 piOrder);
    }
}
