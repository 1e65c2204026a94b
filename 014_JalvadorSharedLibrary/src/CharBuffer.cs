/*
 * Char version of WaitableBuffer: PuData writes a chunk, IsEmpty tests the data-present event
 * without waiting, and IsFull compares the count with the capacity.
 */
namespace Jalvador.SharedLibrary
{
	public class CharBuffer : WaitableBuffer<char>
	{
		public CharBuffer() : base() { }
		public CharBuffer(int bufferSize) : base(bufferSize) { }

		public void	PuData(char[] chunk, int offset, int length)
		{
			Write(chunk, offset, length);
		}

		public bool	IsEmpty()
		{
			return (!_evtDataPresent.WaitOne(0));
		}

		public bool	IsFull()
		{
			lock	(this)
				return (_elemsInBuffer == _bufferSize);
		}
	}
}
