/*
 * Backs a contact dialog that implements IDialogResultable<bool>. CloseCommand sets Result to
 * false, calls CloseAction if one is assigned, and reports the click. OpenEmailCommand hands a
 * mailto link to ExplorerHelper.Execute and reports that click too.
 */
using System;
using HandyControl.Tools.Extension;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using static HandyControl.Tools.Extension.IDialogResultable<bool>;

namespace SuperDesktop.ViewModels
{
    public sealed class ContactViewModel : ViewModelBase, IDialogResultable<bool>
    {
        public RelayCommand CloseCommand { get; }
        public RelayCommand OpenEmailCommand { get; }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }
        public ContactViewModel()
        {
            CloseCommand = new RelayCommand(() =>
            {
                Result = false;
                CloseAction?.Invoke();
                GeneralHelper.ReportButtonClickEvent("联系客服页面", "关闭");
            });
            OpenEmailCommand = new RelayCommand(() =>
            {
                ExplorerHelper.Execute("mailto:windows-support@desktop-help.example?subject=超级桌面");
                GeneralHelper.ReportButtonClickEvent("联系客服页面", "邮箱");
            });
        }
    }
}
