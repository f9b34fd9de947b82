/*
 * Builds the membership purchase page. It loads three store products, gives each a localized name
 * and a per-day price line, lists every product except the monthly one from highest to lowest
 * price, and appends a free tier. It then selects the first entry, which is the highest-priced
 * product. GetBenefitItems gives the benefit rows for a tier, each with an enabled or disabled
 * icon. Every text comes from the language resources, with a built-in fallback when the key
 * returns null.
 */
using GalaSoft.MvvmLight.Command;
using Netpower.AppBase;
using Netpower.AppBase.Pay;
using Netpower.Models.App;
using Netpower.UI.WPF.Controls;
using SuperDesktop.Helpers;
using SuperDesktop.Converters;
using SuperDesktop.Mvvm;
using SuperDesktop.Properties;
using SuperDesktop.Views;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SuperDesktop.ViewModels;

internal class NewMicrosoftVipViewModel : MicrosoftVipViewModel
{
    private const string ImageRoot = "pack://application:,,,/SuperDesktop;component/Images/NewMicrsoftVipWindow/";
    private const string EnabledBenefitIcon = ImageRoot + "vip_qy_gou@2x.png";
    private const string DisabledBenefitIcon = ImageRoot + "vip_qy_cha@2x.png";

    protected override async Task LoadGoodsAsync()
    {
        try
        {
            // The finally block resets this flag even when the store call throws.
            IsGoodsLoading = true;
            GoodsInfo[] products = await AppManager.Current.Payment.GetGoodsByIdsAsync(new[] { "YOUR_STORE_PRODUCT_ID_1", "YOUR_STORE_PRODUCT_ID_2", "YOUR_STORE_PRODUCT_ID_3" });

            // When the store returns null, the existing collection and selection stay unchanged.
            if (products != null)
            {
                await ModifyGoods(products, false, 10m);

                foreach (GoodsInfo item in products)
                {
                    ApplyDisplayText(item);
                }

                GoodsCollection?.Clear();
                // Monthly products still receive display text above but are left off the list;
                // sorting by descending price puts the most expensive plan first.
                foreach (GoodsInfo item in products
                    .Where(t => t.VipType != VipType.Monthly)
                    .OrderByDescending(t => t.Price))
                {
                    GoodsCollection?.Add(item);
                }
                // The free tier is always last, because its price is zero.
                GoodsCollection?.Add(CreateFreeGoods(products));

                SelectGoods(GoodsCollection?.FirstOrDefault());
            }
        }
        catch (System.Exception ex)
        {
            // Failures are only logged, so the page keeps whatever goods it had before.
            Netpower.Common.NetpowerDev.Logger.Debug(ex.Message, "Debug");
        }
        finally
        {
            IsGoodsLoading = false;
        }
    }

    /// <summary>
    /// Each call builds a new array. Paid tiers get six rows, all enabled. Normal and any other
    /// type get five rows: only the first is enabled, and the rest show the disabled icon to mark
    /// paid-only features.
    /// </summary>
    internal IReadOnlyList<NewestVipBenefitItem> GetBenefitItems(VipType vipType)
    {
        return vipType switch
        {
            VipType.Lifetime => new[]
            {
                Benefit("NewMicrosoftVipBenefitCustomDesktop", true, "定制化桌面整理"),
                Benefit("NewMicrosoftVipBenefitHdWallpaper", true, "无限高清壁纸"),
                Benefit("NewMicrosoftVipBenefitLiveWallpaper", true, "应用高清动态壁纸"),
                Benefit("NewMicrosoftVipBenefitLocalWallpaper", true, "自定义本地壁纸"),
                Benefit("NewMicrosoftVipBenefitAiAssistant", true, "个人AI助手"),
                Benefit("NewMicrosoftVipBenefitLifetime", true, "终身会员权益")
            },
            VipType.Annual => new[]
            {
                Benefit("NewMicrosoftVipBenefitCustomDesktop", true, "定制化桌面整理"),
                Benefit("NewMicrosoftVipBenefitHdWallpaper", true, "无限高清壁纸"),
                Benefit("NewMicrosoftVipBenefitLiveWallpaper", true, "应用高清动态壁纸"),
                Benefit("NewMicrosoftVipBenefitLocalWallpaper", true, "自定义本地壁纸"),
                Benefit("NewMicrosoftVipBenefitAiAssistant", true, "个人AI助手"),
                Benefit("NewMicrosoftVipBenefitAnnual", true, "一年会员权益")
            },
            VipType.Quarterly => new[]
            {
                Benefit("NewMicrosoftVipBenefitHdWallpaper", true, "无限高清壁纸"),
                Benefit("NewMicrosoftVipBenefitTheme", true, "桌面主题定制"),
                Benefit("NewMicrosoftVipBenefitWallpaperUpload", true, "自定义壁纸上传"),
                Benefit("NewMicrosoftVipBenefitAdFree", true, "去除广告干扰"),
                Benefit("NewMicrosoftVipBenefitQuarterly", true, "三个月会员权益"),
                Benefit("NewMicrosoftVipBenefitSupport", true, "专属客服支持")
            },
            VipType.Monthly => new[]
            {
                Benefit("NewMicrosoftVipBenefitHdWallpaper", true, "无限高清壁纸"),
                Benefit("NewMicrosoftVipBenefitTheme", true, "桌面主题定制"),
                Benefit("NewMicrosoftVipBenefitWallpaperUpload", true, "自定义壁纸上传"),
                Benefit("NewMicrosoftVipBenefitAdFree", true, "去除广告干扰"),
                Benefit("NewMicrosoftVipBenefitMonthly", true, "一个月会员权益"),
                Benefit("NewMicrosoftVipBenefitSupport", true, "专属客服支持")
            },
            _ => new[]
            {
                Benefit("NewMicrosoftVipBenefitBasicDesktop", true, "常规桌面整理"),
                Benefit("NewMicrosoftVipBenefitHdWallpaper", false, "无限高清壁纸"),
                Benefit("NewMicrosoftVipBenefitLiveWallpaper", false, "应用高清动态壁纸"),
                Benefit("NewMicrosoftVipBenefitLocalWallpaper", false, "自定义本地壁纸"),
                Benefit("NewMicrosoftVipBenefitAiAssistant", false, "个人AI助手")
            }
        };
    }

