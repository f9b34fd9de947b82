using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Switches the UI language by swapping the merged resource dictionary whose source contains
    /// "Lang_".
    /// </summary>
    public partial class LanguageHelper
    {
        /// <summary>
        /// 从多语言配置文件中获取值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetResourceValue(string key)
        {
            // Looks through the whole application resource tree, so the value follows the
            // currently merged language dictionary.
            var obj = Application.Current.Resources[key];
            // Returns null for a missing key instead of throwing.
            return null != obj ? obj.ToString() : null;
        }
    }
}
