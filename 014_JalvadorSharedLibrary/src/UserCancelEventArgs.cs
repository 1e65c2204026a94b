/*
 * Adds a settable UserPrompted flag alongside the Cancel flag inherited from CancelEventArgs.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
  public class UserCancelEventArgs : CancelEventArgs
  {
    #region class constructors

    public UserCancelEventArgs()
      : base()
    {
    }

    #endregion

#region properties
    public bool UserPrompted { get; set; }
    #endregion
  }
}
