// Stands in for the maker's language list (Languages.Models): the languages the program offers,
// Simplified Chinese and English.
using System.Collections.Generic;

namespace Languages.Models
{
    public class LanguageInfo
    {
        public string Name { get; set; }
        /// <summary>Culture name, e.g. "zh-CN".</summary>
        public string ShortCode { get; set; }
    }

    public class Languages : List<LanguageInfo>
    {
        public Languages()
        {
            Add(new LanguageInfo { Name = "简体中文", ShortCode = "zh-CN" });
            Add(new LanguageInfo { Name = "English", ShortCode = "en-US" });
        }
    }
}
