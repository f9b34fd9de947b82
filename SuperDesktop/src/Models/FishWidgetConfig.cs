/*
 * Persisted settings for the fish widget: start URL, two boss hot keys, default and last window
 * geometry, a topmost flag and novel reading state. Normalize repairs an instance in place. It
 * fills missing values and migrates the old Ctrl+Alt+F8/F9 hot key pair to Ctrl+1/Ctrl+2 once. It
 * also drops sizes that match two retired presets and clamps sizes, scroll offset and font size to
 * usable ranges. FishHotKeyConfig holds one key plus modifiers and formats them as text such as
 * "Ctrl+1".
 */
using Newtonsoft.Json;
using System;
using System.Windows.Input;

namespace SuperDesktop.Models
{
    public sealed class FishWidgetConfig
    {
        /// <summary>
        /// Version of the hot key defaults; Normalize runs its migration only when the stored
        /// HotKeyDefaultVersion is lower.
        /// </summary>
        private const int CurrentHotKeyDefaultVersion = 1;
        public const string DefaultAdImagePath = "pack://application:,,,/SuperDesktop;component/Resources/Images/999.png";

        public string DefaultUrl { get; set; } = "https://www.bing.com";

        /// <summary>
        /// Starts at 0 for new instances and for JSON without this field, so the first Normalize
        /// always runs the migration and then stores 1.
        /// </summary>
        public int HotKeyDefaultVersion { get; set; }

        public FishHotKeyConfig BossDisguiseHotKey { get; set; } = new FishHotKeyConfig
        {
            Key = Key.D1,
            Modifiers = ModifierKeys.Control
        };

        public FishHotKeyConfig BossCloseHotKey { get; set; } = new FishHotKeyConfig
        {
            Key = Key.D2,
            Modifiers = ModifierKeys.Control
        };

        public double DefaultWidth { get; set; } = 340;

        public double DefaultHeight { get; set; } = 375;

        public bool Topmost { get; set; } = true;

        public double? LastLeft { get; set; }

        public double? LastTop { get; set; }

        public double? LastWidth { get; set; }

        public double? LastHeight { get; set; }

        public string LastNovelPath { get; set; }

        public double LastNovelScrollOffset { get; set; }

        public void Normalize()
        {
            if (string.IsNullOrWhiteSpace(DefaultUrl))
            {
                DefaultUrl = "https://www.bing.com";
            }

            if (BossDisguiseHotKey == null)
            {
                BossDisguiseHotKey = new FishHotKeyConfig
                {
                    Key = Key.D1,
                    Modifiers = ModifierKeys.Control
                };
            }

            if (BossCloseHotKey == null)
            {
                BossCloseHotKey = new FishHotKeyConfig
                {
                    Key = Key.D2,
                    Modifiers = ModifierKeys.Control
                };
            }

            if (HotKeyDefaultVersion < CurrentHotKeyDefaultVersion)
            {
                // Only the exact old pair is replaced; if either key was changed, both are kept
                // and only the version is bumped.
                if (BossDisguiseHotKey.Matches(Key.F8, ModifierKeys.Control | ModifierKeys.Alt) &&
                    BossCloseHotKey.Matches(Key.F9, ModifierKeys.Control | ModifierKeys.Alt))
                {
                    BossDisguiseHotKey = new FishHotKeyConfig
                    {
                        Key = Key.D1,
                        Modifiers = ModifierKeys.Control
                    };
                    BossCloseHotKey = new FishHotKeyConfig
                    {
                        Key = Key.D2,
                        Modifiers = ModifierKeys.Control
                    };
                }

                HotKeyDefaultVersion = CurrentHotKeyDefaultVersion;
            }

            // Sizes within 0.1 of 960x640 or 420x720 count as old presets and return to 340x375.
            if (MatchesSize(DefaultWidth, DefaultHeight, 960, 640) ||
                MatchesSize(DefaultWidth, DefaultHeight, 420, 720))
            {
                DefaultWidth = 340;
                DefaultHeight = 375;
            }

            if (MatchesSize(LastWidth, LastHeight, 960, 640) ||
                MatchesSize(LastWidth, LastHeight, 420, 720))
            {
                LastWidth = null;
                LastHeight = null;
            }

            // Defaults are raised to at least 320 on each axis. Remembered sizes below 320 are
            // discarded instead, each axis on its own: LastWidth 300 with LastHeight 500 keeps
            // only the height.
            DefaultWidth = Math.Max(320, DefaultWidth);
            DefaultHeight = Math.Max(320, DefaultHeight);
            if (LastWidth.HasValue && LastWidth.Value < 320)
            {
                LastWidth = null;
            }
            if (LastHeight.HasValue && LastHeight.Value < 320)
            {
                LastHeight = null;
            }

            // NaN fails every comparison, so it needs its own check; an infinite or negative
            // offset is also reset to the top.
            if (LastNovelScrollOffset < 0 || double.IsNaN(LastNovelScrollOffset) || double.IsInfinity(LastNovelScrollOffset))
            {
                LastNovelScrollOffset = 0;
            }

            // The allowed font size is 12 to 32 inclusive; anything else, including NaN, falls
            // back to 16.
            if (NovelFontSize < 12 || NovelFontSize > 32 || double.IsNaN(NovelFontSize) || double.IsInfinity(NovelFontSize))
            {
                NovelFontSize = 16;
            }
        }

