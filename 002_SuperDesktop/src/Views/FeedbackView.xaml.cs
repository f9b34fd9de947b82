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
        /// Only loads the XAML, whose sole content is an empty Grid.
        /// </summary>
        public FeedbackView()
        {
            InitializeComponent();
        }

    }
}
