/*
 * Declares Shell32 item-ID-list functions as static P/Invoke entry points over raw IntPtr values,
 * plus one managed emptiness check. The class holds no state, so callers own every pointer these
 * calls return and must free it with ILFree.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
  public class PIDL
  {
    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern IntPtr ILAppendID(IntPtr pidlRel, IntPtr pidlChild, bool fAppend);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern void ILFree(IntPtr pidl);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern IntPtr ILClone(IntPtr pidlRel);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern IntPtr ILCloneFirst(IntPtr pidlRel);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern IntPtr ILGetNext(IntPtr pidlRel);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern IntPtr ILCombine(IntPtr pidlAbs, IntPtr pidlRel);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern bool ILIsParent(IntPtr pidlAbs1, IntPtr pidlAbs2, bool fImmediate);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern bool ILRemoveLastID(IntPtr pidlRel);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern IntPtr ILFindLastID(IntPtr pidlRel);

    [DllImport("Shell32", CharSet = CharSet.Unicode)]
    public static extern bool ILIsEqual(IntPtr pidlAbs1, IntPtr pidlAbs2);
    
    /// <summary>
    /// Binds straight to the wide-character export, so the path is marshaled as UTF-16.
    /// </summary>
    [DllImport("Shell32", EntryPoint = "ILCreateFromPathW", CharSet = CharSet.Unicode, ExactSpelling = true)]
    public static extern IntPtr ILCreateFromPath(string path);
        
    public static bool IsNullOrEmpty(IntPtr pidlRel)
    {
      // Reads the leading 16-bit size of the first item; a zero pointer or any size below 2 (such
      // as the two-byte terminator) counts as empty.
      return (pidlRel != IntPtr.Zero && System.Runtime.InteropServices.Marshal.ReadInt16(pidlRel) >= 2) ? false : true;

    }

    public static void Dump(IntPtr pidl)
    {
    }
  }
}
