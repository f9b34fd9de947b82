/*
 * Backs a trial-expiry prompt whose commands receive the window itself and close it with
 * DialogResult true for opening the VIP offer or false for closing.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using Netpower.AppBase;
using System.Windows;

namespace SuperDesktop.ViewModels
{
    public sealed class ExpireViewModel : ViewModelBase
    {
        public RelayCommand<Window> OpenVipCommand { get; }
        public RelayCommand<Window> CloseCommand { get; }


        public ExpireViewModel()
        {
            OpenVipCommand = new RelayCommand<Window>(OpenVip);
            CloseCommand = new RelayCommand<Window>(Close);
        }

        private void OpenVip(Window window)
        {
            GeneralHelper.ReportButtonClickEvent("体验到期提醒页面", "立即开通");
            if (InternetHelper.IsConnected())
            {
                // When offline, DialogResult stays unset and the window remains open after the
                // error message.
                window.DialogResult = true;
                window.Close();
            }
            else
            {
                Program.CurrentApp.ShowNetworkErrorMsg(Models.NetworkError.Normal);
            }
        }

        private void Close(Window window)
        {
            window.DialogResult = false;   
            window.Close();
        }
    }
}
