/*
 * Tracks when a popup was last shown, its state and show count.
 */
using System;

namespace SuperDesktop.Models
{
    /// <summary>
    /// Tracks when a popup was last shown and how many times it has appeared within the current
    /// 24-hour cycle.
    /// </summary>
    public class PopupSchedule
    {
        /// <summary>
        /// 弹窗上次显示时间
        /// </summary>
        public DateTime LastShownTime { get; set; }

        /// <summary>
        /// 弹窗当前状态
        /// </summary>
        public PopupState CurrentState { get; set; }

        /// <summary>
        /// 当前周期（24小时）内已展示次数
        /// </summary>
        public int TimesShown { get; set; }
    }
}
