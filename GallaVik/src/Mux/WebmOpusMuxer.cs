using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GallaVik.Interfaces;

namespace GallaVik.Mux
{
    public static class WebmOpusMuxer
    {
        private const string AppName = "CydaRel Tracker";
        private const ulong OpusSeekPreRollNs = 80000000UL;
        private const long MaxClusterMs = 30000;
        private const long DefaultVideoFrameMs = 1000;

        private sealed class Frame { public long TimeMs; public bool IsKeyFrame; public byte[] Data; }
        private sealed class VideoTrack
        {
            public byte[] TrackEntry;
            public ulong TrackNumber;
            public double DurationMs;
            public readonly List<Frame> Frames = new List<Frame>();
        }
        private sealed class AudioTrack
        {
            public byte[] OpusHead;
            public int Channels, PreSkip;
            public long EndMs;
            public readonly List<Frame> Packets = new List<Frame>();
        }
        // One block to be laid out in a cluster; ordering key is the presentation time.
        private sealed class Block { public Frame Frame; public ulong TrackNumber; public bool IsVideo; }

        /// <summary>
        /// Returns false and logs when either input lacks usable data or anything throws. The
        /// output file is written only after both tracks have been read.
        /// </summary>
        public static bool Mux(string VideoInputName, string AudioInputName, string OutputMuxFileName, IVideoRecordingLogger logger)
        {
            try
            {
                VideoTrack video = ReadVideo(File.ReadAllBytes(VideoInputName));
                if (video == null || video.Frames.Count == 0)
                {
                    logger?.Error("MUX: No video frames found in " + VideoInputName, null);
                    return false;
                }

                AudioTrack audio = ReadOggOpus(File.ReadAllBytes(AudioInputName));
                if (audio == null)
                {
                    logger?.Error("MUX: No Opus audio found in " + AudioInputName, null);
                    return false;
                }

                File.WriteAllBytes(OutputMuxFileName, Write(video, audio));
                logger?.Info($"MUX: Wrote {OutputMuxFileName} ({video.Frames.Count} video frames, {audio.Packets.Count} audio packets)");
                return true;
            }
            catch (Exception ex)
            {
                logger?.Error("MUX: In-process WebM mux failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Scans top-level elements for the first Segment. An unknown-size element before it stops
        /// the scan, because its end cannot be known.
        /// </summary>
        private static VideoTrack ReadVideo(byte[] file)
        {
            var reader = new EbmlReader(file);
            long position = 0;
            while (reader.TryReadElement(position, out EbmlElement segment))
            {
                if (segment.Id == EbmlId.Segment) return ReadSegment(reader, segment);
                if (segment.DataSize < 0) break;
                position = segment.DataStart + segment.DataSize;
            }
            return null;
        }

        private static VideoTrack ReadSegment(EbmlReader reader, EbmlElement segment)
        {
            var track = new VideoTrack();
            long segmentEnd = reader.GetEnd(segment, reader.Length);
            // One millisecond per tick when Info carries no TimestampScale.
            long timestampScale = 1000000;
            double durationUnits = 0;
            long position = segment.DataStart;
            while (position < segmentEnd && reader.TryReadElement(position, out EbmlElement child))
            {
                long childEnd = reader.GetEnd(child, segmentEnd);
                // Clusters are read only once a video TrackEntry is known, since blocks are
                // matched by its track number. Clusters before Tracks are skipped.
                if (child.Id == EbmlId.Info) ReadInfo(reader, child, childEnd, ref timestampScale, ref durationUnits);
                else if (child.Id == EbmlId.Tracks) ReadTracks(reader, child, childEnd, track);
                else if (child.Id == EbmlId.Cluster && track.TrackEntry != null) childEnd = ReadCluster(reader, child, childEnd, timestampScale, track);
                // Stops on a child that would not move the position forward.
                if (childEnd <= position) break;
                position = childEnd;
            }
            // Duration is in ticks, so 5000 ticks at scale 1000000 give 5000 ms.
            track.DurationMs = durationUnits * timestampScale / 1e6;
            return track.TrackEntry == null ? null : track;
        }

        private static void ReadInfo(EbmlReader reader, EbmlElement info, long end, ref long timestampScale, ref double duration)
        {
            for (long position = info.DataStart; position < end && reader.TryReadElement(position, out EbmlElement element) && element.DataSize >= 0; position = element.DataStart + element.DataSize)
            {
                if (element.Id == EbmlId.TimestampScale) timestampScale = (long)reader.ReadUInt(element);
                else if (element.Id == EbmlId.Duration) duration = reader.ReadFloat(element);
            }
        }

        private static void ReadTracks(EbmlReader reader, EbmlElement tracks, long end, VideoTrack track)
        {
            for (long position = tracks.DataStart; position < end && reader.TryReadElement(position, out EbmlElement element) && element.DataSize >= 0; position = element.DataStart + element.DataSize)
            {
                long trackEnd = element.DataStart + element.DataSize;
                // Only the first video track (type 1) with a nonzero number is kept. Entries
                // running past the end of Tracks are skipped.
                if (element.Id != EbmlId.TrackEntry || track.TrackEntry != null || trackEnd > end) continue;

                ulong number = 0, type = 0;
                for (long child = element.DataStart; child < trackEnd && reader.TryReadElement(child, out EbmlElement field) && field.DataSize >= 0; child = field.DataStart + field.DataSize)
                {
                    if (field.Id == EbmlId.TrackNumber) number = reader.ReadUInt(field);
                    else if (field.Id == EbmlId.TrackType) type = reader.ReadUInt(field);
                }
                if (type == 1 && number > 0)
                {
                    track.TrackNumber = number;
                    // The whole entry, ID and size included, is copied so it can be written back
                    // unchanged.
                    track.TrackEntry = reader.ReadBytes(element.Start, trackEnd - element.Start);
                }
            }
        }

        // Returns the position where an unknown-size cluster ends.
        private static long ReadCluster(EbmlReader reader, EbmlElement cluster, long end, long timestampScale, VideoTrack track)
        {
            long clusterTime = 0;
            for (long position = cluster.DataStart; position < end && reader.TryReadElement(position, out EbmlElement element); position = element.DataStart + element.DataSize)
            {
                // An unknown-size cluster ends at the next top-level ID, and the returned position
                // lets the caller read that element as a sibling.
                if (cluster.DataSize < 0 && EbmlId.IsTopLevel(element.Id)) return position;
                if (element.DataSize < 0 || element.DataStart + element.DataSize > end) return end;
                long childEnd = element.DataStart + element.DataSize;
                // Blocks that come before a Timestamp use cluster time 0.
                if (element.Id == EbmlId.Timestamp) clusterTime = (long)reader.ReadUInt(element);
                else if (element.Id == EbmlId.SimpleBlock) AddVideoBlock(reader, element.DataStart, childEnd, clusterTime, timestampScale, null, track);
                else if (element.Id == EbmlId.BlockGroup) ReadBlockGroup(reader, element.DataStart, childEnd, clusterTime, timestampScale, track);
            }
            return end;
        }

        /// <summary>
        /// A ReferenceBlock means the block depends on another frame, so the frame is a key frame
        /// only when no ReferenceBlock is present.
        /// </summary>
        private static void ReadBlockGroup(EbmlReader reader, long start, long end, long clusterTime, long timestampScale, VideoTrack track)
        {
            long blockStart = -1, blockEnd = -1;
            bool isKeyFrame = false;
            for (long position = start; position < end && reader.TryReadElement(position, out EbmlElement element) && element.DataSize >= 0; position = element.DataStart + element.DataSize)
            {
                long childEnd = element.DataStart + element.DataSize;
                if (element.Id == EbmlId.Block) { blockStart = element.DataStart; blockEnd = childEnd; }
                else if (element.Id == EbmlId.ReferenceBlock) isKeyFrame = true;
            }
            if (blockStart >= 0) AddVideoBlock(reader, blockStart, blockEnd, clusterTime, timestampScale, !isKeyFrame, track);
        }

        private static void AddVideoBlock(EbmlReader reader, long start, long end, long clusterTime, long timestampScale, bool? isKeyFrame, VideoTrack track)
        {
            // The block header is a track-number vint, a signed 16-bit relative time and a flags
            // byte.
            if (!reader.TryReadVint(start, true, out ulong number, out int consumed) || start + consumed + 3 > end) return;
            long timeStart = start + consumed;
            short relativeTime = (short)((reader.ReadByte(timeStart) << 8) | reader.ReadByte(timeStart + 1));
            byte flags = reader.ReadByte(timeStart + 2);
            // Laced blocks (flag bits 0x06) and blocks of other tracks are skipped.
            if (number != track.TrackNumber || (flags & 0x06) != 0) return;
            // With cluster time 2000, relative time -3 and scale 1000000, the frame lands at 1997
            // ms.
            track.Frames.Add(new Frame
            {
                TimeMs = (clusterTime + relativeTime) * timestampScale / 1000000,
                IsKeyFrame = isKeyFrame ?? ((flags & 0x80) != 0),
                Data = reader.ReadBytes(timeStart + 3, end - timeStart - 3)
            });
        }

        /// <summary>
        /// Packets from all pages are joined into one list regardless of stream serial. Packet 0
        /// must be OpusHead, and packet 1 is skipped.
        /// </summary>
        private static AudioTrack ReadOggOpus(byte[] file)
        {
            var packets = new List<byte[]>();
            var current = new MemoryStream();
            int offset = 0;
            while (offset + 27 <= file.Length && file[offset] == 'O' && file[offset + 1] == 'g' && file[offset + 2] == 'g' && file[offset + 3] == 'S')
            {
                // Byte 26 holds the segment count, and the lacing table follows the 27-byte page
                // header.
                int segmentCount = file[offset + 26], header = offset + 27 + segmentCount;
                if (header > file.Length) break;
                int bodyLength = 0;
                for (int i = 0; i < segmentCount; i++) bodyLength += file[offset + 27 + i];
                if (header + bodyLength > file.Length) break;
                int position = header;
                for (int i = 0; i < segmentCount; i++)
                {
                    int segment = file[offset + 27 + i];
                    current.Write(file, position, segment);
                    position += segment;
                    // A lacing value below 255 ends a packet, while 255 carries it into the next
                    // segment, possibly on the next page. A packet still open at end of file is
                    // dropped.
                    if (segment < 255) { packets.Add(current.ToArray()); current.SetLength(0); }
                }
                offset = header + bodyLength;
            }
            if (packets.Count < 2 || packets[0].Length < 19 || Encoding.ASCII.GetString(packets[0], 0, 8) != "OpusHead") return null;

            byte[] head = packets[0];
            // The channel count is at byte 9, and pre-skip is a little-endian 16-bit value at
            // bytes 10-11.
            var audio = new AudioTrack { OpusHead = head, Channels = head[9], PreSkip = head[10] | (head[11] << 8) };
            long samples = 0;
            for (int i = 2; i < packets.Count; i++)
            {
                int sampleCount = GetOpusPacketSamples(packets[i]);
                if (sampleCount <= 0) continue;
                // Times count 48 kHz samples, so 960-sample packets start at 0, 20, 40 ms. Packets
                // with no sample count are dropped and do not advance time.
                audio.Packets.Add(new Frame { TimeMs = samples / 48, IsKeyFrame = true, Data = packets[i] });
                samples += sampleCount;
            }
            audio.EndMs = samples / 48;
            return audio;
        }

        /// <summary>
        /// Gives samples per packet at 48 kHz from the first (TOC) byte. The top five bits pick the
        /// frame duration, and the low two bits the frame count: one, two, or a count held in the
        /// next byte.
        /// </summary>
        private static int GetOpusPacketSamples(byte[] packet)
        {
            if (packet.Length == 0) return 0;
            int config = packet[0] >> 3;
            // For example, 0xF8 gives config 31, so 120 << 3 = 960 samples, and code 0 means one
            // frame, for 960 in total.
            int frameSize = config < 12 ? (new[] { 480, 960, 1920, 2880 })[config & 3]
                : config < 16 ? (config & 1) == 0 ? 480 : 960
                : 120 << (config & 3);
            int frames = (packet[0] & 0x03) == 0 ? 1 : (packet[0] & 0x03) == 3 ? (packet.Length > 1 ? packet[1] & 0x3F : 0) : 2;
            return frameSize * frames;
        }

        private static byte[] Write(VideoTrack video, AudioTrack audio)
        {
            // Only the video track and this audio track are written, so one above the video number
            // never clashes.
            ulong audioTrackNumber = video.TrackNumber + 1;
            Frame finalVideoFrame = video.Frames[video.Frames.Count - 1];
            long finalVideoFrameMs = video.Frames.Count > 1 ? finalVideoFrame.TimeMs - video.Frames[video.Frames.Count - 2].TimeMs : 0;
            // Duration is the largest of the source duration, the last video frame plus the
            // previous frame interval (1000 ms when there is only one frame), and the audio end.
            // Frames at 9920 and 9960 give 10000 ms.
            byte[] info = BuildInfo(Math.Max(Math.Max(video.DurationMs, finalVideoFrame.TimeMs + (finalVideoFrameMs > 0 ? finalVideoFrameMs : DefaultVideoFrameMs)), audio.EndMs));
            byte[] tracks = BuildTracks(video, audio, audioTrackNumber);
            var cuePoints = new List<KeyValuePair<long, long>>();
            byte[] clusters = BuildClusters(video, audio, audioTrackNumber, cuePoints);
            bool hasCues = cuePoints.Count > 0;
            // The seek head's length does not depend on the positions, so a placeholder sizes it.
            // Positions are offsets from the segment data start. The Cues flag must match the
            // final call, or the two lengths differ.
            long infoPosition = BuildSeekHead(0, 0, hasCues ? 0 : -1).Length;
            long tracksPosition = infoPosition + info.Length;
            long clustersPosition = tracksPosition + tracks.Length;
            long cuesPosition = clustersPosition + clusters.Length;
            // Cues come after the clusters and need the clusters' offset to turn in-cluster
            // offsets into segment offsets.
            byte[] cues = hasCues ? BuildCues(cuePoints, clustersPosition, video.TrackNumber) : new byte[0];
            byte[] seekHead = BuildSeekHead(infoPosition, tracksPosition, hasCues ? cuesPosition : -1);

            var output = new EbmlWriter();
            WriteEbmlHeader(output);
            output.WriteId(EbmlId.Segment);
            // An eight-byte size field is used whatever the total.
            output.WriteVint((ulong)(seekHead.Length + info.Length + tracks.Length + clusters.Length + cues.Length), 8);
            output.WriteRaw(seekHead);
            output.WriteRaw(info);
            output.WriteRaw(tracks);
            output.WriteRaw(clusters);
            output.WriteRaw(cues);
            return output.ToArray();
        }

        private static void WriteEbmlHeader(EbmlWriter output)
        {
            var header = new EbmlWriter();
            header.WriteUInt(EbmlId.EbmlVersion, 1);
            header.WriteUInt(EbmlId.EbmlReadVersion, 1);
            header.WriteUInt(EbmlId.EbmlMaxIdLength, 4);
            header.WriteUInt(EbmlId.EbmlMaxSizeLength, 8);
            header.WriteString(EbmlId.DocType, "webm");
            header.WriteUInt(EbmlId.DocTypeVersion, 4);
            header.WriteUInt(EbmlId.DocTypeReadVersion, 2);
            output.WriteBinary(EbmlId.EbmlHeader, header.ToArray());
        }

        // The seek positions are written with a fixed width, so the seek head
        // has the same size whatever positions it holds.
        private static byte[] BuildSeekHead(long infoPosition, long tracksPosition, long cuesPosition)
        {
            var content = new EbmlWriter();
            AddSeek(content, EbmlId.Info, infoPosition);
            AddSeek(content, EbmlId.Tracks, tracksPosition);
            if (cuesPosition >= 0) AddSeek(content, EbmlId.Cues, cuesPosition);
            return Element(EbmlId.SeekHead, content);
        }

        private static void AddSeek(EbmlWriter seekHead, uint id, long position)
        {
            var idWriter = new EbmlWriter();
            idWriter.WriteId(id);
            var seek = new EbmlWriter();
            seek.WriteBinary(EbmlId.SeekId, idWriter.ToArray());
            seek.WriteFixedUInt(EbmlId.SeekPosition, (ulong)position, 8);
            seekHead.WriteBinary(EbmlId.Seek, seek.ToArray());
        }

        private static byte[] BuildInfo(double durationMs)
        {
            var content = new EbmlWriter();
            content.WriteUInt(EbmlId.TimestampScale, 1000000);
            content.WriteString(EbmlId.MuxingApp, AppName);
            content.WriteString(EbmlId.WritingApp, AppName);
            content.WriteFloat(EbmlId.Duration, durationMs);
            return Element(EbmlId.Info, content);
        }

        private static byte[] BuildTracks(VideoTrack video, AudioTrack audio, ulong audioTrackNumber)
        {
            var audioInfo = new EbmlWriter();
            audioInfo.WriteFloat(EbmlId.SamplingFrequency, 48000);
            audioInfo.WriteUInt(EbmlId.Channels, (ulong)audio.Channels);

            var audioEntry = new EbmlWriter();
            audioEntry.WriteUInt(EbmlId.TrackNumber, audioTrackNumber);
            // Setting the low bit keeps the UID nonzero.
            audioEntry.WriteUInt(EbmlId.TrackUid, BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0) | 1);
            audioEntry.WriteUInt(EbmlId.TrackType, 2);
            audioEntry.WriteUInt(EbmlId.FlagLacing, 0);
            audioEntry.WriteString(EbmlId.CodecId, "A_OPUS");
            audioEntry.WriteBinary(EbmlId.CodecPrivate, audio.OpusHead);
            // Pre-skip is converted to nanoseconds, so 312 samples give 6,500,000 ns.
            audioEntry.WriteUInt(EbmlId.CodecDelay, (ulong)(audio.PreSkip * 1000000000L / 48000));
            audioEntry.WriteUInt(EbmlId.SeekPreRoll, OpusSeekPreRollNs);
            audioEntry.WriteBinary(EbmlId.Audio, audioInfo.ToArray());

            var content = new EbmlWriter();
            content.WriteRaw(video.TrackEntry);
            content.WriteBinary(EbmlId.TrackEntry, audioEntry.ToArray());
            return Element(EbmlId.Tracks, content);
        }

        private static byte[] BuildClusters(VideoTrack video, AudioTrack audio, ulong audioTrackNumber, List<KeyValuePair<long, long>> cuePoints)
        {
            // OrderBy is stable, so packets at the same time keep their order. On a tie, video
            // goes first, so a key frame opens its cluster before audio at the same time.
            var blocks = video.Frames.Select(frame => new Block { Frame = frame, TrackNumber = video.TrackNumber, IsVideo = true })
                .Concat(audio.Packets.Select(packet => new Block { Frame = packet, TrackNumber = audioTrackNumber, IsVideo = false }))
                .OrderBy(block => block.Frame.TimeMs).ThenBy(block => block.IsVideo ? 0 : 1).ToList();

            var clusters = new EbmlWriter();
            EbmlWriter current = null;
            long clusterTime = 0;
            foreach (var block in blocks)
            {
                // A new cluster starts at each video key frame, and when a block is more than 30 s
                // past the cluster start. This keeps relative times within the signed 16-bit block
                // field.
                bool startsCluster = current == null || (block.IsVideo && block.Frame.IsKeyFrame) || block.Frame.TimeMs - clusterTime > MaxClusterMs;
                if (startsCluster)
                {
                    if (current != null) clusters.WriteBinary(EbmlId.Cluster, current.ToArray());
                    current = new EbmlWriter();
                    clusterTime = block.Frame.TimeMs;
                    current.WriteUInt(EbmlId.Timestamp, (ulong)clusterTime);
                    // The previous cluster has already been flushed, so Position is where this
                    // cluster will be written. Only clusters that open on a video key frame get a
                    // cue.
                    if (block.IsVideo && block.Frame.IsKeyFrame) cuePoints.Add(new KeyValuePair<long, long>(clusterTime, clusters.Position));
                }
                WriteSimpleBlock(current, block.TrackNumber, block.Frame.TimeMs - clusterTime, block.Frame.IsKeyFrame, block.Frame.Data);
            }
            if (current != null) clusters.WriteBinary(EbmlId.Cluster, current.ToArray());
            return clusters.ToArray();
        }

        private static void WriteSimpleBlock(EbmlWriter cluster, ulong trackNumber, long relativeTimeMs, bool isKeyFrame, byte[] data)
        {
            // Track numbers below 127 take one byte, because 127 would be all ones.
            int trackLength = trackNumber < 127 ? 1 : 2;
            cluster.WriteId(EbmlId.SimpleBlock);
            cluster.WriteSize(trackLength + 3 + data.Length);
            cluster.WriteVint(trackNumber, trackLength);
            // Relative time is written as big-endian 16 bits, and the cluster split keeps it
            // within 0 to 30000.
            cluster.WriteByte((byte)(relativeTimeMs >> 8));
            cluster.WriteByte((byte)relativeTimeMs);
            // Only the key-frame flag is set, with no lacing bits. Audio packets are always marked
            // key.
            cluster.WriteByte(isKeyFrame ? (byte)0x80 : (byte)0);
            cluster.WriteRaw(data);
        }

        private static byte[] BuildCues(List<KeyValuePair<long, long>> cuePoints, long clustersPosition, ulong videoTrackNumber)
        {
            var content = new EbmlWriter();
            foreach (var entry in cuePoints)
            {
                var position = new EbmlWriter();
                position.WriteUInt(EbmlId.CueTrack, videoTrackNumber);
                // Positions are relative to the segment data start, as in the seek head.
                position.WriteUInt(EbmlId.CueClusterPosition, (ulong)(clustersPosition + entry.Value));
                var cuePoint = new EbmlWriter();
                // CueTime is in milliseconds because TimestampScale is written as 1000000.
                cuePoint.WriteUInt(EbmlId.CueTime, (ulong)entry.Key);
                cuePoint.WriteBinary(EbmlId.CueTrackPositions, position.ToArray());
                content.WriteBinary(EbmlId.CuePoint, cuePoint.ToArray());
            }
            return Element(EbmlId.Cues, content);
        }

        private static byte[] Element(uint id, EbmlWriter content)
        {
            var output = new EbmlWriter();
            output.WriteBinary(id, content.ToArray());
            return output.ToArray();
        }
    }
}
