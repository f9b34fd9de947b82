/*
 * Turns a date into a Chinese lunar label and picks a sale slogan from it. GetChineseLunisolarTime
 * reads the year, month and day from a shared ChineseLunisolarCalendar and spells them out.
 * GetPermanentRemark matches that text and the Gregorian month and day of the current local time
 * against a fixed sequence of checks, then appends 特惠 to the first hit.
 */
using System;
using System.Globalization;
using System.Text;

namespace SuperDesktop.Helpers
{
    public static class LunisolarTimeHelper
    {
        public static string GetChineseLunisolarTime(DateTime dt)
        {
            // GetYear throws ArgumentOutOfRangeException for dates outside the calendar's
            // supported range.
            int yy = calendar.GetYear(dt);
            int mm = calendar.GetMonth(dt);
            int dd = calendar.GetDayOfMonth(dt);
            int leapInd = calendar.GetLeapMonth(yy);
            StringBuilder vbCnDate = new StringBuilder();
            // Offsetting by 4 aligns both cycles. For 2024, (2024-4)%10 = 0 gives 甲 and
            // (2024-4)%12 = 4 gives 辰.
            vbCnDate.Append("甲乙丙丁戊己庚辛壬癸"[(yy - 4) % 10]);
            vbCnDate.Append("子丑寅卯辰巳午未申酉戌亥"[(yy - 4) % 12]);
            vbCnDate.Append("年 ");
            if (leapInd == mm)
                vbCnDate.Append("闰");
            // GetMonth counts a leap month as an extra month, and GetLeapMonth returns its number,
            // so from the leap month on the index drops one more. With leapInd = 3, mm = 3 gives 闰
            // and index 1, 二, and mm = 4 gives index 2, 三.
            vbCnDate.Append("正二三四五六七八九十冬腊"[leapInd > 0 && leapInd <= mm ? mm - 2 : mm - 1]);
            vbCnDate.Append("月");
            // The tens character comes from dd/10, except that day 10 reads 初十. dd = 5 gives 初五
            // and dd = 15 gives 十五.
            vbCnDate.Append("初十廿三"[dd == 10 ? 0 : dd / 10]).Append("十一二三四五六七八九"[dd % 10]);
            return vbCnDate.ToString();
        }
        /// <summary>
        /// 根据日期返回活动标语
        /// </summary>
        /// <returns></returns>
        public static string GetPermanentRemark()
        {
            //根据日期生成广告标语
            string yearTemp;
            DateTime dt = DateTime.Now;
            //公历数字月日
            double md = double.Parse(dt.ToString("MM.dd", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            //农历年月日
            string calendar = GetChineseLunisolarTime(dt);
            // The first match wins. January 1 to 9 (below 1.1) give 元旦 even in the twelfth lunar
            // month, and 正月十 matches only days 11 to 19. Lunar checks override the Gregorian
            // ranges that follow them, and a date such as May 1 (5.01) reaches no branch and gives
            // 周年庆.
            if (md < 1.1 ) yearTemp = "元旦";
            else if (calendar.Contains("腊月廿")) yearTemp = "新年";
            else if (calendar.Contains("正月十")) yearTemp = "元宵";
            else if (calendar.Contains("正月")) yearTemp = "春节";
            else if (md > 2.25 && md < 4.25) yearTemp = "新春";
            else if (md > 6.1 && md < 6.25) yearTemp = "6.18";
            else if (calendar.Contains("七月")) yearTemp = "七夕";
            else if (calendar.Contains("八月")) yearTemp = "中秋";
            else if (md >= 6.25 && md < 8.25) yearTemp = "暑期";
            else if (md >= 8.25 && md < 9.25) yearTemp = "开学季";
            else if (md >= 9.25 && md < 10.25) yearTemp = "国庆";
            else if (md >= 10.25 && md < 11.25) yearTemp = "11.11";
            else if (md >= 11.25 && md < 12.2) yearTemp = "12.12";
            else if (md >= 12.2) yearTemp = "圣诞";
            else
                yearTemp = "周年庆";
            yearTemp += "特惠";
            return yearTemp;

        }

        private static readonly ChineseLunisolarCalendar calendar = new ChineseLunisolarCalendar();
    }

}
