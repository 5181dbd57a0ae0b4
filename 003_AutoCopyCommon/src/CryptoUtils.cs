/*
 * Hashes UTF-8 text with SHA-256, or signs it with HMAC-SHA256 keyed by the secret's UTF-8 bytes,
 * and returns the digest as lowercase hex with no separators.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AutoCopyCommon
{
    public static class CryptoUtils
    {
        public static string ComputeSha256Hash(string input)
        {
            using var sha256 = SHA256.Create();
            byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
            // BitConverter gives pairs like "AB-CD"; dashes are dropped and the text lowercased,
            // so 32 digest bytes become 64 characters.
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public static string ComputeHmac(string secret, string message)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
            byte[] bytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(message));
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
