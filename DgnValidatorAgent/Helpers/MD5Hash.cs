/*
 * Hashes a string to an uppercase hexadecimal MD5 digest through the iMD5Hash interface; the
 * result is always 32 characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace DgnValidatorAgent.Helpers
{
    public class MD5Hash : iMD5Hash
    {
        public string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Encoding.ASCII replaces each non-ASCII character with '?', so inputs that differ
            // only in such characters produce the same hash.
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" writes two uppercase hex digits per byte, so the 16-byte digest becomes 32
                // characters.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
