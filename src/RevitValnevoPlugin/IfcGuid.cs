using System;

namespace IfcGuid
{
    /// <summary>
    /// The IFC compressed form of a GUID: its 128 bits, in the canonical byte order of the GUID string,
    /// written as 22 characters of the IFC base-64 alphabet (the first character carries 2 bits).
    /// </summary>
    public static class IfcGuid
    {
        const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        public static string ToIfcGuid(Guid guid)
        {
            string hex = guid.ToString("N");
            byte[] b = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            var result = new System.Text.StringBuilder();
            append(result, b[0], 2);
            for (int i = 1; i < 16; i += 3)
            {
                append(result, (b[i] << 16) | (b[i + 1] << 8) | b[i + 2], 4);
            }
            return result.ToString();
        }

        private static void append(System.Text.StringBuilder sb, int value, int digits)
        {
            for (int d = digits - 1; d >= 0; d--)
            {
                sb.Append(Alphabet[(value >> (6 * d)) & 63]);
            }
        }
    }
}
