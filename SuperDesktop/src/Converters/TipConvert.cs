/*
 * Chooses one of two status images from a boolean. Any non-bool value gets the same image as true.
 */
using System.Windows.Media.Imaging;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SuperDesktop.Converters;

class TipConvert : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool)
        {
            var result = (bool)value;
            // A new BitmapImage is created on every conversion, and the relative URIs are resolved
            // by WPF against the base URI of the consuming element.
            return result ? new BitmapImage(new Uri("../Images/提交成功.png", UriKind.RelativeOrAbsolute)) : new BitmapImage(new Uri("../Images/提交失败.png", UriKind.RelativeOrAbsolute));
        }
        return new BitmapImage(new Uri("../Images/提交成功.png", UriKind.RelativeOrAbsolute));
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
