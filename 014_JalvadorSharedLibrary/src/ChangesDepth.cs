/*
 * Tracks a nesting depth. Each Helper created with a ChangesDepth raises the depth by one, and its
 * Dispose lowers it by one. Every change raises DepthChanged with the old and the new depth while
 * the instance's lock is held, so handlers run inside that lock. A Helper given null does nothing.
 */
using System;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	///   Counts depth of changing. Provides ability to hook depth changing events.
	/// </summary>
	public class ChangesDepth
	{
    private int _depth;

    public int  Depth
    {
      get { return _depth; }
    }

    public class DepthChangeEventArgs : EventArgs
    {
      public DepthChangeEventArgs(int oldValue, int newValue) { OldValue = oldValue; NewValue = newValue; }

      public readonly int OldValue;
      public readonly int NewValue;
    }

    public event EventHandler<DepthChangeEventArgs> DepthChanged;

    /// <summary>
    /// A zero delta changes nothing and raises no event.
    /// </summary>
    private void ChangeDepth(int delta)
    {
      if (delta != 0)
      {
				lock (_depthLock)
        {
          var oldValue = _depth;
          _depth += delta;

          var depthChanged = DepthChanged;

          if (depthChanged != null)
            depthChanged(this, new DepthChangeEventArgs(oldValue, _depth));
        }
      }
    }

    /// <summary>
    ///   Counts depth change. Usable along with <code>using</code> construction.
    /// </summary>
    
    public struct Helper : IDisposable
    {
      public Helper(ChangesDepth cs)
      {
        if (cs != null)
        {
          _cs = cs;
          _cs.ChangeDepth(+1);
        }
        else
          _cs = null;
      }

      public void Dispose()
      {
        if (_cs != null)
        {
          _cs.ChangeDepth(-1);
          // Clearing the reference makes a second Dispose on the same Helper value do nothing.
          _cs = null;
        }
      }

      private ChangesDepth _cs;
    }

		//Object locks
		private object _depthLock = new object();
	}
}
