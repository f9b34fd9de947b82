/*
 * Eye-care settings with defaults, plus a Normalize pass that pulls loaded values back into range.
 */
namespace SuperDesktop.Models
{
    /// <summary>
    /// 护眼模式配置
    /// </summary>
    public sealed class EyeCareConfig
    {
        /// <summary>
        /// Defaults are minutes from midnight: 18 * 60 = 1080 (18:00) and 6 * 60 = 360 (06:00), so
        /// the default span crosses midnight.
        /// </summary>
        private const int DefaultStartMinute = 18 * 60;
        private const int DefaultEndMinute = 6 * 60;

        /// <summary>
        /// 是否启用护眼模式
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 全屏窗口出现时是否自动退出当前护眼覆盖层
        /// </summary>
        public bool ExitWhenFullScreen { get; set; } = true;

        /// <summary>
        /// 护眼强度，范围 1 到 5 档
        /// </summary>
        public int Strength { get; set; } = 2;

        /// <summary>
        /// 护眼时段模式
        /// </summary>
        public EyeCareMode Mode { get; set; } = EyeCareMode.Always;

        /// <summary>
        /// 自定义开始时间的分钟数
        /// </summary>
        public int StartMinute { get; set; } = DefaultStartMinute;

        /// <summary>
        /// 自定义结束时间的分钟数
        /// </summary>
        public int EndMinute { get; set; } = DefaultEndMinute;

        /// <summary>
        /// 规范化本地配置，避免异常强度和时间导致配置页或叠加层异常。
        /// </summary>
        public void Normalize()
        {
            // Strength is clamped to the 1 to 5 range instead of being reset, so 0 becomes 1 and 9
            // becomes 5.
            if (Strength < 1)
            {
                Strength = 1;
            }

            if (Strength > 5)
            {
                Strength = 5;
            }

            // Each time is checked on its own; an out-of-range value falls back to its own
            // default, not to the nearest valid minute.
            StartMinute = ClampMinute(StartMinute, DefaultStartMinute);
            EndMinute = ClampMinute(EndMinute, DefaultEndMinute);
        }

        /// <summary>
        /// 将时间限制在一天的分钟范围内。
        /// </summary>
        /// <param name="value">原始分钟数</param>
        /// <param name="fallback">无效时的降级分钟数</param>
        private static int ClampMinute(int value, int fallback)
        {
            // Valid minutes run from 0 to 1439; 1440 (24:00) is rejected and replaced by the
            // fallback.
            return value >= 0 && value < 24 * 60 ? value : fallback;
        }
    }
}
