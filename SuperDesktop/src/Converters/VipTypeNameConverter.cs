/*
 * Gives the localized membership-tier name for a VipType through LanguageHelper, one-way only. It
 * covers Weekly, Month, Quarterly, Annual and Lifetime; Annual maps to "L_AnnualMember" and
 * Lifetime to "L_PermanentMember".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Netpower.Models.App;
using SuperDesktop.Helpers;

namespace SuperDesktop.Converters;

public sealed class VipTypeNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is VipType)
        {
            var vipType = (VipType)value;
            // Biennial has no case here, unlike the task converters, so it returns null along with
            // any other unlisted value or non-VipType input.
            switch (vipType)
            {
                case VipType.Weekly:
                    return LanguageHelper.GetResourceValue("L_WeeklyMembership");
                case VipType.Month:
                    return LanguageHelper.GetResourceValue("L_MonthlyMembership");
                case VipType.Quarterly:
                    return LanguageHelper.GetResourceValue("L_QuarterlyMembership");
                case VipType.Annual:
                    return LanguageHelper.GetResourceValue("L_AnnualMember");
                case VipType.Lifetime:
                    return LanguageHelper.GetResourceValue("L_PermanentMember");
            }
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
