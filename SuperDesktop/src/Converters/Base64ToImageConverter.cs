/*
 * Supplies the image shown as the user avatar. A bound bool decides whether the account's own
 * avatar may be used at all. The running app's platform can force the bundled default header
 * picture. Otherwise the user's Avatar string is decoded through ImageHelper.Base64ToImageSource.
 * Every other path, including any exception, returns the same bundled header.png pack URI.
 */
using Netpower.AppBase;
using Netpower.Models.App;
using SuperDesktop.Helpers;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SuperDesktop.Converters
{
    public class Base64ToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that is not a boxed bool throws here and is caught below, so the default
                // header is shown.
                bool showAvatar = (bool)value;
                if (showAvatar)
                {
                    switch (AppManager.Current.AppInfo.Platform)
                    {
                        case PublishPlatform.Common:
                        case PublishPlatform.HutuMediaPc:
                        case PublishPlatform.NetpowerToolboxPc:
                        case PublishPlatform.SmzdmToolboxPc:
                        case PublishPlatform.Jingcai:
                            return ImageHelper.GetBitImageSource("pack://application:,,,/SuperDesktop;component/Images/UserInfo/header.png");
                        default:
                            // Platforms not listed above use the account's avatar. An empty or
                            // null Avatar falls back to the default picture, and a null Account or
                            // User throws into the catch.
                            if (string.IsNullOrEmpty(AppManager.Current.Account.User.Avatar))
                            {
                                return ImageHelper.GetBitImageSource("pack://application:,,,/SuperDesktop;component/Images/UserInfo/header.png");
                            }
                            else
                            {
                                return ImageHelper.Base64ToImageSource(AppManager.Current.Account.User.Avatar);
                            }
                    }

                }
                else
                {
                    return ImageHelper.GetBitImageSource("pack://application:,,,/SuperDesktop;component/Images/UserInfo/header.png");
                }
            }
            catch (Exception)
            {
                return ImageHelper.GetBitImageSource("pack://application:,,,/SuperDesktop;component/Images/UserInfo/header.png");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back-conversion is not supported, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
