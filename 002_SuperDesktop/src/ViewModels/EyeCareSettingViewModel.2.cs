using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using SuperDesktop.Services;
using SuperDesktop.Views;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace SuperDesktop.ViewModels
{
    /// <summary>
    /// 护眼设置视图模型。
    /// 作用：接收设置页按钮点击，修改护眼配置并请求保存、应用和预览更新。
    /// </summary>
    public sealed partial class EyeCareSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Normalize the config before the first bind. PropertyChangedEventManager is a weak-event
        /// subscription, so App.Config does not keep this view model alive.
        /// </summary>
        public EyeCareSettingViewModel()
        {
            EnsureConfig();

            if (!IsDesignMode)
                PropertyChangedEventManager.AddHandler(App.Config, OnConfigPropertyChanged, "ProtectionVisible");

            SelectStrengthCommand = new RelayCommand<object>(SelectStrength);
            OpenTimeRangeCommand = new RelayCommand(OpenTimeRange);

            // Not run in the designer, so the designer never starts the tint service.
            if (!IsDesignMode)
                EyeCareService.Instance.Initialize();

            // Re-raise everything so bindings read the values after Normalize has run.
            RaiseAllState();
        }

        public ICommand SelectStrengthCommand { get; }
        public ICommand OpenTimeRangeCommand { get; }

        /// <summary>
        /// Strength and schedule controls are only editable while protection is on.
        /// </summary>
        public bool CanEditSettings => Config.IsEnabled;
        public bool CanOpenTimeRange => Config.IsEnabled && Config.Mode == EyeCareMode.Scheduled;

        /// <summary>
        /// 护眼开关状态，写入 App.Config.ProtectionVisible。
        /// </summary>
        public bool IsEnabled
        {
            get => Config.IsEnabled;
            set
            {
                if (Config.IsEnabled == value)
                    return;

                // Turning protection on without membership never reaches SaveAndApply here. Either
                // the A/B intercept is shown and the toggle is re-raised so it snaps back to off,
                // or a preview starts with its countdown.
                if (value && !App.IsCurrentUserVip())
                {
                    bool abInterceptShown = Program.CurrentApp.TryInterceptPreviewModeVipDirectly("EyeCareSettingPreviewModeABTest");
                    if (abInterceptShown)
                    {
                        RaiseEnabledState();
                        return;
                    }

                    App.Config.ProtectionVisible = true;
                    Program.CurrentApp.StartPreviewModeCountDown();
                    return;
                }
                App.Config.ProtectionVisible = value;

                // Outside the designer, the ProtectionVisible change reaches
                // OnConfigPropertyChanged, which raises the enabled state. In the designer that
                // handler is not registered, so it is raised directly.
                if (IsDesignMode)
                    RaiseEnabledState();

                SaveAndApply();
            }
        }

        public bool ExitWhenFullScreen
        {
            get => Config.ExitWhenFullScreen;
            set
            {
                if (Config.ExitWhenFullScreen == value)
                    return;

                Config.ExitWhenFullScreen = value;
                // nameof(Config.ExitWhenFullScreen) evaluates to "ExitWhenFullScreen", the same
                // name as this property.
                RaisePropertyChanged(nameof(Config.ExitWhenFullScreen));
                SaveAndApply();
            }
        }

        public bool IsAlwaysMode
        {
            get => Config.Mode == EyeCareMode.Always;
            set
            {
                // Assigning false is ignored. With a radio pair, only the side set to true
                // switches the mode.
                if (!value || Config.Mode == EyeCareMode.Always)
                    return;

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
                if (!value || Config.Mode == EyeCareMode.Scheduled)
                    return;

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
                if (!CanOpenTimeRange)
                    return LanguageHelper.GetResourceValue("EyeCareSelectTime");

                string start = FormatMinute(Config.StartMinute);
                string end = FormatMinute(Config.EndMinute);

                // A start later than the end means the range crosses midnight. For example, 1320
                // to 420 shows 22:00 to 07:00 of the next day.
                string key = Config.StartMinute > Config.EndMinute
                    ? "EyeCareTimeRangeNextDayFormat"
                    : "EyeCareTimeRangeFormat";

                return string.Format(LanguageHelper.GetResourceValue(key), start, end);
            }
        }

        /// <summary>
        /// Every read normalizes first, so this never returns null.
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
            if (!CanEditSettings)
                return;

            // The parameter is usually a CommandParameter such as "3". Non-numeric input is
            // ignored, and numbers outside 1..5 are clamped.
            if (!int.TryParse(parameter?.ToString(), out int strength))
                return;

            if (strength < 1)
                strength = 1;

            if (strength > 5)
                strength = 5;

            if (Config.Strength == strength)
                return;

            Config.Strength = strength;
            RaiseStrengthState();
            SaveAndApply();
        }

        private void OpenTimeRange()
        {
            if (!CanOpenTimeRange)
                return;

            EyeCareTimeRangeWindow dialog = new EyeCareTimeRangeWindow(Config.StartMinute, Config.EndMinute)
            {
                Owner = System.Windows.Application.Current?.MainWindow
            };

            // ShowDialog returns bool?, so only an explicit true applies. Confirming a time range
            // also forces Scheduled mode.
            if (dialog.ShowDialog() == true)
            {
                Config.StartMinute = dialog.StartMinute;
                Config.EndMinute = dialog.EndMinute;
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
            // Normalize before the service applies the values and before they are persisted, so
            // both see the same values.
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
            // Clamp to a single day, 0..1439. For example, 545 gives "09:05" and 1500 gives
            // "23:59".
            minute = Math.Max(0, Math.Min(1439, minute));
            return $"{minute / 60:00}:{minute % 60:00}";
        }
    }
}
