/*
 * Presents an encrypted file as a read-only COM IStream whose Read returns plaintext, decrypting
 * the data with AES in counter mode as it goes. Init opens the file lazily on the first Read, on a
 * Seek from the end, or on Stat; m_FilePosition is a virtual position that Seek moves and Read
 * advances. Read rounds that position down to a 16-byte boundary and builds the counter for that
 * offset. It then decrypts in chunks of read_block_size through shared buffers and drops the bytes
 * that lie before the requested position. _Lock guards the position, the buffers and the
 * transform.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using System.Runtime.InteropServices;
using SecurityDriven.Inferno.Cipher;

namespace ZalnoNia
{
    class VirtualFileStream : IStream
    {
        string _EncryptedVideoFilePath;
        Stream _EncryptedVideoFile = null;
        long _Length = 0;
        /// <summary>
        /// Plaintext read position. Seek may set it outside 0.._Length, and Read then returns
        /// nothing.
        /// </summary>
        long m_FilePosition = 0;

        byte[] _IV;
        byte[] _Key;

        /// <summary>
        /// Size of each file read and decrypt pass; a larger request loops over several chunks.
        /// </summary>
        const int read_block_size = 128 * 1024;
        byte[] m_EncryptedData = new byte[read_block_size];
        byte[] m_DecryptedData = new byte[read_block_size];

        /// <summary>
        /// Created on the first successful Read and given a fresh counter by ReInit on later ones,
        /// so one transform serves the whole stream.
        /// </summary>
        AesCtrCryptoTransform m_Transform = null;

        object _Lock = new object();

        public VirtualFileStream(string EncryptedVideoFilePath, byte[] IV, byte[] sha_key)
        {
            _EncryptedVideoFilePath = EncryptedVideoFilePath;
            _IV = IV;
            _Key = sha_key;
        }

        /// <summary>
        /// EncryptUtils.sha256 turns the string key into key bytes. Clone passes those bytes to the
        /// byte[] constructor, so the key is not hashed a second time.
        /// </summary>
        public VirtualFileStream(string EncryptedVideoFilePath, byte[] IV, string key)
        {
            _EncryptedVideoFilePath = EncryptedVideoFilePath;
            _IV = IV;
            _Key = EncryptUtils.sha256(key);
        }

        /// <summary>
        /// Opens the file once and records its length. On an empty path or a failed open the stream
        /// stays null, the error only goes to the console, and later calls try again.
        /// </summary>
        void Init()
        {
            if (_EncryptedVideoFile != null)
                return;

            if (_EncryptedVideoFilePath == "") return; // before open file select video

            try
            {
                _EncryptedVideoFile = System.IO.File.Open(_EncryptedVideoFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                _Length = _EncryptedVideoFile.Length;
                lock (_Lock)
                {
                    m_FilePosition = 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Closes the file handle when the object is collected, since the IStream members used here
        /// offer no close.
        /// </summary>
        ~VirtualFileStream()
        {
            try
            {
                if (_EncryptedVideoFile != null)
                {
                    _EncryptedVideoFile.Dispose();
                    _EncryptedVideoFile = null;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to cleanup resources");
            }
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int BytesReturnedSum = 0;

            // The file is opened first so that _Length is known; the current position is kept.
            lock (_Lock)
            {
                long requestedPosition = m_FilePosition;
                Init();
                m_FilePosition = requestedPosition;
            }

            // A position equal to _Length passes this check but reads zero bytes, so pcbRead
            // reports 0.
            if (_EncryptedVideoFile != null && m_FilePosition >= 0 && m_FilePosition <= _Length)
            {
                Init();

                lock (_Lock)
                {
                    // Example: position 37 gives shift 5 and prefix 32. The read starts at byte
                    // 32, the request grows to cb + 5 bytes, and the first 5 decrypted bytes are
                    // dropped.
                    long shift = m_FilePosition % 16;
                    long prefix = (m_FilePosition / 16) * 16;
                    if (_EncryptedVideoFile.Position != prefix)
                    {
                        _EncryptedVideoFile.Seek(prefix, SeekOrigin.Begin);
                    }
                    // Moving the position back to prefix here is made up by the extra shift
                    // bytes read below, so the position ends at the requested end, aligned with
                    // the underlying file.
                    m_FilePosition = prefix;

                    // The counter comes from the base IV and the aligned offset, so decryption can
                    // start at any 16-byte block without processing earlier data.
                    byte[] iv = EncryptUtils.Prepare(_IV, (uint)m_FilePosition);


                    try
                    {
                        if (m_Transform == null)
                            m_Transform = new AesCtrCryptoTransform(_Key, new ArraySegment<byte>(iv), null);
                        else
                        {
                            m_Transform.ReInit(new ArraySegment<byte>(iv));
                        }

                        int BytesToRead = cb;
                        BytesToRead += (int)shift;

                        int BytesRead;
                        int BytesReturnedTotal = 0;
                        // Number of decrypted bytes to skip at the front of the output. It is
                        // nonzero only for the first chunk and is set to 0 after it.
                        int second_pcbRead = (int)shift;
                        while (BytesToRead > 0)
                        {
                            int size = read_block_size;
                            if (BytesToRead < size)
                                size = BytesToRead;

                            BytesRead = _EncryptedVideoFile.Read(m_EncryptedData, 0, size);
                            m_FilePosition += BytesRead;

                            if (m_FilePosition != _EncryptedVideoFile.Position)
                                Console.WriteLine("Internal and real file position differs");

                            // A short read means the end of the file. A read of zero bytes ends
                            // the loop, while a partial chunk is still decrypted and copied.
                            if (BytesRead != size)
                            {
                                if (BytesRead == 0)
                                    break;
                            }

                            BytesToRead -= BytesRead;

                            // No ReInit happens between chunks; the same transform carries on
                            // through consecutive chunks of the file.
                            m_Transform.TransformBlock(m_EncryptedData, 0, BytesRead, m_DecryptedData, 0);

                            int ValidBytes = BytesRead - second_pcbRead;
                            Array.Copy(m_DecryptedData, second_pcbRead, pv, BytesReturnedTotal, ValidBytes);

                            BytesReturnedTotal += ValidBytes;
                            BytesReturnedSum += ValidBytes;
                            second_pcbRead = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        // On a decrypt or I/O error the message is logged, and the bytes decoded
                        // so far are still reported through pcbRead.
                        Console.WriteLine(e.Message);
                    }
                }
            }


            if (IntPtr.Zero != pcbRead)
            {
                if (cb != BytesReturnedSum)
                    Console.WriteLine("Requested {0} bytes but got {1} bytes", cb, BytesReturnedSum);


                // pcbRead receives only the plaintext bytes copied into pv, never the skipped
                // shift bytes.
                Marshal.WriteInt32(pcbRead, BytesReturnedSum);
            }
        }


        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void Clone(out IStream ppstm)
        {
            lock (_Lock)
            {
                // The copy opens its own file handle lazily and starts at this stream's current
                // position.
                ppstm = new VirtualFileStream(_EncryptedVideoFilePath, _IV, _Key);
                ppstm.Seek(m_FilePosition, 0, IntPtr.Zero);
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The cast relies on STREAM_SEEK_SET, CUR and END being 0, 1 and 2, the same values as
            // SeekOrigin. Any other value leaves the position unchanged.
            SeekOrigin o = (SeekOrigin)dwOrigin;
            lock (_Lock)
            {
                switch (o)
                {
                    case SeekOrigin.Begin:
                        m_FilePosition = dlibMove;
                        break;
                    case SeekOrigin.Current:
                        m_FilePosition += dlibMove;
                        break;
                    case SeekOrigin.End:
                        Init();
                        // Init is needed here because _Length stays 0 until the file is opened.
                        m_FilePosition = _Length + dlibMove;
                        break;
                }

                if (IntPtr.Zero != plibNewPosition)
                {
                    Marshal.WriteInt64(plibNewPosition, m_FilePosition);
                }
            }
        }

        /// <summary>
        /// Only cbSize is filled in; every other STATSTG field keeps its default value.
        /// </summary>
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            Init();
            lock (_Lock)
            {
                pstatstg = new STATSTG();
                pstatstg.cbSize = _Length;
            }
        }

        /// <summary>
        /// This and the members below it throw, so callers can only read, seek, clone and query the
        /// size.
        /// </summary>
        public void Commit(int grfCommitFlags)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void Revert()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void SetSize(long libNewSize)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }

}
