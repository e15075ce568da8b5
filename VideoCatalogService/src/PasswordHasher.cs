using System;
using System.Security.Cryptography;
using System.Text;

namespace VideoCatalogService
{
    public static class PasswordHasher
    {
        private const int SaltSize = 32;
        private const int HashSize = 32;
        private const int Iterations = 100000;

        /// <summary>
        /// A fresh random salt is drawn on every call, so equal passwords get different hashes.
        /// Both values come back as base64, and 32 bytes make 44 characters.
        /// </summary>
        public static (string hash, string salt) HashPassword(string password)
        {
            byte[] salt = new byte[SaltSize];
            RandomNumberGenerator.Fill(salt);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations,
                HashAlgorithmName.SHA256, HashSize);
            return (Convert.ToBase64String(hash), Convert.ToBase64String(salt));
        }

        public static bool VerifyPassword(string password, string storedHash, string storedSalt)
        {
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(storedHash) || string.IsNullOrEmpty(storedSalt))
                return false;

            try
            {
                // The iteration count, algorithm and HashSize must match the ones used at hashing;
                // changing any of them makes every stored hash fail. A malformed salt throws and
                // yields false.
                byte[] salt = Convert.FromBase64String(storedSalt);
                byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations,
                    HashAlgorithmName.SHA256, HashSize);
                return Convert.ToBase64String(hash) == storedHash;
            }
            catch
            {
                return false;
            }
        }

        public static string GenerateSessionToken()
        {
            // 32 random bytes become 64 lowercase hex characters.
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        }

        /// <summary>
        /// A long-lived client key for REST access: 32 cryptographically random bytes, base64url
        /// without padding, under a recognizable "fvc_" prefix.
        /// </summary>
        public static string GenerateApiKey()
        {
            byte[] raw = new byte[32];
            RandomNumberGenerator.Fill(raw);

            // Base64url without padding: 32 bytes give 43 characters, or 47 with the prefix.
            string text = Convert.ToBase64String(raw).Replace('+', '-').Replace('/', '_').TrimEnd('=');
            return "fvc_" + text;
        }

        /// <summary>
        /// SHA256 of the API key, base64 encoded, for equality lookup.  A fast hash - appropriate
        /// for a 32-byte random value, where brute force is infeasible (unlike a user-chosen
        /// password, which is PBKDF2 hashed).
        /// </summary>
        public static string HashApiKey(string apiKey)
        {
            if (string.IsNullOrEmpty(apiKey)) return null;

            // The hash is deterministic, so the stored value can be found by an equality lookup.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(apiKey));
            return Convert.ToBase64String(hash);
        }
    }
}
