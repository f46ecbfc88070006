/*
 * Converts between byte arrays and hex-digit strings, two characters per byte with the high nibble
 * first, e.g. byte 0x4F becomes "4F".
 */
using System;

namespace OBLARIA.MellaLix
{
    class BCD
    {
        static char[] hex = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        public static String BCD2String(byte[] data, int offset, int len)
        {
            String s = "";
            for( int i = 0; i < len; i++ )
            {
                s += hex[((data[offset + i] & 0xF0) >> 4)];
                s += hex[(data[offset + i] & 0x0F)];
            }
            return s;
        }

        public static void String2BCD(String s, byte[] data, int offset)
        {
            for( int i = 0; i < s.Length; i += 2 )
            {
                // Consumes s two characters at a time into one byte, so an odd-length string
                // throws on s[i+1]; digits above 9 must be uppercase.
                data[offset + i/2] = (byte)((Char2BCD(s[i]) << 4) | Char2BCD(s[i+1]));
            }
        }

        private static Byte Char2BCD(Char c)
        {
            if (c >= '0' && c <= '9')
                return (byte)(c - '0');
            return (byte)(c - 'A' + 10);
        }
    }
}
