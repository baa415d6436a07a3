/*
 * Formats a decimal digit string with the Chinese grouping units 万 (every four digits) and 亿
 * (every eight digits), dropping the leading zeros of each group.
 */
using System;

namespace Girl
{
    public static class GameMath
    {
        public static string EaseExeToStr(string exeStr)
        {
            // Removes every leading zero. A group made only of zeros becomes empty and gets no
            // unit.
            string TrimStartZero(string str, string unit)
            {
                while (str.StartsWith("0"))
                    str = str.TrimStart('0');
                if (str.Length > 0)
                    str += unit;
                return str;
            }
            string retStr = string.Empty;
            // For example, "123450006" gives "1亿" + "2345万" + "6" = "1亿2345万6", and "50000" goes
            // through the next branch to "5万". Strings of four digits or fewer are returned
            // unchanged.
            if (exeStr.Length > 8)
            {
                retStr += TrimStartZero(exeStr.Substring(0, exeStr.Length - 8),"亿");
                retStr += TrimStartZero(exeStr.Substring(exeStr.Length - 8, 4),"万");
                retStr += TrimStartZero(exeStr.Substring(exeStr.Length - 4, 4),"");
            }
            else if (exeStr.Length > 4)
            {
                retStr = exeStr.Substring(0, exeStr.Length - 4) + "万" + TrimStartZero(exeStr.Substring(exeStr.Length - 4, 4), "");
            }
            else
            {
                retStr = exeStr;
            }
            return retStr;
        }
    }
}
