/*
 * Runs the skin arrangement page on the shared Arrange view model. Loading the view runs its
 * skin-loading command. A left click on a skin card runs that card's preview command, unless the
 * click landed inside a button. IsFromButton makes that check by walking up the visual tree, so a
 * button inside a card handles its own click without also starting a preview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views
{
    /// <summary>
    /// ArrangeView.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ArrangeView : UserControl
    {
        /// <summary>
        /// 初始化 <see cref="ArrangeView"/>。
        /// </summary>
        public ArrangeView()
        {
            InitializeComponent();
            // Every instance of this view binds to whatever Arrange object the shared
            // MainViewModel holds when the view is constructed.
            DataContext = MainViewModel.Instance.Arrange;
            Loaded += ArrangeView_Loaded;
        }

        /// <summary>
        /// 视图加载后自动加载皮肤列表。
        /// </summary>
        /// <param name="sender">触发加载事件的视图。</param>
        /// <param name="e">控件加载完成后的事件参数。</param>
        private void ArrangeView_Loaded(object sender, RoutedEventArgs e)
        {
            ArrangeViewModel viewModel = DataContext as ArrangeViewModel;
            // Loaded can fire again when the view is re-attached to the tree, so skins are
            // reloaded each time, as long as CanExecute allows it.
            if (viewModel?.LoadSkinsCommand.CanExecute(null) == true)
            {
                viewModel.LoadSkinsCommand.Execute(null);
            }
        }

        /// <summary>
        /// 卡片点击只预览，需要显式点击“应用”按钮才会写入配置。
        /// </summary>
        /// <param name="sender">皮肤卡片。</param>
        /// <param name="e">鼠标按键事件参数。</param>
        private void SkinCard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsFromButton(e.OriginalSource as DependencyObject))
            {
                return;
            }

            // Only a card whose DataContext is an ArrangeSkin with an executable preview command
            // reacts. The event is marked handled only in that case, so other clicks keep
            // bubbling.
            if (sender is FrameworkElement element && element.DataContext is Models.ArrangeSkin skin && skin.PreviewCommand?.CanExecute(null) == true)
            {
                skin.PreviewCommand.Execute(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 判断点击事件是否来自按钮，避免应用按钮触发卡片预览。
        /// </summary>
        /// <param name="source">事件源。</param>
        /// <returns>命中按钮返回 true。</returns>
        private static bool IsFromButton(DependencyObject source)
        {
            while (source != null)
            {
                if (source is ButtonBase)
                {
                    return true;
                }

                source = VisualTreeHelper.GetParent(source);
            }
            return false;
        }
    }
}