    /// <summary>
    /// Name and OrgName are set to the same text. Desc1 is filled only when it is blank, so a
    /// description from the store takes precedence. Types without a case here are left unchanged.
    /// </summary>
    private static void ApplyDisplayText(GoodsInfo? info)
    {
        if (info == null) return;

        switch (info.VipType)
        {
            case VipType.Lifetime:
                info.Name = Text("NewMicrosoftVipPermanentName", "终身会员");
                info.OrgName = info.Name;
                if (string.IsNullOrWhiteSpace(info.Desc1)) info.Desc1 = Text("NewMicrosoftVipLifetimeDeal", "终身特惠");
                break;
            case VipType.Annual:
                info.Name = Text("L_AnnualMember", "年度会员");
                info.OrgName = info.Name;
                // Annual, quarterly and monthly prices are divided by 366, 92 and 31 days
                // respectively.
                if (string.IsNullOrWhiteSpace(info.Desc1)) info.Desc1 = GetDailyPriceText(info, 366);
                break;
            case VipType.Quarterly:
                info.Name = Text("L_QuarterlyMembership", "季度会员");
                info.OrgName = info.Name;
                if (string.IsNullOrWhiteSpace(info.Desc1)) info.Desc1 = GetDailyPriceText(info, 92);
                break;
            case VipType.Monthly:
                info.Name = Text("L_MonthlyMembership", "月度会员");
                info.OrgName = info.Name;
                if (string.IsNullOrWhiteSpace(info.Desc1)) info.Desc1 = GetDailyPriceText(info, 31);
                break;
        }
    }

    private static string GetDailyPriceText(GoodsInfo info, int days)
    {
        // Price is divided by the day count and rounded to two places with decimal's default
        // rounding, to nearest even. For example, 10 over 92 days is about 0.1087, which becomes
        // 0.11, shown with its unit as $0.11.
        string dailyPrice = $"{info.Unit}{(System.Math.Round(info.Price / days, 2)):F2}";
        string format = Text("Only", "仅需{0}/天");
        // The resource text must contain a {0} placeholder for the price.
        return string.Format(format, dailyPrice);
    }

    private static GoodsInfo CreateFreeGoods(IEnumerable<GoodsInfo> products)
    {
        // Uses the lifetime product's currency unit so the free tier matches the other rows, and
        // falls back to "$" when there is no lifetime product.
        string unit = products?.FirstOrDefault(t => t.VipType == VipType.Lifetime)?.Unit ?? "$";
        return new GoodsInfo
        {
            Id = string.Empty,
            FunctionId = string.Empty,
            Name = Text("NewMicrosoftVipFreeName", "普通会员"),
            OrgName = Text("NewMicrosoftVipFreeName", "普通会员"),
            Desc1 = Text("NewMicrosoftVipFreeDesc", "免费使用"),
            Price = decimal.Zero,
            OrgPrice = decimal.Zero,
            FormattedPrice = "0",
            Unit = unit,
            Recommended = false,
            VipType = VipType.Normal,
        };
    }

    private static NewestVipBenefitItem Benefit(string key, bool enabled, string fallback)
    {
        return new NewestVipBenefitItem
        {
            IconPath = enabled ? EnabledBenefitIcon : DisabledBenefitIcon,
            Text = Text(key, fallback)
        };
    }

    private static string Text(string key, string fallback)
    {
        // Only a null lookup falls back to the default; any other returned value is used as it is.
        return LanguageHelper.GetResourceValue(key) ?? fallback;
    }
}
