/*
 * Code-behind for a XAML window that only loads its markup; the OnClosed override adds nothing
 * beyond the base behaviour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Netpower.Models;
using SuperDesktop.Helpers;
using SuperDesktop.ViewModels;

namespace SuperDesktop.VipViews
{
    /// <summary>
    /// 自定义支付内测窗口
    /// </summary>
    public partial class MicrosoftPayExperimentWindow : Window
    {
        public MicrosoftPayExperimentWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }
    }
}
