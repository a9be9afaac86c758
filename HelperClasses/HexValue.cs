using System.Globalization;

namespace HelperClasses
{
    public static class HexValue
    {
        /// <summary>
        /// Convert an integer to a hex string
        /// </summary>
        /// <param name="value">The number to be converted</param>
        /// <param name="NumberOfCharacters">The number of charcters in the returned string</param>
        /// <param name="IncludeLeading_0x">True to include a 0x at the start of the string</param>
        /// <returns></returns>
        public static string IntToHex(int value, uint NumberOfCharacters, bool IncludeLeading_0x)
        {
            // The cast keeps the bits, so negative values print in two's complement: -1 with 4
            // characters gives FFFFFFFF.
            return IntToHex((uint)value, NumberOfCharacters, IncludeLeading_0x);
        }
        /// <summary>
        /// Convert an unsigned integer to a hex string
        /// </summary>
        /// <param name="value">The number to be converted</param>
        /// <param name="NumberOfCharacters">The number of charcters in the returned string</param>
        /// <param name="IncludeLeading_0x">True to include a 0x at the start of the string</param>
        /// <returns></returns>
        public static string IntToHex(uint value, uint NumberOfCharacters, bool IncludeLeading_0x)
        {
            // NumberOfCharacters is a minimum width padded with zeros: 255 with 4 gives 00FF.
            // Longer values are never cut.
            if (IncludeLeading_0x)
                return ("0x" + value.ToString(string.Format("X{0}", NumberOfCharacters)));
            else
                return value.ToString(string.Format("X{0}", NumberOfCharacters));
        }
        /// <summary>
        /// Convert a hex string to an unsigned integer
        /// </summary>
        /// <param name="hexNum">The hex string to convert, it can have a 0x at the start</param>
        /// <returns>The integer value</returns>
        public static uint HexToInt(string hexNum)
        {
            uint intValue = 0;
            if (hexNum != string.Empty)
            {
                // Everything up to and including the first X is dropped, so 0x1F and 1F both give
                // 31. Empty or prefix-only input gives 0.
                int index = hexNum.ToUpper().IndexOf("X");
                if (index != -1)
                {
                    hexNum = hexNum.Remove(0, index + 1);
                }
                if (hexNum != string.Empty)
                    intValue = uint.Parse(hexNum, NumberStyles.HexNumber);
            }
            return intValue;
        }
    }
}
