using System.Text;

namespace Utils
{
    /// <summary>
    /// Base32 encoding (RFC 4648 alphabet, '=' padding) of the UTF-8 bytes of a text, used for
    /// the launch data handed to the SeldaNix app.
    /// </summary>
    public static class Base32Encoder
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// This method encodes the provided text in Base32.
        /// </summary>
        /// <param name="data">Text to encode</param>
        /// <returns>Base32 string</returns>
        public static string Encode(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            StringBuilder result = new StringBuilder((bytes.Length + 4) / 5 * 8);
            int buffer = 0;
            int bits = 0;
            foreach (byte b in bytes)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    result.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }
            if (bits > 0)
            {
                result.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            }
            while (result.Length % 8 != 0)
            {
                result.Append('=');
            }
            return result.ToString();
        }
    }
}
