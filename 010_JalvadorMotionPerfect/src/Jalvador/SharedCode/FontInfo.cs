/*
 * Holds the family name, pixel size and style needed to build a System.Drawing font, and writes or
 * reads them as a versioned binary record inside the splash info stream. The record is one version
 * byte, a 4-byte length, that many UTF-8 bytes of the name, a 4-byte float size and one style
 * byte. For "Arial" that is 1+4+5+4+1 = 15 bytes. ReadBinary expects exactly the field order that
 * WriteBinary emits.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;

namespace Jalvador.SharedCode
{
    [Serializable]
    struct FontInfo
    {
        public const byte version = 1;

        private const int int_size = 4;
        private const int float_size = 4;

        public string familyName;
        public float pixelSize;
        public System.Drawing.FontStyle style;

        public void WriteBinary(Stream stream)
        {
            stream.WriteByte(version);

            byte[] familyNameBytes = System.Text.Encoding.UTF8.GetBytes(familyName);

            stream.Write(BitConverter.GetBytes(familyNameBytes.Length), 0, int_size);
            stream.Write(familyNameBytes, 0, familyNameBytes.Length);

            stream.Write(BitConverter.GetBytes(pixelSize), 0, float_size);
            stream.WriteByte((byte)style);
        }

        public bool ReadBinary(Stream stream)
        {
            // A missing byte (-1) or any version other than 1 stops the read before any field
            // changes.
            int value = stream.ReadByte();
            if (value != version)
                return false;

            byte[] data = new byte[Math.Max(int_size, float_size)];
            if (stream.Read(data, 0, int_size) < int_size)
                return false;

            int len = BitConverter.ToInt32(data, 0);
            // A length of zero or below makes the read fail.
            if (len <= 0)
                return false;

            byte[] familyNameBytes = new byte[len];
            if (stream.Read(familyNameBytes, 0, len) < len)
                return false;

            // familyName is assigned before the size and style are read, so a false return can
            // leave a partly updated struct; SplashScreen resets defaults in that case.
            familyName = System.Text.Encoding.UTF8.GetString(familyNameBytes);

            if (stream.Read(data, 0, float_size) < float_size)
                return false;
            pixelSize = BitConverter.ToSingle(data, 0);

            value = stream.ReadByte();
            if (value == -1)
                return false;
            style = (System.Drawing.FontStyle)value;

            return true;
        }

        public System.Drawing.Font CreateFont()
        {
            // GraphicsUnit.Pixel makes pixelSize the em size in pixels of the target image rather
            // than in points.
            return new System.Drawing.Font(familyName,pixelSize,style, System.Drawing.GraphicsUnit.Pixel);
        }
    }

}
