/*
 * Holds the app package identity, per-provider payment credentials, policy and agreement page
 * addresses, the wallpaper config location and the VIP price ID lists. Most members are const, so
 * their values are copied into any assembly that references them when it is compiled; changing one
 * means rebuilding those callers.
 */
namespace SuperDesktop.Helpers
{
    public static class PayConfig
    {
        /// <summary>
        /// Package name passed with PackageAuthKey to identify this app to the payment backend.
        /// </summary>
        public const string PackageName = "windows.netpower.superdesktop";
        /// <summary>
        /// Pairs with PackageName; both are used together for package-level authentication.
        /// </summary>
        public const string PackageAuthKey = "YOUR_PACKAGE_AUTH_KEY";

        #region 微信支付
        //商户ID
        public const string WechatMchID = "YOUR_WECHAT_MCH_ID";
        //支付ID
        public const string WechatPayID = "YOUR_WECHAT_PAY_ID";
        //应用ID
        public const string WechatAppID = "YOUR_WECHAT_APP_ID";
        //微信支付认证KEY
        public const string WechatAuthKey = "YOUR_WECHAT_AUTH_KEY";
        #endregion

        #region 支付宝
        //应用ID
        public const string AlipayAppID = "YOUR_ALIPAY_APP_ID";
        #endregion

        #region 活动规则
        /// <summary>
        /// Each address here has an _en counterpart holding the English page.
        /// </summary>
        public const string ActivityRulesAddress = "https://policy.example/superdesktop/coupon_rules_windows.html";
        public const string ActivityRulesAddress_en = "https://policy.example/superdesktop/coupon_rules_windows_en.html";
        #endregion

        #region 隐私政策
        public const string PolicyAddress = "https://policy.example/superdesktop/policy_cn.html";
        public const string PolicyAddress_en = "https://policy.example/superdesktop/policy_windows_en.html";
        #endregion

        #region 会员服务协议
        //会员服务协议页面
        public const string MembershipAgreementAddress = "https://policy.example/superdesktop/subscription_instructions_windows.html";
        //会员服务协议页面(英文)
        public const string MembershipAgreementAddress_en = "https://policy.example/superdesktop/subscription_instructions_windows_en.html";
        #endregion

        #region 用户协议
        //用户协议页面
        public const string UserAgreementAddress = "https://policy.example/superdesktop/protocol_other_cn.html";
        //用户协议页面(英文)
        public const string UserAgreementAddress_en = "https://policy.example/superdesktop/protocol_windows_en.html";
        #endregion

        #region 联想支付相关
        /// <summary>
        /// Providers use different ID types: Evritra uses long and Qihu uses ulong, while the others
        /// use strings.
        /// </summary>
        public const long EvritraMchID = 0;
        /// <summary>
        /// Same long ID type as EvritraMchID.
        /// </summary>
        public const long EvritraAppID = 0;
        /// <summary>
        /// Private key kept as a string, unlike the numeric IDs above it.
        /// </summary>
        public const string EvritraPrivateKey = "YOUR_EVRITRA_PRIVATE_KEY";
        #endregion

        #region 奇虎支付相关
        public const string QiHuIntermodalAppId = "YOUR_QIHU_APP_ID";
        /// <summary>
        /// Numeric account ID stored as ulong, while the matching app ID is a string.
        /// </summary>
        public const ulong QiHuIntermodalQid = 0;
        #endregion

        #region 壁纸配置
        /// <summary>
        /// Remote JSON file with wallpaper configuration.
        /// </summary>
        public const string WallpaperConfig = "https://config.example/pc-config/SuperDesktop/SuperDesktop__WallpaperConfig.json";
        #endregion

        #region 会员
        /// <summary>
        /// 会员价格ID
        /// </summary>
        public static string[] VipPriceIDs = { "0519", "0520", "0521", "0522" };

        /// <summary>
        /// Unlike the constants above, these are static array fields, so their elements can be
        /// changed at run time and the current contents are seen by every reader.
        /// </summary>
        public static string[] VipPrice360LyIDs = { "0660", "0661", "0662" };
        #endregion
    }
}
