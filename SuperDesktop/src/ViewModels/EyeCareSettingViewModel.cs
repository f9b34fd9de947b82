/*
 * Binds the eye-care settings panel to App.Config.EyeCare. Each setter or command checks its own
 * guard, writes the config, raises every property whose value depends on the change, and then
 * calls SaveAndApply, which normalizes the config, pushes it to EyeCareService and saves the app
 * config. The enabled toggle reads Config.IsEnabled but writes App.Config.ProtectionVisible, and a
 * weak listener on that property refreshes the bound state, so changes made elsewhere also reach
 * the panel. Switching the filter on is gated by a VIP check that either intercepts the request or
 * starts a preview countdown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using SuperDesktop.Services;
using SuperDesktop.Views;

namespace SuperDesktop.ViewModels
{
    public sealed partial class EyeCareSettingViewModel : ViewModelBase
    {
        public EyeCareSettingViewModel()
        {
            EnsureConfig();
            if (!IsDesignMode)
            {
                // The weak event manager keeps App.Config from holding this view model alive, and
                // the filter limits the callback to ProtectionVisible changes.
                PropertyChangedEventManager.AddHandler(
                    App.Config,
                    OnConfigPropertyChanged,
                    "ProtectionVisible");
            }

            SelectStrengthCommand = new RelayCommand<object>(SelectStrength);
            OpenTimeRangeCommand = new RelayCommand(OpenTimeRange);
            if (!IsDesignMode)
                EyeCareService.Instance.Initialize();
            RaiseAllState();
        }

        public ICommand SelectStrengthCommand { get; }
        public ICommand OpenTimeRangeCommand { get; }

        public bool CanEditSettings => Config.IsEnabled;
        public bool CanOpenTimeRange =>
            Config.IsEnabled && Config.Mode == EyeCareMode.Scheduled;

        public bool IsEnabled
        {
            get => Config.IsEnabled;
            set
            {
                // Returning on an unchanged value keeps a repeated binding write from prompting
                // for VIP again or saving again.
                if (Config.IsEnabled == value) return;

                // Only switching on is gated. If the intercept handles it, the config is left
                // unchanged and re-raising IsEnabled makes the toggle re-read the stored value.
                // Otherwise ProtectionVisible is set and a preview countdown starts, without
                // SaveAndApply.
                if (value && !App.IsCurrentUserVip())
                {
                    //这里是集中处理其它地方点击开启，都进行VIP校验逻辑
                    if (Program.CurrentApp.TryInterceptPreviewModeVipDirectly("EyeCareSettingPreviewModeABTest"))
                    {
                        RaiseEnabledState();
                    }
                    else
                    {
                        App.Config.ProtectionVisible = true;
                        Program.CurrentApp.StartPreviewModeCountDown(false);
                    }
                    return;
                }

                App.Config.ProtectionVisible = value;
                // In design mode no ProtectionVisible handler is registered, so the state is
                // raised here instead.
                if (IsDesignMode) RaiseEnabledState();
                SaveAndApply();
            }
        }

        public bool ExitWhenFullScreen
        {
            get => Config.ExitWhenFullScreen;
            set
            {
                if (Config.ExitWhenFullScreen == value) return;
                Config.ExitWhenFullScreen = value;
                RaisePropertyChanged(nameof(ExitWhenFullScreen));
                SaveAndApply();
            }
        }

        public bool IsAlwaysMode
        {
            get => Config.Mode == EyeCareMode.Always;
            set
            {
                // This and IsScheduledMode act as a radio pair: only a true assignment changes the
                // mode, so unchecking the other button does nothing.
                if (!value || Config.Mode == EyeCareMode.Always) return;
                Config.Mode = EyeCareMode.Always;
                RaisePropertyChanged(nameof(IsAlwaysMode));
                RaisePropertyChanged(nameof(IsScheduledMode));
                RaisePropertyChanged(nameof(CanOpenTimeRange));
                RaisePropertyChanged(nameof(TimeRangeText));
                SaveAndApply();
            }
        }

        public bool IsScheduledMode
        {
            get => Config.Mode == EyeCareMode.Scheduled;
            set
            {
                if (!value || Config.Mode == EyeCareMode.Scheduled) return;
                Config.Mode = EyeCareMode.Scheduled;
                RaisePropertyChanged(nameof(IsAlwaysMode));
                RaisePropertyChanged(nameof(IsScheduledMode));
                RaisePropertyChanged(nameof(CanOpenTimeRange));
                RaisePropertyChanged(nameof(TimeRangeText));
                SaveAndApply();
            }
        }

        public bool IsStrength1 => Config.Strength == 1;
        public bool IsStrength2 => Config.Strength == 2;
        public bool IsStrength3 => Config.Strength == 3;
        public bool IsStrength4 => Config.Strength == 4;
        public bool IsStrength5 => Config.Strength == 5;

        public string TimeRangeText
        {
            get
            {
                // The placeholder text is shown whenever the filter is disabled or in Always mode.
                if (!CanOpenTimeRange)
                    return LanguageHelper.GetResourceValue("EyeCareSelectTime");

                var start = FormatMinute(Config.StartMinute);
                var end = FormatMinute(Config.EndMinute);
                // A start later than the end means the range crosses midnight. For example, 1320
                // to 420 formats as 22:00 to 07:00 using the next-day format.
                var overNightKey = Config.StartMinute > Config.EndMinute
                    ? "EyeCareTimeRangeNextDayFormat"
                    : "EyeCareTimeRangeFormat";
                return string.Format(LanguageHelper.GetResourceValue(overNightKey), start, end);
            }
        }

        /// <summary>
        /// Every read goes through EnsureConfig, so a null section is recreated and the values are
        /// normalized on each access.
        /// </summary>
        private static EyeCareConfig Config
        {
            get
            {
                EnsureConfig();
                return App.Config.EyeCare;
            }
        }

        private static void EnsureConfig()
        {
            if (App.Config.EyeCare == null)
                App.Config.EyeCare = new EyeCareConfig();
            App.Config.EyeCare.Normalize();
        }

        private void SelectStrength(object parameter)
        {
            if (!CanEditSettings) return;
            // The command parameter arrives as text such as "3", and non-numeric values are
            // ignored. The value is clamped to 1..5, so "9" becomes 5 and "0" becomes 1.
            if (!int.TryParse(parameter?.ToString(), out int strength)) return;
            strength = Math.Max(1, Math.Min(5, strength));
            if (Config.Strength == strength) return;

            Config.Strength = strength;
            RaiseStrengthState();
            SaveAndApply();
        }

        private void OpenTimeRange()
        {
            if (!CanOpenTimeRange) return;

            var window = new EyeCareTimeRangeWindow(
                Config.StartMinute,
                Config.EndMinute)
            {
                Owner = Application.Current?.MainWindow
            };

            // Only a confirmed dialog applies the range. Choosing a range also forces Scheduled
            // mode.
            if (window.ShowDialog() == true)
            {
                Config.StartMinute = window.StartMinute;
                Config.EndMinute = window.EndMinute;
                Config.Mode = EyeCareMode.Scheduled;
                RaisePropertyChanged(nameof(TimeRangeText));
                RaisePropertyChanged(nameof(IsAlwaysMode));
                RaisePropertyChanged(nameof(IsScheduledMode));
                RaisePropertyChanged(nameof(CanOpenTimeRange));
                SaveAndApply();
            }
        }

        private void SaveAndApply()
        {
            // Normalizing first means both the service and the saved file get the corrected
            // values.
            Config.Normalize();
            EyeCareService.Instance.Apply(Config);
            Program.CurrentApp?.publicSaveConfig();
        }

        private void OnConfigPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseEnabledState();
        }

        private void RaiseEnabledState()
        {
            RaisePropertyChanged(nameof(IsEnabled));
            RaisePropertyChanged(nameof(CanEditSettings));
            RaisePropertyChanged(nameof(CanOpenTimeRange));
            RaisePropertyChanged(nameof(TimeRangeText));
        }

        private void RaiseAllState()
        {
            RaiseEnabledState();
            RaisePropertyChanged(nameof(ExitWhenFullScreen));
            RaisePropertyChanged(nameof(IsAlwaysMode));
            RaisePropertyChanged(nameof(IsScheduledMode));
            RaiseStrengthState();
        }

        private void RaiseStrengthState()
        {
            RaisePropertyChanged(nameof(IsStrength1));
            RaisePropertyChanged(nameof(IsStrength2));
            RaisePropertyChanged(nameof(IsStrength3));
            RaisePropertyChanged(nameof(IsStrength4));
            RaisePropertyChanged(nameof(IsStrength5));
        }

        private static string FormatMinute(int minute)
        {
            // The value is clamped to one day: 615 formats as "10:15", and 2000 becomes 1439,
            // giving "23:59".
            minute = Math.Max(0, Math.Min(1439, minute));
            return $"{minute / 60:00}:{minute % 60:00}";
        }
    }
}
