/*
 * Window that only loads its XAML content; the constructor adds no behavior of its own, and no
 * imported namespace is used here.
 */
using System.Windows;
using System.Windows.Controls;
using Netpower.AppBase.Account;
using Netpower.AppBase.Data.Models;
using Newtonsoft.Json;
using Netpower.Common.Helper;
using System.Windows.Documents.Serialization;

namespace SuperDesktop.Views
{
    /// <summary>
    /// VipInfoView.xaml 的交互逻辑
    /// </summary>
    public sealed partial class VipInfoView : Window
    {
        public VipInfoView()
        {
            InitializeComponent();
        }
    }
}
