/*
 * Shows or collapses a control depending on whether the build targets the joint publishing
 * platform. The converter parameter names the control's target and the bound value is ignored.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Netpower.Models.App;
using SuperDesktop.Helpers;

namespace SuperDesktop.Converters;

public sealed class PlatformControlVisibilityConverter : IValueConverter
{
    private const string DefaultTarget = "Default";
    private const string QihuJointVipTarget = "QihuJointVIP";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A missing, blank or non-string parameter hides the control.
        if (parameter is not string target || string.IsNullOrWhiteSpace(target))
        {
            return Visibility.Collapsed;
        }

        // Read on every conversion. A change to GeneralHelper.Platform only shows up when the
        // binding is re-evaluated.
        var isJointPlatform = GeneralHelper.Platform == PublishPlatform.联合360;

        bool visible;
        // Both targets are matched case-insensitively. Any other parameter text hides the control,
        // so a misspelled target is simply never visible.
        if (string.Equals(target, QihuJointVipTarget, StringComparison.OrdinalIgnoreCase))
        {
            visible = isJointPlatform;
        }
        else if (string.Equals(target, DefaultTarget, StringComparison.OrdinalIgnoreCase))
        {
            visible = !isJointPlatform;
        }
        else
        {
            return Visibility.Collapsed;
        }

        return visible ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // DoNothing leaves the binding source unchanged on any write-back.
        return Binding.DoNothing;
    }
}
