/*
 * Code-behind for a score view that only builds its XAML layout in the constructor and defines no
 * handlers.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using SuperDesktop.ViewModels;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.Views
{
    /// <summary>
    /// ScoreView.xaml 的交互逻辑
    /// </summary>
    public partial class ScoreView : UserControl
    {
        public ScoreView()
        {
            this.InitializeComponent();
        }

    }

}
