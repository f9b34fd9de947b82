/*
 * Drives a desktop clock skin. Once its DispatcherTimer runs, each one-second tick calls
 * UpdateTime, which reads the system time and rebuilds the Time and Date strings from the
 * ShowSecond, IsAM and IsLunar flags. Every setter passes its property name to the base Set. The
 * three display values are marked JsonIgnore, so only the flags are serialized.
 */
using SuperDesktop.Helpers;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Threading;

namespace SuperDesktop.ViewModels
{
    public sealed class ClockViewModel : SkinViewModelBase
    {
        private DateTime dateTime;
        private string time;
        private string date;
        private bool showSecond;
        private bool isAM;
        private bool isLunar;

        /// <summary>
        /// 时间
        /// </summary>
        [JsonIgnore]
        public DateTime DateTime
        {
            get => dateTime;
            set => Set(nameof(DateTime), ref dateTime, value);
        }

        /// <summary>
        /// 时间显示
        /// </summary>
        [JsonIgnore]
        public string Time
        {
            get => time;
            set => Set(nameof(Time), ref time, value);
        }

        /// <summary>
        /// 日期显示
        /// </summary>
        [JsonIgnore]
        public string Date
        {
            get => date;
            set => Set(nameof(Date), ref date, value);
        }

        /// <summary>
        /// 是否显示秒
        /// </summary>
        public bool ShowSecond
        {
            get => showSecond;
            set => Set(nameof(ShowSecond), ref showSecond, value);
        }

        /// <summary>
        /// 是否使用12小时制
        /// </summary>
        public bool IsAM
        {
            get => isAM;
            set => Set(nameof(IsAM), ref isAM, value);
        }

        /// <summary>
        /// 是否显示农历
        /// </summary>
        public bool IsLunar
        {
            get => isLunar;
            set => Set(nameof(IsLunar), ref isLunar, value);
        }

        [JsonIgnore]
        public DispatcherTimer Timer { get; }

        public ClockViewModel()
        {
            PageName = "时钟";
            Height = 200d;
            Timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            // The constructor does not start the timer, so Time and Date stay null until the timer
            // is started and ticks.
            Timer.Tick += (sender, e) => UpdateTime();
        }

        private void UpdateTime()
        {
            // The current system time is read before formatting.
            DateTime = System.DateTime.Now;
            // The null string adds nothing when seconds are off. At 14:05:09, IsAM with ShowSecond
            // gives "hh:mm:ss" = "02:05:09", and neither gives "HH:mm" = "14:05"; no AM/PM marker
            // is added.
            Time = dateTime.ToString((isAM ? "hh" : "HH") + ":mm" + (showSecond ? ":ss" : null));
            // Otherwise the date is year-month-day, zero-padded and dash-separated.
            Date = IsLunar
                ? LunisolarTimeHelper.GetChineseLunisolarTime(dateTime)
                : dateTime.ToString("yyyy-MM-dd");
        }
    }
}
