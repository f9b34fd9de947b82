/*
 * Window whose whole content is defined in its XAML markup.
 */
using System.Windows;

namespace SuperDesktop.Views;

/// <summary>
/// WxOfficialQrCodeWindow.xaml 的交互逻辑
/// </summary>
public partial class WxOfficialQrCodeWindow : Window
{
    public WxOfficialQrCodeWindow()
    {
        InitializeComponent();
    }
}
