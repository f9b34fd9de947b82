/*
 * Builds a per-day price remark from a VipType and an original price given as two multi-binding
 * values. Lifetime gets a fixed remark from LunisolarTimeHelper, and the timed types get the
 * average formatted into the "L_Ui_OnlyCNYDay" resource string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Netpower.Models.App;
using SuperDesktop.Helpers;

namespace SuperDesktop.Converters;

public sealed class VipPriceRemarkConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values != null && values.Length == 2)
        {
            // An unresolved binding gives null here, before the unboxing casts below.
            if (values.Any(x => x == DependencyProperty.UnsetValue)) return null;

            // These are direct unboxing casts, so values[0] must be a boxed VipType and values[1]
            // a boxed decimal. Any other type throws InvalidCastException.
            var vipType = (VipType)values[0];
            var orgPrice = (decimal)values[1];

            // The price is converted to double, divided by the day count and rounded to two places
            // with Math.Round's default to-even rule. For example, 199 quarterly gives 199 / 92 =
            // 2.163… → 2.16, and 49 weekly gives 7.
            double avg = 0;
            switch (vipType)
            {
                case VipType.Weekly:
                    avg = Math.Round((double)orgPrice / 7, 2);
                    break;
                case VipType.Month:
                    avg = Math.Round((double)orgPrice / 31, 2);
                    break;
                case VipType.Quarterly:
                    avg = Math.Round((double)orgPrice / 92, 2);
                    break;
                case VipType.Annual:
                    avg = Math.Round((double)orgPrice / 366, 2);
                    break;
                case VipType.Lifetime:
                    return LunisolarTimeHelper.GetPermanentRemark();
                // Biennial and any other type without a day count return null, so no remark is
                // shown.
                default:
                    return null;
            }

            return string.Format(LanguageHelper.GetResourceValue("L_Ui_OnlyCNYDay"), avg);
        }
        return null;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
