using System;
using System.Collections.Generic;
using System.IO;

namespace Jalvador.SharedLibrary
{
/// <summary>
/// List whose Dispose runs Cleanup on every item and then empties the list, so a second Dispose
/// does nothing.
/// </summary>
public abstract class ObjectCleanupList<T> : List<T>, IDisposable
  {
  public void Dispose()
    {
    foreach (var obj in this)
      {
      Cleanup(obj);
      }
    Clear();
    }

  protected abstract void Cleanup(T objectToCleanup);
  }

public class FileCleanupList : ObjectCleanupList<string> //cleans up a list of file names.
{
  /// <summary>
  /// Errors are swallowed, so one undeletable file does not stop the rest from being cleaned up.
  /// </summary>
  protected override void Cleanup(string objectToCleanup) //deletes the file
    {
    try
      {
      File.Delete(objectToCleanup);
      }
    catch (Exception)
      {
      }
    }
  }

public class DirectoryCleanupList : ObjectCleanupList<string> //cleans up a list of directory names.
{
  protected override void Cleanup(string objectToCleanup) //deletes the directory and all files in it
    {
    try
      {
      // Recursive delete. Failures are ignored for the same reason as file cleanup.
      Directory.Delete(objectToCleanup, true);
      }
    catch (Exception)
      {
      }
    }
  }
}
