using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Netpower.Common.NetpowerDev;
using Netpower.AppBase;
using Netpower.AppBase.Account;
using SuperDesktop.Helpers;
using System;
using System.Windows;
using System.Windows.Media;
using HandyControl.Tools.Extension;
using System.Windows.Media.Imaging;
using Netpower.AppBase.Pay;
using Netpower.Models.App;
using Netpower.Models.Pay;

namespace SuperDesktop.ViewModels
{
    /// <summary>
    /// Dialog view model for the account panel. Close always reports false as the result and then
    /// runs CloseAction, which the hosting dialog supplies.
    /// </summary>
    public class UserInfoControlViewModel : ViewModelBase, IDialogResultable<bool>
    {
        #region 构造、初始化

        public UserInfoControlViewModel()
        {
            LoginCommand = new RelayCommand(Login);
            CloseCommand = new RelayCommand(Close);
            LoginOutCommand = new RelayCommand(OutLogin);
            RefreshCommand = new RelayCommand(Refresh);
            OpenVipCommand = new RelayCommand(Libera);

            LoadedCommand = new RelayCommand(Loade);
        }

        /// <summary>
        /// Runs from the view's Loaded command. It only fetches the device ID on the listed
        /// platforms. On all other platforms DeviceId keeps the account's user ID that it was given
        /// at construction.
        /// </summary>
        public async void Loade()
        {
            if (IsQihuIntermodal || AppManager.Current.AppInfo.Platform == PublishPlatform.SEM || AppManager.Current.AppInfo.Platform == PublishPlatform.WeliDevice)
            {
                DeviceId = (await NetpowerDeviceAccountEx.GetNetpowerDeviceUserInfoAsync(AppManager.Current.Account)).Id;
            }
        }

        #endregion 构造、初始化
        // 会员 状态
        public bool IsLogin => AppManager.Current.Account.IsLogin;
        /// <summary>
        /// Membership and account-type flags are read live from the account and never cached, so
        /// the view sees a change only after a matching RaisePropertyChanged.
        /// </summary>
        public bool IsVip => AppManager.Current.Account.User.IsVip;
        public bool IsEvritraIntermodal => AppManager.Current.AppInfo?.Platform == PublishPlatform.Evritra;
        public bool IsQihuIntermodal => AppManager.Current.AppInfo?.Platform == PublishPlatform.EvritraA || AppManager.Current.AppInfo?.Platform == PublishPlatform.WeLiDevice;
        public bool IsMicrosoftStore => AppManager.Current.AppInfo?.Platform == PublishPlatform.Microsoft;


        public bool IsEvritraDevice => AppManager.Current.Account.User.AccountType == AccountType.EvritraDevice;
        public bool IsNetpowerDevice => AppManager.Current.Account.User.AccountType == AccountType.NetpowerDevice;
        public bool IsSEM { get => AppManager.Current.AppInfo?.Platform == PublishPlatform.SEM || AppManager.Current.AppInfo?.Platform == PublishPlatform.nitrog; }
        public bool IsQihu_Evritra { get => IsEvritraIntermodal || IsQihuIntermodal || IsMicrosoftStore || IsSEM; }

