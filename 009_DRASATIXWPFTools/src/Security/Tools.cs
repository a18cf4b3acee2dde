using System;
using System.Security.Cryptography;
using System.Text;

namespace DRASATIX.WPF.Tools.Security
{
    public class Tools
    {
        /// <summary>
        /// Produces 32 lowercase hex characters, two per byte of the 16-byte MD5 digest; "x2" keeps
        /// a leading zero, so 0x0a becomes "0a".
        /// </summary>
        public static string GetMd5Hash(MD5 md5Hash, byte[] data)
        {
            // Compute the hash of the input bytes.
            byte[] hashBytes = md5Hash.ComputeHash(data);

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data
            // and format each one as a hexadecimal string.
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sBuilder.Append(hashBytes[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
        /// <summary>
        /// The string is hashed as UTF-8, so a hash made from another encoding of the same text
        /// will not verify.
        /// </summary>
        public static string GetMd5Hash(MD5 md5Hash, string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        public static bool VerifyMd5Hash(MD5 md5Hash, string input, string hash)
        {
            // Hash the input.
            var hashOfInput = GetMd5Hash(md5Hash, input);
            // A null or differently formatted hash never compares equal and yields false.
            return VerifyMd5HashInternal(md5Hash, hashOfInput, hash);
        }

        public static bool VerifyMd5Hash(MD5 md5Hash, byte[] bytes, string hash)
        {
            // Hash the input.
            var hashOfInput = GetMd5Hash(md5Hash, bytes);
            return VerifyMd5HashInternal(md5Hash, hashOfInput, hash);
        }

        /// <summary>
        /// The md5Hash parameter is not used here; only the two hex strings are compared.
        /// </summary>
        private static bool VerifyMd5HashInternal(MD5 md5Hash, string hashOfInput, string hash)
        {
            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // Ordinal ignore-case lets an uppercase stored hash match the lowercase output of
            // GetMd5Hash.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

}
