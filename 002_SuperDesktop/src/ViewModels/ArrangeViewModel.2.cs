using SuperDesktop.Converters;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using Netpower.AppBase;
using Netpower.Common;
using HandyControl.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SuperDesktop.ViewModels
{
    public sealed partial class ArrangeViewModel : ViewModelBase
    {
        private static readonly RuleTypeNameConverter ruleTypeNameConverter = new RuleTypeNameConverter();
        private IEnumerable<ArrangeSkin> funkySkins;
        private bool skinUpdating;
        private bool isShowMore;

        public RelayCommand ShowMoreCommand { get; }
        public RelayCommand BackHomeCommand { get; }

        public RelayCommand LoadSkinsCommand { get; }
        public bool IsSwitchingSkin { get; private set; }

        public IEnumerable<ArrangeSkin> FunkySkins
        {
            get => funkySkins;
            set => Set(nameof(FunkySkins), ref funkySkins, value);
        }

        public bool SkinUpdating
        {
            get => skinUpdating;
            set => Set(nameof(SkinUpdating), ref skinUpdating, value);
        }

        public bool IsShowMore
        {
            get => isShowMore;
            set => Set(nameof(IsShowMore), ref isShowMore, value);
        }

        public List<ArrangeSkin> ClassesSkins { get; } = new List<ArrangeSkin>
        {
            ArrangeSkin.DefaultPartition, ArrangeSkin.EfficientOffice, ArrangeSkin.Minimalism, ArrangeSkin.SquareSpace
        };
        public List<ArrangeSkin> CoolSkins { get; } = new List<ArrangeSkin>
        {
            ArrangeSkin.Honeycomb, ArrangeSkin.Dashboard, ArrangeSkin.IOS
        };

        public ArrangeViewModel()
        {
            ShowMoreCommand = new RelayCommand(ShowMore);
            BackHomeCommand = new RelayCommand(BackHome);

            LoadSkinsCommand = new AsyncRelayCommand(ArrangeSkin.LoadSkinsTest);
        }

        private void ShowMore()
        {
            GeneralHelper.ReportButtonClickEvent("桌面整理", "查看更多模板");
            FunkySkins = ArrangeSkin.FunkySkins;
            IsShowMore = true;
        }

        private void BackHome()
        {
            GeneralHelper.ReportButtonClickEvent("桌面整理", "返回");
            FunkySkins = ArrangeSkin.HotFunkySkins;
            IsShowMore = false;
        }

        /// <summary>
        /// Applies a skin for preview. Usable skins switch directly; locked skins run in preview
        /// mode with a countdown, unless the preview-mode interception step takes over first.
        /// </summary>
        public async Task PreviewSkin(ArrangeSkin skin)
        {
            if (skin == null) throw new ArgumentNullException(nameof(skin));
            if (IsSwitchingSkin) return;
            // The default partition is never previewed once its trial has lapsed; the expiry
            // dialog is shown instead of falling into the preview branch below.
            if (IsDefaultPartition(skin) && !CanUseSkin(skin))
            {
                VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
                return;
            }

            if (CanUseSkin(skin))
            {
                // The backup GUID changes only when the switch succeeds, and it keeps its old
                // value when the skin has no wallpaper GUID.
                if (await SwitchSkin(skin, true, true, true)) ConfigBackup.Instance.GUID = skin.Wallpaper?.GUID ?? ConfigBackup.Instance.GUID;
            }
            else
            {
                // When this returns true the interception has handled the click, so no switch or
                // countdown happens.
                if (Program.CurrentApp.TryInterceptPreviewModeVipDirectly("PreviewModeABTest")) return;
                if (await SwitchSkin(skin, false, true, true)) Program.CurrentApp.StartPreviewModeCountDown();
            }
        }

        /// <summary>
        /// Matches by reference or by ordinal name equality, so a deserialized copy of the default
        /// partition still counts. A null skin gives false.
        /// </summary>
        public static bool IsDefaultPartition(ArrangeSkin skin)
        {
            return ReferenceEquals(skin, ArrangeSkin.DefaultPartition)
                || string.Equals(skin?.Name, ArrangeSkin.DefaultPartition.Name, StringComparison.Ordinal);
        }

        public static bool IsFreeSkin(ArrangeSkin skin)
        {
            return IsDefaultPartition(skin);
        }

        /// <summary>
        /// VIP users can use every skin. Other users can use only the default partition, and only
        /// while its trial is active.
        /// </summary>
        public static bool CanUseSkin(ArrangeSkin skin)
        {
            return AppManager.Current.Account.User?.IsVip == true
                || IsDefaultPartition(skin) && VIPManagHelper.IsDefaultDesktopTidyTrialActive();
        }

        public void MarkCurrentSkinAsSelected()
        {
            ClearSkinSelection();
            if (App.Config.ArrangeSkin != null) App.Config.ArrangeSkin.IsSelected = true;
        }

        public void SyncSkinSelectionWithConfig()
        {
            ClearSkinSelection();
            // While a switch is arranging, selection stays cleared so no skin is shown as selected
            // until the switch finishes.
            if (IsSwitchingSkin && MainViewModel.Instance.IsArranging) return;
            // A skin is marked only when the main view is showing, auto-use is on, and the
            // configured skin is neither null nor the raw desktop.
            if (!Program.CurrentApp.IsMainShowing || !App.Config.AutoUseArrangeOnStart
                || App.Config.ArrangeSkin == null || ReferenceEquals(App.Config.ArrangeSkin, ArrangeSkin.RawDesktop)
                || App.Config.ArrangeSkin.IsRawDesktop) return;
            App.Config.ArrangeSkin.IsSelected = true;
        }

        public void ClearSkinSelection()
        {
            // Clears the flag on every known skin and on the configured instance, since the
            // configured skin may be a separate object from the list entries.
            foreach (var skin in ClassesSkins.Concat(CoolSkins).Concat(ArrangeSkin.FunkySkins))
            {
                if (skin != null) skin.IsSelected = false;
            }
            if (App.Config.ArrangeSkin != null) App.Config.ArrangeSkin.IsSelected = false;
        }

        /// <summary>
        /// Only one switch runs at a time; a call that overlaps a running switch returns false at
        /// once. Any failure rolls back config, groups, rule targets, items and the Computer and
        /// RecycleBin ids, then returns false rather than throwing.
        /// </summary>
        public async Task<bool> SwitchSkin(ArrangeSkin skin, bool isUse = true, bool isPreview = false, bool showSuccess = true)
        {
            if (skin == null) throw new ArgumentNullException(nameof(skin));
            if (IsSwitchingSkin) return false;

            IsSwitchingSkin = true;
            var succeeded = false;
            Action restoreState = null;
            try
            {
                if (IsDefaultPartition(skin))
                {
                    // The trial state is initialized before the check so that CanUseSkin reads
                    // current trial data instead of an uninitialized default.
                    await VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync(default(CancellationToken));
                    if (!CanUseSkin(skin))
                    {
                        VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
                        return false;
                    }
                }
                await skin.CheckSkinSettings();
                // Built-in class skins build their groups in code, so only other non-raw skins
                // need at least one group.
                if (!skin.IsRawDesktop && !ClassesSkins.Contains(skin) && skin.Groups.Count == 0)
                    throw new InvalidOperationException("The arrange skin contains no groups.");
                Program.CurrentApp.EnsureArrangeInfosInitialized();

                // The snapshot is taken before anything is changed, so restoreState can rebuild
                // the exact previous layout.
                var previousSkin = App.Config.ArrangeSkin;
                var previousAutoUse = App.Config.AutoUseArrangeOnStart;
                var previousGroups = MainViewModel.Instance.Groups.ToArray();
                var previousRules = ArrangeRuleViewModel.DefaultGroupRules.ToDictionary(rule => rule, rule => rule.TargetView);
                var previousItems = MainViewModel.Instance.ShellViews.ToDictionary(view => view, view => view.ShellItems.ToArray());
                var previousComputerId = ShellItemViewModel.Computer.ArrangeID;
                var previousRecycleBinId = ShellItemViewModel.RecycleBin.ArrangeID;
                var previousAutoCreated = App.Config.AutoArrangeCreated;
                var previousPurchaseSource = App.Config.PurchaseSource;
                var wasShowing = Program.CurrentApp.IsMainShowing;
                restoreState = () =>
                {
                    ClearSkinSelection();
                    App.Config.ArrangeSkin = previousSkin;
                    App.Config.AutoUseArrangeOnStart = previousAutoUse;
                    App.Config.AutoArrangeCreated = previousAutoCreated;
                    App.Config.PurchaseSource = previousPurchaseSource;
                    MainViewModel.Instance.Groups.Clear();
                    foreach (var group in previousGroups) MainViewModel.Instance.Groups.Add(group);
                    foreach (var rule in previousRules) rule.Key.TargetView = rule.Value;
                    foreach (var entry in previousItems)
                    {
                        entry.Key.ShellItems.Clear();
                        foreach (var item in entry.Value) entry.Key.ShellItems.Add(item);
                    }
                    ShellItemViewModel.Computer.ArrangeID = previousComputerId;
                    ShellItemViewModel.RecycleBin.ArrangeID = previousRecycleBinId;
                    // Hides the main view again only if it was hidden before the switch started.
                    if (!wasShowing) Program.CurrentApp.HideMainView();
                    SyncSkinSelectionWithConfig();
                };
                // Set before Groups is cleared. SyncSkinSelectionWithConfig checks this flag, so
                // no selection is marked while the layout is half built.
                MainViewModel.Instance.IsArranging = true;
                ClearSkinSelection();
                App.Config.ArrangeSkin = skin;
                if (ReferenceEquals(skin, ArrangeSkin.RawDesktop))
                {
                    Program.CurrentApp.HideMainView();
                }
                else
                {
                    Program.CurrentApp.ShowMainView(isUse, true);
                    // ShowMainView may fail to show the window, so this throws and the catch block
                    // rolls back.
                    if (!Program.CurrentApp.IsMainShowing)
                        throw new InvalidOperationException("The arrange window could not be shown.");
                }
                MainViewModel.Instance.Groups.Clear();
                if (!ReferenceEquals(skin, ArrangeSkin.RawDesktop))
                {
                    App.Config.PurchaseSource = (isUse ? "桌面整理 - " : "桌面整理 - 预览 - ") + skin.Name;

                    if (ReferenceEquals(skin, ArrangeSkin.DefaultPartition))
                    {
                        await SwitchToDefaultPartitionAsync();
                    }
                    else if (ReferenceEquals(skin, ArrangeSkin.EfficientOffice))
                    {
                        await SwitchToEfficientOfficeAsync();
                    }
                    else if (ReferenceEquals(skin, ArrangeSkin.Minimalism))
                    {
                        await SwitchToMinimalismAsync();
                    }
                    else if (ReferenceEquals(skin, ArrangeSkin.SquareSpace))
                    {
                        await SwitchToSquareSpaceAsync();
                    }
                    else
                    {
                        // Template skins hand out rules in order: group i takes rvms[i], and the
                        // last group also takes every rule in others. Example: with 3 groups they
                        // get Shortcut, Folder and Other, plus Image, Video, Audio, Compressed and
                        // Document.
                        App.Config.AutoArrangeCreated = true;
                        var i = 0;
                        var rvms = new List<ArrangeRuleViewModel>
                        {
                            ArrangeRuleViewModel.Shortcut, ArrangeRuleViewModel.Folder, ArrangeRuleViewModel.Other
                        };
                        var others = new List<ArrangeRuleViewModel>
                        {
                            ArrangeRuleViewModel.Image, ArrangeRuleViewModel.Video,
                            ArrangeRuleViewModel.Audio, ArrangeRuleViewModel.Compressed,
                            ArrangeRuleViewModel.Document, ArrangeRuleViewModel.Other
                        };

                        // With 4 groups, Document gets its own box in the third slot. With 2
                        // groups, Folder is folded into the catch-all box instead. rvms[i] has no
                        // bounds check, so the group count is expected to be at most rvms.Count.
                        if (skin.Groups.Count == 4)
                        {
                            rvms.Insert(2, ArrangeRuleViewModel.Document);
                            others.Remove(ArrangeRuleViewModel.Document);
                        }
                        if (skin.Groups.Count == 2)
                        {
                            rvms.Remove(ArrangeRuleViewModel.Folder);
                            others.Insert(0, ArrangeRuleViewModel.Folder);
                        }

                        var targetRect = GetArrangeTargetRect();
                        foreach (var group in skin.Groups)
                        {
                            var rect = group.Value;
                            // Template rects are designed for a 1920×1080 canvas and scaled to the
                            // target area. Example: on a 3840×2160 area, X=960 becomes Left+1920
                            // and Width=300 becomes 600.
                            rect.X = targetRect.Left + rect.X * targetRect.Width / 1920;
                            rect.Y = targetRect.Top + rect.Y * targetRect.Height / 1080;
                            rect.Width *= targetRect.Width / 1920;
                            rect.Height *= targetRect.Height / 1080;
                            var gvm = new GroupViewModel(rect) { Skin = group.Key };
                            MainViewModel.Instance.Groups.Add(gvm);

                            var view = CreateDefaultRuleView(rvms[i].RuleType);
                            gvm.ShellViews.Add(view);

                            if (i == rvms.Count - 1)
                            {
                                foreach (var rule in others)
                                {
                                    await view.LoadArrangeRuleItemsAsync(rule);
                                    rule.TargetView = view;
                                }
                            }
                            else
                            {
                                if (i == 0)
                                {
                                    // Computer and RecycleBin items go to the first box, the one
                                    // that holds shortcuts.
                                    ShellItemViewModel.Computer.ArrangeID = view.ID;
                                    ShellItemViewModel.RecycleBin.ArrangeID = view.ID;
                                }
                                await view.LoadArrangeRuleItemsAsync(rvms[i]);
                            }
                            rvms[i].TargetView = view;
                            i++;
                        }
                    }

                    await MainViewModel.Instance.MainBox.LoadItemsAsync();
                    // Rules are applied only after MainBox has reloaded its items, so leftover
                    // items can be routed. A false result throws so the rollback runs.
                    if (!DesktopShellViewModel.ApplyCurrentArrangeRules())
                        throw new InvalidOperationException("The desktop arrange rules could not be applied.");
                    MainViewModel.Instance.MainBox.NormalizeLayoutState();
                    GC.Collect();
                }

                if (!string.IsNullOrEmpty(skin.Wallpaper?.GUID))
                {
                    App.Config.Wallpaper = skin.Wallpaper;
                    await Program.CurrentApp.ShowLiveDesktopViewAsync(false, true, true);
                }
                MainViewModel.Instance.IsArranging = false;   // 这一行必须放在前面才起效
                // Preview leaves AutoUseArrangeOnStart and the saved config untouched, so a
                // preview does not replace the skin stored in config.
                if (isUse)
                {
                    App.Config.AutoUseArrangeOnStart = !skin.IsRawDesktop;
                    SyncSkinSelectionWithConfig();
                    Program.CurrentApp.AcceptPreviewModeUse();
                }
                succeeded = true;
                if (showSuccess)
                    Growl.Success(isPreview ? string.Format(LanguageHelper.GetResourceValue("L_Ui_DesktopLayoutPreviewedSuccessfully"), skin.Name)
                                            : LanguageHelper.GetResourceValue("L_Ui_DesktopLayoutAppliedSuccessfully"), "");
                return true;
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog($"Arrange.SwitchSkin failed skin={skin?.Name}, type={ex.GetType().FullName}, message={ex.Message}");
                GeneralHelper.ReportException(ex);
                try
                {
                    restoreState?.Invoke();
                }
                catch (Exception restoreEx)
                {
                    ClearSkinSelection();
                    Program.CurrentApp.HideMainView();
                    NetpowerDev.Logger.Debug($"Restore arrange state failed: {restoreEx}", "DesktopArrange");
                }
                return false;
            }
            finally
            {
                MainViewModel.Instance.IsArranging = false;
                // The finally block runs after the catch block's rollback, so the selection sync
                // and screen snapshot always see the final state.
                IsSwitchingSkin = false;
                SyncSkinSelectionWithConfig();
                Program.CurrentApp.RememberArrangeScreenSnapshot(); // 重置桌面轮廓发生的改变
                // Config is saved only for a successful, non-preview switch.
                if (succeeded && isUse) Program.CurrentApp.publicSaveConfig();
            }
        }

        public Task<bool> SwitchSkinTest(ArrangeSkin skin)
        {
            return SwitchSkin(skin, true, false, false);
        }

        /// <summary>
        /// The default partition places a single box one third of the area in size in the top-right
        /// corner, 16 DIP in from the edges. It holds only documents. All other rules, plus
        /// Computer and RecycleBin, stay in MainBox.
        /// </summary>
        private static async Task SwitchToDefaultPartitionAsync()
        {
            var targetRect = GetArrangeTargetRect();
            var margin = 16d;
            var width = targetRect.Width / 3d;
            var height = targetRect.Height / 3d;
            var rect = new Rect(
                x: targetRect.Right - width - margin,
                y: targetRect.Top + margin,
                width: width,
                height: height);

            var group = new GroupViewModel(rect);
            MainViewModel.Instance.Groups.Add(group);

            var view = new DesktopShellViewModel
            {
                Title = LanguageHelper.GetResourceValue("FileStorage") ?? "文件收纳"
            };
            group.ShellViews.Add(view);

            foreach (var rule in ArrangeRuleViewModel.DefaultGroupRules)
            {
                rule.TargetView = MainViewModel.Instance.MainBox;
            }

            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Document);
            ArrangeRuleViewModel.Document.TargetView = view;
            ShellItemViewModel.Computer.ArrangeID = MainViewModel.Instance.MainBox.ID;
            ShellItemViewModel.RecycleBin.ArrangeID = MainViewModel.Instance.MainBox.ID;
        }

        /// <summary>
        /// 桌面整理 - 高效办公
        /// </summary>
        private static async Task SwitchToEfficientOfficeAsync()
        {
            // Shortcuts and system items stay on the main box. TryGetNewGroupRect may find no free
            // space, and then that box and its rules are skipped.
            ShellItemViewModel.Computer.ArrangeID = MainViewModel.Instance.MainBox.ID;
            ShellItemViewModel.RecycleBin.ArrangeID = MainViewModel.Instance.MainBox.ID;
            ArrangeRuleViewModel.Shortcut.TargetView = MainViewModel.Instance.MainBox;

            if (GroupViewModel.TryGetNewGroupRect(out var rect))
            {
                var group = new GroupViewModel(rect);
                MainViewModel.Instance.Groups.Add(group);

                var view = CreateDefaultRuleView(RuleType.Folder);
                await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Folder);
                view.IsListView = true;
                group.ShellViews.Add(view);
                ArrangeRuleViewModel.Folder.TargetView = view;
            }
            if (GroupViewModel.TryGetNewGroupRect(out rect))
            {
                var group = new GroupViewModel(rect);
                MainViewModel.Instance.Groups.Add(group);

                var view = CreateDefaultRuleView(RuleType.Document);
                group.ShellViews.Add(view);
                await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Document);
                ArrangeRuleViewModel.Document.TargetView = view;

                view = CreateDefaultRuleView(RuleType.Image);
                group.ShellViews.Add(view);
                await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Image);
                ArrangeRuleViewModel.Image.TargetView = view;

                view = CreateDefaultRuleView(RuleType.Compressed);
                group.ShellViews.Add(view);
                await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Compressed);
                ArrangeRuleViewModel.Compressed.TargetView = view;

                view = CreateDefaultRuleView(RuleType.Other);
                group.ShellViews.Add(view);
                foreach (var rule in new[] { ArrangeRuleViewModel.Video, ArrangeRuleViewModel.Audio, ArrangeRuleViewModel.Other })
                {
                    await view.LoadArrangeRuleItemsAsync(rule);
                    rule.TargetView = view;
                }
            }
        }

        /// <summary>
        /// 桌面整理 - 极简主义
        /// </summary>
        private static async Task SwitchToMinimalismAsync()
        {
            var rect = GetArrangeTargetRect();
            // Inflate with negative values shrinks each side by a third, leaving the middle third.
            // Example: a 1920×1080 area gives 640×360 at (640,360).
            rect.Inflate(-rect.Width / 3, -rect.Height / 3);
            var group = new GroupViewModel(rect);
            MainViewModel.Instance.Groups.Add(group);

            var view = CreateDefaultRuleView(RuleType.Shortcut);
            group.ShellViews.Add(view);
            ShellItemViewModel.Computer.ArrangeID = view.ID;
            ShellItemViewModel.RecycleBin.ArrangeID = view.ID;
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Shortcut);
            ArrangeRuleViewModel.Shortcut.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Folder);
            group.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Folder);
            ArrangeRuleViewModel.Folder.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Document);
            group.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Document);
            ArrangeRuleViewModel.Document.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Image);
            group.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Image);
            ArrangeRuleViewModel.Image.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Compressed);
            group.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Compressed);
            ArrangeRuleViewModel.Compressed.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Other);
            group.ShellViews.Add(view);
            foreach (var rule in new[] { ArrangeRuleViewModel.Video, ArrangeRuleViewModel.Audio, ArrangeRuleViewModel.Other })
            {
                await view.LoadArrangeRuleItemsAsync(rule);
                rule.TargetView = view;
            }
        }

        /// <summary>
        /// 桌面整理 - 方正空间
        /// </summary>
        private static async Task SwitchToSquareSpaceAsync()
        {
            var targetRect = GetArrangeTargetRect();
            // Lays out a centered 2×2 grid of boxes, each a quarter of the area in size, with gaps
            // half a box wide and high. Example: on 1920×1080, boxes are 480×270, gaps 240×135,
            // and left is 360.
            var width = targetRect.Width / 4;
            var height = targetRect.Height / 4;
            var hSpace = width / 2;
            var vSpace = height / 2;
            var left = targetRect.Left + (targetRect.Width - (width * 2) - hSpace) / 2;
            var top = targetRect.Top + (targetRect.Height - (height * 2) - vSpace) / 2;
            var rect = new Rect(left, top, width, height);
            var group = new GroupViewModel(rect);
            MainViewModel.Instance.Groups.Add(group);

            var view = CreateDefaultRuleView(RuleType.Shortcut);
            group.ShellViews.Add(view);
            ShellItemViewModel.Computer.ArrangeID = view.ID;
            ShellItemViewModel.RecycleBin.ArrangeID = view.ID;
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Shortcut);
            ArrangeRuleViewModel.Shortcut.TargetView = view;

            rect = new Rect(left + width + hSpace, top, width, height);
            group = new GroupViewModel(rect);
            MainViewModel.Instance.Groups.Add(group);

            view = CreateDefaultRuleView(RuleType.Folder);
            group.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Folder);
            ArrangeRuleViewModel.Folder.TargetView = view;

            rect = new Rect(left, top + height + vSpace, width, height);
            group = new GroupViewModel(rect);
            MainViewModel.Instance.Groups.Add(group);

            view = CreateDefaultRuleView(RuleType.Document);
            group.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Document);
            ArrangeRuleViewModel.Document.TargetView = view;

            rect = new Rect(left + width + hSpace, top + height + vSpace, width, height);
            group = new GroupViewModel(rect);
            MainViewModel.Instance.Groups.Add(group);

            view = CreateDefaultRuleView(RuleType.Other);
            group.ShellViews.Add(view);
            foreach (var rule in new[] { ArrangeRuleViewModel.Image, ArrangeRuleViewModel.Video, ArrangeRuleViewModel.Audio, ArrangeRuleViewModel.Compressed, ArrangeRuleViewModel.Other })
            {
                await view.LoadArrangeRuleItemsAsync(rule);
                rule.TargetView = view;
            }
        }

        private static DesktopShellViewModel CreateDefaultRuleView(RuleType type)
        {
            // The rule type's display name from the converter becomes the box title.
            var ruleName = (string)ruleTypeNameConverter.Convert(type, null, null, null);
            var view = new DesktopShellViewModel()
            {
                Title = ruleName
            };
            return view;
        }

        /// <summary>
        /// Converts the device-pixel working area to DIPs relative to the primary screen, the units
        /// Rect positions use here.
        /// </summary>
        private static Rect GetArrangeTargetRect()
        {
            var workingArea = Program.CurrentApp.GetArrangeTargetWorkingArea();
            return WindowHelper.DeviceRectToDipRelativeToPrimary(Program.CurrentApp.MainWindow, workingArea);
        }
    }
}
