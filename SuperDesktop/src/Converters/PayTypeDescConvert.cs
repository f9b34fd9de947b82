/*
 * Gives the localized label for a PayType; Alipay and WeChat have resource keys.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Netpower.Models.App;
using SuperDesktop.Helpers;

namespace SuperDesktop.Converters;

public class PayTypeDescConvert : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is PayType)
        {
            var payType = (PayType)value;
            // An unhandled PayType yields an empty string, while a non-PayType value yields null
            // below, so a caller can tell the two cases apart.
            var result = payType switch
            {
                PayType.Alipay => LanguageHelper.GetResourceValue("L_Pay_Alipay"),
                PayType.WeChat => LanguageHelper.GetResourceValue("L_Pay_WeChat"),
                _ => ""
            };
            return result;
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns null instead of throwing, so a two-way binding writes null back to its source.
        return null;
    }
}
