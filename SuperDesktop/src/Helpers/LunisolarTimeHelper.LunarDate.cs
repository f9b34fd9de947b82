/*
 * Formats a DateTime as a Chinese lunisolar date string by reading year, month, day and leap month
 * from calendar and indexing fixed character tables for the year name, an optional leap marker,
 * the month name and the two-character day name.
 */
using System;
using System.Globalization;
using System.Text;

namespace SuperDesktop.Helpers
{
    public static partial class LunisolarTimeHelper
    {
        /// <summary>
        /// 日期转换为农历
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string GetChineseLunisolarTime(DateTime dt)
        {
            var year = calendar.GetYear(dt);
            var month = calendar.GetMonth(dt);
            var day = calendar.GetDayOfMonth(dt);
            var leap = calendar.GetLeapMonth(year);

            var sb = new StringBuilder();
            // Both year tables are offset by 4: for year 2024, 2020 % 10 = 0 picks the first stem
            // character and 2020 % 12 = 4 picks the fifth branch character.
            sb.Append("甲乙丙丁戊己庚辛壬癸"[(year - 4 ) % 10]);
            sb.Append("子丑寅卯辰巳午未申酉戌亥"[(year - 4) % 12]);
            sb.Append("年 ");
            sb.Append(leap == month ? "闰" : null);
            // GetMonth counts a leap month as its own month, so from the leap month onward the
            // index drops one more; with leap 7, month 7 gives index 5 (with the leap marker) and
            // month 8 gives index 6.
            sb.Append("正二三四五六七八九十冬腊"[leap > 0 && leap <= month ? month - 2 : month - 1]);
            sb.Append("月");
            // Day 10 is special-cased to the first prefix so it reads as the tenth day; day 15
            // gives 15 / 10 = 1 and 15 % 10 = 5, the second prefix plus the sixth digit character.
            sb.Append("初十廿三"[day == 10 ? 0 : day / 10]);
            sb.Append("十一二三四五六七八九"[day % 10]);
            return sb.ToString();
        }
    }
}
