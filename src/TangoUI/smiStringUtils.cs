/*
 * Filters strings down to the characters that a predicate accepts, and supplies ASCII-only
 * predicates for that filter. For example, GetOnlySpecificCharactersFromString("v1.2b",
 * CheckIsDigitOrDot) returns "1.2". Passing a null string makes the foreach throw.
 */
using System;
using System.Text;

namespace TangoUI
{
    public class smiStringUtils
    {
        public delegate bool CharacterTestDelegate(char aCharacter);
        public static string GetOnlySpecificCharactersFromString(string aString, CharacterTestDelegate aCharacterTest)
        {
            StringBuilder sb = new StringBuilder();

            char chr;
            foreach (char s in aString)
            {
                chr = Convert.ToChar(s);
                if (aCharacterTest(chr))
                    sb.Append(chr);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Unlike char.IsLetterOrDigit, this accepts only ASCII 0-9, a-z and A-Z, so accented
        /// letters and non-ASCII digits are dropped.
        /// </summary>
        public static bool CheckIsLetterOrDigit(char chr)
        {
            return '0' <= chr && chr <= '9' || 'a' <= chr && chr <= 'z' || 'A' <= chr && chr <= 'Z';
        }
        public static bool CheckIsDigit(char chr)
        {
            return '0' <= chr && chr <= '9';
        }
        public static bool CheckIsDigitOrDot(char chr)
        {
            return '0' <= chr && chr <= '9' || '.' == chr;
        }
    }
}
