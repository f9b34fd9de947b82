/*
 * Models one on-screen box of the desktop layout: an ordered list of shell views (desktop
 * partitions or folder maps), the selected tab, rename state and a front flag. The static creators
 * run a VIP limit check, find a free spot when no group is given, add the group to
 * MainViewModel.Instance.Groups with a new view selected for renaming, and request a config save.
 * Instance methods delete, dissolve, merge, split and reorder views, and items of a removed
 * desktop partition go back to the main box. Drags and renames save only when the rectangle or
 * title captured at their start has changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using Netpower.AppBase; // for AppManager
using Newtonsoft.Json;
using System;

namespace SuperDesktop.ViewModels
{
    public sealed partial class GroupViewModel : SkinViewModelBase
    {
        public ObservableCollection<ShellViewModel> ShellViews { get; }

        private int selectedViewIndex = 0;
        [JsonIgnore]
        public ShellViewModel SelectedView => selectedViewIndex < ShellViews.Count && selectedViewIndex >= 0 ? ShellViews[selectedViewIndex] : null;
        public int SelectedViewIndex
        {
            get => selectedViewIndex;
            set
            {
                // Clamps to 0..Count-1. With no views, Min(0, -1) gives -1, so SelectedView
                // becomes null.
                value = Math.Min(Math.Max(0, value), ShellViews.Count - 1);
                Set(nameof(SelectedViewIndex), ref selectedViewIndex, value);
                RaisePropertyChanged(nameof(SelectedView));
            }
        }

        private bool isRenaming;
        private ShellViewModel renamingView;
        private string titleBeforeRename;
        [JsonIgnore]
        public bool IsRenaming
        {
            get => isRenaming;
            set
            {
                // Entering rename records the view and its title, so CompleteRename compares
                // against that same view even if the selection changes meanwhile.
                if (value && !isRenaming)
                {
                    renamingView = SelectedView;
                    titleBeforeRename = renamingView?.Title;
                }
                Set(nameof(IsRenaming), ref isRenaming, value);
            }
        }

        [JsonIgnore]
        public Rect Rect => new Rect(Left, Top, Width, Height);

        Rect? layoutBeforeDrag;
        [JsonIgnore]
        public RelayCommand BeginLayoutChangeCommand { get; }
        [JsonIgnore]
        public RelayCommand CompleteLayoutChangeCommand { get; }
        [JsonIgnore]
        public RelayCommand CompleteRenameCommand { get; }

        private bool isFront = false;
        [JsonIgnore]
        public bool IsFront { get => isFront; set => Set(nameof(IsFront), ref isFront, value); }
        public GroupViewModel()
        {
            // The rectangle is captured at drag start so CompleteLayoutChange can tell whether
            // anything actually moved.
            BeginLayoutChangeCommand = new RelayCommand(() => layoutBeforeDrag = Rect);
            CompleteLayoutChangeCommand = new RelayCommand(CompleteLayoutChange);
            CompleteRenameCommand = new RelayCommand(CompleteRename);
            ShellViews = new ObservableCollection<ShellViewModel>();
            // Any change refreshes MainViewModel.DesktopShellViews, and when one view remains it
            // becomes the selected tab.
            ShellViews.CollectionChanged += (sender, e) =>
            {
                MainViewModel.Instance.RaisePropertyChanged(nameof(MainViewModel.DesktopShellViews));
                if (ShellViews.Count == 1)
                    SelectedViewIndex = 0;
            };
        }
        public GroupViewModel(Rect rect) : this()
        {
            (Left, Top, Width, Height) = (rect.Left, rect.Top, rect.Width, rect.Height);
        }
        void CompleteLayoutChange()
        {
            var rect = layoutBeforeDrag;
            layoutBeforeDrag = null;
            // Nothing is saved if no drag was begun (the snapshot is null) or the rectangle is
            // unchanged.
            if (rect is Rect r && r != Rect)
                Program.CurrentApp?.RequestSaveConfig();
        }

        void CompleteRename()
        {
            // The comparison is ordinal, so a change only in letter case still counts as a rename
            // and is saved.
            bool shouldSave = renamingView != null && !string.Equals(renamingView.Title, titleBeforeRename, StringComparison.Ordinal);
            renamingView = null;
            titleBeforeRename = null;
            IsRenaming = false;
            if (shouldSave)
                Program.CurrentApp?.RequestSaveConfig();
        }

        public static bool TryGetNewGroupRect(out Rect rect)
        {
            // Select is deferred, so the current group rectangles are re-read on every Any call
            // inside the scan.
            var groupRects = MainViewModel.Instance.Groups.Select(g => g.Rect);

            // 设计稿指定的窗口大小
            var device = Program.CurrentApp.GetArrangeTargetWorkingArea();
            var screen = WindowHelper.DeviceRectToDipRelativeToPrimary(
                Program.CurrentApp.MainWindow,
                device);
            // The size is scaled from 340x330 at 1920x1050. For example, a 1280x700 DIP working
            // area gives about 226.7x220.
            double width = 340.0*screen.Width/ 1920;
            double height = 330.0* screen.Height / 1050;

            var margin = 4.0;  //格子之间 间距

            // The scan runs from the right edge leftwards and from top to bottom in 1-DIP steps,
            // keeping a 2×margin inset from the screen edges. The first spot whose margin-inflated
            // rectangle touches no existing group wins, so new boxes fill the rightmost column
            // first.
            for (var x = screen.Right - width - margin * 2; x >= screen.Left + margin * 2; x--)
                for (var y = screen.Top + margin * 2; y <= screen.Bottom - height - margin * 2; y++)
                {
                    if (!groupRects.Any(r => r.IntersectsWith(new Rect(x - margin, y - margin, width + margin * 2, height + margin * 2))))
                    {
                        rect = new Rect(x, y, width, height);
                        return true;
                    }
                }

            // When no spot is free, the result is Rect.Empty and false.
            rect = Rect.Empty;
            return false;
        }

        static bool CheckVip()
        {
            // The limit counts all shell views in MainViewModel, not just this group. A non-VIP
            // user at three or more views gets a dialog on the UI thread and the create is
            // refused.
            if (!AppManager.Current.Account.User.IsVip && MainViewModel.Instance.ShellViews.Count() >= 3)
            {
                Program.CurrentApp.Dispatcher.Invoke(() =>
                {
                    var dlg = new Views.MsgBoxDialog()
                    {
                        OKText = LanguageHelper.GetResourceValue("L_ShowWindow_11")
                    };
                    if (dlg.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_12"),
                                    LanguageHelper.GetResourceValue("L_ShowWindow_13")))
                    {
                    }
                });

                return false;
            }
            return true;
        }

        public static void CreateNewDesktopShellView(GroupViewModel group = null)
        {
            // The purchase source is recorded before the VIP check, so it is set even when
            // creation goes ahead.
            App.Config.PurchaseSource = "桌面整理 - 新建桌面分区";
            if (!CheckVip()) { return; }
            if (group == null)
            {
                if (!TryGetNewGroupRect(out var rect))
                {
                    Program.CurrentApp.Dispatcher.Invoke(() => new Views.MsgBoxDialog { ShowCancel = false }.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_14"), null));
                    return;
                }

                group = new GroupViewModel(rect);
                MainViewModel.Instance.Groups.Add(group);
            }

            var view = new DesktopShellViewModel();
            var titles = MainViewModel.Instance.DesktopShellViews.Select(x => x.Title);
            string title;
            var i = 1;
            // Builds a unique title: base, then base2, base3 and so on. If base and base2 exist,
            // the result is base3. A null resource falls back to the literal text.
            do
            {
                title = LanguageHelper.GetResourceValue("CreateDesktopPartition") ?? "新建桌面分区";
                if (i > 1) title += i;
                i++;
            } while (titles.Contains(title));
            view.Title = title;
            group.ShellViews.Add(view);
            group.SelectedViewIndex = group.ShellViews.Count - 1;

            // The new tab is selected and put into rename mode, so the user types its name
            // straight away.
            group.IsRenaming = true;
            Program.CurrentApp?.RequestSaveConfig();
        }

        public static async void CreateNewMapShellView(GroupViewModel group = null, string dirPath = null)
        {
            App.Config.PurchaseSource = "桌面整理 - 新建快捷文件夹";
            if (!CheckVip()) { return; }

            // rect stays Empty when a group is passed in; it is used only to build a new group.
            var rect = Rect.Empty;
            if (group == null && !TryGetNewGroupRect(out rect))
            {
                Program.CurrentApp.Dispatcher.Invoke(() => new Views.MsgBoxDialog { ShowCancel = false }.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_14"), null));
                return;
            }
            // The free-spot check runs before the folder dialog, so no folder is asked for when
            // there is no room.
            if (dirPath == null)
            { 
                var dlg = new OpenFolderDialog();
                var parent = System.Windows.Application.Current.MainWindow;
                if (!dlg.ShowDialog(parent))
                    return;
                dirPath = dlg.FolderName;
            }
            // Paths are compared case-insensitively, so the same folder cannot be mapped twice
            // under a different casing.
            if (MainViewModel.Instance.MapShellViews.Any(x => string.Equals(x.DirectoryPath, dirPath, StringComparison.OrdinalIgnoreCase)))
            {
                Program.CurrentApp.Dispatcher.Invoke(() => new Views.MsgBoxDialog { ShowCancel = false }.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_15"), null));
                return;
            }
            // The group is created only after every check passes, so a cancel or a duplicate
            // leaves no empty box.
            if (group == null)
            {
                group = new GroupViewModel(rect);
                MainViewModel.Instance.Groups.Add(group);
            }

            var view = new MapShellViewModel(dirPath);
            group.ShellViews.Add(view);
            group.SelectedViewIndex = group.ShellViews.Count - 1;
            group.IsRenaming = true;
            // The save is requested only after the folder items finish loading.
            await view.LoadItemsAsync();
            Program.CurrentApp?.RequestSaveConfig();
        }

        public void DeleteCurrentShellView()
        {
            if (SelectedView == null) return;
            // Only an empty desktop partition is removed without asking; folder maps and non-empty
            // partitions need confirmation.
            if (!(SelectedView is DesktopShellViewModel) || SelectedView.ShellItems.Count > 0)
            {
                var text = SelectedView is DesktopShellViewModel ?
                    LanguageHelper.GetResourceValue("L_ShowWindow_16_DesktopTip") :
                    LanguageHelper.GetResourceValue("L_ShowWindow_16_MappedTip");


                if (Program.CurrentApp.Dispatcher.Invoke(() => !new Views.MsgBoxDialog().ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_16"), text)))
                {

                    return;
                }
            }
            // Removing a desktop partition moves its items to the main box; removing a folder map
            // stops its file watcher.
            if (SelectedView is DesktopShellViewModel desktopShellView)
                PutItemsToMainBox(desktopShellView);
            else if (SelectedView is MapShellViewModel mapShellView)
                mapShellView.DisposeFileSystemWatcher();


            var index = ShellViews.IndexOf(SelectedView);
            ShellViews.RemoveAt(index);

            // Removing the last tab selects the new last one. For example, with 3 views, removing
            // index 2 selects 1. Removing the only view gives -1, and the group itself is removed.
            if (index == ShellViews.Count)
            {
                index--;
            }
            if (index >= 0)
                SelectedViewIndex = index;
            else
                MainViewModel.Instance.Groups.Remove(this);
            Program.CurrentApp?.RequestSaveConfig();
        }

        public void DeleteAllShellViews()
        {
            if (Program.CurrentApp.Dispatcher.Invoke(() => new Views.MsgBoxDialog().ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_17"), null)))
            {
                DissolveShellViews();
                Program.CurrentApp?.RequestSaveConfig();
            }
        }

        internal void DissolveShellViews()
        {
            // ToArray iterates over a snapshot. The views stay in ShellViews, and the whole group
            // is dropped from Groups.
            foreach (var view in ShellViews.ToArray())
            {
                if (view is DesktopShellViewModel desktopShellView)
                    PutItemsToMainBox(desktopShellView);
                else if (view is MapShellViewModel mapShellView)
                    mapShellView.DisposeFileSystemWatcher();
            }
            MainViewModel.Instance.Groups.Remove(this);
        }

        void PutItemsToMainBox(DesktopShellViewModel view)
        {
            // The copy allows removing items from the collection being walked.
            foreach (var item in view.ShellItems.ToArray())
            {
                view.ShellItems.Remove(item);
                MainViewModel.Instance.MainBox.AddNewItem(item);
            }
        }

        public void BringToFront()
        {
            foreach (var group in MainViewModel.Instance.Groups)
            {
                // Exactly one group ends up with IsFront set: this one.
                group.IsFront = group == this;
            }
        }

        public void MergeToAnotherGroup(Point point)
        {
            // The target is the first other group whose rectangle contains the drop point; with
            // none, nothing changes.
            var group = MainViewModel.Instance.Groups.FirstOrDefault(x => x != this && x.Rect.Contains(point));
            if (group != null)
            {
                foreach (var view in ShellViews)
                {
                    group.ShellViews.Add(view);
                }
                // The merged views are appended in order, and the last one becomes the selected
                // tab.
                group.SelectedViewIndex = group.ShellViews.Count - 1;
                MainViewModel.Instance.Groups.Remove(this);
                GeneralHelper.ReportButtonClickEvent("分区标签", "拖拽合并分区");
            }
        }

        public GroupViewModel SplitToNewGroup(Point point)
        {
            // The new group takes this group's size at the drag point. The selected view is added
            // without leaving this group; EndSplit later removes it from the parent passed as
            // lastParentGroup.
            var rect = new Rect(point.X, point.Y, Width, Height);
            var group = new GroupViewModel(rect);
            group.ShellViews.Add(SelectedView);
            MainViewModel.Instance.Groups.Add(group);
            group.BringToFront();
            return group;
        }

        /// <summary>
        /// Called on the temporary dragged group. The drop either moves the view into another
        /// group, reorders it within its parent, or leaves it in this new group.
        /// </summary>
        public void EndSplit(GroupViewModel lastParentGroup, Point point, List<Rect> rects)
        {
            var view = SelectedView;
            var acceptableGroup = MainViewModel.Instance.Groups.FirstOrDefault(x => x != this && x.Rect.Contains(point));
            if (acceptableGroup != null)
            {
                if (acceptableGroup != lastParentGroup)
                {
                    lastParentGroup.ShellViews.Remove(view);
                    acceptableGroup.ShellViews.Add(view);
                    GeneralHelper.ReportButtonClickEvent("分区标签", "拖拽合并到其他格子");
                }
                else
                {
                    // Reordering happens only when the drop is within the vertical span of the tab
                    // strip. The new index is the first tab whose midpoint lies right of the
                    // point, minus one when moving right, because removal shifts later tabs. For
                    // example, with tabs at 0–100, 100–200 and 200–300, dragging tab 0 to x=240
                    // gives i=2, so index 1.
                    if (point.Y >= rects.First().Top && point.Y <= rects.First().Bottom)
                    {
                        var newIndex = rects.Count - 1;
                        var oldIndex = acceptableGroup.ShellViews.IndexOf(view);
                        for (int i = 0; i < rects.Count; i++)
                        {
                            if (point.X < rects[i].Left + rects[i].Width / 2)
                            {
                                newIndex = i;
                                if (oldIndex < newIndex) newIndex--;
                                break;
                            }
                        }
                        acceptableGroup.ShellViews.Move(oldIndex, newIndex);
                        GeneralHelper.ReportButtonClickEvent("分区标签", "拖拽排序分区");
                    }
                }
                // In both drop-on-group cases the temporary group is discarded, and the target
                // selects the moved view and comes to the front.
                MainViewModel.Instance.Groups.Remove(this);
                acceptableGroup.SelectedViewIndex = acceptableGroup.ShellViews.IndexOf(view);
                acceptableGroup.BringToFront();
            }
            else
            {
                // Dropped on empty space, the view leaves its parent and stays in this group. If
                // it was the parent's last tab, the selection steps left, e.g. from 2 to 1 with
                // three tabs.
                var shellViewIndex = lastParentGroup.SelectedViewIndex;
                if (shellViewIndex == lastParentGroup.ShellViews.Count - 1) shellViewIndex--;
                lastParentGroup.ShellViews.Remove(view);
                lastParentGroup.SelectedViewIndex = shellViewIndex;
                GeneralHelper.ReportButtonClickEvent("分区标签", "拖拽拆分分区");
            }
        }
    }
}
