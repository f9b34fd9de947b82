using System.Windows.Controls;/*WPF控件 */
using System.Windows.Media.Animation;

namespace SuperDesktop.Views
{
    /// <summary>
    /// FeedbackView.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; its bindings go to the FeedbackViewModel the settings view supplies.
        /// </summary>
        public FeedbackView()
        {
            InitializeComponent();
        }

    }
}
