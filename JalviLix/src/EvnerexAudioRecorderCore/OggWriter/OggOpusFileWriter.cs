using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EvnerexAudioRecorderCore.OggWriter
{
    /// <summary>
    /// Writes Opus packets as an Ogg Opus stream (RFC 3533, RFC 7845): a page with the OpusHead
    /// header, a page with the OpusTags header, then audio pages whose granule position counts
    /// the 48 kHz samples of the packets completed on them. The last page is marked end of stream.
    /// </summary>
    public class OggOpusFileWriter
    {
        private const byte PageFlagBeginOfStream = 0x02;
        private const byte PageFlagEndOfStream = 0x04;
        private const int MaxPageSegments = 255;
        /// <summary>
        /// The encoder delay at 48 kHz of an Opus encoder in its usual (not low-delay) modes,
        /// whatever its input rate.
        /// </summary>
        private const ushort PreSkip = 312;
        private const string Vendor = "EvnerexAudioRecorderCore";

        private static readonly uint[] _crcTable = CreateCrcTable();

        private readonly Stream _output;
        private readonly int _serialNumber;
        private int _pageSequence;
        private long _granulePosition;

        private readonly List<byte> _segments = new List<byte>();
        private readonly MemoryStream _body = new MemoryStream();

        /// <summary>
        /// Writes the two header pages at once.
        /// </summary>
        /// <param name="output">Stream the Ogg pages are written to</param>
        /// <param name="sampleRate">Sample rate of the PCM that was encoded</param>
        /// <param name="channels">Channel count of the PCM that was encoded (1 or 2)</param>
        public OggOpusFileWriter(Stream output, int sampleRate, int channels)
        {
            _output = output;
            _serialNumber = new Random().Next();

            byte[] head = new byte[19];
            Encoding.ASCII.GetBytes("OpusHead", 0, 8, head, 0);
            head[8] = 1;
            head[9] = (byte)channels;
            WriteLittleEndian(head, 10, PreSkip, 2);
            WriteLittleEndian(head, 12, (uint)sampleRate, 4);
            // Output gain (bytes 16-17) 0 dB and channel mapping family (byte 18) 0: mono or stereo.
            AddPacket(head);
            WritePage(PageFlagBeginOfStream);

            byte[] vendor = Encoding.UTF8.GetBytes(Vendor);
            byte[] tags = new byte[8 + 4 + vendor.Length + 4];
            Encoding.ASCII.GetBytes("OpusTags", 0, 8, tags, 0);
            WriteLittleEndian(tags, 8, (uint)vendor.Length, 4);
            Array.Copy(vendor, 0, tags, 12, vendor.Length);
            // The user comment count at the end stays 0.
            AddPacket(tags);
            WritePage(0);
        }

        /// <summary>
        /// Adds one Opus packet holding FrameMs of audio. Pages are written as they fill.
        /// </summary>
        /// <param name="OpusPacket">Buffer holding the packet</param>
        /// <param name="PacketLength">Length of the packet in bytes</param>
        /// <param name="FrameMs">Duration of the packet in milliseconds</param>
        public void AddSingleOpusPacket(byte[] OpusPacket, byte PacketLength, int FrameMs)
        {
            // A packet takes one lacing value per 255 bytes plus one, so a full page is written
            // before this packet when it would not fit.
            if (_segments.Count + PacketLength / 255 + 1 > MaxPageSegments)
            {
                WritePage(0);
            }

            byte[] packet = new byte[PacketLength];
            Array.Copy(OpusPacket, packet, PacketLength);
            AddPacket(packet);
            _granulePosition += FrameMs * 48;
        }

        /// <summary>
        /// Writes the pending packets as the end-of-stream page and flushes the stream. The stream
        /// itself stays open for its owner to close.
        /// </summary>
        public void CloseOutput()
        {
            WritePage(PageFlagEndOfStream);
            _output.Flush();
        }

        private void AddPacket(byte[] packet)
        {
            int remaining = packet.Length;
            while (remaining >= 255)
            {
                _segments.Add(255);
                remaining -= 255;
            }
            _segments.Add((byte)remaining);
            _body.Write(packet, 0, packet.Length);
        }

        private void WritePage(byte flags)
        {
            byte[] body = _body.ToArray();
            byte[] page = new byte[27 + _segments.Count + body.Length];
            Encoding.ASCII.GetBytes("OggS", 0, 4, page, 0);
            page[4] = 0;
            page[5] = flags;
            WriteLittleEndian(page, 6, (ulong)_granulePosition, 8);
            WriteLittleEndian(page, 14, (uint)_serialNumber, 4);
            WriteLittleEndian(page, 18, (uint)_pageSequence++, 4);
            page[26] = (byte)_segments.Count;
            _segments.CopyTo(page, 27);
            Array.Copy(body, 0, page, 27 + _segments.Count, body.Length);
            // The checksum is taken over the whole page while its own field (bytes 22-25) is zero.
            WriteLittleEndian(page, 22, Crc(page), 4);
            _output.Write(page, 0, page.Length);

            _segments.Clear();
            _body.SetLength(0);
        }

        private static void WriteLittleEndian(byte[] buffer, int offset, ulong value, int length)
        {
            for (int i = 0; i < length; i++)
            {
                buffer[offset + i] = (byte)(value >> (8 * i));
            }
        }

        /// <summary>
        /// Ogg's CRC-32: polynomial 0x04C11DB7, initial value 0, no bit reflection, no final xor.
        /// </summary>
        private static uint Crc(byte[] data)
        {
            uint crc = 0;
            foreach (byte b in data)
            {
                crc = (crc << 8) ^ _crcTable[((crc >> 24) ^ b) & 0xFF];
            }
            return crc;
        }

        private static uint[] CreateCrcTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint r = i << 24;
                for (int bit = 0; bit < 8; bit++)
                {
                    r = (r & 0x80000000) != 0 ? (r << 1) ^ 0x04C11DB7 : r << 1;
                }
                table[i] = r;
            }
            return table;
        }
    }
}
