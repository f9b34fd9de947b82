/*
 * Applies a single arithmetic step, given as the binding's ConverterParameter, to a numeric bound
 * value, and undoes that step when converting back. The parameter is scanned with the regex for
 * one operator followed by a number. Only the first such pair is used. Any parse failure, or a
 * null value or parameter, yields null instead of a number.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace SuperDesktop.Converters
{
    /// <summary>
    /// 可以在Binding期间进行必要的加减乘除计算的转换器
    /// </summary>
    public sealed class CalculatorConverter : IValueConverter
    {
        /// <summary>
        /// Group 1 captures one of + - * /, and group 2 captures an optionally negative run of
        /// digits and dots, with optional whitespace between them; for "* 2.5" the groups are "*"
        /// and "2.5".
        /// </summary>
        private const string ArithmeticParseExpression = @"([+\-*/]{1,1})\s{0,}(\-?[\d\.]+)";

        private readonly Regex arithmeticRegex = new Regex(ArithmeticParseExpression);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            return Calc(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Calc(value, parameter, true);
        }

        private object Calc(object value, object parameter, bool isBack = false)
        {
            //目前暂时只支持单文本框数字计算
            if (value is null || parameter is null) return null;

            // The bound value is parsed from its string form, so both numbers and numeric strings
            // are accepted.
            if (!double.TryParse(value.ToString(), out double input)) return null;
            var calculatorParameter = parameter.ToString();
            if (calculatorParameter.Length == 0) return null;
            var match = arithmeticRegex.Match(calculatorParameter);
            if (match is null) return null;
            if (match.Groups.Count != 3) return null;
            var arith = match.Groups[1].Value.Trim();
            // If the parameter has no match, the group text is empty, so the TryParse below fails
            // and null is returned.
            var paramNumStr = match.Groups[2].Value;
            if (!double.TryParse(paramNumStr, out double paramNum)) return null;
            // Convert applies the operator and ConvertBack applies its inverse: value 10 with
            // parameter "*2" converts to 20, and converting 20 back divides by 2 to give 10.
            switch (arith)
            {
                case "+":
                    return isBack ? input - paramNum : input + paramNum;
                case "-":
                    return isBack ? input + paramNum : input - paramNum;
                case "*":
                    return isBack ? input / paramNum : input * paramNum;
                case "/":
                    return isBack ? input * paramNum : input / paramNum;
            }
            return null;
        }
    }
}
