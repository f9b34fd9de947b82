/*
 * Edits the fish widget's settings in a modal dialog. LoadConfig first makes sure App.Config holds
 * a normalized FishWidget, then fills the form and keeps private clones of both hotkeys. Key
 * presses in the hotkey boxes replace those clones, and nothing reaches the shared config until
 * Save. Save checks the size and the hotkey pair, writes everything back and normalizes it,
 * refreshes the running widget, then persists the configuration.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.Views
{
    /// <summary>
    /// 摸鱼窗口设置窗口。
    /// </summary>
    public sealed partial class FishSettingsWindow : Window
    {
        private FishHotKeyConfig disguiseHotKey;
        private FishHotKeyConfig closeHotKey;

        /// <summary>
        /// 初始化 <see cref="FishSettingsWindow"/>。
        /// </summary>
        public FishSettingsWindow()
        {
            InitializeComponent();
            LoadConfig();
        }

        private void LoadConfig()
        {
            App.Config.FishWidget = App.Config.FishWidget ?? new FishWidgetConfig();
            App.Config.FishWidget.Normalize();
            FishWidgetConfig config = App.Config.FishWidget;
            // These are clones, so edits made in this dialog leave the stored hotkeys untouched if
            // the user cancels.
            disguiseHotKey = config.BossDisguiseHotKey.Clone();
            closeHotKey = config.BossCloseHotKey.Clone();
            defaultUrlTextBox.Text = config.DefaultUrl;
            disguiseHotKeyTextBox.Text = disguiseHotKey.Description;
            closeHotKeyTextBox.Text = closeHotKey.Description;
            // A remembered size is used only when it is finite and at least 320; otherwise the
            // default is shown. For example, a LastWidth of null or 200 falls back to
            // DefaultWidth, and 1024.6 is displayed as 1025.
            double width = IsValidSize(config.LastWidth) ? config.LastWidth.Value : config.DefaultWidth;
            double height = IsValidSize(config.LastHeight) ? config.LastHeight.Value : config.DefaultHeight;
            widthTextBox.Text = Math.Round(width).ToString(CultureInfo.InvariantCulture);
            heightTextBox.Text = Math.Round(height).ToString(CultureInfo.InvariantCulture);
            topmostCheckBox.IsChecked = config.Topmost;
        }

        private void HotKeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set first so the box never receives the typed character, even for presses
            // that are then ignored.
            e.Handled = true;
            Key key = GetActualKey(e);
            // A lone Ctrl, Shift, Alt or Win press is skipped so the user can hold modifiers
            // before pressing the main key; Keyboard.Modifiers then supplies them.
            if (IsModifierKey(key))
                return;

            FishHotKeyConfig value = new FishHotKeyConfig
            {
                Key = key,
                Modifiers = Keyboard.Modifiers
            };
            // A combination rejected by IsValid leaves the previous hotkey and its text unchanged.
            if (!value.IsValid())
                return;

            if (sender == disguiseHotKeyTextBox)
            {
                disguiseHotKey = value;
                disguiseHotKeyTextBox.Text = value.Description;
            }
            else if (sender == closeHotKeyTextBox)
            {
                closeHotKey = value;
                closeHotKeyTextBox.Text = value.Description;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            double width;
            double height;
            if (!TryReadSize(out width, out height))
            {
                ShowWarning(GetText("FishInvalidSize", "Enter numeric width and height."));
                return;
            }
            // The size is checked first, so an invalid size hides a hotkey conflict warning until
            // the size is corrected.
            if (disguiseHotKey.Matches(closeHotKey.Key, closeHotKey.Modifiers))
            {
                ShowWarning(GetText("FishHotKeysConflict", "The two shortcuts cannot be the same."));
                return;
            }

            FishWidgetConfig config = App.Config.FishWidget ?? new FishWidgetConfig();
            config.DefaultUrl = defaultUrlTextBox.Text;
            config.BossDisguiseHotKey = disguiseHotKey.Clone();
            config.BossCloseHotKey = closeHotKey.Clone();
            config.DefaultWidth = width;
            config.DefaultHeight = height;
            // The Last size is overwritten too, so the values just entered are the ones LoadConfig
            // shows next time.
            config.LastWidth = width;
            config.LastHeight = height;
            config.Topmost = topmostCheckBox.IsChecked == true;
            config.Normalize();
            App.Config.FishWidget = config;
            Program.CurrentApp.RefreshFishWidgetSettings();
            Program.CurrentApp.publicSaveConfig();
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private bool TryReadSize(out double width, out double height)
        {
            width = 0;
            height = 0;
            // Both fields must parse with the invariant culture and be at least 320. For example,
            // 300 x 600 fails on the width and shows the size warning.
            return double.TryParse(widthTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out width)
                && double.TryParse(heightTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out height)
                && width >= 320
                && height >= 320;
        }

        private void ShowWarning(string message)
        {
            MessageBox.Show(this, message, GetText("FishPromptTitle", "Notice"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private static string GetText(string key, string fallback)
        {
            string value = LanguageHelper.GetResourceValue(key);
            // Falls back to the built-in English text when the resource key yields null, empty or
            // whitespace.
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }

        private static bool IsValidSize(double? value)
        {
            return value.HasValue && value.Value >= 320 && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value);
        }

        private static Key GetActualKey(KeyEventArgs e)
        {
            // Alt combinations arrive as Key.System, and IME or dead-key input hides the real key,
            // so the real key is read from the matching property.
            if (e.Key == Key.System) return e.SystemKey;
            if (e.Key == Key.ImeProcessed) return e.ImeProcessedKey;
            if (e.Key == Key.DeadCharProcessed) return e.DeadCharProcessedKey;
            return e.Key;
        }

        private static bool IsModifierKey(Key key)
        {
            return key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftShift || key == Key.RightShift
                || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LWin || key == Key.RWin;
        }
    }
}
