/*
 * Backs a rating page shown as a dialog. Constructing it marks the app as scored in both the
 * config and its backup, so the page counts as seen even if it is closed at once. Roast returns
 * true; encourage opens the Store review page and returns false; close returns false and shuts the
 * application down.
 */
using System;
using HandyControl.Tools.Extension;
using log4net;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using System.Diagnostics;
using SuperDesktop.UserControls;
using NotificationShowStyle = SuperDesktop.UserControls.NotificationShowStyle;

namespace SuperDesktop.ViewModels
{
    public class ScoreViewModel : ViewModelBase, IDialogResultable<bool>
    {

        public RelayCommand RoastCommand { get; }

        public RelayCommand EncourageCommand { get; }

        public RelayCommand CloseCommand { get; }

        /// <summary>
        /// 页面结果
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public Action CloseAction { get; set; }


        public ScoreViewModel()
        {
            RoastCommand = new RelayCommand(OnRoast);
            EncourageCommand = new RelayCommand(OnEncourage);
            CloseCommand = new RelayCommand(OnClose);
            App.Config.IsScored = true;
            ConfigBackup.Instance.IsScoredBackup = App.Config.IsScored;
        }

        private void OnClose()
        {
            GeneralHelper.ReportButtonClickEvent("评分页面", "关闭");
            Result = false;
            CloseAction?.Invoke();
            // Shutdown follows CloseAction, so closing this page ends the whole program.
            Program.CurrentApp.Shutdown();
        }

        private void OnEncourage()
        {
            GeneralHelper.ReportButtonClickEvent("评分页面", "去鼓励");
            OpenUrl("ms-windows-store://review/?productid=9N1JG0J0WZ1S");
            Result = false;
            CloseAction?.Invoke();
        }

        private void OnRoast()
        {
            GeneralHelper.ReportButtonClickEvent("评分页面", "去吐槽");
            Result = true;
            CloseAction?.Invoke();
        }

        public static void OpenUrl(string url)
        {
            // Blank urls are ignored; otherwise the shell opens the url, and disposing the Process
            // object afterwards does not end the launched program.
            if (string.IsNullOrWhiteSpace(url)) return;

            using (Process proc = new Process())
            {
                proc.StartInfo.FileName = url;
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
            }
        }
    }
}
