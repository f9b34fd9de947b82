/*
 * Code-behind for the screenshot preview panel, bound to the shared App.Config.ScreenshotPreview
 * view model, which the ViewModel property also returns. Drag, fold and click handlers forward
 * their work to that view model. After each resize, move or fold, the same view model is assigned
 * to ConfigBackup.Instance.ScreenshotPreviewBackup. The image path list is refreshed each time the
 * panel becomes visible, and also when a clicked file is missing.
 */
using SuperDesktop.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls.Primitives;

namespace SuperDesktop.Views
{
    /// <summary>
    /// 截图预览面板的用户控件。
    /// </summary>
    public sealed partial class ScreenshotPreviewView : UserControl
    {

        /****************************** 构造器 ******************************/

        #region 构造器

        /// <summary>
        /// 初始化用户控件。
        /// </summary>
        public ScreenshotPreviewView()
        {
            InitializeComponent();
            this.DataContext = App.Config.ScreenshotPreview;
            // IsVisibleChanged fires on both show and hide; the IsVisible check limits the refresh
            // to the moment the panel appears.
            this.IsVisibleChanged += (sender, e) =>
            {
                if (this.IsVisible)
                {
                    ViewModel.RefreshScreenshotImagePaths();
                }
            };
        }

        #endregion

        /****************************** 属性 ******************************/

        #region 属性

        private ScreenshotPreviewViewModel ViewModel { get => App.Config.ScreenshotPreview; }

        #endregion

        #region 事件处理程序

        /// <summary>
        /// 改变预览框的大小方法
        /// </summary>
        private void ResizeView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.ResizeView(sender, e);
            // This runs on every DragDelta, so the backup is reassigned many times during a single
            // drag.
            Models.ConfigBackup.Instance.ScreenshotPreviewBackup = ViewModel;
        }
        /// <summary>
        /// 移动预览框的位置方法
        /// </summary>
        private void MoveView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.MoveView(sender, e);
            Models.ConfigBackup.Instance.ScreenshotPreviewBackup = ViewModel;
        }
        /// <summary>
        /// 是否折叠控件
        /// </summary>
        private void ToggleIsFold(object sender, RoutedEventArgs e)
        {
            // The flag is flipped first, so the branch below tests the new state.
            ViewModel.IsFold = !ViewModel.IsFold;

            if (ViewModel.IsFold)
            {
                // Folding stores the full height, then subtracts the work area's rendered height:
                // for example, 400 minus a 320 workSpace leaves 80. Unfolding restores the stored
                // value instead of adding that height back.
                ViewModel.UnfoldHeight = ViewModel.Height;
                ViewModel.Height = ViewModel.Height - workSpace.ActualHeight;
            }
            else
               ViewModel.Height = ViewModel.UnfoldHeight;
            Models.ConfigBackup.Instance.ScreenshotPreviewBackup = ViewModel;
        }

        /// <summary>
        /// 打开截图详情
        /// </summary>
        private void OpenScreenshot(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be the image path string; any other type
            // gives null and the click is ignored.
            var imagePath = ((FrameworkElement)sender).DataContext as string;
            if (imagePath == null)
            {
                return;
            }

            // When the file is missing, the path list is refreshed instead of trying to open it.
            if (!File.Exists(imagePath))
            {
                ViewModel.RefreshScreenshotImagePaths();
                return;
            }

            try
            {
                // UseShellExecute opens the image with the shell's associated program; any
                // exception from the launch is swallowed.
                Process.Start(new ProcessStartInfo(imagePath) { UseShellExecute = true });
            }
            catch
            {
            }
        }


        #endregion
    }
}
