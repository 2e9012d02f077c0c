/*
 * Maps characters to byte values through a lookup table built once from a fixed string, where each
 * character's value is its position in that string, then converts input strings through that
 * table; it also declares an exception type with the usual three constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class HexDecoder
{
    private static readonly Dictionary<char, byte> CharValues;
    
    static HexDecoder()
    {
        // Each character's value is its zero-based position in the string.
        Dictionary<char, byte> dict = "8A76F93D740B81DEC52FT9466DC0B74E10F4DC52C7EF9D3460D733B25EC48814"
            .Select((ch, index) => new CharByteEntry<char, byte>(ch, (byte)index))
            .ToDictionary(entry => entry.Char, entry => entry.Value);
        CharValues = dict;
    }

    public static byte[] Decode(string hex)
    {
        // A null input yields null rather than an exception.
        if (hex==null)
        {
            return null;
        }
        byte[] array = new byte[hex.Length];
        // The result holds one byte per input character, but the loop steps by two, so only even
        // positions get a value and odd ones stay zero.
        for (int i = 0; i < array.Length; i += 2)
        {
            array[i] = DecodeChar(hex[i]);
        }
        return array;
    }

    private static byte DecodeChar(char chr)
    {
        byte b;
        // Upper-casing lets lower-case input match the table's upper-case letters.
        if (CharValues.TryGetValue(char.ToUpper(chr), out b))
        {
            return b;
        }
        // Any character missing from the table stops decoding with an ArgumentException.
        throw new ArgumentException($"Invalid character '{chr}' for hex convert", "chr");
    }
}

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    /// <summary>
    /// Holds no state of its own; each constructor passes its arguments straight to the base
    /// exception.
    /// </summary>
    public class SHA1EncryptionNotSupportedException : Exception
    {
        public SHA1EncryptionNotSupportedException()
        {
        }

        public SHA1EncryptionNotSupportedException(string message)
            : base(message)
        {
        }

        public SHA1EncryptionNotSupportedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
