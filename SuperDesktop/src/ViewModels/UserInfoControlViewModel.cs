/*
 * Backs the account panel. Read-only flags are derived from the current publish platform and
 * account type, and they decide which login provider, avatar and device lookup apply. Commands
 * drive login, logout, profile refresh and opening the membership page. All state is read live
 * from AppManager.Current except DeviceId, which is cached and pushed by Loade and Login. Because
 * the flags are computed, each login or logout path raises their change notifications afterwards
 * so bindings re-read the account.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using Netpower.Common.NetpowerDev;
using Netpower.Models.App;
using Netpower.AppBase;
using SuperDesktop.Helpers;
using SuperDesktop.View.Windows.Account;
using Common;
using Netpower.AppBase.Account;
using static NPService.NPHelper;
using Netpower.AppBase.Pay;

namespace SuperDesktop.ViewModels
{
    /// <summary>
    /// Result and CloseAction form the HandyControl dialog-result contract; Close sets Result to
    /// false and calls CloseAction, which the hosting dialog supplies.
    /// </summary>
    public partial class UserInfoControlViewModel : ViewModelBase, IDialogResultable<bool>
    {
        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        private ImageSource _headImg;

        public bool IsEvritraIntermodal => AppManager.Current.AppInfo?.Platform == PublishPlatform.EvritraIntermodal;
        /// <summary>
        /// QihuandLenVo counts as Qihu here, so that combined platform takes the Qihu paths in
        /// Login, Loade and OutLogin rather than the Evritra ones.
        /// </summary>
        public bool IsQihuIntermodal => AppManager.Current.AppInfo?.Platform == PublishPlatform.QihuIntermodal || AppManager.Current.AppInfo?.Platform == PublishPlatform.QihuandLenVo;
        public bool IsMicrosoftStore => AppManager.Current.AppInfo?.Platform == PublishPlatform.MicrosoftStore;
        public bool IsEvritraDevice => AppManager.Current.Account.User.AccountType == AccountType.EvritraDevice;

        public bool IsNetpowerDevice => AppManager.Current.Account.User.AccountType == AccountType.NetpowerDevice;

        /// <summary>
        /// Both SEM variants count, so SEMAndEvritra never takes the Evritra paths.
        /// </summary>
        public bool IsSEM => AppManager.Current.AppInfo?.Platform == PublishPlatform.SEMIntermodal || AppManager.Current.AppInfo?.Platform == PublishPlatform.SEMAndEvritra;

        /// <summary>
        /// True for Evritra, both Qihu variants, Microsoft Store and both SEM variants; false for
        /// any other platform or when AppInfo is null.
        /// </summary>
        public bool IsQihu_Evritra => IsEvritraIntermodal || IsQihuIntermodal || IsMicrosoftStore || IsSEM;

        /// <summary>
        /// 动态更新界面
        /// </summary>
        private string deviceid = AppManager.Current.Account.User.Id;
        /// <summary>
        /// Starts as a snapshot of the user ID taken at construction; Loade and Login replace it
        /// with the channel's device user ID, and the setter notifies so the panel updates.
        /// </summary>
        public string DeviceId
        {
            get
            {
                return deviceid;
            }
            set
            {
                deviceid = value;
                RaisePropertyChanged("DeviceId");
            }
        }

        public ImageSource HeadImg
        {
            get
            {
                // Logged-out users and the Evritra, Qihu and Microsoft Store channels get the
                // bundled default image; other channels, SEM included, show the account avatar
                // decoded from Base64, falling back to the default when it is null or empty.
                if (AppManager.Current.Account.IsLogin)
                {
                    if (IsEvritraIntermodal || IsQihuIntermodal || IsMicrosoftStore)
                    {
                        return ImageHelper.GetBitImageSource("pack://application:,,,/SuperDesktop;component/Images/UserInfo/header.png");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(AppManager.Current.Account.User.Avatar))
                        {
                            return ImageHelper.GetBitImageSource("pack://application:,,,/SuperDesktop;component/Images/UserInfo/header.png");
                        }
                        else
                            return ImageHelper.Base64ToImageSource(AppManager.Current.Account.User.Avatar);
                    }
                }
                else
                    return ImageHelper.GetBitImageSource("pack://application:,,,/SuperDesktop;component/Images/UserInfo/header.png");
            }
            // The stored value is not read back, because the getter recomputes from account state,
            // so assigning any image (as Login does with an empty BitmapImage) only raises the
            // change notification.
            set
            {
                _headImg = value;
                RaisePropertyChanged("HeadImg");
            }
        }


        public RelayCommand LoginCommand { get; set; }
        public RelayCommand LoadedCommand { get; set; }

        public RelayCommand LoginOutCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }
        public RelayCommand RefreshCommand { get; set; }
        public RelayCommand OpenVipCommand { get; set; }
        public UserInfoControlViewModel()
        {
            // The false argument is MVVM Light's keepTargetAlive, so each command holds its method
            // weakly and relies on this view model being kept alive elsewhere, such as by the
            // view's DataContext.
            LoginCommand = new RelayCommand(Login, false);
            CloseCommand = new RelayCommand(Close, false);
            LoginOutCommand = new RelayCommand(OutLogin, false);
            RefreshCommand = new RelayCommand(Refresh, false);
            OpenVipCommand = new RelayCommand(OpenVip, false);
            LoadedCommand = new RelayCommand(Loade, false);

        }
        /// <summary>
        /// Fetches the channel's device ID when the view loads: Evritra uses the Evritra device
        /// lookup, both Qihu variants and both SEM variants use the Netpower device lookup, and
        /// other channels keep the constructor snapshot.
        /// </summary>
        public async void Loade()
        {
            if (IsEvritraIntermodal)//这是乐享
            {
              DeviceId = (await EvritraDeviceEx.GetEvritraDeviceUserInfoAsync(AppManager.Current.Account)).Id;
            }
            if (IsQihuIntermodal || AppManager.Current.AppInfo?.Platform == PublishPlatform.SEMIntermodal || AppManager.Current.AppInfo?.Platform == PublishPlatform.SEMAndEvritra)
            {
                DeviceId = (await NetpowerDeviceAccountEx.GetNetpowerDeviceUserInfoAsync(AppManager.Current.Account)).Id;
            }


        }
        /// <summary>
        /// Refreshes the account's user data, then raises the computed flags so the view re-reads them.
        /// </summary>
        private async void Refresh()
        {
            await AppManager.Current.Account.UpdateUserAsync();
            RaisePropertyChanged("HeadImg");
            RaisePropertyChanged("IsLogin");
            RaisePropertyChanged("IsVip");
        }

        private async void OpenVip()
        {
            // The panel closes before the membership page opens with the default entry.
            this.Close();
            VIPManagHelper.OpenDefaultVIP("default");
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            // Invoke marshals to the UI thread, so Close also works from async continuations;
            // CloseAction is skipped when no host has set it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Result = false;
                CloseAction?.Invoke();
            });

        }

        /// <summary>
        /// The platform decides the provider: Evritra is checked first, then both Qihu variants,
        /// then both SEM variants, and otherwise a plain auto-login runs. In the first three
        /// branches the provider is switched and a login attempted only when the account type
        /// matches, while the device ID is fetched either way. An exception in a branch ends it
        /// with DeviceId unchanged, and the notifications at the end still run.
        /// </summary>
        public async void Login()
        {
            NetpowerDev.Logger.Debug("AAAAAAAAAAAA", "Debug");
            bool loggedIn;
            if (AppManager.Current.AppInfo?.Platform == PublishPlatform.EvritraIntermodal)
            {
                try
                {
                    if (AppManager.Current.Account.User.AccountType == AccountType.Evritra)
                    {
                        Netpower.AppBase.Account.EvritraEx.UseEvritraAccount(AppManager.Current.Account);
                        // 登录状态检查
                        loggedIn = await Netpower.AppBase.AccountManagerEx.TryLoginAsync(AppManager.Current.Account);
                        if (loggedIn)
                        {
                            // Assigning triggers a HeadImg notification so the avatar is re-read
                            // now that IsLogin may have changed.
                            HeadImg = new BitmapImage();
                        }
                    }
                    Netpower.Models.App.User device = await Netpower.AppBase.Account.EvritraDeviceEx.GetEvritraDeviceUserInfoAsync(AppManager.Current.Account);
                    this.DeviceId = device.Id;
                }
                catch (Exception)
                {
                }

            }
            else if (AppManager.Current.AppInfo?.Platform == PublishPlatform.QihuIntermodal || AppManager.Current.AppInfo?.Platform == PublishPlatform.QihuandLenVo)
            {
                try
                {
                    if (AppManager.Current.Account.User.AccountType == AccountType.Velvirex)
                    {
                        Netpower.AppBase.Account.WxOfficialAccountEx.UseWxOfficialAccount(AppManager.Current.Account);
                        loggedIn = await Netpower.AppBase.AccountManagerEx.TryLoginAsync(AppManager.Current.Account);
                        if (loggedIn)
                        {
                            HeadImg = new BitmapImage();
                        }
                    }
                    //ID设备
                    Netpower.Models.App.User device = await Netpower.AppBase.Account.NetpowerDeviceAccountEx.GetNetpowerDeviceUserInfoAsync(AppManager.Current.Account);
                    this.DeviceId = device.Id;
                }
                catch (Exception)
                {
                }
            }
            else if (AppManager.Current.AppInfo?.Platform == PublishPlatform.SEMIntermodal || AppManager.Current.AppInfo?.Platform == PublishPlatform.SEMAndEvritra)
            {
                try
                {
                    if (AppManager.Current.Account.User.AccountType == AccountType.Velvirex)
                    {
                        NetpowerDev.Logger.Debug("a", "Debug");
                        Netpower.AppBase.Account.WxAliAccountEx.UseWxAliAccount(AppManager.Current.Account);
                        // 登录状态检查
                        loggedIn = await Netpower.AppBase.AccountManagerEx.TryLoginAsync(AppManager.Current.Account);
                        if (loggedIn)
                        {
                            HeadImg = new BitmapImage();
                        }

                    }
                    Netpower.Models.App.User device = await Netpower.AppBase.Account.NetpowerDeviceAccountEx.GetNetpowerDeviceUserInfoAsync(AppManager.Current.Account);
                    this.DeviceId = device.Id;
                }
                catch (Exception)
                {
                }

            }
            else
                await AppManager.Current.Account.TryAutoLoginAsync();
            // These flags are computed from the account, so they must be raised explicitly for
            // bindings to pick up the new login state.
            RaisePropertyChanged("HeadImg");
            RaisePropertyChanged("IsLogin");
            RaisePropertyChanged("IsVip");
            RaisePropertyChanged("IsEvritraDevice");
            RaisePropertyChanged("IsNetpowerDevice");
        }

        /// <summary>
        /// Logs out, then on device channels switches back to the device provider and auto-logs in
        /// from cache or device, so the panel falls back to the device identity. Evritra needs a
        /// Evritra account type and Qihu a Velvirex one, while SEM ignores account type. Example:
        /// QihuandLenVo with a Evritra account fails the first two tests, is not SEM, and ends in a
        /// plain logout.
        /// </summary>
        private async void OutLogin()
        {
            bool isEvritraAccount = AppManager.Current.Account.User.AccountType == AccountType.Evritra;
            bool isVelvirexAccount = AppManager.Current.Account.User.AccountType == AccountType.Velvirex;

            if (isEvritraAccount && IsEvritraIntermodal)
            {
                await AppManager.Current.Account.LogoutAsync();

                Netpower.AppBase.Account.EvritraDeviceEx.UseEvritraDeviceAccount(AppManager.Current.Account);
                // 登录状态检查
                await EvritraDeviceEx.TryAutoLoginWithCacheOrEvritraDeviceAsync(AppManager.Current.Account);
                RaisePropertyChanged("IsLogin");
                RaisePropertyChanged("IsVip");
                RaisePropertyChanged("IsEvritraDevice");
                RaisePropertyChanged("IsNetpowerDevice");

                this.Close();
            }
            else if (isVelvirexAccount && IsQihuIntermodal)
            {
                await AppManager.Current.Account.LogoutAsync();

                Netpower.AppBase.Account.NetpowerDeviceAccountEx.UseNetpowerDeviceAccount(AppManager.Current.Account);
                // 登录状态检查
                await Netpower.AppBase.Account.NetpowerDeviceAccountEx.TryAutoLoginWithCacheOrNetpowerDeviceAsync(AppManager.Current.Account);

                RaisePropertyChanged("IsLogin");
                RaisePropertyChanged("IsVip");
                RaisePropertyChanged("IsEvritraDevice");
                RaisePropertyChanged("IsNetpowerDevice");

                this.Close();
            }
            else if (AppManager.Current.AppInfo?.Platform == PublishPlatform.SEMIntermodal || AppManager.Current.AppInfo?.Platform == PublishPlatform.SEMAndEvritra)
            {
                await AppManager.Current.Account.LogoutAsync();

                Netpower.AppBase.Account.NetpowerDeviceAccountEx.UseNetpowerDeviceAccount(AppManager.Current.Account);
                // 登录状态检查
                await Netpower.AppBase.Account.NetpowerDeviceAccountEx.TryAutoLoginWithCacheOrNetpowerDeviceAsync(AppManager.Current.Account);

                RaisePropertyChanged("IsLogin");
                RaisePropertyChanged("IsVip");
                RaisePropertyChanged("IsEvritraDevice");
                RaisePropertyChanged("IsNetpowerDevice");

                this.Close();
            }
            else
            {
                await AppManager.Current.Account.LogoutAsync();
                // Here Close runs before the notifications, the reverse of the order in the
                // branches above.
                this.Close();

                RaisePropertyChanged("IsLogin");
                RaisePropertyChanged("IsVip");
                RaisePropertyChanged("IsEvritraDevice");
                RaisePropertyChanged("IsNetpowerDevice");

            }

        }
    }
}
