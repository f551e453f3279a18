using System;
using System.IO;
using System.Text;

namespace GallaVik.Mux
{
    // EBML element IDs used by the muxer.
    internal static class EbmlId
    {
        public const uint EbmlHeader = 0x1A45DFA3, 
            EbmlVersion = 0x4286, EbmlReadVersion = 0x42F7, EbmlMaxIdLength = 0x42F2, EbmlMaxSizeLength = 0x42F3, 
            DocType = 0x4282, DocTypeVersion = 0x4287, DocTypeReadVersion = 0x4285,
            Segment = 0x18538067, SeekHead = 0x114D9B74, Seek = 0x4DBB, SeekId = 0x53AB, SeekPosition = 0x53AC,
            Info = 0x1549A966, TimestampScale = 0x2AD7B1, Duration = 0x4489, MuxingApp = 0x4D80, WritingApp = 0x5741,
            Tracks = 0x1654AE6B, TrackEntry = 0xAE, TrackNumber = 0xD7, TrackUid = 0x73C5, TrackType = 0x83,
                FlagLacing = 0x9C, CodecId = 0x86, CodecPrivate = 0x63A2, CodecDelay = 0x56AA, SeekPreRoll = 0x56BB,
            Audio = 0xE1, SamplingFrequency = 0xB5, Channels = 0x9F,
            Cluster = 0x1F43B675, Timestamp = 0xE7, SimpleBlock = 0xA3, BlockGroup = 0xA0, Block = 0xA1,
                ReferenceBlock = 0xFB,
            Cues = 0x1C53BB6B, CuePoint = 0xBB, CueTime = 0xB3, CueTrackPositions = 0xB7, CueTrack = 0xF7,
                CueClusterPosition = 0xF1;

        // Four-byte IDs belong to top-level elements.
        public static bool IsTopLevel(uint id) => id >= 0x10000000;
    }

    /// <summary>
    /// Location of one element in the reader's buffer. Start is the first ID byte and DataStart is
    /// the first byte after the size field.
    /// </summary>
    internal struct EbmlElement
    {
        public uint Id;
        public long Start;
        public long DataStart;
        public long DataSize; // -1 is an unknown/final size.
    }

    internal sealed class EbmlReader
    {
        private readonly byte[] _data;

        public EbmlReader(byte[] data) { _data = data; }
        public long Length => _data.Length;

        /// <summary>
        /// Reads only the ID and size header at position, and rejects IDs longer than four bytes.
        /// It fails if the header runs past the buffer, but the data itself may still extend beyond
        /// it.
        /// </summary>
        public bool TryReadElement(long position, out EbmlElement element)
        {
            element = new EbmlElement();
            return TryReadVint(position, false, out var id, out var idLength) && idLength <= 4 &&
                   TryReadVint(position + idLength, true, out var size, out var sizeLength) &&
                   (element.Id = (uint)id, element.Start = position, element.DataStart = position + idLength + sizeLength,
                       element.DataSize = size == ulong.MaxValue ? -1 : unchecked((long)size), element.DataStart <= _data.Length).Item5;
        }

        /// <summary>
        /// An unknown size runs to limit, and a known size is clipped to limit.
        /// </summary>
        public long GetEnd(EbmlElement element, long limit) => element.DataSize < 0 ? limit : Math.Min(limit, element.DataStart + element.DataSize);

        /// <summary>
        /// For sizes the length-marker bit is masked off. For IDs it is kept, so IDs compare
        /// directly with the EbmlId constants. A size whose value bits are all ones means unknown
        /// and comes back as ulong.MaxValue.
        /// </summary>
        public bool TryReadVint(long position, bool isSize, out ulong value, out int length)
        {
            value = 0; length = 0;
            if (position < 0 || position >= _data.Length) return false;
            byte first = _data[position];
            int mask = 0x80;
            length = 1;
            // The leading zero bits give the total length, so 0x81 is one byte long and 0x40 0x02
            // is two.
            while (length <= 8 && (first & mask) == 0) { mask >>= 1; length++; }
            if (length > 8 || position + length > _data.Length) return false;
            value = isSize ? (uint)(first & (mask - 1)) : first;
            bool allBitsSet = ((first & (mask - 1)) == (mask - 1));
            for (int i = 1; i < length; i++)
            {
                byte b = _data[position + i];
                value = (value << 8) | b;
                allBitsSet &= (b == 0xFF);
            }
            if (isSize && allBitsSet) value = ulong.MaxValue;
            return true;
        }

