using System;
using System.Collections.Generic;
using System.IO;

namespace VideoCatalogService
{
    /// <summary>
    /// Reads the recording date/time of each frame in raw DV (.dv) and DV-AVI (.avi) captures by
    /// scanning the VAUX pack area - the hardware clock the camera writes into every frame - so
    /// no video decoding happens.  Used to cut one DV tape capture into its original recording
    /// clips along the wall-clock timecode the camera stamped into the stream.
    /// </summary>
    public sealed class DvVauxReader : IDisposable
    {
        private const int DifBlockSize = 80;
        private const int DifBlocksPerSequence = 150;
        /// <summary>
        /// One DIF sequence is 150 blocks of 80 bytes. A DV frame is 10 sequences for NTSC or 12
        /// for PAL, so 12 x 12000 = 144000.
        /// </summary>
        private const int DifSequenceSize = DifBlocksPerSequence * DifBlockSize;   // 12000

        private const int VauxFirstBlock = 3;
        private const int VauxBlockCount = 3;            // blocks 3..5 of a sequence
        private const int PacksPerVauxBlock = 15;
        private const int PackSize = 5;
        /// <summary>
        /// Each VAUX block holds 15 five-byte packs after its 3-byte block ID. The last pack ends
        /// at byte 3 + 15 x 5 = 78, inside the 80-byte block.
        /// </summary>
        private const int PackAreaOffset = 3;            // bytes at the start of a DIF block

        private const byte PackRecordingDate = 0x62;     // 98
        private const byte PackRecordingTime = 0x63;     // 99

        private const int DvFrameSizeNtsc = 120000;      // 10 sequences x 12000
        private const int DvFrameSizePal = 144000;

        /// <summary>
        /// Two DIF sequences. The fast scan reads only this much of a frame before it falls back to
        /// the whole frame.
        /// </summary>
        private const int FastScanBytes = 24000;

        private FileStream m_Stream;
        private List<long> m_FrameOffsets;
        private int m_FrameSize;
        private double m_FrameRate;

        private byte[] m_Buffer;

        private DvVauxReader()
        {
        }

        public int FrameCount
        {
            get { return m_FrameOffsets == null ? 0 : m_FrameOffsets.Count; }
        }

        public double FrameRate
        {
            get { return m_FrameRate; }
        }

