/*
 * Stores padding and alignment for placing text inside an image, serialized as an 11-byte record.
 * The record holds a version byte, horizontal then vertical padding as 4-byte floats, and then one
 * byte per alignment. TextInfo.DrawText turns these into a padded layout rectangle and
 * StringFormat alignments.
 */
using System;
using System.Text;

using System.IO;

namespace Jalvador.SharedCode
{
    [Serializable]
    struct PositionInfo
    {
        public const byte version = 1;
        private const int float_size = 4;

        public float horizontalPadding;
        public float verticalPadding;
        public HorizontalAlignment horizontalAlignment;
        public VerticalAlignment verticalAlignment;

        public void WriteBinary(Stream stream)
        {
            stream.WriteByte(version);
            stream.Write(BitConverter.GetBytes(horizontalPadding), 0, float_size);
            stream.Write(BitConverter.GetBytes(verticalPadding), 0, float_size);
            // Each alignment is narrowed to a byte. ReadBinary casts any byte back to the enum,
            // and a value outside the enum's members makes the alignment conversion in DrawText
            // throw.
            stream.WriteByte((byte)horizontalAlignment);
            stream.WriteByte((byte)verticalAlignment);
        }

        public bool ReadBinary(Stream stream)
        {
            // Returns false at the first missing byte or wrong version; fields read before the
            // failure keep their new values.
            int value = stream.ReadByte();
            if (value != version)
                return false;

            byte[] data = new byte[float_size];
            if (stream.Read(data, 0, float_size) < float_size)
                return false;
            horizontalPadding = BitConverter.ToSingle(data, 0);

            if (stream.Read(data, 0, float_size) < float_size)
                return false;
            verticalPadding = BitConverter.ToSingle(data, 0);

            value = stream.ReadByte();
            if (value == -1)
                return false;
            horizontalAlignment = (HorizontalAlignment)(byte)(value);

            value = stream.ReadByte();
            if (value == -1)
                return false;
            verticalAlignment = (VerticalAlignment)(byte)(value);

            return true;
        }
    }

}
