using Newtonsoft.Json;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using SuperDesktop.ViewModels;
using SuperDesktop.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using static SuperDesktop.Program;

namespace SuperDesktop.ViewModels
{
    /// <summary>
    /// A movable tab container on the desktop that holds one or more partitions. Its position and
    /// size come from the base class.
    /// </summary>
    public sealed partial class GroupViewModel : SkinViewModelBase
    {
        private int selectedViewIndex;
        /// <summary>
        /// 所有桌面分区（包含映射文件夹）
        /// </summary>
        public ObservableCollection<ShellViewModel> ShellViews { get; }

        [JsonIgnore]
        public ShellViewModel SelectedView => selectedViewIndex < ShellViews.Count && selectedViewIndex >= 0 ? ShellViews[selectedViewIndex] : null;

        public int SelectedViewIndex
        {
            get => selectedViewIndex;
            set
            {
                // The index is clamped to the tab range. With no tabs, Min(0, -1) stores -1 and
                // SelectedView becomes null.
                value = Math.Min(Math.Max(0, value), ShellViews.Count - 1);
                Set(nameof(SelectedViewIndex), ref selectedViewIndex, value);
                RaisePropertyChanged(nameof(SelectedView));
            }
        }

        private bool isRenaming;
        /// <summary>
        /// 分区标题是否处于编辑模式
        /// </summary>
        [JsonIgnore]
        public bool IsRenaming
        {
            get => isRenaming;
            set => Set(nameof(IsRenaming), ref isRenaming, value);
        }

        [JsonIgnore]
        public Rect Rect => new Rect(Left, Top, Width, Height);

        private bool isFront;
        /// <summary>
        /// 是否是最上面的一块分区
        /// </summary>
        [JsonIgnore]
        public bool IsFront
        {
            get => isFront;
            set => Set(nameof(IsFront), ref isFront, value);
        }

        public GroupViewModel()
        {
            ShellViews = new ObservableCollection<ShellViewModel>();
            // Any tab change refreshes the main list of desktop partitions. The first tab added to
            // an empty group becomes selected.
            ShellViews.CollectionChanged += (sender, e) =>
            {
                MainViewModel.Instance.RaisePropertyChanged(nameof(MainViewModel.Instance.DesktopShellViews));
                if (ShellViews.Count == 1)
                    SelectedViewIndex = 0;
            };
        }

        public GroupViewModel(Rect rect)
            : this()
        {
            Left = rect.Left;
            Top = rect.Top;
            Width = rect.Width;
            Height = rect.Height;
        }

        /// <summary>
        /// New groups are 340x330 scaled from a 1920x1050 reference, so a 3840x2100 working area
        /// gives 680x660. The scan starts at the right edge, moves left one DIP at a time and goes
        /// top to bottom within each column. It takes the first spot whose 4-DIP margin touches no
        /// group, staying 8 DIPs inside the edges.
        /// </summary>
        public static bool TryGetNewGroupRect(out Rect rect)
        {
            IEnumerable<Rect> rects = MainViewModel.Instance.Groups.Select(g => g.Rect);

            System.Drawing.Rectangle workingRect = CurrentApp.GetArrangeTargetWorkingArea();
            Rect wr = WindowHelper.DeviceRectToDipRelativeToPrimary(CurrentApp.MainWindow, workingRect);
            double width = 340 * wr.Width / 1920;
            double height = 330 * wr.Height / 1050;

            double space = 4;

            for (double xx = wr.Right - width - space * 2; xx >= wr.Left + space * 2; xx--)
            {
                for (double yy = wr.Top + space * 2; yy <= wr.Bottom - height - space * 2; yy++)
                {
                    if (!rects.Any(r => r.IntersectsWith(new Rect(xx - space, yy - space, width + space * 2, height + space * 2))))
                    {
                        rect = new Rect(xx, yy, width, height);
                        return true;
                    }
                }
            }

            rect = Rect.Empty;
            return false;
        }

        private static bool CheckVip()
        {
            // Non-members are capped at 3 partitions. The dialog runs on the UI thread and its
            // result is not used; the method returns false either way.
            if (!Netpower.AppBase.AppManager.Current.Account.User.IsVip &&
                MainViewModel.Instance.ShellViews.Count() >= 3)
            {
                CurrentApp.Dispatcher.Invoke(() =>
                {
                    if (new MsgBoxDialog { OKText = LanguageHelper.GetResourceValue("L_ShowWindow_11")
                    }.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_12"),
                        LanguageHelper.GetResourceValue("L_ShowWindow_13")))
                    {
                    }
                }
                );
                return false;
            }

            return true;
        }

