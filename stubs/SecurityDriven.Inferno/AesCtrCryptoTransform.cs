// Stand-in for SecurityDriven.Inferno's AesCtrCryptoTransform (not served by NuGet): AES in counter
// mode as an ICryptoTransform, built on .NET's Aes (ECB encryption of the counter blocks). The
// counter is the whole 16-byte block, increased by one as a big-endian number after each block.
// The keystream goes on across calls, so TransformBlock takes any length.
using System;
using System.Security.Cryptography;

namespace SecurityDriven.Inferno.Cipher
{
    public class AesCtrCryptoTransform : ICryptoTransform
    {
        const int BlockSize = 16;

        readonly Aes m_Aes;
        readonly ICryptoTransform m_Encryptor;
        readonly byte[] m_Counter = new byte[BlockSize];
        readonly byte[] m_KeyStream = new byte[BlockSize];
        int m_KeyStreamUsed = BlockSize;

        public AesCtrCryptoTransform(byte[] key, ArraySegment<byte> counterBufferSegment, Func<Aes> aesFactory = null)
        {
            m_Aes = aesFactory != null ? aesFactory() : Aes.Create();
            m_Aes.Mode = CipherMode.ECB;
            m_Aes.Padding = PaddingMode.None;
            m_Aes.Key = key;
            m_Encryptor = m_Aes.CreateEncryptor();
            ReInit(counterBufferSegment);
        }

        /// <summary>Starts the keystream again from the given counter block.</summary>
        public void ReInit(ArraySegment<byte> counterBufferSegment)
        {
            if (counterBufferSegment.Count != BlockSize)
                throw new ArgumentException("The counter must be 16 bytes.", nameof(counterBufferSegment));
            Buffer.BlockCopy(counterBufferSegment.Array, counterBufferSegment.Offset, m_Counter, 0, BlockSize);
            m_KeyStreamUsed = BlockSize;
        }

        public int InputBlockSize => BlockSize;
        public int OutputBlockSize => BlockSize;
        public bool CanTransformMultipleBlocks => true;
        public bool CanReuseTransform => false;

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            for (int i = 0; i < inputCount; i++)
            {
                if (m_KeyStreamUsed == BlockSize)
                    NextKeyStreamBlock();
                outputBuffer[outputOffset + i] = (byte)(inputBuffer[inputOffset + i] ^ m_KeyStream[m_KeyStreamUsed++]);
            }
            return inputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            byte[] output = new byte[inputCount];
            TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
            return output;
        }

        void NextKeyStreamBlock()
        {
            m_Encryptor.TransformBlock(m_Counter, 0, BlockSize, m_KeyStream, 0);
            m_KeyStreamUsed = 0;
            for (int i = BlockSize - 1; i >= 0; i--)
            {
                if (++m_Counter[i] != 0)
                    break;
            }
        }

        public void Dispose()
        {
            m_Encryptor.Dispose();
            m_Aes.Dispose();
        }
    }
}
