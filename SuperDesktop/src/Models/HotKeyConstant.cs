namespace SuperDesktop.Models
{
    /// <summary>
    /// 本地化键
    /// </summary>
    public class HotKeyConstant
    {
        /// <summary>
        /// 搜索快捷键
        /// </summary>
        public const string FileSearchHotKey = "FileSearchHotKey";
    }
}
