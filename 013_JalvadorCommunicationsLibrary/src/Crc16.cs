/*
 * Computes a 16-bit CRC with a table-driven, most-significant-bit-first algorithm, as a
 * HashAlgorithm subclass. One 256-entry table is built per polynomial and kept in a synchronized
 * Hashtable, so instances with the same polynomial reuse it. HashCore folds each byte into _crc,
 * and HashFinal pushes two zero bytes through the table and returns the result low byte first. The
 * static Compute helpers run one shared default instance under a lock and reset it first.
 */
namespace Jalvador.CommunicationsLibrary {
	using System;
	using System.Text;
	using System.Net.Sockets;
	using System.Collections;
	using System.Security;
	using System.Resources;
	using System.Runtime.CompilerServices;
	using System.IO;
	using System.IO.Ports;
	using System.Management;
	using System.Security.Policy;
	using System.Security.Cryptography;

	/// <summary>
	/// Summary description for CRC16
	/// </summary>
	public class CRC16 : HashAlgorithm {

		public static readonly UInt16 DefaultPolynomial = 0x8005;

		private static CRC16 _defaultCRC;
		private static Hashtable _crc16TablesCache;
		private UInt16[] _crc16Table;
		private UInt16 _crc;

		/// <summary>
		/// Create instance of CRC16, given 
		/// the polynomial to compute CRC-16.
		/// </summary>
		public CRC16() : this(DefaultPolynomial) {
		}

		public CRC16(UInt16 polynomial) {
			HashSizeValue = 16;
			_crc16Table = (UInt16[])_crc16TablesCache[polynomial];
			if (_crc16Table == null) {
				_crc16Table = _buildCRC16Table(polynomial);
				_crc16TablesCache.Add(polynomial, _crc16Table);
			}
			this.Initialize();
		}

		// static constructor
		static CRC16() {
			// The cache must exist before _defaultCRC is built, because the instance constructor
			// reads and fills it.
			_crc16TablesCache = Hashtable.Synchronized(new Hashtable());
			_defaultCRC = new CRC16();
		}

		/// <summary>
		/// Resets the CRC to init status.
		/// No Buffers are encoded
		/// </summary>
		public override void Initialize() {
			_crc = 0;
		}

		protected override void HashCore(byte[] buffer, int offset, int count) {
			for (int i = offset; i < offset + count; i++) {
				UInt16 tmp = _crc16Table[(_crc >> 8) & 0xff];
				// Each byte is shifted in at the bottom while the top byte leaves through the
				// table; starting from 0, byte 0x41 gives tmp = table[0] = 0 and _crc = 0x0041.
				_crc = (ushort)(((_crc << 8) | buffer[i]) ^ tmp);
			}
		}

		protected override byte[] HashFinal() {
			byte[] finalHash = new byte[2];

			UInt16 w = _crc;
			// These two table steps equal running HashCore over two 0x00 bytes, since shifting in
			// zero leaves the low byte empty.
			w = (UInt16)((w << 8) ^ _crc16Table[(w >> 8) & 0xff]);
			w = (UInt16)((w << 8) ^ _crc16Table[(w >> 8) & 0xff]);

			// Low byte first; Compute reads it back with BitConverter, which on a little-endian
			// host returns w itself.
			finalHash[0] = (byte)(w & 0xff);
			finalHash[1] = (byte)((w >> 8) & 0xff);

			return finalHash;
		}

		/// <summary>
		/// The static helpers share one instance and lock it for each call.
		/// </summary>
		public static Int16 Compute(string asciiString) {
			lock (_defaultCRC) {
				_defaultCRC.Initialize();
				return ToInt16(_defaultCRC.ComputeHash(asciiString));
			}
		}

		public static Int16 Compute(Stream inputStream) {
			lock (_defaultCRC) {
				_defaultCRC.Initialize();
				return ToInt16(_defaultCRC.ComputeHash(inputStream));
			}
		}

		public static Int16 Compute(byte[] buffer) {
			lock (_defaultCRC) {
				_defaultCRC.Initialize();
				return ToInt16(_defaultCRC.ComputeHash(buffer));
			}
		}

		public static Int16 Compute(byte[] buffer, int offset, int count) {
			lock (_defaultCRC) {
				_defaultCRC.Initialize();
				return ToInt16(_defaultCRC.ComputeHash(buffer, offset, count));
			}
		}

		/// <summary>
		/// These overloads call HashCore and HashFinal directly and never reset _crc, so reusing an
		/// instance needs Initialize between computations, as Compute does.
		/// </summary>
		public byte[] ComputeHash(char[] buffer, int offset, int count) {
			byte[] bufferBytes = CommunicationsPort.GetEncoding().GetBytes(buffer, offset, count);
			return ComputeHash(bufferBytes);
		}

		public byte[] ComputeHash(string asciiString) {
			byte[] bufferBytes = CommunicationsPort.GetEncoding().GetBytes(asciiString);
			return ComputeHash(bufferBytes);
		}

		public byte[] ComputeHash(Stream inputStream) {
			// Read the bytes from the stream and compute the hash.
			byte[] buffer = new byte[4096];
			int read;
			while ((read = inputStream.Read(buffer, 0, 4096)) > 0) {
				HashCore(buffer, 0, read);
			}

			return HashFinal();
		}

		public byte[] ComputeHash(byte[] buffer) {
			return ComputeHash(buffer, 0, buffer.Length);
		}

		public byte[] ComputeHash(byte[] buffer, int offset, int count) {
			HashCore(buffer, offset, count);
			return HashFinal();
		}

		public void TransformBlock(byte[] buffer, int offset, int count) {
			HashCore(buffer, offset, count);
		}

		public byte[] TransformFinalBlock() {
			return HashFinal();
		}

		private static UInt16[] _buildCRC16Table(UInt16 polynomial) {
			UInt16[] table = new UInt16[256];
			UInt16 value;
			UInt32 temp;
			for (UInt16 i = 0; i < table.Length; ++i) {
				value = 0;
				// temp is a UInt32, so bits shifted past 16 stay in it, but only bit 15 is tested;
				// for i = 0 neither value nor temp ever has bit 15, so table[0] is 0.
				temp = (UInt16)(i << 8);
				for (byte j = 0; j < 8; ++j) {
					if (((value ^ temp) & 0x8000) != 0) {
						value = (UInt16)((value << 1) ^ polynomial);
					}
					else {
						value <<= 1;
	}
					temp <<= 1;
				}
				table[i] = value;
			}
			return table;
		}

		private static Int16 ToInt16(byte[] buffer) {
			return BitConverter.ToInt16(buffer, 0);
		}
	}
}