        private static bool MatchesSize(double width, double height, double expectedWidth, double expectedHeight)
        {
            return Math.Abs(width - expectedWidth) < 0.1 && Math.Abs(height - expectedHeight) < 0.1;
        }

        private static bool MatchesSize(double? width, double? height, double expectedWidth, double expectedHeight)
        {
            // Returns false if either value is missing, so an unset remembered size never counts
            // as a preset.
            return width.HasValue && height.HasValue && MatchesSize(width.Value, height.Value, expectedWidth, expectedHeight);
        }

        public double NovelFontSize { get; set; } = 16;
    }

    public sealed class FishHotKeyConfig
    {
        public Key Key { get; set; }

        public ModifierKeys Modifiers { get; set; }

        [JsonIgnore]
        public string Description => ToDescription(Key, Modifiers);

        public bool IsValid()
        {
            // WPF reports Key.System for keys pressed together with Alt, so neither it nor None
            // can serve as a hot key.
            return Key != Key.None && Key != Key.System;
        }

        public FishHotKeyConfig Clone()
        {
            return new FishHotKeyConfig
            {
                Key = Key,
                Modifiers = Modifiers
            };
        }

        public bool Matches(Key key, ModifierKeys modifiers)
        {
            // Modifiers must match exactly: Ctrl+Alt+F8 does not match Ctrl+F8.
            return Key == key && Modifiers == modifiers;
        }

        public static string ToDescription(Key key, ModifierKeys modifiers)
        {
            // With no key the text is empty, even when modifiers are set.
            if (key == Key.None)
            {
                return string.Empty;
            }

            var parts = new System.Collections.Generic.List<string>();
            // Modifiers are always listed in the order Ctrl, Alt, Shift, Win, before the key;
            // Control|Shift with D1 gives "Ctrl+Shift+1".
            if ((modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                parts.Add("Ctrl");
            }

            if ((modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                parts.Add("Alt");
            }

            if ((modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                parts.Add("Shift");
            }

            if ((modifiers & ModifierKeys.Windows) == ModifierKeys.Windows)
            {
                parts.Add("Win");
            }

            parts.Add(ToKeyText(key));
            return string.Join("+", parts);
        }

        private static string ToKeyText(Key key)
        {
            if (key >= Key.D0 && key <= Key.D9)
            {
                // Relies on D0 to D9 being consecutive enum values, so D7 minus D0 gives "7"; the
                // numpad branch works the same way and gives "Num7".
                return ((int)key - (int)Key.D0).ToString();
            }

            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                return "Num" + ((int)key - (int)Key.NumPad0);
            }

            // Other keys use their enum name, e.g. F8 stays "F8".
            return key.ToString();
        }
    }
}
