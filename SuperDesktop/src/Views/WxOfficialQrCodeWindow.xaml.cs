/*
 * Window whose whole content is defined in its XAML markup.
 */
using System.Windows;

namespace SuperDesktop.Views
{
    /// <summary>
    /// 微信公众号二维码窗口
    /// </summary>
    public partial class WxOfficialQrCodeWindow : Window
    {
        /// <summary>
        /// Window with no content of its own; it sizes to its content and opens centered.
        /// </summary>
        public WxOfficialQrCodeWindow()
        {
            InitializeComponent();
        }
    }
}
