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
    public static partial class LunisolarTimeHelper
    {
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
