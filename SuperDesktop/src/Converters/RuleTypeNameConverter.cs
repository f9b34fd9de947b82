/*
 * Gives the localized display name for a RuleType through LanguageHelper, one-way only. Several
 * resource keys differ from the enum names: Folder uses "Directory", Image uses "Picture",
 * Compressed uses "CompressedPacket", Extensons uses "Extension" and Keywords uses "KeyWord".
 * Renaming a resource entry therefore means finding it by key here rather than by enum name.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.Converters;

public sealed class RuleTypeNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is RuleType)
        {
            var leverType = (RuleType)value;
            // A RuleType value without a case falls through to the null return, so a newly added
            // enum member shows as blank until a case and resource key are added.
            switch (leverType)
            {
                case RuleType.Folder:
                    return LanguageHelper.GetResourceValue("Directory");
                case RuleType.Shortcut:
                    return LanguageHelper.GetResourceValue("Shortcut");
                case RuleType.Document:
                    return LanguageHelper.GetResourceValue("Document");
                case RuleType.Image:
                    return LanguageHelper.GetResourceValue("Picture");
                case RuleType.Video:
                    return LanguageHelper.GetResourceValue("Video");
                case RuleType.Audio:
                    return LanguageHelper.GetResourceValue("Audio");
                case RuleType.Compressed:
                    return LanguageHelper.GetResourceValue("CompressedPacket");
                case RuleType.Other:
                    return LanguageHelper.GetResourceValue("Other");
                case RuleType.Extensons:
                    return LanguageHelper.GetResourceValue("Extension");
                case RuleType.Keywords:
                    return LanguageHelper.GetResourceValue("KeyWord");
            }
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
