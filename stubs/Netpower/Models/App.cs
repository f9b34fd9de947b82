// Stands in for the maker's app models (Netpower.Models.App): channels, VIP, pay and account
// kinds, the signed-in user and goods. A user made here is signed out and not VIP.
using System;
using System.ComponentModel;
using Netpower.UI.Mvvm;

namespace Netpower.Models.App
{
    public enum PublishPlatform
    {
        Default, AmazonStore, BJ, BilibiliStore, BrivoRix, BrivoRix2, BrivoRix3, Common, CommunityEdition, Debug,
        EvritraIntermodal, EvritraRd, EvritraStore, EvritraStore3rd, EvritraStoreChinaPack, EvritraStoreEn, FangWei, Formal,
        Global, HutuMediaPc, IntlEvritraX30, JingCaiPc360, JingCaiPcEvritra, Jingcai, KR, KR2, LZXS, Microsoft, MicrosoftAmd64,
        MicrosoftArm64, MicrosoftPaid, MicrosoftStore, MicrosoftStorePack, MicrosoftX64, MicrosoftX86, MikumikuPack, Net360,
        Net360Engine, Netpower, NetpowerToolboxPc, Official, QHSE, QHYX, QQ, Qh360Store, QihuIntermodal, QihuandLenVo, SD_AI,
        SEMAndEvritra, SEMIntermodal, SmzdmToolboxPc, Store, SuperDesktop, SuperDesktopMicrosoftBeta, SuperDesktopStore, TG,
        Temu, TencentStore, UnionPaySdk, WallPaperQL, WallPaperQL_UNSTABLE, Windows, WxOfficial, WxOfficialYSG, ZB, ZBHY2,
        ZBHY3, ZBHYHW, ZBXC, ZBXCHW, _360, evritra, featurephone, featurephoneYSG, qhjoinvip,
        MainlandDesktop, TorrentDesktop, HKMicrosoftStoreStarter, HKGooglePlayStarter, MainlandSuperDesktop,
        Temu奇安信, 大街网, 奇安信360, 巨魔, 电器交易, 联合360
    }

    public enum VipType
    {
        Free, Normal, SevenDay, Weekly, Month, Monthly, Quarterly, ThreeMonths, Year, Annual, AllYearVIP, NewYearly, Biennial,
        TwoYear, Lifetime, NewPermanent, AiSingleStreamLifetimeVip, 全部功能, 周年VIP, 月度, 终身VIP
    }

    public enum PayType { Alipay, WeChat, Microsoft, WinStore, WxMobileWithholding }

    public enum AccountType { None, Evritra, EvritraDevice, NetpowerDevice, Velvirex }

    /// <summary>The signed-in user; a new one is a signed-out, non-VIP user.</summary>
    public class User : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        public string Id { get; set; }
        public string Avatar { get; set; }
        public AccountType AccountType { get; set; }
        public string VipDeviceUserId { get; set; }
        /// <summary>
        /// Only the maker's account server can grant VIP, and this stand-in has none: a value the
        /// program assigns here (its developer button does) is dropped, so IsVip stays false.
        /// </summary>
        public bool IsVip { get => false; set { } }
        public bool IsPermanentVip { get; private set; }
        public VipType VipType { get; private set; }
        /// <summary>Dropped on assignment like IsVip: no VIP time is granted without the server.</summary>
        public DateTime VipExpiredTime { get => default; set { } }

        public void OnPropertyChanging(string propertyName)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>One product of a goods list.</summary>
    public class GoodsInfo : UIVm
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string OrgName { get; set; }
        public string Desc1 { get; set; }
        public string Desc2 { get; set; }
        public string FunctionId { get; set; }
        public string FormattedPrice { get; set; }
        public VipType VipType { get; set; }
        public decimal Price { get; set; }
        public decimal OrgPrice { get; set; }
        public string Unit { get; set; }
        public bool Recommended { get; set; }
    }

    public static class PublishPlatformEx
    {
        /// <summary>Suffix of the pay channel; no pay channel is set up, so empty.</summary>
        public static string GetPaymentSuffix(PublishPlatform platform) => string.Empty;
    }

    public class AppInfo
    {
        public string AppIcon { get; set; }
        public string AppName { get; set; }
        public string Version { get; set; }
        public string Package { get; set; }
        public PublishPlatform Platform { get; set; }
        public string NetpowerApiKey { get; set; }
        /// <summary>First launch time in Unix milliseconds; 0 when not recorded.</summary>
        public long FirstLaunch { get; set; }
        public string BuildEvent { get; set; }
    }
}
