/*
 * Provides two helpers: one parses a parenthesised list of name:value pairs into a
 * NameValueCollection, the other turns a 128-letter string back into text. DecodeString first
 * calls Letters2Str to pack each pair of letters into one character. Header characters of the
 * packed string then give the payload length and position. Each payload byte is bit-mirrored with
 * ReverseBits, XOR-ed with an alternating mask, and shifted by a key character and by three times
 * its position.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace ElbeZa.Services
{
    public class UtilsService : IUtilsService
    {
        /// <summary>
        /// Returns false as soon as any item lacks exactly one colon, such as '(a:1,b)', and pairs
        /// read before that item stay in the collection. An input of '(a:1,b:2)' gives a=1 and b=2.
        /// </summary>
        public bool GetParametersInFromQueryString(string queryString, out NameValueCollection nameValueCollection)
        {
            nameValueCollection = new NameValueCollection();

            // zapytanie: (par1:val1,par2:val2)
            if (queryString.Length < 3)
                return false; // pusty parametr lub ()
            // The first and last characters are dropped without checking that they are
            // parentheses.
            queryString = queryString.Remove(queryString.Length - 1, 1).Remove(0, 1); // usuń nawiasy 
            string[] pars = queryString.Split(new char[] { ',' });
            foreach (string p in pars)
            {
                string[] val = p.Split(new char[] { ':' });
                if (val.Length != 2) // nie ma e nazwa par i wart
                    return false;
                // Both parts are URL-decoded after splitting, so a comma or colon encoded as %2C
                // or %3A can appear inside a name or value. The name is trimmed after decoding and
                // the value before.
                nameValueCollection.Add(System.Web.HttpUtility.UrlDecode(val[0]).Trim(), System.Web.HttpUtility.UrlDecode(val[1].Trim()));
            }
            if (nameValueCollection.Count == 0)
                return false;
            return true;
        }
        public string DecodeString(string s)
        {
            // Any input whose length is not 128 yields an empty string.
            if (s.Length != 128)
                return "";
            s = Letters2Str(s);
            int pom = (byte)s[1] ^ 0b01010101;
            // Packed character 1 is XOR-ed, bit-reversed and masked to 5 bits, giving the payload
            // length from 0 to 31. Whether that length is even picks packed character 3 or 5 for
            // the next header value.
            byte offsetFourthElement = (byte)((ReverseBits((byte)pom)) & 0b00011111);

            byte fourthOrSixth;
            if (offsetFourthElement % 2 == 0)
                fourthOrSixth = (byte)s[3];
            else
                fourthOrSixth = (byte)s[5];
            // A 6-bit value from the chosen character sets the layout: the two key characters sit
            // at that value minus 3, and the payload starts at that value minus 1.
            byte offsetFifthElement = (byte)((ReverseBits((byte)(fourthOrSixth ^ 0b11001100))) & 0b00111111);
            string firstTwoChr = s.Substring(offsetFifthElement - 3, 2);
            string theRest = s.Substring(offsetFifthElement - 1, offsetFourthElement);

            string res = "";

            // Positions i start at 1. Odd positions use mask 0b01010101, subtract the first key
            // character and subtract 3*i. Even positions use 0b10101010, subtract the second key
            // character and add 3*i. The byte cast wraps each result into the range 0 to 255.
            for (int i = 1; i <= offsetFourthElement; i++)
            {
                byte var;
                if (i % 2 == 1)
                {
                    pom = ((ReverseBits((byte)theRest[i - 1])) ^ 0b01010101) - (byte)firstTwoChr[0] - 3 * i;
                    var = (byte)(pom);
                    res += (char)var;
                }
                else
                {
                    pom = (ReverseBits((byte)theRest[i - 1]) ^ 0b10101010) - (byte)firstTwoChr[1] + 3 * i;
                    var = (byte)(pom);
                    res += (char)var;
                }
            }
            return res;
        }
        /// <summary>
        /// Each pair of characters becomes one. The first character minus 'A', masked to 4 bits,
        /// forms the low nibble, and the second forms the high nibble. For example, 'B' then 'C'
        /// gives 1 + 2*16 = 33, and 128 letters give 64 characters.
        /// </summary>
        private string Letters2Str(string s)
        {
            string res = "";
            if (s.Length != 128)
                return "";
            for (int i = 0; i < s.Length / 2; i++)
            {
                char c1 = s[2 * i];
                char c2 = s[2 * i + 1];
                int letter = (c1 - (byte)'A') & 0xF;
                int letter2 = (c2 - (byte)'A') & 0xF;
                letter2 <<= 4;
                byte var = (byte)(letter + letter2);
                res += (char)var;
            }
            return res;
        }
        /// <summary>
        /// Mirrors the bit order of a byte. Over eight rounds, acc shifts right while the top bit
        /// of b is copied into acc's top bit and b shifts left, so 0b00000110 becomes 0b01100000.
        /// </summary>
        private byte ReverseBits(byte b)
        {
            byte acc = 0;
            for (int k = 0; k <= 7; k++)
            {
                acc >>= 1;
                acc = (byte)(acc | (b & 0b10000000));
                b <<= 1;
            }
            return acc;
        }
    }
}
