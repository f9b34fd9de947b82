using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace SuperDesktop.Models
{
    /// <summary>
    /// A question and its answer shown in the VIP window, each with a made-up user's avatar.
    /// </summary>
    public class FakeAskInfo
    {
        /// <summary>
        /// Question (key) and answer (value) pairs; the code names none, so the list is empty
        /// and the VIP window shows no questions.
        /// </summary>
        public static readonly Dictionary<string, string> Questions = new Dictionary<string, string>();

        public BitmapImage AskAvatar { get; set; }

        public BitmapImage AnswerAvatar { get; set; }

        public string Ask { get; set; }

        public string Answer { get; set; }
    }
}
