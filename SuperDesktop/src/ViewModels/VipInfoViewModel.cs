/*
 * Backs the membership reminder dialog, reusing the goods window view model and adding a reported
 * close and a logout that only ends the session.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Netpower.AppBase;
using Netpower.AppBase.Pay;
using SuperDesktop.Helpers;

namespace SuperDesktop.ViewModels
{
    public partial class VipInfoViewModel : GoodsWindowVm
    {
        public ICommand CloseCommand { get; }
        public ICommand LogoutCommand { get; set; }

        public VipInfoViewModel()
        {
            // The click is reported even when no window is passed; a null window only skips Close.
            CloseCommand = new RelayCommand<System.Windows.Window>(window =>
            {
                GeneralHelper.ReportButtonClickEvent("开通会员提醒页面", "关闭");

                window?.Close();
            });

            LogoutCommand = new RelayCommand(async () =>
            {
                await AppManager.Current.Account.LogoutAsync();
            });
        }
    }
}
