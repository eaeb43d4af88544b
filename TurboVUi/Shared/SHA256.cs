/*
 * Hashes a string's ASCII bytes with SHA-256 and returns the 32-byte digest decoded back through
 * the same ASCII encoding as text.
 */
using System.Security.Cryptography;
using System.Text;

namespace Shared
{
    public class SHA256
    {
        public static string GetAsciiHash(string password)
        {
            using (SHA256Managed sha256 = new SHA256Managed())
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] result = sha256.ComputeHash(encoding.GetBytes(password));
                return encoding.GetString(result);
            }
        }
    }
}
