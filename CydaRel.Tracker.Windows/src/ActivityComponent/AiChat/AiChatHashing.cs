/*
 * Turns strings into lowercase hexadecimal SHA-1 digests of their UTF-8 bytes, giving stable keys
 * for a chat message's role, content and creation time, or for a path.
 */
using System.Security.Cryptography;
using System.Text;

namespace CydaRel.Tracker.Windows.ActivityComponent.AiChat
{
    static class AiChatHashing
    {
        public static string Sha1Hex(string input)
        {
            if (input == null)
            {
                // Null hashes the same as empty text.
                input = string.Empty;
            }

            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] bytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder(bytes.Length * 2);
                foreach (byte b in bytes)
                {
                    // Two hex digits per byte, so the 20-byte digest becomes 40 characters.
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        public static string DedupKey(string role, string content, string createdAt)
        {
            // For example, "user", "hi", "t" hash the text "user|hi|t".
            return Sha1Hex(role + "|" + content + "|" + createdAt);
        }

        public static string PathHash(string path)
        {
            return Sha1Hex(path ?? "");
        }
    }
}
