/*
 * Code-behind for the complaint view that only loads its XAML. It sets no DataContext, so its
 * bindings use whatever DataContext it inherits from its parent.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Netpower.AppBase.Data;
using SuperDesktop.Helpers;

namespace SuperDesktop.Views
{
    /// <summary>
    /// ComplaintView.xaml 的交互逻辑
    /// </summary>
    public partial class ComplaintView: UserControl
    {
        /// <summary>
        /// 初始化 <see cref="ComplaintView"/>。
        /// </summary>
        public ComplaintView()
        {
            InitializeComponent();
        }
    }
}
