using System;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Callers own the handles they pass to DeleteObject. After a true result the handle is invalid
  /// and must not be used again.
  /// </summary>
  public class GDIWrapper
  {
    /// <summary>
    /// The DeleteObject function deletes a logical pen, brush, font, bitmap, region, 
    /// or palette, freeing all system resources associated with the object. 
    /// After the object is deleted, the specified handle is no longer valid.
    /// </summary>
    /// <param name="hObject">A handle to a logical pen, brush, font, bitmap, region, or palette to delete.</param>
    /// <returns>
    /// true indicates success.
    /// false indicates failure.
    /// </returns>
    [DllImport("gdi32.dll", SetLastError=true)]
    public static extern bool DeleteObject(IntPtr hObject);
  }
}