        /// <summary>Cheap file-type test by extension - no I/O.</summary>
        public static bool MightBeDv(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            try
            {
                string extension = Path.GetExtension(path);
                if (string.IsNullOrEmpty(extension)) return false;
                // The test ignores case, so ".AVI" and ".Dv" pass too. Only the name is checked;
                // the file may still turn out not to be DV.
                extension = extension.ToLowerInvariant();
                return extension == ".avi" || extension == ".dv";
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens a DV AVI or raw DV file, or returns null when the container or stream is not one
        /// this reader supports (compressed AVI, a non-DV AVI, or a file with no frames).
        /// </summary>
        public static DvVauxReader Open(string path)
        {
            if (!MightBeDv(path)) return null;

            DvVauxReader reader = new DvVauxReader();
            try
            {
                // The file is opened read-only with read/write sharing, so a capture another
                // process has open can still be opened. Frames are then read by seeking.
                reader.m_Stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite, 4096, FileOptions.RandomAccess);
                // && binds tighter than ||, so raw DV is tried only when the AVI walk fails, and a
                // file with no frames is rejected either way. A RIFF file starts with 'R' (0x52),
                // whose top three bits are 010, so the raw DV header check also rejects an AVI
                // that failed the walk.
                if (!reader.InitAvi() && !reader.InitRawDv() || reader.FrameCount == 0)
                {
                    reader.Dispose();
                    return null;
                }

                // This gives 24000 bytes for both NTSC and PAL, since both frame sizes are larger.
                reader.m_Buffer = new byte[Math.Min(reader.m_FrameSize, FastScanBytes)];
                return reader;
            }
            catch (Exception)
            {
                // Any read or parse error, including a truncated header, counts as unsupported.
                // The stream is closed before returning null.
                reader.Dispose();
                return null;
            }
        }

        /// <summary>
        /// The recording time of the frame at a time offset, clamped to the frames of the file.
        /// </summary>
        public DateTime? GetRecordingTimeAtSeconds(double seconds)
        {
            if (m_FrameRate <= 0 || FrameCount == 0) return null;

            // The offset is rounded to the nearest frame: 10 s at 25 fps is frame 250. Offsets
            // past either end clamp to the first or last frame.
            long frame = (long)Math.Round(seconds * m_FrameRate);
            if (frame < 0) frame = 0;
            if (frame >= FrameCount) frame = FrameCount - 1;

            return GetRecordingTime((int)frame);
        }

        public DateTime? GetRecordingTime(int frameNo)
        {
            if (m_Stream == null || frameNo < 0 || frameNo >= FrameCount) return null;

            try
            {
                long offset = m_FrameOffsets[frameNo];
                // The first pass reads only m_Buffer.Length bytes of the frame.
                DateTime? found = ScanFrame(offset, m_Buffer.Length);
                if (found.HasValue) return found;

                // Read the whole frame only when the fast scan found nothing.
                if (m_Buffer.Length < m_FrameSize)
                {
                    // This buffer is allocated per call, so m_Buffer stays at the fast-scan size.
                    byte[] wholeFrame = new byte[m_FrameSize];
                    int read = ReadAt(offset, wholeFrame, wholeFrame.Length);
                    if (read > 0) return ScanBuffer(wholeFrame, read);
                }
            }
            catch (IOException)
            {
            }

            return null;
        }

        /// <summary>
        /// Start frame of each recording clip, in seconds.  The camera's wall-clock timecode is
        /// sampled every half second; a clip boundary shows up as the clock running backwards, or
        /// jumping forward by more than 2 seconds within the tape's normal frame spacing.
        /// </summary>
        public List<double> GetClipStartTimes()
        {
            List<double> starts = new List<double>();
            if (m_FrameRate <= 0 || FrameCount == 0) return starts;

            // For NTSC, Math.Round(29.97 / 2) = 15 frames. For PAL, Math.Round(12.5) = 12, because
            // Math.Round rounds halves to even.
            int step = Math.Max(1, (int)Math.Round(m_FrameRate / 2.0));   // half a second of frames

            DateTime earlierTime = default(DateTime);
            int earlierFrame = -1;

            for (int frame = 0; frame < FrameCount; frame += step)
            {
                DateTime? time = GetRecordingTime(frame);
                // A frame with no readable clock is skipped and does not become the point of
                // comparison.
                if (time == null) continue;

                if (earlierFrame < 0)
                {
                    starts.Add(frame / m_FrameRate);   // tape start is always a clip start
                }
                else if (IsClipBreak(earlierTime, earlierFrame, time.Value, frame))
                {
                    // The break lies after earlierFrame and at or before frame, so the frames
                    // between them are walked one by one.
                    int refined = RefineClipStart(earlierFrame, frame);
                    starts.Add(refined / m_FrameRate);
                }

                earlierTime = time.Value;
                earlierFrame = frame;
            }

            return starts;
        }

        private bool IsClipBreak(DateTime earlierTime, int earlierFrame, DateTime laterTime, int laterFrame)
        {
            double seconds = (laterFrame - earlierFrame) / m_FrameRate;
            double gap = (laterTime - earlierTime).TotalSeconds;

            // The clock has whole-second resolution, so two samples half a second apart normally
            // differ by 0 or 1 s. At 25 fps, 12 frames are 0.48 s; a clock jump of 3 s gives 3 -
            // 0.48 = 2.52 > 2, which is a break. The clock going back by more than 1 s is also a
            // break.
            return gap < -1.0 || gap - seconds > 2.0;
        }

        /// <summary>
        /// The half-second sampling can land a frame or two on either side of the real break, so
        /// walk the few frames between two samples to find the exact first frame of the new clip.
        /// </summary>
        private int RefineClipStart(int fromFrame, int toFrame)
        {
            DateTime? earlierTime = GetRecordingTime(fromFrame);
            int earlierFrame = fromFrame;

            for (int frame = fromFrame + 1; frame <= toFrame; frame++)
            {
                DateTime? time = GetRecordingTime(frame);
                if (time == null) continue;

                if (earlierTime != null)
                {
                    double seconds = (frame - earlierFrame) / m_FrameRate;
                    double gap = (time.Value - earlierTime.Value).TotalSeconds;
                    // Adjacent frames are compared here, so the threshold is 1.5 s. A 1-second
                    // tick between neighbouring frames stays below it.
                    if (gap < -1.0 || gap - seconds > 1.5) return frame;
                }

                earlierTime = time;
                earlierFrame = frame;
            }

            // If no frame-level break is found, the later sample is taken as the clip start.
            return toFrame;
        }

        public void Dispose()
        {
            // Dispose may be called more than once. Afterwards FrameCount is 0 and every time
            // lookup returns null.
            if (m_Stream != null)
            {
                m_Stream.Dispose();
                m_Stream = null;
            }
            m_FrameOffsets = null;
            m_Buffer = null;
        }

        private DateTime? ScanFrame(long offset, int length)
        {
            int read = ReadAt(offset, m_Buffer, length);
            return read > 0 ? ScanBuffer(m_Buffer, read) : null;
        }

        private int ReadAt(long offset, byte[] buffer, int count)
        {
            m_Stream.Seek(offset, SeekOrigin.Begin);

            int total = 0;
            // A single Read may return fewer bytes than requested, so the loop repeats. A short
            // total means the end of the file was reached.
            while (total < count)
            {
                int read = m_Stream.Read(buffer, total, count - total);
                if (read <= 0) break;
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Finds the first valid recording date pack and the first valid recording time pack in
        /// the VAUX blocks (blocks 3-5 of every DIF sequence) of the buffer.
        /// </summary>
        private static DateTime? ScanBuffer(byte[] buffer, int length)
        {
            int? year = null, month = null, day = null;
            int? hour = null, minute = null, second = null;

            // Only whole 12000-byte sequences are scanned: a read of 11999 bytes scans none and
            // returns null.
            int sequences = length / DifSequenceSize;
            for (int sequence = 0; sequence < sequences; sequence++)
            {
                for (int block = VauxFirstBlock; block < VauxFirstBlock + VauxBlockCount; block++)
                {
                    // Example: block 3 of sequence 1 starts at 12000 + 3 x 80 = 12240.
                    int blockOffset = sequence * DifSequenceSize + block * DifBlockSize;
                    if (blockOffset + DifBlockSize > length) continue;

                    // Only blocks whose section ID is VAUX (section type 010b in the top bits).
                    if (((buffer[blockOffset] >> 5) & 0x07) != 2) continue;

                    for (int pack = 0; pack < PacksPerVauxBlock; pack++)
                    {
                        int packOffset = blockOffset + PackAreaOffset + pack * PackSize;
                        byte packId = buffer[packOffset];

                        // The first valid date pack and the first valid time pack win. The two may
                        // come from different blocks or sequences.
                        if (packId == PackRecordingDate && day == null)
                        {
                            // The masks drop the bits that are not digits before BCD decoding.
                            int pageDay = FromBcd(buffer[packOffset + 2] & 0x3F);
                            int pageMonth = FromBcd(buffer[packOffset + 3] & 0x1F);
                            int pageYear = FromBcd(buffer[packOffset + 4]);

                            if (pageDay >= 1 && pageDay <= 31 && pageMonth >= 1 && pageMonth <= 12 &&
                                pageYear >= 0 && pageYear <= 99)
                            {
                                day = pageDay;
                                month = pageMonth;
                                // The year has two digits: 75-99 become 1975-1999 and 00-74 become
                                // 2000-2074.
                                year = pageYear >= 75 ? 1900 + pageYear : 2000 + pageYear;
                            }
                        }
                        else if (packId == PackRecordingTime && second == null)
                        {
                            int pageSecond = FromBcd(buffer[packOffset + 2] & 0x7F);
                            int pageMinute = FromBcd(buffer[packOffset + 3] & 0x7F);
                            int pageHour = FromBcd(buffer[packOffset + 4] & 0x3F);

                            if (pageSecond >= 0 && pageSecond <= 59 && pageMinute >= 0 &&
                                pageMinute <= 59 && pageHour >= 0 && pageHour <= 23)
                            {
                                second = pageSecond;
                                minute = pageMinute;
                                hour = pageHour;
                            }
                        }
                    }
                }
            }

            if (year == null || second == null) return null;   // no recording pack in this frame

            try
            {
                // Each field was range-checked on its own, so an impossible date such as 31
                // February throws here and yields null.
                return new DateTime(year.Value, month.Value, day.Value, hour.Value, minute.Value, second.Value);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        private static int FromBcd(int value)
        {
            int high = (value >> 4) & 0x0F;
            int low = value & 0x0F;
            // 0x59 decodes to 59. 0x5A has a nibble above 9 and gives -1, which then fails the
            // callers' range checks.
            if (high > 9 || low > 9) return -1;
            return high * 10 + low;
        }

        /// <summary>
        /// A raw DV file has no container - it is a run of fixed-size complete frames, with the
        /// signal format carried in byte 3 of the header DIF block: bit 7 is the PAL flag.
        /// </summary>
        private bool InitRawDv()
        {
            long length = m_Stream.Length;
            if (length < DifBlockSize) return false;

            byte[] firstBlock = new byte[DifBlockSize];
            if (ReadAt(0, firstBlock, firstBlock.Length) < firstBlock.Length) return false;
            // Section type 000 marks the header block.
            if (((firstBlock[0] >> 5) & 0x07) != 0) return false;   // the first block must be a header

            bool pal = (firstBlock[3] & 0x80) != 0;
            m_FrameSize = pal ? DvFrameSizePal : DvFrameSizeNtsc;
            // NTSC runs at 30000/1001, about 29.97 frames per second.
            m_FrameRate = pal ? 25.0 : 30000.0 / 1001.0;

            if (length < m_FrameSize) return false;

            // A trailing partial frame is dropped: 250000 bytes of NTSC give 2 frames.
            int frameCount = (int)Math.Min(length / m_FrameSize, int.MaxValue);
            m_FrameOffsets = new List<long>(frameCount);
            for (int frame = 0; frame < frameCount; frame++) m_FrameOffsets.Add((long)frame * m_FrameSize);
            return true;
        }

        /// <summary>
        /// Walks a RIFF AVI file - header list, the first video stream and the LIST movi chunks of
        /// the main file and every AVIX chunk - collecting the file offset of each DV video chunk.
        /// </summary>
        private bool InitAvi()
        {
            BinaryReader reader = new BinaryReader(m_Stream);
            // Parsing always starts from the beginning of the file.
            m_Stream.Seek(0, SeekOrigin.Begin);

            if (ReadFourCc(reader) != "RIFF") return false;
            uint fileSize = reader.ReadUInt32();
            if (ReadFourCc(reader) != "AVI ") return false;

            int videoStream = -1;
            bool isDv = false;
            m_FrameOffsets = new List<long>();

            long fileEnd = m_Stream.Length;
            long position = m_Stream.Position;
            // A RIFF size larger than the file is clamped to the file length.
            long riffEnd = Math.Min(8 + (long)fileSize, fileEnd);

            // Main RIFF chunk: the header list and its movi list.
            while (position + 8 <= riffEnd)
            {
                m_Stream.Seek(position, SeekOrigin.Begin);
                string listId = ReadFourCc(reader);
                uint listSize = reader.ReadUInt32();
                // A chunk ID that is short or not printable ends the walk.
                if (listId == null) break;

                if (listId == "LIST")
                {
                    string listType = ReadFourCc(reader);
                    if (listType == "hdrl")
                    {
                        ParseHeaderList(reader, m_Stream.Position, position + 8 + listSize,
                            ref videoStream, ref isDv);
                        if (!isDv || videoStream < 0) return false;   // first video stream is not DV
                    }
                    else if (listType == "movi")
                    {
                        // A movi list seen before hdrl still has videoStream -1 and collects
                        // nothing.
                        CollectMoviChunks(reader, m_Stream.Position, position + 8 + listSize, videoStream);
                    }
                }
                // RIFF chunks are padded to an even length, and the pad byte is not included in
                // the stored size.
                position += 8 + listSize + (listSize & 1);
            }

            // Frames sometimes continue past 1 GB in AVIX RIFF chunks.
            position = riffEnd + (fileSize & 1);
            // Only back-to-back RIFF chunks are followed; the first ID that is not RIFF stops the
            // walk.
            while (position + 8 <= fileEnd)
            {
                m_Stream.Seek(position, SeekOrigin.Begin);
                string riffId = ReadFourCc(reader);
                uint riffSize = reader.ReadUInt32();
                if (riffId != "RIFF") break;

                string riffType = ReadFourCc(reader);
                long riffDataEnd = position + 8 + riffSize;

                if (riffType == "AVIX")
                {
                    long chunk = m_Stream.Position;
                    // The walk is bounded by both the declared RIFF size and the real file length.
                    while (chunk + 8 <= riffDataEnd && chunk + 8 <= fileEnd)
                    {
                        m_Stream.Seek(chunk, SeekOrigin.Begin);
                        string listId = ReadFourCc(reader);
                        uint listSize = reader.ReadUInt32();

                        if (listId == "LIST" && ReadFourCc(reader) == "movi")
                        {
                            CollectMoviChunks(reader, m_Stream.Position, chunk + 8 + listSize, videoStream);
                        }
                        chunk += 8 + listSize + (listSize & 1);
                    }
                }
                position = riffDataEnd + (riffSize & 1);
            }

            return isDv && m_FrameOffsets.Count > 0;
        }

        private void ParseHeaderList(BinaryReader reader, long start, long end, ref int videoStream, ref bool isDv)
        {
            int streamIndex = -1;
            long position = start;

            while (position + 8 <= end)
            {
                m_Stream.Seek(position, SeekOrigin.Begin);
                string id = ReadFourCc(reader);
                uint size = reader.ReadUInt32();
                if (id == null) return;

                if (id == "LIST")
                {
                    string listType = ReadFourCc(reader);
                    if (listType == "strl")
                    {
                        // Streams are numbered in the order of their strl lists, which is the
                        // number used in movi chunk IDs.
                        ++streamIndex;
                        ParseStreamList(reader, m_Stream.Position, position + 8 + size,
                            streamIndex, ref videoStream, ref isDv);
                    }
                }
                position += 8 + size + (size & 1);
            }
        }

        private void ParseStreamList(BinaryReader reader, long start, long end, int streamIndex,
            ref int videoStream, ref bool isDv)
        {
            long position = start;

            while (position + 8 <= end)
            {
                m_Stream.Seek(position, SeekOrigin.Begin);
                string id = ReadFourCc(reader);
                uint size = reader.ReadUInt32();
                if (id == null) return;

                // The fields read below use 28 bytes of the chunk. Once a DV video stream is
                // found, later strh chunks are ignored.
                if (id == "strh" && size >= 32 && videoStream < 0)
                {
                    string streamType = ReadFourCc(reader);
                    string handler = ReadFourCc(reader);
                    if (streamType == "vids")
                    {
                        reader.ReadUInt32();                          // flags
                        reader.ReadUInt16();                          // priority
                        reader.ReadUInt16();                          // language
                        reader.ReadUInt32();                          // initial frames
                        uint scale = reader.ReadUInt32();
                        uint rate = reader.ReadUInt32();

                        if (IsDvFourCc(handler))
                        {
                            videoStream = streamIndex;
                            isDv = true;
                            // Rate 30000 with scale 1001 gives 29.97 fps. A zero scale leaves the
                            // rate at 0, which makes the time lookups return null or an empty
                            // list.
                            m_FrameRate = scale > 0 ? (double)rate / scale : 0.0;
                        }
                    }
                }
                position += 8 + size + (size & 1);
            }
        }

        /// <summary>
        /// Records the file offset of every data chunk of the DV video stream that holds a whole
        /// frame.  The frame size is taken from the first data chunk, which must be an NTSC or PAL
        /// DV frame.
        /// </summary>
        private void CollectMoviChunks(BinaryReader reader, long start, long end, int videoStream)
        {
            if (videoStream < 0) return;

            // Stream 0 chunks are named "00db" or "00dc"; the two-digit prefix is compared byte by
            // byte.
            string streamPrefix = videoStream.ToString("00");
            byte id0 = (byte)streamPrefix[0];
            byte id1 = (byte)streamPrefix[1];

            // A list size that runs past the end of the file is cut to the file length.
            long actualEnd = m_Stream.Length;
            if (end > actualEnd) end = actualEnd;

            byte[] header = new byte[8];
            long position = start;
            while (position + 8 <= end)
            {
                if (ReadAt(position, header, 8) < 8) return;

                // The chunk size is little-endian.
                uint chunkSize = (uint)(header[4] | (header[5] << 8) | (header[6] << 16) | (header[7] << 24));

                bool isDataChunk = header[0] == id0 && header[1] == id1 &&
                    header[2] == (byte)'d' && (header[3] == (byte)'b' || header[3] == (byte)'c');

                if (isDataChunk)
                {
                    // The frame size is set by the first data chunk and kept for later movi lists,
                    // including those in AVIX chunks.
                    if (m_FrameSize == 0)
                    {
                        // If the first data chunk is not exactly an NTSC or PAL frame, this list
                        // ends and m_FrameSize stays 0.
                        if (chunkSize != DvFrameSizeNtsc && chunkSize != DvFrameSizePal) return;
                        m_FrameSize = (int)chunkSize;
                    }

                    // Smaller data chunks are skipped, so frame numbers count only full frames.
                    if (chunkSize >= m_FrameSize)
                    {
                        // This stores the offset of the frame data, past the 8-byte chunk header.
                        m_FrameOffsets.Add(position + 8);
                    }
                }
                else if (header[0] < 32 || header[0] > 126)
                {
                    // A first ID byte outside printable ASCII ends the walk.
                    return;
                }

                position += 8 + chunkSize + (chunkSize & 1);
            }
        }

        private static bool IsDvFourCc(string fourCc)
        {
            if (string.IsNullOrEmpty(fourCc)) return false;

            // The match ignores case, and Trim lets a space-padded "dvc " match "dvc".
            switch (fourCc.ToLowerInvariant().Trim())
            {
                case "dvsd":
                case "dvsl":
                case "dvhd":
                case "dv25":
                case "dv50":
                case "dvc":
                case "dvcp":
                case "cdvc":
                case "dvpp":
                case "pdvc":
                    return true;
            }
            return false;
        }

        private string ReadFourCc(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(4);
            if (bytes.Length < 4) return null;

            char[] chars = new char[4];
            for (int i = 0; i < 4; ++i)
            {
                // Null marks a short read or a non-printable byte; callers stop walking on null.
                if (bytes[i] < 32 || bytes[i] > 126) return null;
                chars[i] = (char)bytes[i];
            }
            return new string(chars);
        }
    }
}
