/*
 * Fixed-size circular buffer shared by writers and readers: writers copy in at _head, readers
 * drain from _tail, and both wrap to index 0 at the end of the array. _elemsInBuffer counts stored
 * items, and the manual-reset _evtDataPresent event stays set while that count is above zero, so
 * readers can block until data arrives. Writers and readers hold separate locks, and every count
 * update goes through UpdateDataCountAndSetEvent under a third lock. A write that does not fit
 * goes to the overridable OnBufferOverflow, which by default rejects it.
 */
using System;
using System.Linq;
using System.Threading;

namespace Jalvador.SharedLibrary
{
	public class WaitableBuffer<T>
	{
		protected const int	 _defaultBufferSize = 4 * 1024;

		protected int        _bufferSize;
		protected T[]        _buffer;
		protected volatile int _head = 0;
		protected volatile int _tail = 0;

		public readonly EventWaitHandle _evtDataPresent = new EventWaitHandle(false, EventResetMode.ManualReset);
		protected volatile int _elemsInBuffer    = 0;

		protected Object       _readLock = new Object();
		protected Object       _writeLock = new Object();
		protected object       _dataPresentLock = new object();

		public WaitableBuffer()
		{
			_buffer = new T[_defaultBufferSize];
			_bufferSize = _defaultBufferSize;
		}

		public WaitableBuffer(int bufferSize)
		{
			_bufferSize = bufferSize;
			_buffer = new T[bufferSize];
		}

		public int BufferSize
		{
			get { return _bufferSize; }
		}

		/// <summary>
		/// Writes all length items or none. E.g. size 8, _head 6, length 4: two items go to slots
		/// 6-7, _head wraps to 0, the other two go to slots 0-1, and _head ends at 2.
		/// </summary>
		public virtual bool Write(T[] chunk, int offset, int length)
		{
			lock (_writeLock)
			{
				if (length + _elemsInBuffer > _bufferSize)
					return OnBufferOverflow(chunk, offset, length);

				int	 elemsLeftInBuffer = _bufferSize - _head;

				if (elemsLeftInBuffer > length)
					elemsLeftInBuffer = length;

				// Can copy in one block
				Array.Copy(chunk, offset, _buffer, _head, elemsLeftInBuffer);

				// Update head
				if (_head + elemsLeftInBuffer == _bufferSize)
					_head = 0;
				else
					_head += elemsLeftInBuffer;

				if (elemsLeftInBuffer < length) // Going to overflow - need to go to the beginning of buffer
				{
					int	elemsInLastPortion = length - elemsLeftInBuffer;

					Array.Copy(chunk, elemsLeftInBuffer + offset, _buffer, _head, elemsInLastPortion);

					_head += elemsInLastPortion;
				}

				// The count is raised only after the copy, so readers never see slots that are not
				// yet written.
				UpdateDataCountAndSetEvent(length);

				return true;
			}
		}

		/// <summary>
		/// Writers and readers change the count under different locks, so this separate lock keeps
		/// each add and test together with its matching Set or Reset of the event.
		/// </summary>
		protected void    UpdateDataCountAndSetEvent(int dataCountChange)
		{
			lock	(_dataPresentLock)
				if ((_elemsInBuffer += dataCountChange) == 0)
					_evtDataPresent.Reset();
				else
					_evtDataPresent.Set();
		}

		private T[]		_overflow1;

		public virtual bool Write(T data)
		{
			lock (_writeLock)
			{
				// A single item that overflows is passed to OnBufferOverflow through a reused
				// one-item array.
				if (_elemsInBuffer + 1 > _bufferSize)
				{
					if (_overflow1 == null)
						_overflow1 = new T[1];

					_overflow1[0] = data;
					return OnBufferOverflow(_overflow1, 0, 1);
				}
				_buffer[_head] = data; //Write to _head
				if(_head + 1 == _bufferSize) //Last byte of this allocation?
					_head = 0;
				else
					++_head;
				UpdateDataCountAndSetEvent(1);

				return true;
			}
		}

		protected virtual bool OnBufferOverflow(T[] chunk, int offset, int length) { return false; }

