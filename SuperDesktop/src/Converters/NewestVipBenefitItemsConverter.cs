/*
 * Supplies the benefit list for a VipType by asking the second multi-binding value, normally a
 * view model, for it by reflection. A missing VipType gives null. A missing context, method or
 * result gives an empty NewestVipBenefitItem array, so an items list always has something to bind
 * to.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using Netpower.Models.App;

namespace SuperDesktop.Converters;

public class NewestVipBenefitItemsConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length < 1 || values[0] is not VipType vipType)
        {
            return null;
        }

        var dataContext = values.Length > 1 ? values[1] : null;
        return TryGetItemsFromViewModel(dataContext, vipType) ?? Array.Empty<NewestVipBenefitItem>();
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Looks up an instance method named GetBenefitItems, public or not, taking exactly one
    /// VipType. The result is returned untyped, so the caller's element type is not checked. An
    /// exception thrown inside the method comes out of Invoke wrapped in a
    /// TargetInvocationException.
    /// </summary>
    private static object TryGetItemsFromViewModel(object dataContext, VipType vipType)
    {
        if (dataContext == null || dataContext == DependencyProperty.UnsetValue)
        {
            return null;
        }

        var method = dataContext
            .GetType()
            .GetMethod(
                "GetBenefitItems",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new[] { typeof(VipType) },
                null);

        return method?.Invoke(dataContext, new object[] { vipType });
    }
}

/// <summary>
/// Plain data for one benefit row: an icon path and its display text.
/// </summary>
public class NewestVipBenefitItem
{
    public string IconPath { get; set; }

    public string Text { get; set; }
}
