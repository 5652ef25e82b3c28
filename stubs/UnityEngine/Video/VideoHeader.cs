// Stand-in-only helper for the video stand-ins (VideoPlayer, AVPro's MediaPlayer): reads a video file's
// duration, frame rate, frame count and picture size from its header. MP4/MOV: moov/mvhd, and from the first
// video trak tkhd (size), mdhd and stts (frame count and rate). WebM/MKV: Segment/Info (TimecodeScale,
// Duration) and the first video TrackEntry (PixelWidth/Height, DefaultDuration). Nothing is decoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    internal sealed class VideoHeader
    {
        internal const int DefaultWidth = 1280;
        internal const int DefaultHeight = 720;
        internal const float DefaultFrameRate = 30f;

        public double Duration;
        public float FrameRate = DefaultFrameRate;
        public ulong FrameCount;
        public int Width = DefaultWidth;
        public int Height = DefaultHeight;

        // Reads the header of a local file (a path or a file:// URL). Returns null and an error text when the
        // file is missing or is not a video this reader knows.
        internal static VideoHeader Read(string pathOrUrl, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(pathOrUrl))
            {
                error = "No video file specified";
                return null;
            }
            string path = pathOrUrl;
            if (pathOrUrl.Contains("://") && Uri.TryCreate(pathOrUrl, UriKind.Absolute, out var uri))
            {
                if (uri.IsFile)
                {
                    path = uri.LocalPath;
                }
                else
                {
                    error = "Cannot read video from " + pathOrUrl;
                    return null;
                }
            }
            if (!File.Exists(path))
            {
                error = "Can't open file " + pathOrUrl;
                return null;
            }

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var head = new byte[8];
                    if (stream.Read(head, 0, 8) < 8)
                    {
                        error = "Unsupported video file " + pathOrUrl;
                        return null;
                    }
                    stream.Position = 0;
                    VideoHeader header = null;
                    if (head[0] == 0x1A && head[1] == 0x45 && head[2] == 0xDF && head[3] == 0xA3)
                        header = ReadMatroska(stream);
                    else if (IsBoxType(Encoding.ASCII.GetString(head, 4, 4)))
                        header = ReadMp4(stream);
                    if (header == null)
                    {
                        error = "Unsupported video file " + pathOrUrl;
                        return null;
                    }
                    header.Finish();
                    return header;
                }
            }
            catch (Exception e)
            {
                error = "Can't read video file " + pathOrUrl + ": " + e.Message;
                return null;
            }
        }

        void Finish()
        {
            if (FrameRate <= 0 || float.IsNaN(FrameRate) || float.IsInfinity(FrameRate))
                FrameRate = DefaultFrameRate;
            if (FrameCount == 0)
                FrameCount = (ulong)Math.Round(Duration * FrameRate);
            if (Width <= 0 || Height <= 0)
            {
                Width = DefaultWidth;
                Height = DefaultHeight;
            }
        }

        static bool IsBoxType(string type)
        {
            return type == "ftyp" || type == "moov" || type == "mdat" || type == "free" || type == "wide" || type == "skip";
        }

        // ---- MP4 / MOV ----

        static VideoHeader ReadMp4(Stream stream)
        {
            long position = 0;
            long length = stream.Length;
            var buffer = new byte[16];
            while (position + 8 <= length)
            {
                stream.Position = position;
                if (stream.Read(buffer, 0, 8) < 8) break;
                long size = ReadUInt32(buffer, 0);
                string type = Encoding.ASCII.GetString(buffer, 4, 4);
                int headerSize = 8;
                if (size == 1)
                {
                    if (stream.Read(buffer, 8, 8) < 8) break;
                    size = (long)ReadUInt64(buffer, 8);
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = length - position;
                }
                if (size < headerSize) break;
                if (type == "moov")
                {
                    var moov = new byte[size - headerSize];
                    stream.Position = position + headerSize;
                    int read = 0;
                    while (read < moov.Length)
                    {
                        int n = stream.Read(moov, read, moov.Length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    return ParseMoov(moov, read);
                }
                position += size;
            }
            return null;
        }

        static VideoHeader ParseMoov(byte[] data, int length)
        {
            VideoHeader header = null;
            bool haveVideo = false;
            foreach (var (type, start, end) in Boxes(data, 0, length))
            {
                if (type == "mvhd")
                {
                    header ??= new VideoHeader();
                    int version = data[start];
                    long timescale, duration;
                    if (version == 1)
                    {
                        timescale = ReadUInt32(data, start + 20);
                        duration = (long)ReadUInt64(data, start + 24);
                    }
                    else
                    {
                        timescale = ReadUInt32(data, start + 12);
                        duration = ReadUInt32(data, start + 16);
                    }
                    if (timescale > 0)
                        header.Duration = (double)duration / timescale;
                }
                else if (type == "trak" && !haveVideo)
                {
                    header ??= new VideoHeader();
                    haveVideo = ParseVideoTrak(data, start, end, header);
                }
            }
            return header;
        }

        // Reads a trak; when it is a video track, takes its size, frame count and frame rate.
        static bool ParseVideoTrak(byte[] data, int start, int end, VideoHeader header)
        {
            int width = 0, height = 0;
            bool isVideo = false;
            long timescale = 0, mediaDuration = 0;
            ulong samples = 0;
            double sampleTime = 0;
            foreach (var (type, s, e) in Boxes(data, start, end))
            {
                if (type == "tkhd")
                {
                    int version = data[s];
                    int offset = s + (version == 1 ? 4 + 8 + 8 + 4 + 4 + 8 : 4 + 4 + 4 + 4 + 4 + 4) + 8 + 2 + 2 + 2 + 2 + 36;
                    if (offset + 8 <= e)
                    {
                        width = (int)(ReadUInt32(data, offset) >> 16);
                        height = (int)(ReadUInt32(data, offset + 4) >> 16);
                    }
                }
                else if (type == "mdia")
                {
                    foreach (var (mt, ms, me) in Boxes(data, s, e))
                    {
                        if (mt == "hdlr" && ms + 12 <= me)
                        {
                            isVideo = Encoding.ASCII.GetString(data, ms + 8, 4) == "vide";
                        }
                        else if (mt == "mdhd")
                        {
                            int version = data[ms];
                            if (version == 1)
                            {
                                timescale = ReadUInt32(data, ms + 20);
                                mediaDuration = (long)ReadUInt64(data, ms + 24);
                            }
                            else
                            {
                                timescale = ReadUInt32(data, ms + 12);
                                mediaDuration = ReadUInt32(data, ms + 16);
                            }
                        }
                        else if (mt == "minf")
                        {
                            foreach (var (nt, ns, ne) in Boxes(data, ms, me))
                            {
                                if (nt != "stbl") continue;
                                foreach (var (bt, bs, be) in Boxes(data, ns, ne))
                                {
                                    if (bt != "stts") continue;
                                    long count = ReadUInt32(data, bs + 4);
                                    for (long i = 0; i < count && bs + 8 + i * 8 + 8 <= be; i++)
                                    {
                                        long n = ReadUInt32(data, (int)(bs + 8 + i * 8));
                                        long delta = ReadUInt32(data, (int)(bs + 12 + i * 8));
                                        samples += (ulong)n;
                                        sampleTime += (double)n * delta;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (!isVideo) return false;
            if (width > 0 && height > 0)
            {
                header.Width = width;
                header.Height = height;
            }
            if (timescale > 0 && samples > 0)
            {
                double seconds = (sampleTime > 0 ? sampleTime : mediaDuration) / timescale;
                if (seconds > 0)
                {
                    header.FrameCount = samples;
                    header.FrameRate = (float)(samples / seconds);
                }
            }
            return true;
        }

        // The child boxes of [start, end): type and the range of the box's body.
        static IEnumerable<(string type, int start, int end)> Boxes(byte[] data, int start, int end)
        {
            int position = start;
            while (position + 8 <= end)
            {
                long size = ReadUInt32(data, position);
                string type = Encoding.ASCII.GetString(data, position + 4, 4);
                int headerSize = 8;
                if (size == 1)
                {
                    if (position + 16 > end) yield break;
                    size = (long)ReadUInt64(data, position + 8);
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = end - position;
                }
                if (size < headerSize || position + size > end) yield break;
                yield return (type, position + headerSize, (int)(position + size));
                position += (int)size;
            }
        }

        static long ReadUInt32(byte[] data, int offset)
        {
            return ((long)data[offset] << 24) | ((long)data[offset + 1] << 16) | ((long)data[offset + 2] << 8) | data[offset + 3];
        }

        static ulong ReadUInt64(byte[] data, int offset)
        {
            return ((ulong)ReadUInt32(data, offset) << 32) | (ulong)ReadUInt32(data, offset + 4);
        }

        // ---- WebM / Matroska (EBML) ----

        const uint IdEbml = 0x1A45DFA3;
        const uint IdSegment = 0x18538067;
        const uint IdInfo = 0x1549A966;
        const uint IdTimecodeScale = 0x2AD7B1;
        const uint IdDuration = 0x4489;
        const uint IdTracks = 0x1654AE6B;
        const uint IdTrackEntry = 0xAE;
        const uint IdTrackType = 0x83;
        const uint IdDefaultDuration = 0x23E383;
        const uint IdVideo = 0xE0;
        const uint IdPixelWidth = 0xB0;
        const uint IdPixelHeight = 0xBA;
        const uint IdCluster = 0x1F43B675;

        static VideoHeader ReadMatroska(Stream stream)
        {
            var reader = new BinaryReader(stream);
            long length = stream.Length;
            // EBML header
            if (ReadId(reader) != IdEbml) return null;
            long headerSize = ReadSize(reader);
            stream.Position += headerSize;
            if (ReadId(reader) != IdSegment) return null;
            long segmentSize = ReadSize(reader);
            long segmentEnd = segmentSize < 0 ? length : Math.Min(length, stream.Position + segmentSize);

            double timecodeScale = 1000000;
            double duration = -1;
            bool haveInfo = false, haveTracks = false;
            var header = new VideoHeader();
            while (stream.Position < segmentEnd && !(haveInfo && haveTracks))
            {
                uint id = ReadId(reader);
                long size = ReadSize(reader);
                if (id == IdCluster) break;
                if (size < 0) return null;
                long end = stream.Position + size;
                if (id == IdInfo)
                {
                    haveInfo = true;
                    while (stream.Position < end)
                    {
                        uint childId = ReadId(reader);
                        long childSize = ReadSize(reader);
                        long childEnd = stream.Position + childSize;
                        if (childId == IdTimecodeScale) timecodeScale = ReadUnsigned(reader, childSize);
                        else if (childId == IdDuration) duration = ReadFloat(reader, childSize);
                        stream.Position = childEnd;
                    }
                }
                else if (id == IdTracks)
                {
                    haveTracks = true;
                    while (stream.Position < end)
                    {
                        uint childId = ReadId(reader);
                        long childSize = ReadSize(reader);
                        long childEnd = stream.Position + childSize;
                        if (childId == IdTrackEntry && ReadTrackEntry(reader, childEnd, header))
                        {
                            stream.Position = end;
                            break;
                        }
                        stream.Position = childEnd;
                    }
                }
                stream.Position = end;
            }
            if (duration < 0) return null;
            header.Duration = duration * timecodeScale / 1e9;
            return header;
        }

        static bool ReadTrackEntry(BinaryReader reader, long end, VideoHeader header)
        {
            var stream = reader.BaseStream;
            long type = 0, defaultDuration = 0, width = 0, height = 0;
            while (stream.Position < end)
            {
                uint id = ReadId(reader);
                long size = ReadSize(reader);
                long childEnd = stream.Position + size;
                if (id == IdTrackType) type = (long)ReadUnsigned(reader, size);
                else if (id == IdDefaultDuration) defaultDuration = (long)ReadUnsigned(reader, size);
                else if (id == IdVideo)
                {
                    while (stream.Position < childEnd)
                    {
                        uint videoId = ReadId(reader);
                        long videoSize = ReadSize(reader);
                        long videoEnd = stream.Position + videoSize;
                        if (videoId == IdPixelWidth) width = (long)ReadUnsigned(reader, videoSize);
                        else if (videoId == IdPixelHeight) height = (long)ReadUnsigned(reader, videoSize);
                        stream.Position = videoEnd;
                    }
                }
                stream.Position = childEnd;
            }
            if (type != 1) return false;
            if (width > 0 && height > 0)
            {
                header.Width = (int)width;
                header.Height = (int)height;
            }
            if (defaultDuration > 0)
                header.FrameRate = (float)(1e9 / defaultDuration);
            return true;
        }

        // An element ID keeps its length marker bits.
        static uint ReadId(BinaryReader reader)
        {
            int first = reader.ReadByte();
            int length = 1;
            for (int mask = 0x80; length <= 4 && (first & mask) == 0; mask >>= 1) length++;
            if (length > 4) throw new InvalidDataException("Bad EBML id");
            uint id = (uint)first;
            for (int i = 1; i < length; i++) id = (id << 8) | reader.ReadByte();
            return id;
        }

        // A size drops its length marker; all ones means unknown (returned as -1).
        static long ReadSize(BinaryReader reader)
        {
            int first = reader.ReadByte();
            int length = 1;
            int mask = 0x80;
            for (; length <= 8 && (first & mask) == 0; mask >>= 1) length++;
            if (length > 8) throw new InvalidDataException("Bad EBML size");
            long value = first & (mask - 1);
            bool allOnes = value == mask - 1;
            for (int i = 1; i < length; i++)
            {
                int b = reader.ReadByte();
                allOnes &= b == 0xFF;
                value = (value << 8) | (long)b;
            }
            return allOnes ? -1 : value;
        }

        static ulong ReadUnsigned(BinaryReader reader, long size)
        {
            ulong value = 0;
            for (long i = 0; i < size; i++) value = (value << 8) | reader.ReadByte();
            return value;
        }

        static double ReadFloat(BinaryReader reader, long size)
        {
            var bytes = reader.ReadBytes((int)size);
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            if (size == 4) return BitConverter.ToSingle(bytes, 0);
            if (size == 8) return BitConverter.ToDouble(bytes, 0);
            return 0;
        }
    }
}
