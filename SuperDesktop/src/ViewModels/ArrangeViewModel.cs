/*
 * Drives the desktop-arrangement page. ShowMore and BackHome swap the shown template list between
 * the full set and the hot set. PreviewSkin uses the raw-desktop flag, VIP status and the
 * default-partition trial to decide whether a template is used, previewed with a countdown, or
 * blocked. SwitchSkin makes the change: it snapshots config, groups, rule targets, box contents
 * and the Computer/Recycle Bin box IDs into a restore closure. It then either dissolves every
 * group back into the main box or builds new groups for the chosen template and reapplies rules
 * and wallpaper; an exception runs the closure to put the earlier layout back. IsSwitchingSkin
 * blocks overlapping switches, and the finally block resets it, resyncs selection marks and saves
 * config only after a successful use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using HandyControl.Controls;
using Netpower.AppBase;
using Netpower.Common;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.ViewModels
{
    public sealed partial class ArrangeViewModel : Mvvm.ViewModelBase
    {
        /// <summary>
        /// Shared converter, used only by CreateDefaultRuleView to turn a RuleType into a box
        /// title.
        /// </summary>
        private static readonly Converters.RuleTypeNameConverter ruleTypeNameConverter = new Converters.RuleTypeNameConverter();

        /// <summary>
        /// Backing field for FunkySkins. It stays null until ShowMore or BackHome assigns the full
        /// list or the hot list.
        /// </summary>
        private IEnumerable<ArrangeSkin> funkySkins;
        private bool skinUpdating;
        private bool isShowMore;

        #region 命令

        public Mvvm.RelayCommand ShowMoreCommand { get; }
        public Mvvm.RelayCommand BackHomeCommand { get; }

        #endregion

        /// <summary>
        /// 装有整理样式的列表
        /// </summary>
        public IEnumerable<ArrangeSkin> FunkySkins { get => funkySkins; set => this.Set(nameof(FunkySkins), ref funkySkins, value); }

        /// <summary>
        /// 加载整理样式的命令
        /// </summary>
        public Mvvm.RelayCommand LoadSkinsCommand { get; }

        /// <summary>
        /// 概念样式的列表
        /// </summary>
        public List<ArrangeSkin> ClassesSkins { get; } = new List<ArrangeSkin>
            {
                ArrangeSkin.RawDesktop,
                ArrangeSkin.EfficientOffice,
                ArrangeSkin.Minimalism,
                ArrangeSkin.SquareSpace,
            };

        /// <summary>
        /// 概念样式的列表
        /// </summary>
        public List<ArrangeSkin> CoolSkins { get; } = new List<ArrangeSkin>
            {
                ArrangeSkin.Honeycomb,
                ArrangeSkin.Dashboard,
                ArrangeSkin.IOS,
            };

        /// <summary>
        /// 样式更新中
        /// </summary>
        public bool SkinUpdating { get => skinUpdating; set => this.Set(nameof(SkinUpdating), ref skinUpdating, value); }

        /// <summary>
        /// 正在切换桌面整理样式。
        /// </summary>
        public bool IsSwitchingSkin { get; private set; }

        /// <summary>
        /// 是否展开查看更多模板
        /// </summary>
        public bool IsShowMore { get => isShowMore; set => this.Set(nameof(IsShowMore), ref isShowMore, value); }

        public ArrangeViewModel()
        {
            ShowMoreCommand = new Mvvm.RelayCommand(ShowMore);
            BackHomeCommand = new Mvvm.RelayCommand(BackHome);

            // Runs ArrangeSkin.LoadSkinsTest as an async command. The result is not stored here,
            // so the template lists are read from ArrangeSkin's static members.
            LoadSkinsCommand = new Mvvm.AsyncRelayCommand(ArrangeSkin.LoadSkinsTest);
        }

        private void ShowMore()
        {
            // Reports the click under the page and button labels before the list is switched.
            GeneralHelper.ReportButtonClickEvent("桌面整理", "查看更多模板");

            //切换到 Funky
            FunkySkins = ArrangeSkin.FunkySkins;
            // BackHome reverses both assignments: it sets the hot list and sets IsShowMore to
            // false.
            IsShowMore = true;
        }
        private void BackHome()
        {
            GeneralHelper.ReportButtonClickEvent("桌面整理", "返回");

            FunkySkins = ArrangeSkin.HotFunkySkins;
            IsShowMore = false;
        }

        /// <summary>
        /// 预览一个整理样式。
        /// </summary>
        /// <param name="skin">整理样式。</param>
        public async Task PreviewSkin(ArrangeSkin skin)
        {
            if (skin == null)
                throw new ArgumentNullException(nameof(skin));

            // A click during a running switch is dropped here, so no trial dialog or preview
            // countdown is triggered for a click that SwitchSkin would refuse anyway.
            if (IsSwitchingSkin)
                return;

            // The raw desktop needs no rights and is always applied as a real use, never as a
            // preview.
            if (skin.IsRawDesktop)
            {
                await SwitchSkin(ArrangeSkin.RawDesktop, isUse: true, isPreview: false, showSuccess: true);
                return;
            }

            // A default partition whose trial has run out shows the expiry message and stops.
            // Other skins without rights instead go on to the preview path further down.
            if (IsDefaultPartition(skin) && !CanUseSkin(skin))
            {
                VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
                return;
            }

            // With rights, the skin is used (isUse true), although the success toast still uses
            // the preview wording because isPreview is true.
            if (CanUseSkin(skin))
            {
                await SwitchSkin(skin, isUse: true, isPreview: true, showSuccess: true);
                return;
            }

            // If the app intercepts the preview itself for the given key, nothing else happens.
            // Otherwise the skin is shown without being used, and the preview countdown starts
            // only when the switch returned true.
            if (Program.CurrentApp.TryInterceptPreviewModeVipDirectly("PreviewModeABTest"))
                return;

            if (await SwitchSkin(skin, isUse: false, isPreview: true, showSuccess: true))
                Program.CurrentApp.StartPreviewModeCountDown(true);
        }

        /// <summary>
        /// Matches by reference or by an ordinal Name compare, so a separate instance with the same
        /// Name as the default partition also counts.
        /// </summary>
        public static bool IsDefaultPartition(ArrangeSkin skin)
        {
            return ReferenceEquals(skin, ArrangeSkin.DefaultPartition) || string.Equals(skin?.Name, ArrangeSkin.DefaultPartition.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Free means the raw desktop or the default partition, whatever the user's membership.
        /// </summary>
        public static bool IsFreeSkin(ArrangeSkin skin)
        {
            return skin != null && (skin.IsRawDesktop || IsDefaultPartition(skin));
        }

        /// <summary>
        /// Rights rule: the raw desktop is always allowed, and a VIP user may use any skin. A
        /// missing user counts as non-VIP. The default partition is also allowed while its trial is
        /// active.
        /// </summary>
        public static bool CanUseSkin(ArrangeSkin skin)
        {
            return skin != null && (skin.IsRawDesktop || (AppManager.Current.Account.User?.IsVip ?? false) || (IsDefaultPartition(skin) && VIPManagHelper.IsDefaultDesktopTidyTrialActive()));
        }

        /// <summary>
        /// Built-in skins are the raw desktop and the four layouts hard-coded below. SwitchSkin
        /// does not require these skins to carry their own Groups.
        /// </summary>
        private static bool IsBuiltInSkin(ArrangeSkin skin)
        {
            return skin != null && (skin.IsRawDesktop || IsDefaultPartition(skin) || ReferenceEquals(skin, ArrangeSkin.EfficientOffice) || ReferenceEquals(skin, ArrangeSkin.Minimalism) || ReferenceEquals(skin, ArrangeSkin.SquareSpace));
        }

        /// <summary>
        /// 让当前桌面整理在列表中显示为使用中。
        /// </summary>
        public void MarkCurrentSkinAsSelected()
        {
            // Unlike SyncSkinSelectionWithConfig, this marks the configured skin without looking
            // at the switching, auto-use or window state.
            ClearSkinSelection();

            if (App.Config.ArrangeSkin != null)
                App.Config.ArrangeSkin.IsSelected = true;
        }

        /// <summary>
        /// 根据配置和当前状态同步整理列表的选择标记。
        /// </summary>
        public void SyncSkinSelectionWithConfig()
        {
            ClearSkinSelection();

            // While a switch is mid-arrange, every item stays unmarked, so no template shows as in
            // use before the switch finishes.
            if (IsSwitchingSkin && MainViewModel.Instance.IsArranging)
                return;

            var selectedSkin = App.Config.ArrangeSkin;
            if (selectedSkin == null)
                return;

            // The raw desktop is marked only when auto-use is off. Any other skin is marked only
            // when the arrange window is showing and auto-use is on.
            if (selectedSkin.IsRawDesktop && !App.Config.AutoUseArrangeOnStart)
            {
                ArrangeSkin.RawDesktop.IsSelected = true;
            }
            else if (!selectedSkin.IsRawDesktop && Program.CurrentApp.IsMainShowing && App.Config.AutoUseArrangeOnStart)
            {
                selectedSkin.IsSelected = true;
            }
        }

        /// <summary>
        /// 清除整理列表的选择标记。
        /// </summary>
        public void ClearSkinSelection()
        {
            // Covers all three lists and then the configured skin separately, because that
            // instance may not be in any of the lists.
            foreach (var item in ClassesSkins.Concat(CoolSkins).Concat(ArrangeSkin.FunkySkins))
            {
                if (item != null)
                    item.IsSelected = false;
            }

            if (App.Config.ArrangeSkin != null)
                App.Config.ArrangeSkin.IsSelected = false;
        }

        /// <summary>
        /// Returns true on success. It returns false when a switch is already running, when the raw
        /// desktop is busy, when the trial has expired, or when wallpaper restore fails. It also
        /// returns false after an exception, once the earlier state has been restored.
        /// </summary>
        public async Task<bool> SwitchSkin(ArrangeSkin skin, bool isUse = true, bool isPreview = false, bool showSuccess = true)
        {
            if (skin == null)
                throw new ArgumentNullException(nameof(skin));

            if (IsSwitchingSkin)
                return false;

            // Returning to the raw desktop is refused with a warning while desktop file operations
            // run, while any box is loading items, or while an arrange is in progress and groups
            // exist.
            if (skin.IsRawDesktop && (ShellViewModel.IsDesktopFileOperationInProgress || MainViewModel.Instance.ShellViews.Any(view => view.IsLoadingItems) || (MainViewModel.Instance.IsArranging && MainViewModel.Instance.Groups.Any())))
            {
                Growl.Warning(LanguageHelper.GetResourceValue("NoArrangeBusy"), "");
                return false;
            }

            // Swaps in the canonical RawDesktop instance and forces use, so the raw desktop can
            // never be previewed.
            if (skin.IsRawDesktop)
            {
                skin = ArrangeSkin.RawDesktop;
                isUse = true;
                isPreview = false;
            }

            // The flag is set only after the early returns above, so the finally block that clears
            // it always pairs with this assignment.
            IsSwitchingSkin = true;
            var succeeded = false;
            // Becomes true if the raw-desktop path cancels a running preview. The finally block
            // then restarts the countdown if the switch does not succeed.
            var resumeArrangePreviewOnFailure = false;
            // Stays null until the snapshot below is taken. Failures before that point (trial
            // init, CheckSkinSettings, an empty group list) therefore restore nothing, because
            // nothing has been changed yet.
            Action restoreState = null;
            try
            {
                // Rights are checked again after the trial state is initialized. An expired trial
                // returns false inside the try, so the finally block still resets the flags.
                if (IsDefaultPartition(skin))
                {
                    await VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync();
                    if (!CanUseSkin(skin))
                    {
                        VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
                        return false;
                    }
                }

                await skin.CheckSkinSettings();

                // Non-built-in skins take their boxes from skin.Groups. An empty map throws, and
                // the catch block logs and reports it.
                if (!IsBuiltInSkin(skin) && skin.Groups.Count == 0)
                    throw new InvalidOperationException("The arrange skin contains no groups.");

                Program.CurrentApp.EnsureArrangeInfosInitialized();

                // ToArray and ToDictionary copy only the collections of references, so the later
                // Clear and Add calls on the live collections leave the snapshot intact. The
                // group, rule and item objects themselves are shared, not copied.
                var previousSkin = App.Config.ArrangeSkin;
                var previousAutoUse = App.Config.AutoUseArrangeOnStart;
                var previousArrangeMode = App.Config.ArrangeMode;
                var previousGroups = MainViewModel.Instance.Groups.ToArray();
                var previousRules = ArrangeRuleViewModel.DefaultGroupRules.ToDictionary(rule => rule, rule => rule.TargetView);
                var previousItems = MainViewModel.Instance.ShellViews.ToDictionary(view => view, view => view.ShellItems.ToArray());
                var previousComputerId = ShellItemViewModel.Computer.ArrangeID;
                var previousRecycleBinId = ShellItemViewModel.RecycleBin.ArrangeID;
                var previousAutoCreated = App.Config.AutoArrangeCreated;
                var previousPurchaseSource = App.Config.PurchaseSource;
                var wasShowing = Program.CurrentApp.IsMainShowing;

                // Restores in this order: config values, group list, rule targets, each box's
                // items, the Computer/Recycle Bin IDs, window visibility, and finally the
                // selection marks.
                restoreState = () =>
                {
                    ClearSkinSelection();
                    App.Config.ArrangeSkin = previousSkin;
                    App.Config.AutoUseArrangeOnStart = previousAutoUse;
                    App.Config.ArrangeMode = previousArrangeMode;
                    App.Config.AutoArrangeCreated = previousAutoCreated;
                    App.Config.PurchaseSource = previousPurchaseSource;

                    MainViewModel.Instance.Groups.Clear();
                    foreach (var group in previousGroups)
                    {
                        MainViewModel.Instance.Groups.Add(group);
                    }

                    foreach (var rule in previousRules)
                    {
                        rule.Key.TargetView = rule.Value;
                    }

                    foreach (var view in previousItems)
                    {
                        view.Key.ShellItems.Clear();
                        foreach (var item in view.Value)
                        {
                            view.Key.ShellItems.Add(item);
                        }
                    }

                    ShellItemViewModel.Computer.ArrangeID = previousComputerId;
                    ShellItemViewModel.RecycleBin.ArrangeID = previousRecycleBinId;

                    // The window is shown again if it was showing and is now hidden, and hidden if
                    // it was not showing before.
                    if (wasShowing && !Program.CurrentApp.IsMainShowing)
                        Program.CurrentApp.ShowMainView(previousAutoUse, true);
                    else if (!wasShowing)
                        Program.CurrentApp.HideMainView();

                    SyncSkinSelectionWithConfig();
                };

                // Held true for the rebuild. The finally block resets it even when an early return
                // or an exception leaves this method.
                MainViewModel.Instance.IsArranging = true;

                if (skin.IsRawDesktop)
                {
                    // CancelArrangePreview's result records whether a preview was running, for the
                    // countdown restart in the finally block.
                    resumeArrangePreviewOnFailure = Program.CurrentApp.CancelArrangePreview();
                    if (!MainViewModel.Instance.MainBox.HasLoadedItems)
                        await MainViewModel.Instance.MainBox.LoadItemsAsync();

                    // The wallpaper is restored before any layout change. If it fails, the method
                    // returns without running restoreState, since only the preview cancel and the
                    // IsArranging flag have changed.
                    if (!await ArrangeWallpaperHelper.RestoreArrangeWallpaperAsync())
                    {
                        Growl.Warning(LanguageHelper.GetResourceValue("NoArrangeRestoreFailed"), "");
                        return false;
                    }

                    Program.CurrentApp.StopDesktopArrange();

                    // Dissolves each group while iterating over an array copy of the group list.
                    foreach (var group in MainViewModel.Instance.Groups.ToArray())
                        group.DissolveShellViews();

                    // Pointing every default rule and both special items at the main box sends all
                    // desktop items back to the single plain desktop.
                    foreach (var rule in ArrangeRuleViewModel.DefaultGroupRules)
                        rule.TargetView = MainViewModel.Instance.MainBox;

                    ShellItemViewModel.Computer.ArrangeID = MainViewModel.Instance.MainBox.ID;
                    ShellItemViewModel.RecycleBin.ArrangeID = MainViewModel.Instance.MainBox.ID;
                    // Config is reset so that the next start does not arrange: raw skin, mode 0,
                    // no auto-created layout, auto-use off.
                    App.Config.ArrangeSkin = ArrangeSkin.RawDesktop;
                    App.Config.ArrangeMode = 0;
                    App.Config.AutoArrangeCreated = false;
                    App.Config.AutoUseArrangeOnStart = false;
                    // isUse was forced to true above, so setting succeeded makes the finally block
                    // save config.
                    succeeded = true;

                    if (showSuccess)
                        Growl.Success(LanguageHelper.GetResourceValue("L_Ui_DesktopLayoutAppliedSuccessfully"), "");
                    return true;
                }

                // The configured skin is set before the window is shown, so ShowMainView works
                // against the new skin.
                ClearSkinSelection();
                App.Config.ArrangeSkin = skin;

                if (skin == ArrangeSkin.RawDesktop)
                    Program.CurrentApp.HideMainView();
                else
                {
                    // If the window still is not showing after the call, an exception is thrown so
                    // the catch block rolls everything back.
                    Program.CurrentApp.ShowMainView(isUse, true);
                    if (!Program.CurrentApp.IsMainShowing)
                        throw new InvalidOperationException("The arrange window could not be shown.");
                }
                    

                // The old groups survive only in previousGroups, for restoreState.
                MainViewModel.Instance.Groups.Clear();

                if (skin != ArrangeSkin.RawDesktop)
                {
                    // Labels the purchase source with the skin name, and adds a preview marker
                    // when isUse is false.
                    App.Config.PurchaseSource = isUse ? "桌面整理 - " + skin.Name : "桌面整理 - 预览 - " + skin.Name;
                    if (IsDefaultPartition(skin))
                    {
                        await SwitchToDefaultPartitionAsync();
                    }
                    else if (skin == ArrangeSkin.EfficientOffice)
                    {
                        await SwitchToEfficientOfficeAsync();
                    }
                    else if (skin == ArrangeSkin.Minimalism)
                    {
                        await SwitchToMinimalismAsync();
                    }
                    else if (skin == ArrangeSkin.SquareSpace)
                    {
                        await SwitchToSquareSpaceAsync();
                    }
                    else
                    {
                        // Generic template path: skin.Groups supplies each box rectangle, and
                        // AutoArrangeCreated records that this layout was generated.
                        App.Config.AutoArrangeCreated = true;

                        int i = 0;

                        // rvms gives the rule for each group in order, and the last group also
                        // takes every rule in others. With three groups this is Shortcut, Folder,
                        // Other. Other appears in both lists.
                        List<ArrangeRuleViewModel> rvms = new List<ArrangeRuleViewModel> { ArrangeRuleViewModel.Shortcut, ArrangeRuleViewModel.Folder, ArrangeRuleViewModel.Other };
                        List<ArrangeRuleViewModel> others = new List<ArrangeRuleViewModel> { ArrangeRuleViewModel.Image, ArrangeRuleViewModel.Video, ArrangeRuleViewModel.Audio, ArrangeRuleViewModel.Compressed, ArrangeRuleViewModel.Document, ArrangeRuleViewModel.Other };

                        // With four groups, Document moves in at index 2, giving Shortcut, Folder,
                        // Document, Other. With two groups, Folder moves to the head of others,
                        // giving Shortcut and Other.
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

                        // Skin rectangles are in a 1920×1080 design space and are scaled to the
                        // target. For a 1280×720 target at 0,0, X 960 becomes 640 and width 480
                        // becomes 320.
                        foreach (var group in skin.Groups)
                        {
                            var rect = group.Value;
                            rect.X = targetRect.Left + rect.X * targetRect.Width / 1920;
                            rect.Y = targetRect.Top + rect.Y * targetRect.Height / 1080;
                            rect.Width *= targetRect.Width / 1920;
                            rect.Height *= targetRect.Height / 1080;
                            var gvm = new GroupViewModel(rect) { Skin = group.Key };
                            MainViewModel.Instance.Groups.Add(gvm);

                            // Group i gets a box titled after rvms[i]. The last group, or the group
                            // for the last rule, is the catch-all and also takes the rules after i.
                            var view = CreateDefaultRuleView(rvms[i].RuleType);
                            gvm.ShellViews.Add(view);

                            //将其他项目归类
                            if (i == rvms.Count - 1 || i == skin.Groups.Count - 1)
                            {
                                foreach (var rule in others.Concat(rvms.Skip(i)).Distinct())
                                {
                                    await view.LoadArrangeRuleItemsAsync(rule);
                                    rule.TargetView = view;
                                }
                            }
                            else
                            {
                                //将计算机/回收站绑定到第一个管理组
                                if (i == 0)
                                {
                                    ShellItemViewModel.Computer.ArrangeID = view.ID;
                                    ShellItemViewModel.RecycleBin.ArrangeID = view.ID;
                                }

                                await view.LoadArrangeRuleItemsAsync(rvms[i]);
                            }

                            // For the last group this sets Other's target again, to the same view.
                            rvms[i].TargetView = view;

                            i++;
                        }
                    }

                    // The main box is reloaded only after all groups exist. A failure to apply the
                    // rules throws, so the catch block restores the earlier layout.
                    await MainViewModel.Instance.MainBox.LoadItemsAsync();

                    if (!DesktopShellViewModel.ApplyCurrentArrangeRules())
                        throw new InvalidOperationException("The desktop arrange rules could not be applied.");

                    MainViewModel.Instance.MainBox.NormalizeLayoutState();
                    GC.Collect();
                }

                // Wallpaper is applied only when the skin has a non-empty GUID. isUse is passed on
                // to the wallpaper helper.
                if (!string.IsNullOrEmpty(skin.Wallpaper?.GUID))
                {
                    if (!await ArrangeWallpaperHelper.ApplyArrangeWallpaperAsync(skin.Wallpaper, isUse))
                        throw new InvalidOperationException("The arrange wallpaper could not be applied.");
                }

                // IsSwitchingSkin is still true here, so IsArranging must be false first, or
                // SyncSkinSelectionWithConfig would return before marking anything.
                MainViewModel.Instance.IsArranging = false;

                // Only a real use turns auto-use on, marks the skin and accepts preview mode. A
                // preview leaves all three unchanged.
                if (isUse)
                {
                    App.Config.AutoUseArrangeOnStart = !skin.IsRawDesktop;
                    SyncSkinSelectionWithConfig();
                    Program.CurrentApp.AcceptPreviewModeUse();
                }

                succeeded = true;

                // The preview toast formats the skin name into its text; the use toast has no
                // parameter.
                if (showSuccess)
                    Growl.Success(isPreview ? string.Format(LanguageHelper.GetResourceValue("L_Ui_DesktopLayoutPreviewedSuccessfully"), skin.Name) : LanguageHelper.GetResourceValue("L_Ui_DesktopLayoutAppliedSuccessfully"), "");

                return true;
            }
            catch (Exception ex)
            {
                // Logs and reports the failure, then rolls back. If the rollback itself throws,
                // marks are cleared and the window hidden as a last resort.
                DesktopShellViewModel.WriteArrangeDebugLog("Arrange.SwitchSkin failed skin=" + skin?.Name + ", type=" + ex.GetType().FullName + ", message=" + ex.Message);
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
                // Runs on every exit after the flag was set: it resets both flags, resyncs marks
                // and remembers the screen snapshot. It resumes the preview countdown when a
                // cancelled preview was followed by a failure, and saves config only for a
                // successful use.
                MainViewModel.Instance.IsArranging = false;
                IsSwitchingSkin = false;
                SyncSkinSelectionWithConfig();
                Program.CurrentApp.RememberArrangeScreenSnapshot();
                if (!succeeded && resumeArrangePreviewOnFailure)
                    Program.CurrentApp.StartPreviewModeCountDown(true);
                if (succeeded && isUse)
                    Program.CurrentApp.publicSaveConfig();
            }
        }

        /// <summary>
        /// Applies the skin as a real use with no success toast.
        /// </summary>
        public Task<bool> SwitchSkinTest(ArrangeSkin skin)
        {
            return SwitchSkin(skin, isUse: true, isPreview: false, showSuccess: false);
        }

        /// <summary>
        /// One box, a third of the target in each dimension, in the top-right corner with a 16 DIP
        /// margin. For 1920×1080 at 0,0 this gives 640×360 at (1264, 16).
        /// </summary>
        private static async Task SwitchToDefaultPartitionAsync()
        {
            var targetRect = GetArrangeTargetRect();
            var margin = 16d;
            double width = targetRect.Width / 3; 
            double height = targetRect.Height / 3;
            var rect = new Rect(targetRect.Right - width - margin, targetRect.Top + margin, width, height);

            var gvm = new GroupViewModel(rect);
            MainViewModel.Instance.Groups.Add(gvm);

            var view = new DesktopShellViewModel
            {
                Title = LanguageHelper.GetResourceValue("FileStorage") ?? "文件收纳",
            };
            gvm.ShellViews.Add(view);

            // Every default rule is reset to the main box first, so that Document is the only rule
            // moved into the new box. Computer and Recycle Bin also stay in the main box.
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
        /// Shortcuts and the special items stay on the main box. Up to two groups are added where
        /// TryGetNewGroupRect finds space; a group that gets no space leaves its rules with
        /// whatever target they had.
        /// </summary>
        private static async Task SwitchToEfficientOfficeAsync()
        {
            ShellItemViewModel.Computer.ArrangeID = MainViewModel.Instance.MainBox.ID;
            ShellItemViewModel.RecycleBin.ArrangeID = MainViewModel.Instance.MainBox.ID;
            ArrangeRuleViewModel.Shortcut.TargetView = MainViewModel.Instance.MainBox;

            if (GroupViewModel.TryGetNewGroupRect(out var rect))
            {
                var gvm = new GroupViewModel(rect);
                MainViewModel.Instance.Groups.Add(gvm);
                var view = CreateDefaultRuleView(RuleType.Folder);
                await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Folder);
                // The folder box loads its items before it is added to the group, and is shown as
                // a list.
                view.IsListView = true;
                gvm.ShellViews.Add(view);
                ArrangeRuleViewModel.Folder.TargetView = view;
            }

            // The second group stacks Document, Image and Compressed boxes plus a catch-all box
            // for Video, Audio and Other.
            if (GroupViewModel.TryGetNewGroupRect(out rect))
            {
                var gvm = new GroupViewModel(rect);
                MainViewModel.Instance.Groups.Add(gvm);
                var view = CreateDefaultRuleView(RuleType.Document);
                gvm.ShellViews.Add(view);
                await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Document);
                ArrangeRuleViewModel.Document.TargetView = view;

                view = CreateDefaultRuleView(RuleType.Image);
                gvm.ShellViews.Add(view);
                await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Image);
                ArrangeRuleViewModel.Image.TargetView = view;

                view = CreateDefaultRuleView(RuleType.Compressed);
                gvm.ShellViews.Add(view);
                await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Compressed);
                ArrangeRuleViewModel.Compressed.TargetView = view;

                view = CreateDefaultRuleView(RuleType.Other);
                gvm.ShellViews.Add(view);
                foreach (var rule in new[] { ArrangeRuleViewModel.Video, ArrangeRuleViewModel.Audio, ArrangeRuleViewModel.Other })
                {
                    await view.LoadArrangeRuleItemsAsync(rule);
                    rule.TargetView = view;
                }
            }
        }

        /// <summary>
        /// Negative Inflate shrinks each side by a third, leaving the centered third. For 1920×1080
        /// this gives 640×360 at (640, 360), which holds six boxes in one group.
        /// </summary>
        private static async Task SwitchToMinimalismAsync()
        {
            var rect = GetArrangeTargetRect();
            rect.Inflate(-rect.Width / 3, -rect.Height / 3);
            var gvm = new GroupViewModel(rect);
            MainViewModel.Instance.Groups.Add(gvm);

            var view = CreateDefaultRuleView(RuleType.Shortcut);
            gvm.ShellViews.Add(view);
            // Computer and Recycle Bin join the shortcut box.
            ShellItemViewModel.Computer.ArrangeID = view.ID;
            ShellItemViewModel.RecycleBin.ArrangeID = view.ID;
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Shortcut);
            ArrangeRuleViewModel.Shortcut.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Folder);
            gvm.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Folder);
            ArrangeRuleViewModel.Folder.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Document);
            gvm.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Document);
            ArrangeRuleViewModel.Document.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Image);
            gvm.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Image);
            ArrangeRuleViewModel.Image.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Compressed);
            gvm.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Compressed);
            ArrangeRuleViewModel.Compressed.TargetView = view;

            view = CreateDefaultRuleView(RuleType.Other);
            gvm.ShellViews.Add(view);
            foreach (var rule in new[] { ArrangeRuleViewModel.Video, ArrangeRuleViewModel.Audio, ArrangeRuleViewModel.Other })
            {
                await view.LoadArrangeRuleItemsAsync(rule);
                rule.TargetView = view;
            }
        }

        /// <summary>
        /// A centered 2×2 grid of quarter-size boxes, with gaps of half a box. For 1920×1080: boxes
        /// are 480×270 with gaps 240 and 135, and they sit at (360, 202.5), (1080, 202.5), (360,
        /// 607.5) and (1080, 607.5).
        /// </summary>
        private static async Task SwitchToSquareSpaceAsync()
        {
            var targetRect = GetArrangeTargetRect();
            var width = targetRect.Width / 4;
            var height = targetRect.Height / 4;
            var hSpace = width / 2;
            var vSpace = height / 2;
            var left = targetRect.Left + (targetRect.Width - width * 2 - hSpace) / 2;
            var top = targetRect.Top + (targetRect.Height - height * 2 - vSpace) / 2;

            var gvm = new GroupViewModel(new Rect(left, top, width, height));
            MainViewModel.Instance.Groups.Add(gvm);

            var view = CreateDefaultRuleView(RuleType.Shortcut);
            gvm.ShellViews.Add(view);
            ShellItemViewModel.Computer.ArrangeID = view.ID;
            ShellItemViewModel.RecycleBin.ArrangeID = view.ID;
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Shortcut);
            ArrangeRuleViewModel.Shortcut.TargetView = view;

            gvm = new GroupViewModel(new Rect(left + width + hSpace, top, width, height));
            MainViewModel.Instance.Groups.Add(gvm);
            view = CreateDefaultRuleView(RuleType.Folder);
            gvm.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Folder);
            ArrangeRuleViewModel.Folder.TargetView = view;

            gvm = new GroupViewModel(new Rect(left, top + height + vSpace, width, height));
            MainViewModel.Instance.Groups.Add(gvm);
            view = CreateDefaultRuleView(RuleType.Document);
            gvm.ShellViews.Add(view);
            await view.LoadArrangeRuleItemsAsync(ArrangeRuleViewModel.Document);
            ArrangeRuleViewModel.Document.TargetView = view;

            gvm = new GroupViewModel(new Rect(left + width + hSpace, top + height + vSpace, width, height));
            MainViewModel.Instance.Groups.Add(gvm);
            view = CreateDefaultRuleView(RuleType.Other);
            gvm.ShellViews.Add(view);
            // The fourth box is the catch-all for images, video, audio, archives and other items.
            foreach (var rule in new[] { ArrangeRuleViewModel.Image, ArrangeRuleViewModel.Video, ArrangeRuleViewModel.Audio, ArrangeRuleViewModel.Compressed, ArrangeRuleViewModel.Other })
            {
                await view.LoadArrangeRuleItemsAsync(rule);
                rule.TargetView = view;
            }
        }

        private static DesktopShellViewModel CreateDefaultRuleView(RuleType type)
        {
            // The converter is called with null parameter, target type and culture; only the
            // RuleType value is passed.
            var title = (string)ruleTypeNameConverter.Convert(type, null, null, null);
            return new DesktopShellViewModel
            {
                Title = title,
            };
        }

        /// <summary>
        /// Converts the device-pixel working area into DIPs relative to the primary screen, using
        /// the main window. Every hard-coded layout and the scaling of skin rectangles start from
        /// this rectangle.
        /// </summary>
        private static Rect GetArrangeTargetRect()
        {
            Rectangle deviceRect = Program.CurrentApp.GetArrangeTargetWorkingArea();
            return WindowHelper.DeviceRectToDipRelativeToPrimary(Program.CurrentApp.MainWindow, deviceRect);
        }
    }
}
