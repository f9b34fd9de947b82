/*
 * Describes rules for arranging desktop items: each rule pairs a RuleType with a set of file
 * extensions (Keywords) and a target desktop shell view. Static presets are built from the
 * extension arrays. DefaultGroupRules lists the presets in display order, and KnownExtensions
 * joins every preset's extensions into one sequence. Setting Keywords also raises change
 * notifications for the two display strings derived from it, ShowKeywords and FullKeywords.
 * TargetView falls back to the main box when unset, and each instance clears its own choice when
 * that view leaves the main view model's shell list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using SuperDesktop.Properties;

namespace SuperDesktop.ViewModels
{
    public sealed class ArrangeRuleViewModel : ViewModelBase
    {
        /// <summary>
        /// These arrays must stay declared above the presets. Static initializers run in textual
        /// order, so moving them below would leave the presets' Keywords null.
        /// </summary>
        private static readonly string[] ShortcutExtensions = [".lnk", ".url"];
        private static readonly string[] DocumentExtensions = [".doc", ".docx", ".pdf", ".txt", ".rtf", ".odt", ".html", ".htm", ".xml", ".csv", ".xls", ".xlsx", ".ppt", ".pptx", ".odp", ".ods", ".pub", ".epub", ".mobi", ".markdown", ".md", ".tex", ".log", ".json", ".yaml", ".ini", ".cfg", ".sql", ".dbf", ".dxf", ".dwg", ".indd", ".pages", ".cs", ".cpp", ".vbs", ".bat"];
        private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tiff", ".svg", ".webp", ".ico", ".psd", ".ai", ".eps", ".raw", ".wmf", ".exif", ".jp2", ".jxr", ".heic", ".hdr", ".dng", ".pnm", ".pcx", ".tga", ".xbm", ".xpm", ".ppm", ".pbm", ".mng", ".3fr", ".arw", ".cr2", ".cr3", ".crw", ".dcr", ".dng", ".erf", ".mrw", ".nef", ".orf", ".pef", ".rw2", ".sr2", ".srw", ".x3f", ".svgz", ".skp"];
        private static readonly string[] VideoExtensions = [".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v", ".3gp", ".mpeg", ".mpg", ".ts", ".vob", ".rm", ".rmvb", ".swf", ".asf", ".m2ts", ".mpg2", ".mpg4", ".divx", ".xvid", ".mxf", ".ogv", ".mpv", ".qt", ".f4v", ".h264", ".hevc", ".vp9"];
        private static readonly string[] AudioExtensions = [".mp3", ".wav", ".flac", ".aac", ".ogg", ".wma", ".m4a", ".ape", ".alac", ".amr", ".aiff", ".mid", ".midi", ".opus", ".ra", ".mka", ".ac3", ".dts", ".mpc", ".pcm", ".spx", ".m3u", ".pls", ".asx"];
        private static readonly string[] CompressedExtensions = [".zip", ".rar", ".7z", ".tar", ".wim", ".bz2", ".gz", ".xz", ".apfs", ".ar", ".arj", ".cab", ".cpio", ".cramfs", ".dmg", ".ext", ".fat", ".gpt", ".hfs", ".ihex", ".iso", ".lzh", ".lzma", ".mbr", ".nsis", ".ntfs", ".qcow2", ".rpm", ".squashfs", ".udf", ".uefi", ".vdi", ".vhd", ".vhdx", ".vmdk", ".xar", ".z"];

        /// <summary>
        /// Folder and Other carry no Keywords, so their ShowKeywords and FullKeywords are null.
        /// Building each preset runs the constructor, which subscribes to MainViewModel.Instance,
        /// so that instance must exist when this class is first touched.
        /// </summary>
        public static ArrangeRuleViewModel Folder { get; }
            = new ArrangeRuleViewModel
            {
                RuleType = RuleType.Folder
            };

        public static ArrangeRuleViewModel Shortcut { get; }
            = new ArrangeRuleViewModel
            {
                RuleType = RuleType.Shortcut,
                Keywords = ShortcutExtensions
            };

        public static ArrangeRuleViewModel Document { get; }
            = new ArrangeRuleViewModel
            {
                RuleType = RuleType.Document,
                Keywords = DocumentExtensions
            };

        public static ArrangeRuleViewModel Image { get; }
            = new ArrangeRuleViewModel
            {
                RuleType = RuleType.Image,
                Keywords = ImageExtensions
            };

        public static ArrangeRuleViewModel Video { get; }
            = new ArrangeRuleViewModel
            {
                RuleType = RuleType.Video,
                Keywords = VideoExtensions
            };

        public static ArrangeRuleViewModel Audio { get; }
            = new ArrangeRuleViewModel
            {
                RuleType = RuleType.Audio,
                Keywords = AudioExtensions
            };

        public static ArrangeRuleViewModel Compressed { get; }
            = new ArrangeRuleViewModel
            {
                RuleType = RuleType.Compressed,
                Keywords = CompressedExtensions
            };

        public static ArrangeRuleViewModel Other { get; }
            = new ArrangeRuleViewModel
            {
                RuleType = RuleType.Other
            };

        /// <summary>
        /// This is a deferred Concat chain over the arrays, so it is walked again on every
        /// enumeration. It holds no entries for Folder or Other, which have no extensions.
        /// </summary>
        public static IEnumerable<string> KnownExtensions { get; }
            = ShortcutExtensions
                .Concat(DocumentExtensions)
                .Concat(ImageExtensions)
                .Concat(VideoExtensions)
                .Concat(AudioExtensions)
                .Concat(CompressedExtensions);

        public static IEnumerable<ArrangeRuleViewModel> DefaultGroupRules { get; }
            = [Folder, Shortcut, Document, Image, Video, Audio, Compressed, Other];

        private RuleType ruleType;
        public RuleType RuleType
        {
            get => ruleType;
            set => this.Set(nameof(RuleType), ref ruleType, value);
        }

        private IEnumerable<string> keywords;
        public IEnumerable<string> Keywords
        {
            get => keywords;
            set
            {
                this.Set(nameof(Keywords), ref keywords, value);
                RaisePropertyChanged(nameof(ShowKeywords));
                RaisePropertyChanged(nameof(FullKeywords));
            }
        }

        public string ShowKeywords
        {
            get
            {
                // Shows at most the first five extensions without their leading dot, joined by the
                // ideographic comma. For example, Shortcut's [".lnk", ".url"] gives "lnk、url".
                // Null or empty Keywords give null.
                if(Keywords?.Any() == true)
                {
                    return string.Join("、", Keywords.Take(Math.Min(5, Keywords.Count())).Select(x => x.Substring(1)));
                }
                else return null;
            }
        }

        public string FullKeywords
        {
            get
            {
                // Returns the full list only when ShowKeywords had to cut it short. Shortcut's two
                // entries give null, while Document's list gives every extension without dots.
                if (Keywords?.Count() > 5)
                    return string.Join("、", Keywords.Select(x => x.Substring(1)));
                else return null;
            }
        }

        private DesktopShellViewModel targetView;
        public DesktopShellViewModel TargetView
        {
            // The field stays null until a view is chosen, and reads then resolve to
            // MainViewModel.Instance.MainBox, so callers get the main box by default.
            get => targetView ?? MainViewModel.Instance.MainBox;
            set => this.Set(nameof(TargetView), ref targetView, value);
        }

        public ArrangeRuleViewModel()
        {
            // The handler checks the stored field, not the fallback. When the shell-view list
            // changes and no longer holds the chosen view, TargetView is reset to null so reads
            // fall back to the main box.
            MainViewModel.Instance.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.Instance.DesktopShellViews))
                {
                    if(!MainViewModel.Instance.DesktopShellViews.Contains(targetView))
                        TargetView = null;
                }
            };
        }
    }
}
