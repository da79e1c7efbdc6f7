/*
 * Turns bytes into hexadecimal text with two characters per byte, and parses such text back.
 */
using System;
using System.Text;

namespace Starfish.Common.Infrastructure
{
    /// <summary>
    /// Converts bytes to upper-case hexadecimal text and back.
    /// </summary>
    public class Hex
    {
        /// <summary>
        /// For example, {0x0A, 0xFF} gives "0AFF"; null input gives null.
        /// </summary>
        public string To(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                // "X2" pads each byte to two upper-case digits, so the output is always twice the
                // array length.
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }

        public static byte[] From(string text)
        {
            if (text == null)
            {
                return null;
            }

            var bytes = new byte[text.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                // Each byte is read from the two characters at position i*2, and base 16 parsing
                // accepts both upper and lower case.
                bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }

            return bytes;
        }
    }
}
