using System.Security.Cryptography;
using System.Text;

namespace ZalnoNia
{
    /// <summary>Key and counter helpers for the AES-CTR encrypted ("masked") video files.</summary>
    public static class EncryptUtils
    {
        /// <summary>The 32-byte AES key made from a password: SHA-256 of its UTF-8 bytes.</summary>
        public static byte[] sha256(string key)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(key));
        }

        /// <summary>
        /// The counter block for the 16-byte block that starts at byte_offset: the base IV plus
        /// the block number, as a big-endian 128-bit number (the same order the counter advances in).
        /// </summary>
        public static byte[] Prepare(byte[] iv, uint byte_offset)
        {
            byte[] counter = (byte[])iv.Clone();
            ulong carry = byte_offset / 16;
            for (int i = counter.Length - 1; i >= 0 && carry != 0; i--)
            {
                ulong sum = counter[i] + (carry & 0xFF);
                counter[i] = (byte)sum;
                carry = (carry >> 8) + (sum >> 8);
            }
            return counter;
        }
    }
}
