/*
 * Compile-time settings for purchases: the package name used to tell this app's activation and
 * purchase data apart, identifiers and keys for several payment providers, and two web-based
 * sign-in routes. It also holds the addresses of activity-rule, policy, membership and
 * user-agreement pages in Chinese and English pairs, and the address of a remote wallpaper and
 * background config. Because these are const, each value is copied into the assemblies that use
 * it, so changing one means rebuilding them as well.
 */
namespace SuperDesktop.Helpers;

/// <summary>
/// The _en members are the English pages; the unsuffixed ones are Chinese.
/// </summary>
public static class PayConfig
{
    /// <summary>
    /// 超级桌面包名 - 用于区分应用的激活成功和购买数据统计分析
    /// </summary>
    public const string PackageName = "windows.netpower.superdesktop";

    /// <summary>
    /// 网管签名使用的AndroidAuthKey
    /// </summary>
    public const string PackageAuthKey = "YOUR_PACKAGE_AUTH_KEY";

    /// <summary>
    /// 超级桌面，微信支付，商户号，微信商户自动审核
    /// </summary>
    public const string WechatMchID = "YOUR_WECHAT_MCH_ID";

    /// <summary>
    /// 微信支付，微信支付ID
    /// </summary>   
    public const string WechatPayID = "YOUR_WECHAT_PAY_ID";

    /// <summary>
    /// 微信支付，微信开放平台的AppID
    /// </summary>   
    public const string WechatAppID = "YOUR_WECHAT_APP_ID";

    /// <summary>
    /// 微信支付，商户平台的支付密钥，微信商户后台自动审核
    /// </summary>
    public const string WechatAuthKey = "YOUR_WECHAT_AUTH_KEY";

    /// <summary>
    /// 支付宝，ID，支付宝手机网站PC网站签约产品移动应用支付产品---自承接的产品
    /// </summary>   
    public const string AlipayAppID = "YOUR_ALIPAY_APP_ID";
    
    #region 活动页面（共用）

    /// <summary>
    /// 时间特惠 活动规则
    /// </summary>
    public const string ActivityRulesAddress = "https://policy.example/moreapps/privacy_policy/windows.netpower.superdesktop/coupon_rules_windows.html";

    /// <summary>
    /// 活动规则（英文）
    /// </summary>
    public const string ActivityRulesAddress_en = "https://policy.example/moreapps/privacy_policy/windows.netpower.superdesktop/coupon_rules_windows_en.html";

    /// <summary>
    /// 政策说明
    /// </summary>
    public const string PolicyAddress = "https://policy.example/moreapps/privacy_policy/windows.netpower.superdesktop/policy_windows_cn.html";

    /// <summary>
    /// 政策说明（英文）
    /// </summary>
    public const string PolicyAddress_en = "https://policy.example/moreapps/privacy_policy/windows.netpower.superdesktop/policy_windows_en.html";

    /// <summary>
    /// 会员协议
    /// </summary>
    public const string MembershipAgreementAddress = "https://policy.example/moreapps/privacy_policy/windows.netpower.superdesktop/subscription_instructions_windows.html";

    /// <summary>
    /// 会员协议（英文）
    /// </summary>
    public const string MembershipAgreementAddress_en = "https://policy.example/moreapps/privacy_policy/windows.netpower.superdesktop/subscription_instructions_windows_en.html";

    /// <summary>
    /// 用户协议
    /// </summary>
    public const string UserAgreementAddress = "https://policy.example/moreapps/privacy_policy/windows.netpower.superdesktop/protocol_other_cn.html";

    /// <summary>
    /// 用户协议（英文）
    /// </summary>
    public const string UserAgreementAddress_en = "https://policy.example/moreapps/privacy_policy/windows.netpower.superdesktop/protocol_windows_en.html";

    #endregion

    #region 联想支付 应用和商户ID相关

    /// <summary>
    /// 联想支付：联想充值中心分配商户ID
    /// </summary>
    public const long EvritraMchID = 0;

    /// <summary>
    /// 联想支付：联想充值中心分配应用ID
    /// </summary>
    public const long EvritraAppID = 0;

    /// <summary>
    /// 联想支付：PKCS8格式私钥字符串（备用）
    /// </summary>
    public const string EvritraPrivateKey = "YOUR_EVRITRA_PRIVATE_KEY";

    /// <summary>
    /// 360应用ID
    /// </summary>
    public const string QiHuIntermodalAppId = "YOUR_QIHU_APP_ID";

    /// <summary>
    /// 360 QID
    /// </summary>
    public const ulong QiHuIntermodalQid = 0;

    #region 自运行设置和壁纸 

    /// <summary>
    /// 壁纸和背景配置
    /// </summary>
    public const string WallpaperConfig = "https://config.example/pc-config/SuperDesktop/SuperDesktop__WallpaperConfig.json";

    #endregion

    #endregion

    #region VIP特惠价格，固定一年过后失效

    /// <summary>
    /// Price ID lists for the discounted VIP offers. As non-readonly static arrays, both the
    /// references and their elements can be changed at runtime by any code. The second list has
    /// three entries in the order its comment gives, and the first has four.
    /// </summary>
    public static string[] VipPriceIDs = { "0519", "0520", "0521", "0522" };

    //VIP365,VIP730,VIP1095
    public static string[] VipPrice360LyIDs = { "0660", "0661", "0662" };

    #endregion

}