        /// <summary>
        /// This is the current user's ID at the moment the view model is created. Loade or Login
        /// can replace it later with the device user's ID.
        /// </summary>
        private string deviceid = AppManager.Current.Account.User.Id;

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
                // The bundled default header image is used when nobody is logged in, and on
                // Evritra, Qihu-intermodal and Microsoft Store builds. A stored avatar is used
                // otherwise.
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
                {
                    
                return ImageHelper.GetBitImageSource("pack://application:,,,/SuperDesktop;component/Images/UserInfo/header.png");

                }

            }
            // The getter always recomputes the image from the account, so assigning a value here
            // only serves to raise the change notification.
            set
            {
                _headImg = value;
                RaisePropertyChanged("HeadImg");
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand LoadedCommand { get; set; }

        /// <summary>
        /// 退出登录
        /// </summary>
        public RelayCommand LoginOutCommand { get; set; }

        /// <summary>
        /// 关闭
        /// </summary>
        public RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// 刷新
        /// </summary>
        public RelayCommand RefreshCommand { get; set; }

        /// <summary>
        /// 开通会员
        /// </summary>
        public RelayCommand OpenVipCommand { get; set; }

        private ImageSource _headImg;

        #region 命令事件
        private async void Refresh()
        {
            var re = await AppManager.Current.Account.UpdateUserAsync();
        }

        // 开通VIP
        private async void Libera()
        {
            // The panel is closed before the purchase page opens, so the two are never shown
            // together.
            Close();
            VIPManagHelper.OpenDefaultVIP("default");

        }
        /// <summary>
        /// 登录
        /// </summary>
        public async void Login()
        {

            Logger.Debug("AAAAAAAAAAAA");
            bool showWindow = false;
            if (IsEvritraIntermodal)
            {
            }
            else if (IsQihuIntermodal)
            {
                try
                {
                    // Only a device account goes through the interactive login. An account that is
                    // already a user account skips straight to the device-ID refresh.
                    if (AppManager.Current.Account.User.AccountType == AccountType.NetpowerDevice)
                    {

                        // The login provider is switched to the WeChat official-account flow
                        // before TryLoginAsync uses it.
                        WxOfficialAccountEx.UseWxOfficialAccount(AppManager.Current.Account);
                        bool b = await AccountManagerEx.TryLoginAsync(AppManager.Current.Account, null);
                        showWindow = b;
                        if (showWindow)
                        {
                            // This assignment makes the view re-read HeadImg after a successful
                            // login, so the avatar can be shown.
                            HeadImg = new BitmapImage();
                        }

                    }
                    // The device ID is fetched again whether or not the login succeeded. If it
                    // throws, the catch below swallows the error and DeviceId is left unchanged.
                    var vm = await NetpowerDeviceAccountEx.GetNetpowerDeviceUserInfoAsync(AppManager.Current.Account);
                    DeviceId = vm.Id;




                }
                catch (Exception ex)
                {



                }
            }else if (AppManager.Current.AppInfo?.Platform==PublishPlatform.SEM || AppManager.Current.AppInfo?.Platform == PublishPlatform.WeliDevice)
            {
                try
                {

                    if (AppManager.Current.Account.User.AccountType == AccountType.NetpowerDevice)
                    {
                        Logger.Debug("a");
                        // The login provider is switched to the WeChat/Alipay flow before
                        // TryLoginAsync uses it.
                        WxAliAccountEx.UseWxAliAccount(AppManager.Current.Account);
                        bool b = await AccountManagerEx.TryLoginAsync(AppManager.Current.Account, null);
                        showWindow = b;
                        if (showWindow)
                        {
                            HeadImg = new BitmapImage();
                        }

                    }
                    var vm = await  NetpowerDeviceAccountEx.GetNetpowerDeviceUserInfoAsync(AppManager.Current.Account);
                    DeviceId = vm.Id;


                }
                catch (Exception ex)
                {
                  
                }


            }
            else
            {

                // Other channels only try the automatic login. The result is not used.
                bool isLogin = await AccountManagerEx.TryAutoLoginAsync(AppManager.Current.Account);
            }



            // These flags are computed from the account, so they are raised here on every path
            // through the method, even after a swallowed failure.
            RaisePropertyChanged("IsLogin");
            RaisePropertyChanged("IsVip");

            RaisePropertyChanged("IsEvritraDevice");
            RaisePropertyChanged("IsNetpowerDevice");


        }

        /// <summary>
        /// 退出登录
        /// </summary>
        private async void OutLogin()
        {

            // True when the current account is a device account. It is combined below with the
            // platform check.
            bool isQihuIntermodal = AppManager.Current.Account.User.AccountType == AccountType.NetpowerDevice;

            if (isQihuIntermodal && IsQihuIntermodal)
            {
                await AppManager.Current.Account.LogoutAsync();
                // After logout the account is switched back to device login and signed in again
                // from the cache or device. This way the panel never ends up with no identity on
                // these platforms.
                NetpowerDeviceAccountEx.UseNetpowerDeviceAccount(AppManager.Current.Account); //切回设备登录
                            await NetpowerDeviceAccountEx.TryAutoLoginWithCacheOrNetpowerDeviceAsync(AppManager.Current.Account);
                RaisePropertyChanged("IsLogin");
                RaisePropertyChanged("IsVip");
                RaisePropertyChanged("IsEvritraDevice");
                RaisePropertyChanged("IsNetpowerDevice");
                Close();
            }else if (AppManager.Current.AppInfo?.Platform == PublishPlatform.SEM || AppManager.Current.AppInfo?.Platform == PublishPlatform.WeliDevice)
            {
                await AppManager.Current.Account.LogoutAsync();
                NetpowerDeviceAccountEx.UseNetpowerDeviceAccount(AppManager.Current.Account); //切回设备登录
                await NetpowerDeviceAccountEx.TryAutoLoginWithCacheOrNetpowerDeviceAsync(AppManager.Current.Account);
                RaisePropertyChanged("IsLogin");
                RaisePropertyChanged("IsVip");
                RaisePropertyChanged("IsEvritraDevice");
                RaisePropertyChanged("IsNetpowerDevice");
                Close();
            }
            else
            {
                // Other channels stay logged out with no device fallback. Here the panel closes
                // before the change notifications are raised.
                await AppManager.Current.Account.LogoutAsync();
                Close();
                RaisePropertyChanged("IsLogin");
                RaisePropertyChanged("IsVip");
                RaisePropertyChanged("IsEvritraDevice");
                RaisePropertyChanged("IsNetpowerDevice");
            }
        }
        #endregion


        #region 关闭

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            // Invoke runs synchronously on the UI thread. This matters because Close can be
            // reached from async continuations, and CloseAction closes UI.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Result = false;
                CloseAction?.Invoke(); ;
            });
        }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }
        #endregion

    }
}
