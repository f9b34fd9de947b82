using SuperDesktop.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Netpower.AppBase;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// AI气泡点按后按模块分发动作，属于纯静态实用逻辑且无需访问界面相关的生命周期上下文。
    /// 使用静态方法可复用同一套逻辑并避免为简单分发引入额外实例状态。
    /// </summary>
    public static class AIProactivePromptActionHelper
    {
        #region 字段
        /// <summary>
        /// 复用静态随机数实例，避免频繁创建 Random 导致短时间内随机结果重复。
        /// </summary>
        private static readonly Random Random = new Random();
        #endregion

        #region 方法
        /// <summary>
        /// Because the method is async void, callers fire it without awaiting, and exceptions from
        /// the awaited previews do not reach them through a Task.
        /// </summary>
        public static async void Execute(AiProactivePromptType type)
        {
            switch (type)
            {
                case AiProactivePromptType.DesktopArrange:
                    await PreviewRandomArrangeSkinAsync();
                    break;
                case AiProactivePromptType.Wallpaper:
                    await PreviewRandomWallpaperAsync();
                    break;
                case AiProactivePromptType.FeatureDiscovery:
                    PreviewTodoWidget();
                    break;
                case AiProactivePromptType.EyeCare:
                    PreviewEyeCare();
                    break;
                // The greeting type has no follow-up action, and enum values not listed here fall
                // through silently.
                case AiProactivePromptType.FirstOpenGreeting:
                    break;
            }
        }

        /// <summary>
        /// 从当前可用的会员整理皮肤中随机挑选一个并进入整理页预览。
        /// </summary>
        private static async Task PreviewRandomArrangeSkinAsync()
        {
            // PickRandom returns null when no VIP skin passes the filter, so the toast below
            // replaces the preview.
            ArrangeSkin skin = PickRandom(GetPreviewableVipArrangeSkins());
            if (skin == null)
            {
                Program.CurrentApp.ShowToastWindow(LanguageHelper.GetResourceValue("L_Ui_NoDesktopLayoutThemesAreAvailableTo"), 3d);
                return;
            }

            await MainViewModel.Instance.Arrange.PreviewSkin(skin);
        }

        /// <summary>
        /// 获取全部会员桌面整理皮肤，供 AI 推荐随机挑选时使用。
        /// </summary>
        /// <returns>可预览的会员桌面整理皮肤集合</returns>
        private static IEnumerable<ArrangeSkin> GetPreviewableVipArrangeSkins()
        {
            ArrangeViewModel arrange = MainViewModel.Instance.Arrange;
            // The three built-in skins are listed first, and the view model's class skins and the
            // two static funky collections are appended after them.
            ArrangeSkin[] coreSkins = new[]
            {
                ArrangeSkin.EfficientOffice,
                ArrangeSkin.Minimalism,
                ArrangeSkin.SquareSpace
            };

            // The filter skips null entries and keeps only VIP skins that are neither "stay tuned"
            // placeholders nor the raw desktop. Distinct then drops skins that appear in more than
            // one source, so a duplicated skin does not get double odds.
            return coreSkins
                .Concat(arrange.ClassesSkins)
                .Concat(ArrangeSkin.HotFunkySkins)
                .Concat(ArrangeSkin.FunkySkins)
                .Where(skin => skin != null && skin.IsVipSkin && !skin.IsStayTuned && !skin.IsRawDesktop)
                .Distinct();
        }

        /// <summary>
        /// 从当前静态壁纸集合中随机挑选一个并进入壁纸预览流程。
        /// 优先尝试已下载的静态壁纸（直接读取本地文件路径），无本地缓存时回退到从数据库获取。
        /// </summary>
        private static async Task PreviewRandomWallpaperAsync()
        {
            // Locally cached static wallpapers are tried first, and the path of the chosen cache
            // entry is passed straight to the preview.
            List<CachedWallpaperInfo> cachedWallpapers = await WallpaperHelper.GetCachedWallpapersAsync(WallpaperType.Static);
            CachedWallpaperInfo selectedCached = PickRandom(cachedWallpapers);

            if (selectedCached != null)
            {
                await selectedCached.Wallpaper.PreviewCachedWallpaperAsync(selectedCached.LocalPath);
                return;
            }

            WallpaperDataBase wallpaperDataBase = await WallpaperHelper.GetDataBaseAsync();
            // The null-conditionals turn a missing database or info list into a null list.
            // PickRandom treats a null list as empty, so the flow reaches the toast instead of
            // throwing.
            List<WallpaperInfo> wallpapers = wallpaperDataBase?.WallpaperInfos?.Where(IsPreviewableWallpaper).ToList();
            // Dynamic wallpapers are preferred. Only when none pass IsPreviewableWallpaper is the
            // pick made from every previewable wallpaper of any type.
            WallpaperInfo wallpaper = PickRandom(wallpapers?.Where(info => info.Type == WallpaperType.Dynamic)) ??
                                      PickRandom(wallpapers);
            if (wallpaper == null)
            {
                Program.CurrentApp.ShowToastWindow(LanguageHelper.GetResourceValue("L_Ui_NoWallpapersAreAvailableToPreview"));
                return;
            }

            wallpaper.PreviewWallpaper();
        }

        /// <summary>
        /// 判断壁纸信息是否可以作为 AI 推荐结果用于预览。
        /// </summary>
        /// <param name="info">待判断的壁纸信息</param>
        /// <returns>可预览时返回 <c>true</c>，否则返回 <c>false</c></returns>
        private static bool IsPreviewableWallpaper(WallpaperInfo info)
        {
            // This excludes the "add custom wallpaper" tile, placeholders, and entries whose GUID
            // is blank.
            return info != null && !info.IsAddCustomWallpaper && !info.IsPlaceholder && !string.IsNullOrWhiteSpace(info.GUID);
        }

        /// <summary>
        /// 直接预览待办清单桌面组件，避免直接覆盖用户当前正在使用的待办配置。
        /// </summary>
        private static void PreviewTodoWidget()
        {
            GeneralHelper.ReportButtonClickEvent("桌面组件", "AI推荐待办事项预览");

            if (Program.CurrentApp.TryInterceptPreviewModeVipDirectly("PreviewModeABTest"))
                return;

            if (App.Config.TodoItems.Count == 0)
            {
                TodoItem todoItem1 = new TodoItem()
                {
                    Date = DateTime.Now.Date,
                    Todo = LanguageHelper.GetResourceValue("FinishedTodo"),
                    Completed = true
                };
                TodoItem todoItem2 = new TodoItem()
                {
                    Date = DateTime.Now.Date,
                    Todo = LanguageHelper.GetResourceValue("NewTodo")
                };
                App.Config.TodoItems.Add(todoItem1);
                App.Config.TodoItems.Add(todoItem2);
            }

            ConfigBackup.Instance.TodoBackup = App.Config.Todo;
            ConfigBackup.Instance.TodoItemsBackup = App.Config.TodoItems;
            App.Config.TodoVisible = true;
            ConfigBackup.Instance.TodoVisibleBackup = App.Config.TodoVisible;

            // A null signed-in user counts as not VIP, which both tags the purchase source as a
            // preview and starts the countdown below.
            bool isVip = AppManager.Current.Account.User != null && AppManager.Current.Account.User.IsVip;
            App.Config.PurchaseSource = "桌面组件 - " + (isVip ? "待办事项" : "预览 - 待办事项");

            Program.CurrentApp.ShowWidgetRootView();
            HandyControl.Controls.Growl.Success(LanguageHelper.GetResourceValue("L_Ui_ToDoWidgetPreviewedSuccessfully"), "");

            // Only users who are not VIP get the timed preview. For VIP users the widget simply
            // stays visible.
            if ((!isVip))
            {
                Program.CurrentApp.StartPreviewModeCountDown();
            }
        }

        /// <summary>
        /// 直接预览护眼模式主题。
        /// </summary>
        private static void PreviewEyeCare()
        {
            GeneralHelper.ReportButtonClickEvent("桌面组件", "AI推荐护眼模式预览");

            if (Program.CurrentApp.TryInterceptPreviewModeVipDirectly("AIProactiveEyeCarePrompt"))
                return;

            App.Config.ProtectionVisible = true;
            // IsCurrentUserVip is evaluated here and again below, so the purchase tag and the
            // countdown-or-save choice each read the current status.
            App.Config.PurchaseSource = "桌面组件 - " + (App.IsCurrentUserVip() ? "护眼" : "预览 - 护眼");

            // Users who are not VIP enter the timed preview without saving the config. For VIP
            // users the enabled eye-care flag is saved at once.
            if (!App.IsCurrentUserVip())
                Program.CurrentApp.StartPreviewModeCountDown();
            else
                Program.CurrentApp.publicSaveConfig();
        }

        /// <summary>
        /// 从集合中随机选择一个非空元素。
        /// </summary>
        /// <typeparam name="T">集合元素类型</typeparam>
        /// <param name="source">候选元素集合</param>
        /// <returns>随机挑选到的元素，集合为空时返回默认值</returns>
        private static T PickRandom<T>(IEnumerable<T> source) where T : class
        {
            // Null items are removed before counting, so a list holding only nulls is treated as
            // empty and yields null.
            List<T> items = source?.Where(item => item != null).ToList();
            if (items == null || items.Count == 0)
                return default(T);

            // Next(Count) returns an index from 0 to Count minus 1; with three items the result is
            // index 0, 1 or 2, each equally likely.
            return items[Random.Next(items.Count)];
        }
        #endregion
    }
}
