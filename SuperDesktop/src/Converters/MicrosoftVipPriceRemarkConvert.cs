/*
 * Builds a price remark string for a GoodsInfo from its VipType: a fixed resource text for
 * lifetime, or a per-day average formatted into an application resource string for annual and
 * monthly.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Netpower.Models.App;

namespace SuperDesktop.Converters;

[ValueConversion(typeof(GoodsInfo), typeof(string))]
public class MicrosoftVipPriceRemarkConvert : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is GoodsInfo goodsInfo)
        {
            // The average is decimal division rounded to two places, with Math.Round's default
            // to-even rule at midpoints. For example, OrgPrice 99 annual gives 99 / 366 = 0.2704…
            // → 0.27, and 30 monthly gives 30 / 31 = 0.9677… → 0.97.
            decimal avg = 0;
            switch (goodsInfo.VipType)
            {
                case VipType.Lifetime:
                    // The resource indexer is used directly, so the key must exist in
                    // Application.Current.Resources or ToString fails on a null entry.
                    return System.Windows.Application.Current.Resources["PreferentialTreatment"].ToString();
                case VipType.Annual:
                    avg = Math.Round(goodsInfo.OrgPrice / 366, 2);
                    // goodsInfo.Unit + avg is evaluated first and passed as the single format
                    // argument.
                    return string.Format(System.Windows.Application.Current.Resources["Only"].ToString(),
                        goodsInfo.Unit + avg);
                case VipType.Month:
                    avg = Math.Round(goodsInfo.OrgPrice / 31, 2);
                    return string.Format(System.Windows.Application.Current.Resources["UnitPrice"].ToString(),
                        goodsInfo.Unit + avg);
            }
        }

        // Reached for any VipType other than the three handled above, and for a non-GoodsInfo
        // value.
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
