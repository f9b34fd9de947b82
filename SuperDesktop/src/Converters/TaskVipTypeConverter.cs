/*
 * Gives the localized duration label for a VipType through LanguageHelper, one-way only. It covers
 * Weekly, Month, Quarterly, Annual, Biennial and Lifetime. The first two use "L_Membership…Days"
 * keys and the rest use "L_Ui_…" keys. It pairs with TaskVipTypeDescConverter, which maps the same
 * six values to longer premium-membership texts.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Netpower.Models.App;
using SuperDesktop.Helpers;

namespace SuperDesktop.Converters;

public sealed class TaskVipTypeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is VipType)
        {
            var vipType = (VipType)value;
            // Any VipType outside the six cases, or a non-VipType value, returns null, which a
            // text binding shows as empty.
            switch (vipType)
            {
                case VipType.Weekly:
                    return LanguageHelper.GetResourceValue("L_Membership7Days");
                case VipType.Month:
                    return LanguageHelper.GetResourceValue("L_Membership30Days");
                case VipType.Quarterly:
                    return LanguageHelper.GetResourceValue("L_Ui_ThreeMonths");
                case VipType.Annual:
                    return LanguageHelper.GetResourceValue("L_Ui_OneYear");
                case VipType.Biennial:
                    return LanguageHelper.GetResourceValue("L_Ui_TwoYears");
                case VipType.Lifetime:
                    return LanguageHelper.GetResourceValue("L_Ui_Lifetime");
            }
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
