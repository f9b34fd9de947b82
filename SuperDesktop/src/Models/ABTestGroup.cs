using Netpower.Models.App;

namespace SuperDesktop.Models
{
    /// <summary>
    /// AB测试组
    /// </summary>
    public sealed class ABTestGroup
    {
        /// <summary>
        /// AB测试名称
        /// </summary>
        public string Name
        {
            // Names a single experiment; the Channels list limits which release channels it
            // applies to.
            get;
            set;
        }

        /// <summary>
        /// 生效的渠道
        /// </summary>
        public PublishPlatform[] Channels
        {
            get;
            set;
        }

        /// <summary>
        /// 分组
        /// </summary>
        public System.Collections.Generic.Dictionary<string, double> Groups
        {
            // Maps each group name to a double value; the shown code does not limit the range or
            // require the values to add up to any total.
            get;
            set;
        }
    }
}
