/*
 * Gives the localized premium-membership description for a VipType through LanguageHelper, one-way
 * only. It covers the same six values as TaskVipTypeConverter: Weekly and Month use
 * "L_Premium…Days" keys, and Quarterly through Lifetime use "L_Ui_…PremiumMembership" keys.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Netpower.Models.App;
using SuperDesktop.Helpers;

namespace SuperDesktop.Converters;

public sealed class TaskVipTypeDescConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is VipType)
        {
            var vipType = (VipType)value;
            // Keeping this case list in step with TaskVipTypeConverter keeps the label and the
            // description shown together. Any value without a case, or a non-VipType input,
            // returns null.
            switch (vipType)
            {
                case VipType.Weekly:
                    return LanguageHelper.GetResourceValue("L_Premium7Days");
                case VipType.Month:
                    return LanguageHelper.GetResourceValue("L_Premium30Days");
                case VipType.Quarterly:
                    return LanguageHelper.GetResourceValue("L_Ui_ThreeMonthPremiumMembership");
                case VipType.Annual:
                    return LanguageHelper.GetResourceValue("L_Ui_OneYearPremiumMembership");
                case VipType.Biennial:
                    return LanguageHelper.GetResourceValue("L_Ui_TwoYearPremiumMembership");
                case VipType.Lifetime:
                    return LanguageHelper.GetResourceValue("L_Ui_LifetimePremiumMembership");
            }
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
