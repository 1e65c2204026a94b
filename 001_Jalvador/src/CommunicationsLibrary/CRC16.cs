/*
 * Computes a 16-bit CRC as a HashAlgorithm, using a 256-entry lookup table for each polynomial
 * (0x8005 by default) that is built once and shared through a synchronized cache. HashCore shifts
 * input bytes into the register, and HashFinal pushes two zero bytes through the table before
 * returning the register low byte first. Neither ComputeHash nor HashFinal resets the register, so
 * an instance needs Initialize between independent hashes. The static Compute overloads do this
 * under a lock on one shared default instance.
 */
namespace Jalvador.CommunicationsLibrary
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Security.Cryptography;

    public class CRC16 : HashAlgorithm
    {
        public static readonly UInt16 DefaultPolynomial = 0x8005;

        /// <summary>
        /// Shared instance behind the static Compute overloads; they lock on it because its
        /// register is mutable.
        /// </summary>
        private static CRC16 _defaultCRC;
        static CRC16()
        {
            // The cache has to exist before _defaultCRC is constructed, because the constructor
            // looks its table up there.
            _crc16TablesCache = Hashtable.Synchronized(new Hashtable());
            _defaultCRC = new CRC16();
        }

        /// <summary>
        /// Every instance with the same polynomial gets this same cached array, so it must never be
        /// written after it is built.
        /// </summary>
        private   UInt16[] _crc16Table;
        private   UInt16   _crc;

        public CRC16()
            : this(DefaultPolynomial)
        {
        }

        public CRC16(UInt16 polynomial)
        {
            HashSizeValue = 16;

            _crc16Table = (UInt16[])_crc16TablesCache[polynomial];

            if( _crc16Table == null )
            {
                _crc16Table = _buildCRC16Table(polynomial);
                _crc16TablesCache.Add(polynomial, _crc16Table);
            }

            Initialize();
        }

        public override void Initialize()
        {
            _crc = 0;
        }

        protected override void HashCore(byte[] buffer,
                                         int    offset,
                                         int    count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                // Example from a reset register: for the first byte b, t = table[0] = 0 and _crc
                // becomes b. The table only contributes once data reaches the top byte.
                UInt16 t = _crc16Table[(_crc >> 8) & 0xFF];
                _crc = (UInt16)(((_crc << 8)
                               | buffer[i])
                               ^ t);
            }
        }

        protected override byte[] HashFinal()
        {
            byte[] hash = new byte[2];

            UInt16 final = this._crc;
            // The two table steps feed zero data bytes to flush the last 16 bits of input through
            // the polynomial. Example: after the single byte 0x01 the register is 0x0001. The
            // first step gives 0x0100, the second gives 0x0000 ^ table[0x01] = 0x8005, and the
            // result is {0x05, 0x80}.
            final = (UInt16)((final << 8)
                    ^ _crc16Table[(final >> 8) & 0xFF]);
            final = (UInt16)((final << 8)
                    ^ _crc16Table[(final >> 8) & 0xFF]);

            hash[0] = (byte)(final & 0xFF);
            hash[1] = (byte)((final >> 8) & 0xFF);

            return hash;
        }

        //Overloaded parameter version of Compute
        public static Int16 Compute(string asciiString)
        {
            lock (_defaultCRC)
            {
                _defaultCRC.Initialize();
                return ToInt16(_defaultCRC.ComputeHash(asciiString));
            }
        }

        public static Int16 Compute(System.IO.Stream inputStream)
        {
            lock (_defaultCRC)
            {
                _defaultCRC.Initialize();
                return ToInt16(_defaultCRC.ComputeHash(inputStream));
            }
        }

        public static Int16 Compute(byte[] buffer)
        {
            lock (_defaultCRC)
            {
                _defaultCRC.Initialize();
                return ToInt16(_defaultCRC.ComputeHash(buffer));
            }
        }

        public static Int16 Compute(byte[] buffer,
                                    int    offset,
                                    int    count)
        {
            lock (_defaultCRC)
            {
                _defaultCRC.Initialize();
                return ToInt16(_defaultCRC.ComputeHash(buffer, offset, count));
            }
        }

        //Overloaded parameter version of ComputeHash
        public byte[] ComputeHash(char[] buffer,
                                  int    offset,
                                  int    count)
        {
            byte[] bytebuffer = System.Text.Encoding.Default.GetBytes(buffer, offset, count);
            return ComputeHash(bytebuffer);
        }

        public byte[] ComputeHash(string asciiString)
        {
            // Text goes through Encoding.Default, so the CRC of non-ASCII characters depends on
            // that platform encoding.
            byte[] buffer = System.Text.Encoding.Default.GetBytes(asciiString);
            return ComputeHash(buffer);
        }

        public byte[] ComputeHash(System.IO.Stream inputStream)
        {
            byte[] buffer = new byte[4096];

            int count;
            // Read may return fewer than 4096 bytes, so only count bytes are hashed; a return of 0
            // ends the loop.
            while ((count = inputStream.Read(buffer,
                                             0,
                                             4096)) > 0)
            {
                HashCore(buffer, 0, count);
            }
            // An empty stream leaves the register at 0, so the result is {0x00, 0x00}.
            return HashFinal();
        }

        public byte[] ComputeHash(byte[] buffer)
        {
            return ComputeHash(buffer, 0, buffer.Length);
        }

        public byte[] ComputeHash(byte[] buffer,
                                  int    offset,
                                  int    count)
        {
            HashCore(buffer, offset, count);
            return HashFinal();
        }

        /// <summary>
        /// For incremental use, call this for each chunk and then call TransformFinalBlock once.
        /// </summary>
        public void TransformBlock(byte[] buffer,
                                   int    offset,
                                   int    count)
        {
            HashCore(buffer, offset, count);
        }

        public byte[] TransformFinalBlock()
        {
            return HashFinal();
        }

        private static UInt16[] _buildCRC16Table(UInt16 polynomial)
        {
            UInt16[] crc16Table = new UInt16[256];

            for (UInt16 i = 0; i < crc16Table.Length; i++)
            {
                // Example for i = 1: the value starts as 0x0100 and reaches 0x8000 after seven
                // shifts. The eighth shift drops the top bit and XORs in the polynomial, giving
                // 0x8005.
                UInt16 value = (UInt16)(i << 8);

                for (byte j = 0; j < 8; j++)
                {
                    UInt16 t1 = (UInt16)(value << 1);
                    UInt16 t2 = (UInt16)(((value & 0x8000) == 0x0000) ? 0x0000 : polynomial);
                    value = (UInt16)(t1 ^ t2);
                }
                crc16Table[i] = value;
            }
            return crc16Table;
        }

        private static Int16 ToInt16(byte[] buffer)
        {
            // BitConverter reads in the machine's byte order. On little-endian hardware this
            // rebuilds the register, and a value with the top bit set comes out negative, e.g.
            // 0x8005 becomes -32763.
            return BitConverter.ToInt16(buffer, 0);
        }

        private static Hashtable _crc16TablesCache;
    }
}
