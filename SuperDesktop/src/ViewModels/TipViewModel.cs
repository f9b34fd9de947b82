/*
 * Holds a tip message's text, success flag and display time for a view; Content and Success raise
 * change notifications, while KeepTime, in seconds, is a plain property without notification.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;

namespace SuperDesktop.ViewModels
{
    /// <summary>
    /// 提示消息视图模型。
    /// </summary>
    public class TipViewModel : ViewModelBase
    {
        private bool _success = true;
        /// <summary>
        /// Defaults to a localized submitted-successfully message with Success true, so a tip shown
        /// without setup reads as a success.
        /// </summary>
        private string _content = LanguageHelper.GetResourceValue("L_Ui_SubmittedSuccessfully");

        /// <summary>
        /// 文本是否为[成功的、肯定的]。
        /// </summary>
        public bool Success
        {
            get => _success;
            set
            {
                _success = value;
                RaisePropertyChanged(nameof(Success));
            }
        }

        /// <summary>
        /// 文本在界面的展示时长，单位为秒。
        /// </summary>
        public int KeepTime { get; set; }

        /// <summary>
        /// 文本内容。
        /// </summary>
        public string Content
        {
            get => _content;
            set
            {
                _content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }
    }
}
