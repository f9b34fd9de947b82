/*
 * Presents a list of group skins in a non-modal window and applies the user's pick to a
 * SkinViewModelBase as soon as it is selected. ShowDialog must be called first: it stores the view
 * model, remembers its current skin, and fills and preselects the list before showing the window.
 * When the window loads, every listed skin is downloaded in parallel on a background thread, and
 * the loading indicator is hidden afterwards. Cancel writes the remembered skin back, Restore
 * clears it, and Apply keeps the current skin and records a purchase source only if the user
 * changed the selection.
 */
using Netpower.Common;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SuperDesktop.Views
{
    /// <summary>
    /// 更改皮肤页面
    /// </summary>
    public sealed partial class SkinView : Window
    {
        /// <summary>
        /// 「暴富」组的整理方案 Key
        /// </summary>
        private const string SuddenWealthKey = "SuddenWealth";

        /// <summary>
        /// Set by ShowDialog; every handler below reads or writes its Skin, so ShowDialog must run
        /// before any of them.
        /// </summary>
        private SkinViewModelBase skinViewModel;
        /// <summary>
        /// The skin the view model had when the window opened; Cancel writes it back.
        /// </summary>
        private GroupSkin lastSkin;
        /// <summary>
        /// Set only by a user selection, and never reset while the window is open; Apply checks it
        /// before recording a purchase source.
        /// </summary>
        private bool skinChanged;

        // 暴富2 ~ 暴富4 的 PreviewSubscript 映射
        private static readonly System.Collections.Generic.Dictionary<string, int> SuddenWealthPreviewMap =
            new System.Collections.Generic.Dictionary<string, int>
            {
                { "暴富2", 1 },
                { "暴富3", 2 },
                { "暴富4", 3 },
            };

        public SkinView()
        {
            InitializeComponent();
            WindowHelper.SetAltTabVisible(this, false);
            Loaded += SkinView_Loaded;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();

            // Centers the window in the work area. For example, with a work area 1920 wide
            // starting at 0 and a window 800 wide, Left = (1920 - 800) / 2 + 0 = 560.
            System.Windows.Rect rect = SystemParameters.WorkArea;
            Left = (rect.Width - ActualWidth) / 2 + rect.Left;
            Top = (rect.Height - ActualHeight) / 2 + rect.Top;
        }

        private async void SkinView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // 获取ItemsSource中的所有GroupSkin对象
                var skins = skinList.ItemsSource.OfType<GroupSkin>().ToList();

                await Task.Run(() =>
                {
                    // 使用Parallel并行循环，最大程度利用所有核心
                    Parallel.ForEach(skins, new ParallelOptions
                    {
                        MaxDegreeOfParallelism = Environment.ProcessorCount
                    }, item =>
                    {
                        try
                        {
                            // Each item has its own catch, so a skin that fails to download does
                            // not stop the others.
                            item.DownloadSkin();
                        }
                        catch (Exception)
                        {
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug("并行处理异常: " + ex.Message, "Debug");
            }

            // This runs after all download attempts, including when they fail, so the loading
            // indicator never stays on screen.
            loading.Visibility = Visibility.Collapsed;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
        }

        /// <summary>
        /// 显示更改皮肤页面
        /// </summary>
        /// <param name="viewModel">皮肤页面视图模型</param>
        public void ShowDialog(SkinViewModelBase viewModel)
        {
            skinViewModel = viewModel;
            lastSkin = viewModel.Skin;

            skinList.ItemsSource = GetSkinCenterSkins();
            skinList.SelectedItem = viewModel.Skin;
            Show();
        }

        /// <summary>
        /// 组装皮肤中心的皮肤列表：
        /// 1. 「暴富」组内如有「暴富1」，则跳过（不显示）。
        /// 2. 「暴富」组内「暴富2/暴富3/暴富4」的预览图按映射设置 PreviewSubscript。
        /// 3. 其他组的 PreviewSubscript 设为 0。
        /// </summary>
        private static List<GroupSkin> GetSkinCenterSkins()
        {
            var result = new List<GroupSkin>();
            foreach (var skin in ArrangeSkin.GroupSkins)
            {
                // The arrange key is matched without regard to case, but group names must match
                // exactly.
                if (string.Equals(skin.ArrangeKey, SuddenWealthKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(skin.GroupName, "暴富1", StringComparison.Ordinal))
                        continue;

                    // For example, "暴富3" gets subscript 2. A name in this group that is missing
                    // from the map keeps whatever subscript the shared GroupSkin object already
                    // had.
                    if (SuddenWealthPreviewMap.TryGetValue(skin.GroupName, out var subscript))
                        skin.PreviewSubscript = subscript;
                }
                else
                {
                    skin.PreviewSubscript = 0;
                }
                result.Add(skin);
            }
            return result;
        }

        private async void SeletedSkinChanged(object sender, SelectionChangedEventArgs e)
        {
            // 必须是用户操作跳转选项
            if (skinList.IsMouseOver && skinList.SelectedItem is GroupSkin skin)
            {
                if (skin.Skin == null)
                {
                    // 下载皮肤模板
                    ArrangeSkin arrange = ArrangeSkin.FunkySkins.FirstOrDefault(x => x.Key == skin.ArrangeKey);
                    // The template is fetched by matching the skin's ArrangeKey to a skin Key. The
                    // view model is updated only after this await returns.
                    await ArrangeSkin.GetSkinTemplate(arrange);
                }

                GeneralHelper.ReportButtonClickEvent("更改皮肤页面", "选择皮肤");

                skinViewModel.Skin = skin;
                skinChanged = true;
            }
        }


        private void Restore(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("更改皮肤页面", "恢复默认");
            // This clears the skin but leaves skinChanged as it is and keeps the window open, so
            // Cancel still reverts to the original skin.
            skinViewModel.Skin = null;
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("更改皮肤页面", "取消更改");
            skinViewModel.Skin = lastSkin;
            Close();
        }

        private void Apply(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("更改皮肤页面", "应用");
            if (skinChanged)
            {
                // The view model already holds the chosen skin, so Apply only picks the purchase
                // source. For example, a page named "X" gives "桌面组件 - X - 更改皮肤".
                if (skinViewModel is GroupViewModel)
                {
                    App.Config.PurchaseSource = "桌面整理 - 更改皮肤";
                }
                else
                {
                    App.Config.PurchaseSource = "桌面组件 - " + skinViewModel.PageName + " - 更改皮肤";
                }
            }
            Close();
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
