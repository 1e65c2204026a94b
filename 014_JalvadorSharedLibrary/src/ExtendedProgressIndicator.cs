/*
 * Scopes changes to a shared progress indicator. SimpleProgressHelper pushes a state on
 * construction and pops that same state on Dispose, so wrapping it in a using block restores
 * whatever the indicator showed before. ConnectionProgressHelper also subscribes to progress and
 * message events from a CommEvents source and drives the indicator from them until it is disposed.
 * Event callbacks and Dispose share _instanceLock, so a callback never touches an indicator that
 * Dispose has released.
 */
using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
	public class SimpleProgressHelper : IDisposable
	{
		/// <summary>
		/// Token returned by PushState and handed back to PopState.
		/// </summary>
		int _stateID	= 0;
		public IProgressIndicator Progress { get; private set; }

		public SimpleProgressHelper( IProgressIndicator progress, bool enable, bool indeterminate, double percentage ):this( progress )
		{
			Init(enable, indeterminate, percentage );
		}
		/// <summary>
		/// Shows the indicator (useBusyState) as a bar of percentages, or as a busy one unless
		/// showPercentageAndTimeLeft.
		/// </summary>
		public SimpleProgressHelper( IProgressIndicator progress, bool useBusyState, bool showPercentageAndTimeLeft = true ):this( progress, useBusyState, !showPercentageAndTimeLeft, 0 )
		{
		}
		protected readonly object _instanceLock = new object();
		/// <summary>
		/// Progress is dereferenced here, so a null indicator throws. Progress becomes null only
		/// later, through Dispose, which is what the null checks elsewhere guard against.
		/// </summary>
		public SimpleProgressHelper( IProgressIndicator progress )
		{
			Progress    = progress;
			_stateID    = progress.PushState(  );

		}

		protected void Init( bool enable, bool indeterminate, double percentage )
		{
            lock( _instanceLock )
            {
                if( Progress != null )
				{
					Progress.IsVisible = enable;
					Progress.IsIndeterminate = indeterminate;
					Progress.Percentage = percentage;
				}
			}
		}
		public virtual void Dispose()
		{
            lock( _instanceLock )
			{
				// Clearing Progress turns a second Dispose, and any later Init or event, into a
				// no-op.
				if( Progress != null )
				{
				 	Progress.PopState(  _stateID );
					Progress  = null;
				}
			}
		}

	}
	public class ConnectionProgressHelper : SimpleProgressHelper
	{
		CommEvents	_events;
        
		public ConnectionProgressHelper( CommEvents events, IProgressIndicator progress) : base(progress )
		{
			_events = events;
			// The four event kinds are OR-ed into one mask, and the identical mask is passed to
			// RemoveEventHandler in Dispose.
			if( Progress != null && _events != null )
			{			
				_events.AddEventHandler(  JalvadorEventArgs.JalvadorEventType_t.progressCreate
										| JalvadorEventArgs.JalvadorEventType_t.progressDestroy
										| JalvadorEventArgs.JalvadorEventType_t.progressSetPos
										| JalvadorEventArgs.JalvadorEventType_t.message, OnProgressHandle );
			}
		}

        private void OnProgressHandle( object o, JalvadorEventArgs e )
        {
            lock ( _instanceLock )
            {
				if( Progress != null )
				{
					switch( e.eventType )
					{
                    case JalvadorEventArgs.JalvadorEventType_t.progressCreate:
                        // A new progress operation shows a determinate bar starting at 0. Init
                        // reacquires the lock, which Monitor allows on the same thread.
                        Init(true, false, 0d);
						break;					
					case JalvadorEventArgs.JalvadorEventType_t.progressDestroy:
                        Progress.IsVisible = false;
						break;
					case JalvadorEventArgs.JalvadorEventType_t.progressSetPos:
                        Progress.Percentage = e.eventInt;
						break;
					case JalvadorEventArgs.JalvadorEventType_t.message:
						Progress.LogMessage( e.eventString );
						break;
					}

				}
			}
		}
		public override void Dispose()
		{
			lock( _instanceLock )
			{
				if( _events != null )
				{
                    _events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.progressCreate
                                               | JalvadorEventArgs.JalvadorEventType_t.progressDestroy
                                               | JalvadorEventArgs.JalvadorEventType_t.progressSetPos
                                               | JalvadorEventArgs.JalvadorEventType_t.message, OnProgressHandle);
					_events = null;
				}
				base.Dispose();
			}
		}
	}
}