		/// <summary>
		/// Takes everything stored in one call; a zero timeout skips the wait and only checks the
		/// count. chunk grows to the stored count when null or smaller but never shrinks, so only
		/// the first elemsRead items are valid.
		/// </summary>
		public virtual bool Read(ref T[] chunk, out int elemsRead, int millisecondsTimeout)
		{
			if (millisecondsTimeout != 0)
				if (!WaitForReadEvent(millisecondsTimeout))
				{
					elemsRead = 0;
					return false;
				}

			lock (_readLock)
			{
				if (_elemsInBuffer == 0)
				{
					elemsRead = 0;
					return false;
				}

				int elemsAvailable = _elemsInBuffer;

				if (chunk == null || chunk.Length < elemsAvailable)
					Array.Resize(ref chunk, elemsAvailable);

				//Read all data that is sequentially located at the end of the Read region
				int	firstSectionSize = (_bufferSize - _tail);
				// The part up to the end of the array is copied first, then the wrapped part from
				// index 0. E.g. size 8, _tail 6, 5 stored: slots 6-7, then 0-2, which leaves _tail
				// at 3.
				if (firstSectionSize > elemsAvailable)
					firstSectionSize = elemsAvailable;

				Array.Copy(_buffer, _tail, chunk, 0, firstSectionSize);
				if(_tail + firstSectionSize == _bufferSize)
					_tail = 0;
				else
					_tail += firstSectionSize;

				// Get the rest of the data from the begining of the buffer
				if (firstSectionSize < elemsAvailable)
				{
					int	secondSectionSize = elemsAvailable - firstSectionSize;

					Array.Copy(_buffer, 0, chunk, firstSectionSize, secondSectionSize);

					_tail += secondSectionSize;
				}

				elemsRead = elemsAvailable;
				// Space is freed only after the copy, so writers cannot overwrite slots that are
				// still being read.
				UpdateDataCountAndSetEvent(-elemsAvailable);

				return true;
			}
		}

		public virtual bool Read(ref T[] chunk, out int elemsRead)
		{
			// Waits up to Int32.MaxValue ms for data.
			return Read(ref chunk, out elemsRead, Int32.MaxValue);
		}

		/// <summary>
		/// Takes one item; on timeout or when empty it returns false and leaves data unchanged.
		/// </summary>
		public virtual bool Read(ref T data, int millisecondsTimeout)
		{
			if (millisecondsTimeout != 0)
				if (!WaitForReadEvent(millisecondsTimeout))
					return false;

			lock (_readLock)
			{
				if (_elemsInBuffer == 0)
					return false;

				data = _buffer[_tail];

				if (_tail + 1 == _bufferSize)
					_tail = 0;
				else
					++_tail;

				UpdateDataCountAndSetEvent(-1);

				return true;
			}
		}

		public delegate void ReaderFunc(T[] chunk, int offset, int length);

		public virtual bool Read(ref T data)
		{
			return Read(ref data, Int32.MaxValue);
		}

		/// <summary>
		/// Passes the stored data to reader in order, as one or two segments of the internal array.
		/// Once the callback returns, the space is released and may be overwritten, so reader must
		/// copy what it keeps.
		/// </summary>
		public virtual bool Read(ReaderFunc reader, int millisecondsTimeout)
		{
			if (millisecondsTimeout != 0)
				if (!WaitForReadEvent(millisecondsTimeout))
					return false;

			lock (_readLock)
			{
				if (_elemsInBuffer == 0)
					return false;

				int elemsAvailable = _elemsInBuffer;

				//Read all data that is sequentially located at the end of the Read region
				int	firstSectionSize = (_bufferSize - _tail);
				if (firstSectionSize > elemsAvailable)
					firstSectionSize = elemsAvailable;

				reader(_buffer, _tail, firstSectionSize);

				if(_tail + firstSectionSize == _bufferSize)
					_tail = 0;
				else
					_tail += firstSectionSize;

				// Get the rest of the data from the begining of the buffer
				if (firstSectionSize < elemsAvailable)
				{
					int	secondSectionSize = elemsAvailable - firstSectionSize;

					reader(_buffer, 0, secondSectionSize);

					_tail += secondSectionSize;
				}

				UpdateDataCountAndSetEvent(-elemsAvailable);
				return true;
			}
		}

		public bool WaitForReadEvent(int millisecondsTimeout)
		{
			return _evtDataPresent.WaitOne(millisecondsTimeout);
		}

		/// <summary>
		/// Takes the read lock and then the write lock, so no read or write runs while the indices
		/// and the count are cleared.
		/// </summary>
		public void SetEmpty()
		{
			lock (_readLock)
				lock (_writeLock)
				{
					_elemsInBuffer = _tail = _head = 0;
					_evtDataPresent.Reset();
				}
		}
	}

}
