using System;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// The documented exception to throw if an attempt is made to load a descriptor
  /// in the application for a file that requests single instance, and the 
  /// descriptor is already loaded.
  /// </summary>
  public class ProjectItemSingleInstanceException : ApplicationException
  {
    /// <summary>
    /// The descriptor that is already loaded, so a handler can work with the open copy.
    /// </summary>
    public readonly IItemDescriptorBase Descriptor;

    /// <summary>
    /// The failure text becomes the exception message.
    /// </summary>
    public ProjectItemSingleInstanceException(string failure, IItemDescriptorBase descriptor) : base(failure)
    {
      Descriptor = descriptor;
    }
  }
}
