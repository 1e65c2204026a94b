using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Buffer for terminal input text when not handling them by standard stream handling.
    /// </summary>
    internal class TerminalInputBuffer : CharBuffer
    {
        #region variables / constants...

            private const int FixedBufferSize = 16384;                  /// our buffer size
            const string _bufferOverflovNotificationString="\n<overflow!>\n";
            private volatile int _inBufferOVerflow;
            private volatile int _overflowCount;

        #endregion

        #region Construction

            /// <summary>
            /// Constructor
            /// </summary>
            public TerminalInputBuffer()
             : base(FixedBufferSize)
            {
            }

        #endregion

        #region Public Methods

            /// <summary>
            /// Writes the overflow warning string into our buffer at the given position, taking into account any wrap around
            /// </summary>
            /// <param name="atPos"></param>
            private void WriteOverflowWarningString(int atPos)
            {
                int len = _bufferOverflovNotificationString.Length;
                // Splits the marker when it would run past the end, so the rest continues at index
                // 0.
                if ((atPos + len) > _bufferSize)
                {
                    int lenToEnd = _bufferSize - atPos;
                    for (int i = 0; i < lenToEnd; i++)
                    {
                        _buffer[i + atPos] = _bufferOverflovNotificationString[i];
                    }
                    int rem = len - lenToEnd;
                    for (int i = 0; i < rem; i++)
                    {
                        _buffer[i] = _bufferOverflovNotificationString[lenToEnd + i];
                    }
                }
                else
                {
                    for (int i = 0; i < len; i++)
                    {
                        _buffer[i + atPos] = _bufferOverflovNotificationString[i];
                    }
                }
            }

        #endregion

        #region CharBuffer

            /// <summary>
            /// Shifts existing buffer contents by the given amount to make way for new.
            /// </summary>
            /// <param name="chunk"></param>
            /// <param name="offset"></param>
            /// <param name="length"></param>
            /// <returns>true if we had to shift any existing text off the end</returns>
            protected override bool OnBufferOverflow(char[] chunk, int offset, int length)
            {
                lock (_readLock)
                {
                    // Counts nesting while this handler runs; it is decremented in the finally
                    // block even if a write throws.
                    _inBufferOVerflow++;
                    try
                    {
                        bool ret;
                        // Text that fits after all is written normally, and the result of Write is
                        // returned unchanged.
                        if ((length + _elemsInBuffer) <= _bufferSize)
                        {
                            ret = Write(chunk, offset, length);
                        }
                        else
                        {
                            _overflowCount++;

                            if (length >= _bufferSize)
                            { // incoming text is bigger than our entire buffer, so we write the end of incoming text straight in
                                // Keeps only the last _bufferSize chars of the chunk: with a 16384
                                // buffer and a 20000 char chunk, copying starts at offset + 3616.
                                Array.Copy(chunk, offset + (length - _bufferSize), _buffer, 0, _bufferSize);
                                // Head and tail both at 0 with a full count means the buffer is
                                // full and reading starts at 0.
                                _head = _tail = 0;

                                _elemsInBuffer = _bufferSize;

                                // The marker overwrites the first chars of the text just copied
                                // in, so the oldest surviving output begins with the overflow
                                // notice.
                                WriteOverflowWarningString(0);

                                _evtDataPresent.Set();
                                ret = true;
                            }
                            else
                            {
                                // not enough space, so chop remaining text off the end to fit incoming text
                                // Work out how much space is left
                                int spaceLeft = _bufferSize - _elemsInBuffer;
                                // find out how much remaining text we need to chop off.
                                int chopOff = length - spaceLeft;
                                // we chop off at least a tenth of the buffer, or more if the incoming text is larger
                                int getThisMuchMore = _bufferSize / 10;
                                // Dropping at least a tenth of the buffer (1638 chars for 16384)
                                // means a run of small writes does not hit this path on every
                                // call.
                                if (getThisMuchMore < chopOff)
                                    getThisMuchMore = chopOff;
                                if (getThisMuchMore > _elemsInBuffer)
                                    getThisMuchMore = _elemsInBuffer;
                                // move the tail up this amount, so we can over-write remaining text
                                _tail += getThisMuchMore;
                                // The element count must fall by the same amount the tail moves,
                                // or the reader would read past the valid text.
                                _elemsInBuffer -= getThisMuchMore;

                                // Wraps the tail back into the buffer range after the advance.
                                if (_tail >= _bufferSize)
                                    _tail -= _bufferSize;

                                // The marker is written only if Write reports an overflow, and it
                                // goes at the new tail, over the oldest text still kept.
                                bool didOverflow = Write(chunk, offset, length);

                                if (didOverflow)
                                    WriteOverflowWarningString(_tail);
                                ret = didOverflow;
                            }
                        }
                        return ret;
                    }
                    finally
                    {
                        _inBufferOVerflow--;
                    }
                }
            }
        #endregion

    }
}
