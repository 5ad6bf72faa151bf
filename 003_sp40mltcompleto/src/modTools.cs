/*
 * Small helpers for keyboard input filtering that classify a character code given as a short by
 * its ASCII value, plus helpers for clearing a VB Collection and for counting and parsing
 * substrings.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace sp40_mlt_completo
{
    internal static class modTools
    {
        /// <summary>
        /// Removes index 1 until Count is 0, because VB Collection indexes start at 1; an empty
        /// collection is left as it is.
        /// </summary>
        public static void ClearCollection(ref Collection whole)
        {
            while (whole.Count > 0) whole.Remove(1);
        }

        public static bool IsControlChar(ref short KeyAscii)
        {
            return 0 <= KeyAscii & KeyAscii <= 31;
        }

        public static bool IsDigit(ref short KeyAscii)
        {
            return 48 <= KeyAscii & KeyAscii <= 57;
        }

        public static bool IsAlpha(ref short KeyAscii)
        {
            // Accepts A-Z (65-90), a-z (97-122) and space (32); digits do not count as alphabetic
            // here.
            return (65 <= KeyAscii & KeyAscii <= 90) | (97 <= KeyAscii & KeyAscii <= 122) | (KeyAscii == 32);
        }

        public static bool IsKeyDelete(ref short KeyAscii)
        {
            return (KeyAscii == 46) | (KeyAscii == 8);
        }

        public static bool IsSeparatorPath(ref short KeyAscii)
        {
            return (KeyAscii == 92) | (KeyAscii == 47);
        }

        /// <summary>
        /// Rejects the nine codes for " * / : &lt; &gt; ? \ | and accepts every other code, control
        /// characters included.
        /// </summary>
        public static bool IsFileChar(ref short KeyAscii)
        {
            switch (KeyAscii)
            {
                case 34:
                case 42:
                case 47:
                case 58:
                case 60:
                case 62:
                case 63:
                case 92:
                case 124:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Counts non-overlapping matches, because each search restarts just past the previous
        /// match. Example: "aaaa" searched for "aa" matches at positions 1 and 3, giving 2. An
        /// empty searched string returns 0.
        /// </summary>
        public static int CountSubstr(ref string src, ref string searched)
        {
            int result = 0;
            if (Operators.CompareString(searched, "", false) != 0)
            {
                for (int pos = Strings.InStr(src, searched, CompareMethod.Binary); pos > 0; pos = Strings.InStr(pos + Strings.Len(searched), src, searched, CompareMethod.Binary))
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Parses the run of numeric characters at the end of str. Example: "page12" stops at "e"
        /// with pos 4 and returns 12; "123" runs pos down to 0 and returns 123; a string with no
        /// trailing digit returns 0. A run too large for int throws OverflowException from
        /// ToInteger.
        /// </summary>
        public static int ExtractNumberBack(ref string str)
        {
            int result = 0;
            int length = Strings.Len(str);
            int pos;
            for (pos = length; pos > 0; pos--)
            {
                if (!Versioned.IsNumeric(Strings.Mid(str, pos, 1)))
                {
                    break;
                }
            }
            if (pos < length)
                result = Conversions.ToInteger(Strings.Mid(str, pos + 1));
            return result;
        }
    }
}
