/*
 * Code-behind for one desktop group panel. Mouse and key previews pull keyboard focus back to the
 * displayed ShellView unless the title box, the search box or an item rename is in use. Thumb
 * drags for resizing and moving are passed on to the GroupViewModel, and the title rename runs
 * through the view model's IsRenaming flag. The same handlers fold and unfold the panel, add and
 * delete shell views with tracking reports, let dragged files pick a view from the header list,
 * and switch between list and icon modes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Shell;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using Size = System.Windows.Size;

namespace SuperDesktop.Views
{
    public sealed partial class GroupView : UserControl
    {
        private bool isSplitting;
        private Point startSplitPoint;
        private GroupViewModel dragingGroup;
        /// <summary>
        /// Holds the Effects value left by the last DragOver on the header list, after the selected
        /// view's DragEnter has run. Drop copies it into its own event args, so that DragOver
        /// decision controls whether the drop is forwarded.
        /// </summary>
        private DragDropEffects subTitleListDragEffects;

        /// <summary>
        /// This is null when DataContext is not a GroupViewModel. Most handlers dereference it
        /// directly and so need the binding in place; only the tracking calls use null-conditional
        /// access.
        /// </summary>
        private GroupViewModel ViewModel => DataContext as GroupViewModel;

        public GroupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 禁用文字框的拖放功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisableTextBoxDrag(object sender, RoutedEventArgs e)
        {
            DataObject.AddCopyingHandler((TextBox)sender, (obj, args) =>
            {
                // Only copies started by a drag are cancelled, so text cannot be dragged out of
                // the box. Ordinary clipboard copy, where IsDragDrop is false, still works.
                if (args.IsDragDrop) args.CancelCommand();
            });
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // This runs before the focus checks, so any press on the group raises it, even one
            // that lands in a text box.
            ViewModel.BringToFront();

            //如果焦点在标题栏编辑输入框上，则不处理后续事件，以免失去重命名的输入焦点
            if (!(titleBarTextBox.IsMouseOver || searchBarTextBox.IsMouseOver)
                   && !ViewModel.SelectedView.VisibleItems.Any(x => x.IsHitTestText && x.IsRenaming))
            {
                //聚焦于选中的视图
                var shellView = tabControl.FindVisualChild<ShellView>();
                // If no ShellView is found under the tab control, focus is left as it is.
                if (shellView != null)
                {
                    shellView.Focus();
                    // Focus() sets logical focus and Keyboard.Focus sets keyboard focus; both are
                    // set so that key input reaches the view.
                    Keyboard.Focus(shellView);
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Unlike the mouse path, this tests keyboard focus rather than hover. It also skips on
            // any item being renamed, whatever its IsHitTestText value.
            base.OnPreviewKeyDown(e);

            //如果焦点在标题栏编辑输入框上，则不处理后续事件，以免失去重命名的输入焦点
            if (!(titleBarTextBox.IsKeyboardFocused || searchBarTextBox.IsKeyboardFocused)
                  && !ViewModel.SelectedView.VisibleItems.Any(x => x.IsRenaming))
            {
                //聚焦于选中的视图
                var shellView = tabControl.FindVisualChild<ShellView>();
                if (shellView != null)
                {
                    shellView.Focus();
                    Keyboard.Focus(shellView);
                }
            }

        }

        /// <summary>
        /// 调整大小时更改视图模型的边框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResizeView(object sender, DragDeltaEventArgs e)
        {
            // Marking the drag handled stops it from bubbling further up the tree, so an outer
            // handler does not also act on the same resize.
            e.Handled = true;
            ViewModel.ResizeView(sender, e);
        }

        /// <summary>
        /// 移动视图模型
        /// </summary>
        private void MoveView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.MoveView(sender, e);
        }



        private void TitleBar_TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Losing focus ends renaming without restoring the old text, so the typed name is
            // kept, the same as with Return.
            ViewModel.IsRenaming = false;

            //本来设置TextBox的Focusable="False",TextBox不会捕获焦点，但当桌面分区处于非活跃状态时，单击后桌面分区不会被激活桌面分区入口展开会
            //带走键盘焦点导致TextBox失掉焦点而关闭重命名页面，所以这里停止失掉焦点时的处理
        }

        private void TitleBar_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    ViewModel.IsRenaming = false;
                    break;

                case Key.Tab:
                case Key.Escape:
                    // Tab and Escape cancel the edit: the title block's text is copied back into
                    // the box before renaming ends.
                    titleBarTextBox.Text = titleBarTextBlock.Text;
                    ViewModel.IsRenaming = false;
                    break;
            }

        }

        private async void TitleBar_TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the box becoming visible is handled; hiding it does nothing.
            if (titleBarTextBox.IsVisible)
            {
                // The 20 ms wait lets the visibility change finish before the text is selected and
                // focused. The whole name is then highlighted, ready to be overwritten.
                await Task.Delay(20);
                titleBarTextBox.SelectAll();
                titleBarTextBox.Focus();
                Keyboard.Focus(titleBarTextBox);
            }
        }

        /// <summary>
        /// 切换折叠状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleIsFold(object sender, RoutedEventArgs e)
        {
            // IsFold is flipped first, so the branch tests the new state. Folding saves the full
            // height and subtracts the workspace's rendered height, leaving the title bar: for
            // example, Height 400 with a 360 workspace becomes 40, and unfolding restores 400.
            ViewModel.IsFold = !ViewModel.IsFold;
            if (ViewModel.IsFold)
            {
                ViewModel.UnfoldHeight = ViewModel.Height;
                ViewModel.Height -= workSpace.ActualHeight;
            }
            else
                ViewModel.Height = ViewModel.UnfoldHeight;
        }

        private void CreateNewDesktopShellView(object sender, RoutedEventArgs e)
        {
            // Each create and delete handler reports the click with the view count from before the
            // action, closes its popup, performs the action, then reports success with the count
            // from after it. The success report is sent whenever the call returns without
            // throwing.
            GeneralHelper.ReportButtonClickEvent("桌面分区", "新建桌面分区");
            SDTrackHelper.ReportDesktopPartitionClick("新建", ViewModel?.ShellViews?.Count ?? 0, "desktop_partition_menu");
            addPopop.IsOpen = false;
            GroupViewModel.CreateNewDesktopShellView(ViewModel);
            SDTrackHelper.ReportDesktopPartitionState("新建", "成功", ViewModel?.ShellViews?.Count ?? 0, 0);
        }

        private void CreateNewMapShellView(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("桌面分区", "新建快捷文件夹");
            SDTrackHelper.ReportDesktopPartitionClick("新建快捷文件夹", ViewModel?.ShellViews?.Count ?? 0, "desktop_partition_menu");
            addPopop.IsOpen = false;
            GroupViewModel.CreateNewMapShellView(ViewModel, null);
            SDTrackHelper.ReportDesktopPartitionState("新建快捷文件夹", "成功", ViewModel?.ShellViews?.Count ?? 0, 0);
        }

        private void DeleteCurrentShellView(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("桌面分区", "删除当前分区");
            SDTrackHelper.ReportDesktopPartitionClick("删除", ViewModel?.ShellViews?.Count ?? 0, "desktop_partition_menu");
            menuPopup.IsOpen = false;
            ViewModel.DeleteCurrentShellView();
            SDTrackHelper.ReportDesktopPartitionState("删除", "成功", ViewModel?.ShellViews?.Count ?? 0, 0);
        }

        private void DeleteAllShellViews(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("桌面分区", "删除所有分区");
            SDTrackHelper.ReportDesktopPartitionClick("删除所有", ViewModel?.ShellViews?.Count ?? 0, "desktop_partition_menu");
            menuPopup.IsOpen = false;
            ViewModel.DeleteAllShellViews();
            SDTrackHelper.ReportDesktopPartitionState("删除所有", "成功", ViewModel?.ShellViews?.Count ?? 0, 0);
        }

        private async void BeginRename(object sender, MouseButtonEventArgs e)
        {
            //有边框窗口重命名场下的处理代码
            if (sender is Thumb thumb)
            {
                // Releasing capture ends the thumb's drag so the rename box can take the mouse.
                thumb.ReleaseMouseCapture();
                if (thumb == titleBarThumb)
                {
                    var titleRect = new System.Windows.Rect(titleBarTextBlock.RenderSize);
                    // For the title bar thumb, the pointer must fall inside the title text's
                    // rendered bounds, measured from its own origin. For example, a 120×20 block
                    // accepts (50,10) but not (150,10).
                    if (!titleRect.Contains(e.GetPosition(titleBarTextBlock)))
                        return;
                }
                else
                    await Task.Delay(20);
            }
            GeneralHelper.ReportButtonClickEvent("桌面分区", "重命名分区");
            SDTrackHelper.ReportDesktopPartitionClick("重命名", ViewModel?.ShellViews?.Count ?? 0, "desktop_partition_menu");
            // Senders that are not thumbs reach this line directly, with no delay or bounds check.
            ViewModel.IsRenaming = true;
        }

        private void SearchBarTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus moves to the search box every time its visibility changes, without the delay
            // used for the title box.
            searchBarTextBox.Focus();
            Keyboard.Focus(searchBarTextBox);
        }

        private void MoveToMerge(object sender, DragCompletedEventArgs e)
        {
        }

        private void SubTitleList_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                ;
            }
            else
            {
                // Each header container is hit-tested in its own coordinates. The first one under
                // the pointer becomes the selected view and gets DragEnter; if none matches,
                // Effects stays as the drag supplied it.
                for (var i = 0; i < subTitleList.Items.Count; i++)
                {
                    var listBoxItem = (FrameworkElement)subTitleList.ItemContainerGenerator.ContainerFromIndex(i);
                    var rect = new Rect(listBoxItem.RenderSize);
                    if (rect.Contains(e.GetPosition(listBoxItem)))
                    {
                        ViewModel.SelectedViewIndex = i;
                        ViewModel.SelectedView.DragEnter(e);

                        break;
                    }
                }
            }

            // The value is stored whatever the data format is.
            subTitleListDragEffects = e.Effects;
        }

        private void SubTitleList_Drop(object sender, DragEventArgs e)
        {
            e.Effects = subTitleListDragEffects;
            // When the stored value is None, the drop is not forwarded to the view.
            if (e.Effects != DragDropEffects.None)
                ViewModel.SelectedView.Drop(e);
        }

        private void SubTitleList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void SubTitleList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void SubTitleList_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse-up clears the split flag and scrolls the current ShellView's parent back to
            // the top. The cast expects that parent to be a ScrollViewer; if no ShellView is
            // found, nothing scrolls.
            isSplitting = false;

            var scrollViewer = (ScrollViewer)tabControl.FindVisualChild<ShellView>()?.Parent;
            scrollViewer?.ScrollToTop();
        }

        private void ToggleViewMode(object sender, RoutedEventArgs e)
        {
            var isList = !ViewModel.SelectedView.IsListView;
            // M22 is the vertical scale from device-independent units to device pixels.
            var m22 = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice.M22;
            // The icon size is set in device pixels: 16 for list mode and 48 for icon mode, each
            // scaled. At M22 = 1.5 these become 24 and 72. IconSize is set before IsListView
            // flips.
            ViewModel.SelectedView.IconSize = (int)((isList ? 16 : 48) * m22);
            ViewModel.SelectedView.IsListView = isList;
        }

    }
}
