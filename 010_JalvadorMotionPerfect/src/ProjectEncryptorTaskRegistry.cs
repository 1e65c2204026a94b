/*
 * Keeps encryption tasks under arbitrary keys. GetTasks returns the tasks that can run in the
 * given context and are visible. FindTask returns the first task whose Id matches exactly, using a
 * case-sensitive compare. It returns null when no task matches, or when a context is given and the
 * task cannot run in it. With a null context, the CanRun check is skipped.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  public class ProjectEncryptorTaskRegistry : Dictionary<object, IEncryptionTask>
  {
    public IEnumerable<IEncryptionTask> GetTasks(IEncryptionContext context)
    {
      List<IEncryptionTask> list = new List<IEncryptionTask>();

      foreach (IEncryptionTask task in this.Values)
      {
        if (task.CanRun(context))
        {
          if (task.IsVisible)
            list.Add(task);
        }
      }

      return list;
    }

    public IEncryptionTask FindTask(string id, IEncryptionContext context)
    {
      IEncryptionTask task = null;

      foreach (IEncryptionTask t in this.Values)
      {
        if (string.Compare(t.Id, id) == 0)
        {
          task = t;
          break;
        }
      }

      if ((task != null) && (context != null))
      {
        if (!task.CanRun(context))
          return null;
      }

      return task;
    }
  }
}
