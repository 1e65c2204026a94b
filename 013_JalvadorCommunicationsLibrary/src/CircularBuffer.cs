using System;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
	public class CircularBuffer
	{
		/// <summary>
		/// The size must stay a power of two, because indices wrap with "&amp; bufferMask" rather
		/// than a modulo.
		/// </summary>
		const int bufferSize = 4096;
		const int bufferMask = bufferSize - 1;
		
		/// <summary>
		/// The array also serves as the lock object for every Put and Get call.
		/// </summary>
		char[] buffer = new char[bufferSize];
		int head;
		int tail;

		// Put a string of characters into the circular buffer.
		public int Put(string buffer)
		{
			char[] b = buffer.ToCharArray();
			return Put(b, 0, b.Length);	// Put the whole buffer.
		}

		// Put a string of characters into the circular buffer starting at an offset.
		public int Put(string buffer, int bufferOffset)
		{
			char[] b = buffer.ToCharArray();
			return Put(b, bufferOffset, b.Length - bufferOffset);	// Put the rest of the buffer.
		}

		// Put an array of characters into the circular buffer.
		public int Put(char[] buffer, int bufferOffset, int bufferLength)
		{
			int res = 0;
			try
			{
				System.Threading.Monitor.Enter(this.buffer);
				res = 0;
				// One slot is always left empty so that full and empty can be told apart, which
				// means at most 4095 characters fit at once. Any characters beyond that are
				// dropped, and the return value says how many were stored.
				for(; res < bufferLength && !IsFull(); res++)
				{
					this.buffer[tail] = buffer[bufferOffset];
					tail = (tail + 1) & bufferMask;
					bufferOffset++;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this.buffer);
			}
			return res;
		}
		
		// Put one character into the circular buffer.
		public int Put(char chr)
		{
			char[] c = new char[1] { chr };
			return Put(c, 0, 1);	// Put the one character.
		}
				
		// Extract a string from the circular buffer.
		public int Get(ref string buffer)
		{
			int res = 0;
			try
			{
				System.Threading.Monitor.Enter(this.buffer);
				buffer = "";
				res = 0;
				while (!IsEmpty())
				{
					// Repeated concatenation makes this O(n²) in the number of characters drained.
					// The overload ends with the buffer empty.
					buffer = buffer + this.buffer[head];
					head = (head + 1) & bufferMask;
					res++;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this.buffer);
			}
			return res;
		}
		
		// Extract an array from the circular buffer.
		public int Get(ref char[] buffer)
		{
			int res = 0;
			try
			{
				System.Threading.Monitor.Enter(this.buffer);
				res = 0;
				// This reads at most buffer.Length characters, and any that don't fit stay queued
				// for the next call.
				for (; res < buffer.Count() && !IsEmpty(); res++)
				{
					buffer[res] = this.buffer[head];
					head = (head + 1) & bufferMask;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this.buffer);
			}
			return res;
		}
		
		// Extract one character from the circular buffer.
		public int Get(out char buffer)
		{
			int res = 0;
			buffer = '\0';
			System.Threading.Monitor.Enter(this.buffer);
			try
			{
				if(!IsEmpty())
				{
					buffer = this.buffer[head];
					head = (head + 1) & bufferMask;
					res = 1;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this.buffer);
			}
			return res;
		}
		
		public bool IsEmpty()
		{
			return head == tail;
		}
		
		public bool IsFull()
		{
			// The buffer is full when the next write position would meet head. For example, with
			// head 0 and tail 4095 the buffer is full.
			return head == ((tail + 1) & bufferMask); 	
		}
	}
}
