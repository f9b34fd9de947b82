using System.Windows;
using System.Windows.Controls;
using Netpower.AppBase.Qh360Stimulate;

namespace SuperDesktop.Views
{
    /// <summary>
    /// ExpireView.xaml 的交互逻辑
    /// </summary>
    public partial class ExpireView: Window
    {
        /// <summary>
        /// 初始化 <see cref="ExpireView"/>。
        /// </summary>
        public ExpireView()
        {
            // Only builds the XAML; no DataContext is set here.
            InitializeComponent();
        }
    }
}
