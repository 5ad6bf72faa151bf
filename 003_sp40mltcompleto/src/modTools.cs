using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace sp40_mlt_completo
{
    internal static class modTools
    {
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

        public static int CountSubstr(ref string src, ref string searched)
        {
            int result = 0;
            if (Operators.CompareString(searched, "", false) != 0)
            {
                for (int num = Strings.InStr(src, searched, CompareMethod.Binary); num > 0; num = Strings.InStr(num + Strings.Len(searched), src, searched, CompareMethod.Binary))
                    result++;
            }
            return result;
        }

        public static int ExtractNumberBack(ref string str)
        {
            int result = 0;
            int num = Strings.Len(str);
            int num2;
            for (num2 = num; num2 > 0; num2--)
            {
                if (!Versioned.IsNumeric(Strings.Mid(str, num2, 1)))
                {
                    break;
                }
            }
            if (num2 < num)
                result = Conversions.ToInteger(Strings.Mid(str, num2 + 1));
            return result;
        }
    }
}
