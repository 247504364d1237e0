// Stand-in for the Octane SDK and a reader with one simulated tag: tag memory as 16-bit words.
using System;
using System.Linq;

namespace Impinj.OctaneSdk
{
    public class TagData
    {
        internal ushort[] Words { get; }

        internal TagData(ushort[] words)
        {
            Words = words;
        }

        /// <summary>
        /// Four hex digits make one word; text that is not whole words of hex throws.
        /// </summary>
        public static TagData FromHexString(string hex)
        {
            if (hex.Length % 4 != 0 || !hex.All(Uri.IsHexDigit))
            {
                throw new FormatException(String.Format("'{0}' is not a whole number of hex words.", hex));
            }
            return new TagData(Enumerable.Range(0, hex.Length / 4).Select(i => Convert.ToUInt16(hex.Substring(i * 4, 4), 16)).ToArray());
        }

        public string ToHexString()
        {
            return String.Concat(Words.Select(word => word.ToString("X4")));
        }

        // Words separated by spaces, as "1234 ABCD".
        public override string ToString()
        {
            return String.Join(" ", Words.Select(word => word.ToString("X4")));
        }

        // The first two words as one value, the first word high; missing words count as zero.
        public uint ToUnsignedInt()
        {
            uint high = Words.Length > 0 ? Words[0] : 0u;
            uint low = Words.Length > 1 ? Words[1] : 0u;
            return (high << 16) | low;
        }
    }
}
