using GalaSoft.MvvmLight.Command;
using Netpower.AppBase;
using Netpower.AppBase.Data;
using Netpower.AppBase.Pay;
using Netpower.Common.NetpowerDev;
using Netpower.Models.App;
using Netpower.Models.Pay;
using SuperDesktop.Helpers;
using System;
using System.Net.Http.Headers;
using Netpower.Models.UserServer.Goods;
using System.Net.Http;
using Netpower.AppBase.Microsoft;
using System.Windows.Input;
using System.Windows;
using Netpower.UI;

namespace SuperDesktop.ViewModels
{
    public class VipInfoViewModel : GoodsWindowVm
    {
        public ICommand        CloseCommand { get; }
        public ICommand LogoutCommand { get; set; }
        public VipInfoViewModel()
        {
            CloseCommand = new RelayCommand<Window>((window) =>
            {
                // The click is reported for the membership-reminder page before the window is
                // closed.
                GeneralHelper.ReportButtonClickEvent("开通会员提醒页面", "关闭");
                // The window comes from the command parameter, and a null parameter does nothing.
                window?.Close();
            });
            LogoutCommand = new RelayCommand(async () =>
            {
               // This only logs out. It does not switch to a device account and does not close the
               // window.
               await AppManager.Current.Account.LogoutAsync();

            });
        }
    }
}
