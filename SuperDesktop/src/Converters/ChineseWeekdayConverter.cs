/*
 * Turns a bound DateTime into a localized weekday name looked up through LanguageHelper, with an
 * optional "Today" label for the current date. The lookup is one-way only, so ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SuperDesktop.Helpers;

namespace SuperDesktop.Converters;

public sealed class ChineseWeekdayConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is DateTime)
        {
            var dateValue = (DateTime)value;
            // The "Today" label needs both conditions: the date must equal midnight of the current
            // day, so a value carrying a time of day never matches, and the parameter must be
            // exactly "ShowToday" (case-sensitive, ordinal).
            if (dateValue == DateTime.Now.Date && parameter is string && (string)parameter == "ShowToday")
                return LanguageHelper.GetResourceValue("Today");
            // DayOfWeek has seven values and each has a case, so any DateTime returns from here;
            // only a non-DateTime input reaches the null below.
            switch (dateValue.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return LanguageHelper.GetResourceValue("Monday");
                case DayOfWeek.Tuesday:
                    return LanguageHelper.GetResourceValue("Tuesday");
                case DayOfWeek.Wednesday:
                    return LanguageHelper.GetResourceValue("Wednesday");
                case DayOfWeek.Thursday:
                    return LanguageHelper.GetResourceValue("Thursday");
                case DayOfWeek.Friday:
                    return LanguageHelper.GetResourceValue("Friday");
                case DayOfWeek.Saturday:
                    return LanguageHelper.GetResourceValue("Saturday");
                case DayOfWeek.Sunday:
                    return LanguageHelper.GetResourceValue("Sunday");
            }
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
