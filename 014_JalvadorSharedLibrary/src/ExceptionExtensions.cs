using System;
using System.Linq;
using System.Reflection;

namespace Jalvador.SharedLibrary
{
  //The following are useful (IMHO) extensions to Exception.
  
  public static class ExceptionExtensions
    {
    //When an exception is "rethrown" (using the straight-forward "throw", not "throw derivedException"), the original point of
    //exception creation is lost. InvokeMember() uses reflection to actually direct Exception.InternalPreserveStackTrace()
    //to preserve the stack.
    //
    //A good example of when to use this is the BiTES DataView.SendAndReceiveMessage.
    public static Exception PreserveStack(this Exception e)
      {
      // Calls a non-public framework method by reflection; it throws MissingMethodException if the
      // runtime lacks it.
      e.GetType().InvokeMember("InternalPreserveStackTrace",
        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
        null,
        e,
        null);
      return e;
      }

    //Use this this function instead of "as" to handle the possibility of inner exceptions.
    //Example, handling a TimeoutException thrown from the Jalvador Comm Library gets wrapped in a
    //CommFatalError from which the TimeoutException must be "unwrapped"
    public static T CheckFor<T>(this Exception e) where T : Exception
      {
      while(e!=null)
        {
        var oktoReturn = e as T;
        if (oktoReturn != null)
          {
          return oktoReturn;
          }
        e = e.InnerException;
        }
      return default(T);
      }
    }
}
