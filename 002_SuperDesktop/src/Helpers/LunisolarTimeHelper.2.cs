using System;
using System.Globalization;
using System.Text;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Builds a Chinese lunar date string and picks a seasonal sale label from today's date.
    /// </summary>
    public static class LunisolarTimeHelper
    {
        private static readonly ChineseLunisolarCalendar calendar = new ChineseLunisolarCalendar();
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
            // Stem and branch both count from year 4. For example, 2024 gives (2020 % 10) = 0 → 甲
            // and (2020 % 12) = 4 → 辰.
            sb.Append("甲乙丙丁戊己庚辛壬癸"[(year - 4 ) % 10]);
            sb.Append("子丑寅卯辰巳午未申酉戌亥"[(year - 4) % 12]);
            sb.Append("年 ");
            // In a leap year GetMonth runs 1–13, and GetLeapMonth gives the position of the extra
            // month.
            sb.Append(leap == month ? "闰" : null);
            // From the leap position on, month names shift back one. With leap 5, month 5 gives 闰四
            // and month 6 gives 五.
            sb.Append("正二三四五六七八九十冬腊"[leap > 0 && leap <= month ? month - 2 : month - 1]);
            sb.Append("月");
            // Day 10 reads 初十. Days 1–9 use 初, 11–19 use 十, 20–29 use 廿, and 30 uses 三.
            sb.Append("初十廿三"[day == 10 ? 0 : day / 10]);
            sb.Append("十一二三四五六七八九"[day % 10]);
            return sb.ToString();
        }
        /// <summary>
        /// 获取日期标签备注,元旦、新年、春节等
        /// </summary>
        /// <returns></returns>
        public static string GetPermanentRemark()
        {
            string dateRemark;
            var date = DateTime.Now;
            // "MM.dd" read as a number: 5 Jan is 1.05 and 20 Dec is 12.2, so a bound like 12.20
            // means 20 Dec.
            var month_day = double.Parse(date.ToString("MM.dd"), CultureInfo.InvariantCulture);
            var lunisolarTime = GetChineseLunisolarTime(date);
            // Order matters, because each lunar check wins over every later date window. "正月十"
            // matches days 11–19 only. Dates matching nothing get 周年庆.
            if (month_day < 1.1)
                dateRemark = "元旦";
            else if (lunisolarTime.Contains("腊月廿"))
                dateRemark = "新年";
            else if (lunisolarTime.Contains("正月十"))
                dateRemark = "元宵";
            else if (lunisolarTime.Contains("正月"))
                dateRemark = "春节";
            else if (month_day > 2.25 && month_day < 4.25)
                dateRemark = "新春";
            else if (month_day > 6.1 && month_day < 6.25)
                dateRemark = "6.18";
            else if (lunisolarTime.Contains("七月"))
                dateRemark = "七夕";
            else if (lunisolarTime.Contains("八月"))
                dateRemark = "中秋";
            else if (month_day >= 6.25 && month_day < 8.25)
                dateRemark = "暑期";
            else if (month_day >= 8.25 && month_day < 9.25)
                dateRemark = "开学季";
            else if (month_day >= 9.25 && month_day < 10.25)
                dateRemark = "国庆";
            else if (month_day >= 10.25 && month_day < 11.25)
                dateRemark = "11.11";
            else if (month_day >= 11.25 && month_day < 12.20)
                dateRemark = "12.12";
            else if (month_day >= 12.20)
                dateRemark = "圣诞";
            else
                dateRemark = "周年庆";
            dateRemark += "特惠";
            return dateRemark;
        }
    }
}
