using System.Windows;
using System.Windows.Controls;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views
{
    /// <summary>
    /// ContactView.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ContactView : UserControl
    {
        /// <summary>
        /// 初始化 <see cref="ContactView"/>。
        /// </summary>
        public ContactView()
        {
            // No DataContext is set here; it comes from the host.
            InitializeComponent();
        }
    }
}
