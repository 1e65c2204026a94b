/*
 * Keeps one multicast handler per event bit in a fixed array of 19 slots and dispatches each
 * raised event to a single slot. AddEventHandler and RemoveEventHandler walk the low 24 bits of
 * the event type under a lock on the instance, touching the slot for each set bit and keeping
 * _eventsMask in step so HasHandler can test by mask. RaiseEvent instead picks the slot from the
 * top byte of the event type.
 */
namespace Jalvador.CommunicationsLibrary {
	using System;
	using System.Threading;

	public sealed class CommEvents {
		private struct Handler {
			internal EventHandler<JalvadorEventArgs> _handler;
			internal int _mask;

			internal void AddHandler(EventHandler<JalvadorEventArgs> h, int mask) {
				_handler += h;
				if (_mask == 0) {
					_mask = mask;
				}
			}
		}

		private int _eventsMask;
		private Handler[] _handlers = new Handler[19];

		public CommEvents() {
			for (int i = 0; i < _handlers.Length; i++) {
				_handlers[i]._mask = (1 << i);
			}
		}

		public void AddEventHandler(JalvadorEventArgs.JalvadorEventType_t eventType, EventHandler<JalvadorEventArgs> handler) {
			// Example: low bits 0x000005 add the handler to slots 0 and 2; set bits 19 to 23 reach
			// no slot but are still ORed into _eventsMask below.
			uint type = ((uint)eventType) & 0x00ffffff;
			try {
				Monitor.Enter(this);
				for (int i = 0; type != 0 && i < _handlers.Length; type >>= 1, ++i) {
					if ((type & 0x01) != 0) {
						_handlers[i].AddHandler(handler, (1 << i));
					}
				}
				_eventsMask |= (int)(((uint)eventType) & 0x00ffffff);
			}
			catch (Exception) {
				throw;
			}
			finally {
				Monitor.Exit(this);
			}
		}

		public void RaiseEvent(object sender, JalvadorEventArgs e) {
			uint eventType = (uint)e.eventType;
			int lowByteIndex = (int)(eventType >> 24);
			// The slot index is bits 24 to 31 of the type, so it must be below 19; the handler is
			// read without taking the lock.
			EventHandler<JalvadorEventArgs> h = _handlers[lowByteIndex]._handler;
			if (h != null) {
				h(sender, e);
			}
		}

		public void RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t eventType, EventHandler<JalvadorEventArgs> handler) {
			uint type = ((uint)eventType) & 0x00ffffff;
			try {
				Monitor.Enter(this);
				for (int i = 0; type != 0 && i < _handlers.Length; type >>= 1, ++i) {
					if ((type & 0x01) != 0) {
						_handlers[i]._handler -= handler;
						// The mask bit is cleared only once the slot is empty, so other handlers
						// still registered on the same bit keep HasHandler true.
						if (_handlers[i]._handler == null) {
							_eventsMask &= ~(1 << (i));
						}
					}
				}
			}
			catch (Exception) {
				throw;
			}
			finally {
				Monitor.Exit(this);
			}
		}

		public bool HasHandler(JalvadorEventArgs.JalvadorEventType_t eventType) {
			uint type = ((uint)eventType) & 0x00ffffff;
			// True when any bit of the requested type is registered, not only when all are.
			return (((_eventsMask & type) != 0) == true);
		}
	} // class end
} // namespace end
