namespace SuperDesktop.Models
{
    /// <summary>
    /// Display data for one radio station entry.
    /// </summary>
    public class RadioStation
    {
        /// <summary>
        /// 电台标题名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 电台标题名称简短版
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// 电台图片链接
        /// </summary>
        public string ImageSource { get; set; }

        /// <summary>
        /// 正文
        /// </summary>
        public string Text { get; set; }
    }
}
