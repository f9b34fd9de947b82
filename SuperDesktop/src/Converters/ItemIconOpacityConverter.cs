/*
 * Picks a dimmed opacity for an item icon from two boolean flags in a multi-binding; either flag
 * true gives 0.4.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SuperDesktop.Converters;

public sealed class ItemIconOpacityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Both inputs must be present and resolved. Otherwise, or when neither flag is true,
        // UnsetValue is returned so the binding falls back to its FallbackValue or the property's
        // default.
        if (values != null && values.Length == 2 && !values.Any(x => x == DependencyProperty.UnsetValue))
        {
            if (values[0] is bool && (bool)values[0]) return 0.4;
            if (values[1] is bool && (bool)values[1]) return 0.4;
        }
        return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