        //创建新桌面
        public static void CreateNewDesktopShellView(GroupViewModel group = null)
        {
            App.Config.PurchaseSource = "桌面整理 - 新建桌面分区";//埋点访问来源
            if (!CheckVip())
                return;

            if (group == null)
            {
                if (!TryGetNewGroupRect(out Rect rect))
                {
                    CurrentApp.Dispatcher.Invoke(() => new MsgBoxDialog { ShowCancel = false }.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_14"), null));
                    return;
                }

                group = new GroupViewModel(rect);
                MainViewModel.Instance.Groups.Add(group);
            }

            DesktopShellViewModel view = new DesktopShellViewModel();
            IEnumerable<string> viewTitles = MainViewModel.Instance.DesktopShellViews.Select(x => x.Title);

            // The first title gets no suffix and later ones get 2, 3 and so on, until no partition
            // has that title. viewTitles is lazy and re-reads the list on every check.
            int seed = 1;
            string title;
            do
            {
                title = LanguageHelper.GetResourceValue("CreateDesktopPartition") ?? "新建桌面分区";
                if (seed > 1)
                    title += seed.ToString();
                seed++;
            } while (viewTitles.Contains(title));

            view.Title = title;

            group.ShellViews.Add(view);
            group.SelectedViewIndex = group.ShellViews.Count - 1;

            // The new tab opens with its title in edit mode.
            group.IsRenaming = true;
        }

        //创建新映射文件夹
        public static async void CreateNewMapShellView(GroupViewModel group = null, string dirPath = null)
        {
            App.Config.PurchaseSource = "桌面整理 - 新建快捷文件夹";//埋点访问来源
            if (!CheckVip())
                return;

            // The slot is checked before the folder dialog, but the group is only created after
            // the duplicate check. A cancelled or rejected folder therefore never leaves an empty
            // group.
            Rect rect = Rect.Empty;
            if (group == null && !TryGetNewGroupRect(out rect))
            {
                CurrentApp.Dispatcher.Invoke(() => new MsgBoxDialog { ShowCancel = false }.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_14"), null));
                return;
            }

            if (dirPath == null)
            {
                OpenFolderDialog dlg = new OpenFolderDialog();
                Window window = Application.Current.MainWindow;

                if (!dlg.ShowDialog(window))
                    return;

                dirPath = dlg.FolderName;
            }

            //不允许添加重复的文件夹
            if (MainViewModel.Instance.MapShellViews.Any(x => string.Equals(x.DirectoryPath, dirPath, StringComparison.OrdinalIgnoreCase)))
            {
                CurrentApp.Dispatcher.Invoke(() => new MsgBoxDialog { ShowCancel = false }.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_15"), null));
                return;
            }

            if (group == null)
            {
                group = new GroupViewModel(rect);
                MainViewModel.Instance.Groups.Add(group);
            }

            MapShellViewModel view = new MapShellViewModel(dirPath);
            group.ShellViews.Add(view);
            group.SelectedViewIndex = group.ShellViews.Count - 1;

            group.IsRenaming = true;
            // async void: the tab is shown first and its items fill in afterwards. Exceptions here
            // are not returned to the caller.
            await view.LoadItemsAsync();
        }

        public void DeleteCurrentShellView()
        {
            // An empty desktop partition is deleted without asking. A mapped partition always asks
            // for confirmation.
            if (!(SelectedView is DesktopShellViewModel) || SelectedView.ShellItems.Count > 0)
            {
                string msg;
                if (SelectedView is DesktopShellViewModel)
                    msg = LanguageHelper.GetResourceValue("L_ShowWindow_16_DesktopTip");
                else
                    msg = LanguageHelper.GetResourceValue("L_ShowWindow_16_MappedTip");
                if (CurrentApp.Dispatcher.Invoke(() => !new MsgBoxDialog().ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_16"), msg)))
                    return;
            }

            // Desktop items return to the main box. For a mapped partition only the watcher is
            // stopped.
            if (SelectedView is DesktopShellViewModel desktopView)
                PutItemsToMainBox(desktopView);
            else if (SelectedView is MapShellViewModel mapView)
                mapView.DisposeFileSystemWatcher();

            // If the last tab was removed, the previous one is selected. If no tabs remain, the
            // whole group is removed.
            int index = ShellViews.IndexOf(SelectedView);
            ShellViews.RemoveAt(index);

            //防止表格一直显示在列表中（再添加才会消失）
            if (index == ShellViews.Count)
                index--;

            if (index >= 0)
                SelectedViewIndex = index;
            else
                MainViewModel.Instance.Groups.Remove(this);
        }

        public void DeleteAllShellViews()
        {
            if (CurrentApp.Dispatcher.Invoke(() => new MsgBoxDialog().ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_17"), null)))
            {
                // Iterate over a snapshot of the tabs.
                foreach (ShellViewModel view in ShellViews.ToArray())
                {
                    if (view is DesktopShellViewModel desktopView)
                        PutItemsToMainBox(desktopView);
                    else if (view is MapShellViewModel mapView)
                        mapView.DisposeFileSystemWatcher();
                }
                // The group is removed while its ShellViews list is left as it is.
                MainViewModel.Instance.Groups.Remove(this);
            }
        }

        /// <summary>
        /// 将桌面分区的文件放回主收纳柜
        /// </summary>
        private void PutItemsToMainBox(DesktopShellViewModel view)
        {
            // Iterate over a snapshot because items are removed from the collection during the
            // loop.
            foreach (ShellItemViewModel item in view.ShellItems.ToArray())
            {
                view.ShellItems.Remove(item);
                MainViewModel.Instance.MainBox.AddNewItem(item);
            }
        }

        /// <summary>
        /// 设置为最上面的一块分区
        /// </summary>
        public void BringToFront()
        {
            foreach (GroupViewModel group in MainViewModel.Instance.Groups)
            {
                group.IsFront = group == this;
            }
        }

        /// <summary>
        /// 将该分区的ShellView移动到鼠标所在的组头部。
        /// </summary>
        public void MergeToAnotherGroup(Point point)
        {
            // The target is the first other group whose bounds contain the drop point. If there is
            // none, nothing changes.
            GroupViewModel anotherGroupUnderMouse = MainViewModel.Instance.Groups.FirstOrDefault(x => x != this && x.Rect.Contains(point));
            if (anotherGroupUnderMouse != null)
            {
                foreach (ShellViewModel view in ShellViews)
                {
                    //只移动ShellView到另一个显示容器，
                    //如果将ShellView展开，然后转移图标，切换选项卡等操作会让ShellView撤销对文件夹的监视
                    anotherGroupUnderMouse.ShellViews.Add(view);
                }
                // The last merged tab becomes selected in the target group.
                anotherGroupUnderMouse.SelectedViewIndex = anotherGroupUnderMouse.ShellViews.Count - 1;
                MainViewModel.Instance.Groups.Remove(this);
                //埋点
                GeneralHelper.ReportButtonClickEvent("分区标签", "拖拽合并分区");
            }
        }

        /// <summary>
        /// 将该分区的ShellView拖出去形成一个新的组。
        /// </summary>
        public GroupViewModel SplitToNewGroup(Point point)
        {
            // The new group takes the parent's size at the drag point. The view is added here but
            // not removed from the parent; EndSplit decides that.
            Rect newGroupRect = new Rect(point.X, point.Y, this.Width, this.Height);
            GroupViewModel group = new GroupViewModel(newGroupRect);
            group.ShellViews.Add(SelectedView);

            MainViewModel.Instance.Groups.Add(group);
            group.BringToFront();

            return group;
        }

        public void EndSplit(GroupViewModel lastParentGroup, Point point, List<Rect> rects)
        {
            ShellViewModel view = this.SelectedView;
            // The drag group itself is excluded from the hit test.
            GroupViewModel anotherGroupUnderMouse = MainViewModel.Instance.Groups.FirstOrDefault(x => x != this && x.Rect.Contains(point));
            if (anotherGroupUnderMouse != null)
            {
                if (anotherGroupUnderMouse != lastParentGroup)
                {
                    lastParentGroup.ShellViews.Remove(view);
                    anotherGroupUnderMouse.ShellViews.Add(view);
                    //埋点
                    GeneralHelper.ReportButtonClickEvent("分区标签", "拖拽合并到其他格子");
                }
                else
                {
                    // Reordering only happens when the drop lands within the vertical band of the
                    // tab strip, taken from the first tab rect.
                    if (point.Y >= rects.First().Top && point.Y <= rects.First().Bottom)
                    {
                        // The drop defaults to the end. Otherwise it goes before the first tab
                        // whose midpoint is right of the point, minus one when moving forward,
                        // because Move removes before inserting. For example, moving from 0 to
                        // just before tab 2 gives index 1.
                        int newIndex = rects.Count - 1;
                        int oldIndex = anotherGroupUnderMouse.ShellViews.IndexOf(view);
                        for (int i = 0; i < rects.Count; i++)
                        {
                            if (point.X < rects[i].Left + rects[i].Width / 2)
                            {
                                newIndex = i;
                                if (oldIndex < newIndex)
                                    newIndex--;
                                break;
                            }
                        }

                        anotherGroupUnderMouse.ShellViews.Move(oldIndex, newIndex);
                        //埋点
                        GeneralHelper.ReportButtonClickEvent("分区标签", "拖拽排序分区");
                    }
                }

                // In both drop-onto-group cases the temporary drag group is discarded.
                MainViewModel.Instance.Groups.Remove(this);
                anotherGroupUnderMouse.SelectedViewIndex = anotherGroupUnderMouse.ShellViews.IndexOf(view);
                anotherGroupUnderMouse.BringToFront();
            }
            else
            {
                // A drop on empty space keeps this as a standalone group. The parent then selects
                // the same index, or the previous one if the last tab left.
                int oldIndex = lastParentGroup.SelectedViewIndex;
                if (oldIndex == lastParentGroup.ShellViews.Count - 1)
                    oldIndex--;

                lastParentGroup.ShellViews.Remove(view);
                lastParentGroup.SelectedViewIndex = oldIndex;
                //埋点
                GeneralHelper.ReportButtonClickEvent("分区标签", "拖拽拆分分区");
            }
        }
    }
}
