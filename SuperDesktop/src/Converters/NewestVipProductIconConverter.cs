/*
 * Maps a VipType to a pack URI string for its product icon under the NewVipWindow image folder.
 * The result is a string, so the target property must accept or convert a URI string.
 */
using System;
using System.Globalization;
using Netpower.Models.App;

namespace SuperDesktop.Converters;

public class NewestVipProductIconConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// %20 in the file names below encodes the spaces in the actual resource file names.
    /// </summary>
    private const string ResourceRoot = "pack://application:,,,/SuperDesktop;component/Images/NewVipWindow/";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not VipType vipType)
        {
            return null;
        }

        // Only Lifetime and Annual have their own icons; every other VipType, including Month,
        // gets the Free image.
        return vipType switch
        {
            VipType.Lifetime => $"{ResourceRoot}Lifetime%20subscription@2x.png",
            VipType.Annual => $"{ResourceRoot}Annual%20subscription@2x.png",
            _ => $"{ResourceRoot}Free@2x.png"
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
