namespace SuperDesktop.Models
{
    /// <summary>
    /// Fields for an ad click report; the names must stay as they are because they are serialized
    /// under these exact names.
    /// </summary>
    public class SEMReportModel
    {
        /// <summary>
        /// 初始下载地址
        /// </summary>
        public string orginUrl { get; set; }
        /// <summary>
        /// 关键词
        /// </summary>
        public string keywordId { get; set; }
        /// <summary>
        /// 默认下载地址的文件名
        /// </summary>
        public string downExeName { get; set; }
        /// <summary>
        /// 当前访问id
        /// </summary>
        public string keywordid { get; set; }
        /// <summary>
        /// 固定值，这里是"00000001"
        /// </summary>
        public string groupid { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public string planid { get; set; }
        /// <summary>
        /// 来源ID
        /// </summary>
        public string creativeid { get; set; }
        /// <summary>
        /// 360点击id
        /// </summary>
        public string qhclickid { get; set; }
        /// <summary>
        /// 页面版本号
        /// </summary>
        public string pageVersion { get; set; }
    }
}
