using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace SuperDesktop.Helpers
{
    // SetLanguage needs App (App.Config); it stands apart so GetResourceValue builds without App.
    public partial class LanguageHelper
    {
        /// <summary>
        /// 设置当前语言
        /// </summary>
        /// <param name="code">语言代号</param>
        public static void SetLanguage(string code)
        {
            try
            {
                // The UI culture is set on the dispatcher thread, not the calling thread, so it
                // affects UI formatting even when called from elsewhere.
                Application.Current.Dispatcher.Thread.CurrentUICulture = new CultureInfo(code);
                // Only the first matching dictionary is removed; if more than one "Lang_"
                // dictionary is merged, the others stay.
                var target = Application.Current.Resources.MergedDictionaries.FirstOrDefault(t => null != t.Source && t.Source.ToString().Contains("Lang_"));
                if (target != null) Application.Current.Resources.MergedDictionaries.Remove(target);
                ResourceDictionary languageDictionary = new ResourceDictionary();
                // The code must match a Lang_<code>.xaml file in the Languages assembly, e.g.
                // "en-US" loads Lang_en-US.xaml.
                languageDictionary.Source = new Uri("pack://application:,,,/Languages;component/Langs/Lang_" + code + ".xaml", UriKind.RelativeOrAbsolute);
                Application.Current.Resources.MergedDictionaries.Add(languageDictionary);

                // Becomes null when no configured language has this ShortCode.
                App.Config.Language = App.Config.Languages.FirstOrDefault(t => t.ShortCode.Equals(code));
            }
            catch (Exception e)
            {
                // Any failure, including an unknown culture code or missing dictionary, is only
                // written to the console, which can leave the old dictionary already removed.
                System.Console.WriteLine(e);
            }
        }
    }
}
