/*
 * Backs a rating dialog with three exits and reports the choice through Result for HandyControl's
 * dialog-result interface. Complaint sets Result to true and flags the score pop-up in the config
 * backup; encourage sets it to false and opens the Store review page; plain close leaves Result as
 * it is.
 */
using System;
using HandyControl.Tools.Extension;
using SuperDesktop.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using log4net;
using System.Diagnostics;
using SuperDesktop.Helpers;
using SuperDesktop.UserControls;
using NotificationShowStyle = SuperDesktop.UserControls.NotificationShowStyle;

namespace SuperDesktop.ViewModels
{
    public class ScoreControlViewModel : ViewModelBase, IDialogResultable<bool>
    {
        public ScoreControlViewModel()
        {
            CloseCommand = new RelayCommand(Close);
            GoEncourageCommand = new RelayCommand(GoEncourage);
            GoComplaintCommand = new RelayCommand(GoComplaint);
        }

        private void GoComplaint()
        {
            ConfigBackup.Instance.IsPopUpScoreControl = true;
            CloseAction?.Invoke();
            // Result is assigned after CloseAction runs, so code inside CloseAction still sees the
            // earlier value.
            Result = true;
        }

        private void GoEncourage()
        {
            CloseAction?.Invoke();
            Result = false;
            var url = "ms-windows-store://review/?productid=9N1JG0J0WZ1S";
            using (Process proc = new Process())
            {
                proc.StartInfo.FileName = url;
                // Shell execution lets Windows resolve the ms-windows-store scheme to the Store
                // app.
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
            }
        }
        private void Close()
        {
            CloseAction?.Invoke();
        }

        /// <summary>
        /// 页面结果
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public Action CloseAction { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand GoEncourageCommand { get; set; }
        public RelayCommand GoComplaintCommand { get; set; }
    }
}
