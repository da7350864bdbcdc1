using System.Security.Cryptography;
using System.Text;
using ObleZo.Utilities.Abstract;

namespace ObleZo.Utilities.Helper
{
    public class HashCalculator : IHashCalculator
    {
        /// <summary>
        /// Compute SHA-512 hash for the passed input and returns the hashed value in hexa demical format.
        /// </summary>
        /// <param name="input">string that need to hashed</param>
        /// <returns>created hash value</returns>
        public string ComputeHash(string input)
        {
            // Input is encoded as UTF-8, so non-ASCII text hashes differently than it would under
            // another encoding.
            var data = Encoding.UTF8.GetBytes(input);
            using (SHA512 sha512 = SHA512.Create())
            {
                return EncodeInHexadecimal(sha512.ComputeHash(data));
            }
        }

        /// <summary>
        /// Two uppercase hex digits per byte: a 64-byte SHA-512 digest gives 128 characters.
        /// Compare hashes case-insensitively if the other side uses lowercase.
        /// </summary>
        private static string EncodeInHexadecimal(byte[] input)
        {
            string hexValue = "";
            foreach (byte b in input) hexValue += b.ToString("X2");
            return hexValue;
        }
    }
}
