/*
 * Decides whether an element is visible from the running app's publish platform: the platforms
 * listed in the switch collapse the element, and every other platform shows it.
 */
using Netpower.AppBase;
using Netpower.Models.App;
using System;
using System.Windows;
using System.Windows.Data;

namespace SuperDesktop.Converters
{
    class IsQihuEvritraVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The bound value must cast to PublishPlatform or the catch collapses the element.
                // The visibility returned comes from AppManager.Current.AppInfo.Platform, not from
                // this value.
                PublishPlatform valuePlatform = (PublishPlatform)value;
                switch (AppManager.Current.AppInfo.Platform)
                {
                    case PublishPlatform.Common:
                    case PublishPlatform.HutuMediaPc:
                    case PublishPlatform.JingCaiPc360:
                    case PublishPlatform.JingCaiPcEvritra:
                    case PublishPlatform.NetpowerToolboxPc:
                    case PublishPlatform.SmzdmToolboxPc:
                    case PublishPlatform.Jingcai:
                        return Visibility.Collapsed;
                    default:
                        return Visibility.Visible;
                }
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Back-conversion is not supported, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