        /// <summary>
        /// Big-endian, and only the first eight bytes count. An empty element reads as 0.
        /// </summary>
        public ulong ReadUInt(EbmlElement element)
        {
            ulong value = 0;
            for (long i = 0; i < element.DataSize && i < 8; i++) value = (value << 8) | _data[element.DataStart + i];
            return value;
        }

        public double ReadFloat(EbmlElement element)
        {
            ulong bits = ReadUInt(element);
            // A 4-byte float goes through its uint bits, and GetBytes and ToSingle share the same
            // byte order. Sizes other than 4 or 8 read as 0.
            if (element.DataSize == 4) return BitConverter.ToSingle(BitConverter.GetBytes((uint)bits), 0);
            if (element.DataSize == 8) return BitConverter.Int64BitsToDouble((long)bits);
            return 0;
        }

        public byte ReadByte(long position) => _data[position];
        public byte[] ReadBytes(long start, long count)
        {
            byte[] result = new byte[count];
            Array.Copy(_data, start, result, 0, count);
            return result;
        }
    }

    internal sealed class EbmlWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();

        public long Position => _stream.Position;
        public byte[] ToArray() => _stream.ToArray();

        /// <summary>
        /// IDs already carry their marker bits, so they are written as stored with leading zero
        /// bytes dropped.
        /// </summary>
        public void WriteId(uint id)
        {
            if (id > 0xFFFFFF) WriteByte((byte)(id >> 24));
            if (id > 0xFFFF) WriteByte((byte)(id >> 16));
            if (id > 0xFF) WriteByte((byte)(id >> 8));
            WriteByte((byte)id);
        }

        /// <summary>
        /// All-ones value bits mean unknown, so a size of exactly 2^(7n)-1 takes one byte more. A
        /// size of 126 fits in one byte, but 127 needs two.
        /// </summary>
        public void WriteSize(long size)
        {
            int length = 1;
            while (length < 8 && size >= (1L << (7 * length)) - 1) length++;
            WriteVint((ulong)size, length);
        }

        /// <summary>
        /// Sets the length marker just above the 7*length value bits, so value must fit in those
        /// bits.
        /// </summary>
        public void WriteVint(ulong value, int length)
        {
            value |= (ulong)1 << (7 * length);
            for (int i = length - 1; i >= 0; i--) WriteByte((byte)(value >> (8 * i)));
        }

        /// <summary>
        /// Uses the fewest bytes, at least one, so 0 is written as one zero byte.
        /// </summary>
        public void WriteUInt(uint id, ulong value)
        {
            int length = 1;
            while (length < 8 && (value >> (8 * length)) != 0) length++;
            WriteFixedUInt(id, value, length);
        }

        public void WriteFixedUInt(uint id, ulong value, int length)
        {
            WriteId(id);
            WriteSize(length);
            for (int i = length - 1; i >= 0; i--) WriteByte((byte)(value >> (8 * i)));
        }

        /// <summary>
        /// Always written as an 8-byte double, whatever the value.
        /// </summary>
        public void WriteFloat(uint id, double value)
        {
            ulong bits = (ulong)BitConverter.DoubleToInt64Bits(value);
            WriteId(id);
            WriteSize(8);
            for (int i = 7; i >= 0; i--) WriteByte((byte)(bits >> (8 * i)));
        }

        public void WriteString(uint id, string value) => WriteBinary(id, Encoding.ASCII.GetBytes(value));

        public void WriteBinary(uint id, byte[] data)
        {
            WriteId(id);
            WriteSize(data.Length);
            WriteRaw(data);
        }

        public void WriteRaw(byte[] data) => _stream.Write(data, 0, data.Length);
        public void WriteByte(byte value) => _stream.WriteByte(value);
    }
}
