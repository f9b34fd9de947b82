/*
 * Turns user actions and flow outcomes into named analytics events with flat key-value parameters.
 * Each public report method starts from CreateBaseParams, which sets Action, Location and State.
 * It then adds its own keys and passes the set to ReportEvent, which forwards it to
 * GeneralHelper.ReportCustomEvent and swallows any exception. Helpers coarsen raw inputs first: a
 * file name becomes its lowercase extension, an exception its type name, an OSS key a resource
 * category, and a search entry a kind read by reflection. Many methods mint a fresh id per event
 * with CreateEventId; survey events take a caller's session id and read app language, region, user
 * and platform state.
 */
using System.Collections.Generic;
using System.Linq;
using Netpower.Analysis;
using Netpower.Analysis.Models;
using Netpower.AppBase;
using SuperDesktop.Models;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 超级桌面手动埋点辅助。
    /// </summary>
    public static class SDTrackHelper
    {
        /// <summary>
        /// 创建一次业务主流程标识。
        /// </summary>
        public static string CreateEventId()
        {
            // The "N" format yields 32 lowercase hex digits with no hyphens or braces, and each
            // call returns a new value, so an id created inside a report method is unique to that
            // single event.
            return System.Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 上报自定义事件；统计失败不影响原业务。
        /// </summary>
        /// <param name="eventName">事件名称。</param>
        /// <param name="eventParams">事件参数。</param>
        public static void ReportEvent(string eventName, CustomEventParams eventParams)
        {
            // A blank event name or a null parameter set drops the event without any call; the
            // method returns void, so callers get no signal either way.
            if (string.IsNullOrWhiteSpace(eventName) || eventParams == null) return;
            // Any exception from the reporting call is caught and discarded, so a failing
            // analytics backend cannot interrupt the feature being tracked; only the call itself
            // sits inside the try, as the parameters are built by the callers before this point.
            try
            {
                GeneralHelper.ReportCustomEvent(eventName, eventParams);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取文件扩展名，仅保留扩展名，不上报完整文件名。
        /// </summary>
        public static string GetSafeFileExtension(string fileName)
        {
            // Null, empty or whitespace input maps to "unknown", the same value returned when the
            // path API rejects the input.
            if (string.IsNullOrWhiteSpace(fileName)) return "unknown";
            try
            {
                // Path.GetExtension returns the final dot segment including the dot, and on .NET
                // Framework it throws ArgumentException for characters invalid in paths, which the
                // catch below turns into "unknown"; directory and base name are discarded here.
                string extension = System.IO.Path.GetExtension(fileName);
                // Examples: "Report.PDF" gives ".pdf" after invariant lowercasing, "README" has no
                // extension and gives "none", and "archive.tar.gz" gives only ".gz".
                return string.IsNullOrWhiteSpace(extension) ? "none" : extension.ToLowerInvariant();
            }
            catch
            {
                return "unknown";
            }
        }

        public static string GetErrorType(System.Exception exception)
        {
            // Type.Name omits the namespace, so an IOException reports "IOException"; a null
            // exception yields "unknown". Callers write this same string into both error_code and
            // error_type.
            return exception == null ? "unknown" : exception.GetType().Name;
        }

        /// <summary>
        /// Returns the lowercase literals "true" and "false", which differ from the "True"/"False"
        /// produced by bool.ToString().
        /// </summary>
        public static string GetBoolText(bool value)
        {
            return value ? "true" : "false";
        }

        #region 桌面整理

        /// <summary>
        /// 上报桌面整理任务结果。
        /// </summary>
        public static void ReportDesktopArrange(string location, string state, string arrangeTaskId, string entry, bool isVip, int ruleCount, int itemCount, long? durationMs = null, System.Exception exception = null)
        {
            // Outcome event: Action is "-" and the caller's state becomes State, while
            // ReportDesktopArrangeClick sends the same event name with Action 点击 and State "-", so
            // the two are told apart by those base fields.
            var eventParams = CreateBaseParams("-", location, state);
            eventParams["arrange_task_id"] = arrangeTaskId;
            eventParams["entry"] = entry;
            eventParams["is_vip"] = isVip;
            eventParams["rule_count"] = ruleCount;
            eventParams["item_count"] = itemCount;
            // duration_ms is added only when a value is supplied, so a report without timing lacks
            // the key entirely rather than carrying zero.
            if (durationMs.HasValue) eventParams["duration_ms"] = durationMs.Value;
            // Both error keys receive the exception's type name; with no exception neither key is
            // present.
            if (exception != null)
            {
                eventParams["error_code"] = GetErrorType(exception);
                eventParams["error_type"] = GetErrorType(exception);
            }
            ReportEvent("SD_desktop_arrange", eventParams);
        }

        /// <summary>
        /// 上报桌面整理按钮点击。
        /// </summary>
        public static void ReportDesktopArrangeClick(string location, string arrangeTaskId, string entry, bool isVip, int ruleCount, int itemCount)
        {
            // Carries the same task id, entry, VIP flag and counts as the outcome report, so
            // passing the same arrangeTaskId to both links a click to its result.
            var eventParams = CreateBaseParams("点击", location, "-");
            eventParams["arrange_task_id"] = arrangeTaskId;
            eventParams["entry"] = entry;
            eventParams["is_vip"] = isVip;
            eventParams["rule_count"] = ruleCount;
            eventParams["item_count"] = itemCount;
            ReportEvent("SD_desktop_arrange", eventParams);
        }

        #endregion

        #region 文件搜索

        /// <summary>
        /// 上报搜索结果点击。
        /// </summary>
        public static void ReportFileSearchClick(string source, object entry, int rank = -1)
        {
            // Location is fixed to the result list, and search_session_id is generated here per
            // click, so it does not equal the id on the ReportFileSearchResult event for the same
            // search.
            var eventParams = CreateBaseParams("点击", "文件搜索结果列表", "-");
            eventParams["search_session_id"] = CreateEventId();
            eventParams["source"] = source;
            eventParams["entry_type"] = GetSearchEntryType(entry);
            // The entry's FullFileName property is read by reflection and passed through
            // GetSafeFileExtension, so only the extension is reported; a null entry or missing
            // property yields "unknown".
            eventParams["file_ext"] = GetSafeFileExtension(GetEntryString(entry, "FullFileName"));
            // rank defaults to -1 when the caller gives no position; size_bucket is always the
            // literal "unknown" in this event.
            eventParams["result_rank"] = rank;
            eventParams["size_bucket"] = "unknown";
            ReportEvent("SD_file_search", eventParams);
        }

        /// <summary>
        /// 上报搜索完成结果。
        /// </summary>
        public static void ReportFileSearchResult(string source, int keywordLength, int resultCount, long durationMs)
        {
            // State is 成功 only when resultCount is above zero; zero or a negative count reports
            // 空结果. Example: 12 results gives 成功, 0 gives 空结果. Failures go through
            // ReportFileSearchFailure, which sets 失败 and omits result_count.
            var eventParams = CreateBaseParams("-", "文件搜索窗口", resultCount > 0 ? "成功" : "空结果");
            eventParams["search_session_id"] = CreateEventId();
            eventParams["source"] = source;
            eventParams["keyword_length"] = keywordLength;
            eventParams["result_count"] = resultCount;
            eventParams["duration_ms"] = durationMs;
            ReportEvent("SD_file_search", eventParams);
        }

        /// <summary>
        /// 上报搜索完成失败。
        /// </summary>
        public static void ReportFileSearchFailure(string source, int keywordLength, long durationMs, System.Exception exception)
        {
            var eventParams = CreateBaseParams("-", "文件搜索窗口", "失败");
            eventParams["search_session_id"] = CreateEventId();
            eventParams["source"] = source;
            eventParams["keyword_length"] = keywordLength;
            eventParams["duration_ms"] = durationMs;
            eventParams["error_code"] = GetErrorType(exception);
            eventParams["error_type"] = GetErrorType(exception);
            ReportEvent("SD_file_search", eventParams);
        }

        #endregion

        #region 动态 / 静态壁纸
        /// <summary>
        /// 记录壁纸切换。
        /// </summary>
        public static void ReportWallpaperSwitch(WallpaperType wallpaperType, string category, string sortType, string entry)
        {
            // wallpaper_type uses the enum's ToString name, and null category, sort type or entry
            // become empty strings, so every key is present.
            var eventParams = CreateBaseParams("切换", "桌面壁纸页面", "-");
            eventParams["wallpaper_session_id"] = CreateEventId();
            eventParams["wallpaper_type"] = wallpaperType.ToString();
            eventParams["category"] = category ?? string.Empty;
            eventParams["sort_type"] = sortType ?? string.Empty;
            eventParams["entry"] = entry ?? string.Empty;
            ReportEvent("SD_wallpaper", eventParams);
        }

        /// <summary>
        /// 记录壁纸使用。
        /// </summary>
        public static void ReportWallpaperUse(WallpaperInfo wallpaper, string source, string wallpaperTaskId)
        {
            var eventParams = CreateBaseParams("点击", "壁纸卡片/横幅/自定义壁纸入口", "-");
            eventParams["wallpaper_task_id"] = wallpaperTaskId;
            // With a null wallpaper the type reports "unknown", is_custom and is_vip fall back to
            // false, and is_search_result falls back to comparing source with "search" ignoring
            // case.
            eventParams["wallpaper_type"] = wallpaper?.Type.ToString() ?? "unknown";
            // A null source is reported as "card", but GetWallpaperUsageType below still receives
            // the original null.
            eventParams["source"] = source ?? "card";
            eventParams["is_custom"] = wallpaper?.IsCustomWallpaper ?? false;
            // Example: a null wallpaper with source "Search" gives true; a non-null wallpaper
            // reports its own IsSearchResult regardless of source.
            eventParams["is_search_result"] = wallpaper?.IsSearchResult ?? string.Equals(source, "search", System.StringComparison.OrdinalIgnoreCase);
            eventParams["wallpaper_usage_type"] = GetWallpaperUsageType(wallpaper, source);
            eventParams["is_vip"] = wallpaper?.IsVipWallpaper ?? false;
            ReportEvent("SD_wallpaper", eventParams);
        }

        /// <summary>
        /// 记录壁纸预览。
        /// </summary>
        public static void ReportWallpaperPreview(WallpaperInfo wallpaper, string source, string wallpaperSessionId)
        {
            // Same fields as ReportWallpaperUse, except that it carries a caller-supplied
            // wallpaper_session_id instead of a task id and a narrower Location.
            var eventParams = CreateBaseParams("点击", "壁纸卡片/横幅", "-");
            eventParams["wallpaper_session_id"] = wallpaperSessionId;
            eventParams["wallpaper_type"] = wallpaper?.Type.ToString() ?? "unknown";
            eventParams["source"] = source ?? "card";
            eventParams["is_custom"] = wallpaper?.IsCustomWallpaper ?? false;
            eventParams["is_search_result"] = wallpaper?.IsSearchResult ?? string.Equals(source, "search", System.StringComparison.OrdinalIgnoreCase);
            eventParams["wallpaper_usage_type"] = GetWallpaperUsageType(wallpaper, source);
            eventParams["is_vip"] = wallpaper?.IsVipWallpaper ?? false;
            ReportEvent("SD_wallpaper", eventParams);
        }

        /// <summary>
        /// 记录壁纸设置结果。
        /// </summary>
        public static void ReportWallpaperState(WallpaperInfo wallpaper, string state, string source, string wallpaperTaskId, long durationMs, System.Exception exception = null)
        {
            // Outcome event: the caller supplies state, duration_ms is always written, and error
            // keys appear only when an exception is passed; unlike the use and preview events it
            // writes no is_vip key.
            var eventParams = CreateBaseParams("-", "壁纸设置流程", state);
            eventParams["wallpaper_task_id"] = wallpaperTaskId;
            eventParams["wallpaper_type"] = wallpaper?.Type.ToString() ?? "unknown";
            eventParams["source"] = source ?? "card";
            eventParams["is_custom"] = wallpaper?.IsCustomWallpaper ?? false;
            eventParams["is_search_result"] = wallpaper?.IsSearchResult ?? string.Equals(source, "search", System.StringComparison.OrdinalIgnoreCase);
            eventParams["wallpaper_usage_type"] = GetWallpaperUsageType(wallpaper, source);
            eventParams["duration_ms"] = durationMs;
            if (exception != null)
            {
                eventParams["error_code"] = GetErrorType(exception);
                eventParams["error_type"] = GetErrorType(exception);
            }
            ReportEvent("SD_wallpaper", eventParams);
        }
        #endregion


        #region 桌面组件

        /// <summary>
        /// 记录桌面组件点击。
        /// </summary>
        public static void ReportWidgetClick(string widgetName, string widgetType, string source, string widgetTaskId)
        {
            // is_vip is fixed to false for widget clicks; widgetType is written with no null
            // fallback, while name and source are coalesced to empty strings.
            var eventParams = CreateBaseParams("点击", "桌面组件页面", "-");
            eventParams["widget_task_id"] = widgetTaskId;
            eventParams["widget_type"] = widgetType;
            eventParams["widget_name"] = widgetName ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            eventParams["is_vip"] = false;
            ReportEvent("SD_widget", eventParams);
        }

        /// <summary>
        /// 记录桌面组件结果。
        /// </summary>
        public static void ReportWidgetState(string widgetName, string widgetType, string state, string widgetTaskId, long? durationMs = null, string interceptReason = null)
        {
            // Location depends on the exact state text: 权限不足 is reported against the widget page,
            // and every other state against the apply flow; string == compares ordinally and
            // case-sensitively.
            var eventParams = CreateBaseParams("-", state == "权限不足" ? "桌面组件页面" : "组件应用流程", state);
            eventParams["widget_task_id"] = widgetTaskId;
            eventParams["widget_type"] = widgetType;
            eventParams["widget_name"] = widgetName ?? string.Empty;
            // Duration and intercept reason are optional keys, each added only when supplied; a
            // whitespace-only reason counts as absent.
            if (durationMs.HasValue) eventParams["duration_ms"] = durationMs.Value;
            if (!string.IsNullOrWhiteSpace(interceptReason)) eventParams["intercept_reason"] = interceptReason;
            ReportEvent("SD_widget", eventParams);
        }

        /// <summary>
        /// 记录桌面组件失败。
        /// </summary>
        public static void ReportWidgetFailure(string widgetName, string widgetType, string widgetTaskId, long durationMs, System.Exception exception)
        {
            // Failure variant with State fixed to 失败; a null exception here would still write
            // "unknown" into both error keys through GetErrorType.
            var eventParams = CreateBaseParams("-", "组件应用流程", "失败");
            eventParams["widget_task_id"] = widgetTaskId;
            eventParams["widget_type"] = widgetType;
            eventParams["widget_name"] = widgetName ?? string.Empty;
            eventParams["duration_ms"] = durationMs;
            eventParams["error_code"] = GetErrorType(exception);
            eventParams["error_type"] = GetErrorType(exception);
            ReportEvent("SD_widget", eventParams);
        }
        #endregion

        #region AI助手
        /// <summary>
        /// 记录AI助手打开。
        /// </summary>
        public static void ReportAiAssistantClick(string entry, string promptType, string source)
        {
            // Each AI assistant method mints its own ai_session_id, so the open, submit,
            // prompt-shown and prompt-click events each carry a different id.
            var eventParams = CreateBaseParams("点击", "AI 助手入口/桌面组件/浮窗", "-");
            eventParams["ai_session_id"] = CreateEventId();
            eventParams["entry"] = entry ?? string.Empty;
            eventParams["prompt_type"] = promptType ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            ReportEvent("SD_ai_assistant", eventParams);
        }

        /// <summary>
        /// 记录AI普通对话提交。
        /// </summary>
        public static void ReportAiMessageSubmit(int messageLength, string source)
        {
            var eventParams = CreateBaseParams("提交", "AI 助手对话框", "-");
            eventParams["ai_session_id"] = CreateEventId();
            eventParams["message_length"] = messageLength;
            // conversation_type is the fixed literal "chat", and only the message length is sent,
            // never the text.
            eventParams["conversation_type"] = "chat";
            eventParams["source"] = source ?? string.Empty;
            ReportEvent("SD_ai_assistant", eventParams);
        }

        /// <summary>
        /// 记录主动提示气泡展示。
        /// </summary>
        public static void ReportAiPromptShown(string promptType, string triggerSource, bool isFirstPromptOfDay = false)
        {
            var eventParams = CreateBaseParams("-", "AI 主动提示气泡", "展示");
            eventParams["ai_session_id"] = CreateEventId();
            eventParams["prompt_type"] = promptType ?? string.Empty;
            eventParams["trigger_source"] = triggerSource ?? string.Empty;
            // is_first_open is stored as a bool value, not through GetBoolText.
            eventParams["is_first_open"] = isFirstPromptOfDay;
            ReportEvent("SD_ai_assistant", eventParams);
        }

        /// <summary>
        /// 记录主动提示按钮点击。
        /// </summary>
        public static void ReportAiPromptButtonClick(string promptType, string buttonType, string source)
        {
            var eventParams = CreateBaseParams("点击", "AI 主动提示气泡", "-");
            eventParams["ai_session_id"] = CreateEventId();
            eventParams["prompt_type"] = promptType ?? string.Empty;
            eventParams["button_type"] = buttonType ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            ReportEvent("SD_ai_assistant", eventParams);
        }
        #endregion

        #region 桌面分区
        /// <summary>
        /// 记录桌面分区入口点击。
        /// </summary>
        public static void ReportDesktopPartitionClick(string operation, int partitionCount, string source)
        {
            // Both partition methods create partition_task_id per call, so a click and a later
            // state report carry different ids.
            var eventParams = CreateBaseParams("点击", "桌面分区菜单", "-");
            eventParams["partition_task_id"] = CreateEventId();
            eventParams["operation"] = operation ?? string.Empty;
            eventParams["partition_count"] = partitionCount;
            eventParams["source"] = source ?? string.Empty;
            ReportEvent("SD_desktop_partition", eventParams);
        }

        /// <summary>
        /// 记录桌面分区流程状态。
        /// </summary>
        public static void ReportDesktopPartitionState(string operation, string state, int partitionCount, long durationMs)
        {
            // state and duration come from the caller; durationMs is always written, with no
            // optional form.
            var eventParams = CreateBaseParams("-", "分区操作流程", state);
            eventParams["partition_task_id"] = CreateEventId();
            eventParams["operation"] = operation ?? string.Empty;
            eventParams["partition_count"] = partitionCount;
            eventParams["duration_ms"] = durationMs;
            ReportEvent("SD_desktop_partition", eventParams);
        }
        #endregion


        #region 桌面整理皮肤
        /// <summary>
        /// 记录桌面整理分区模板操作。
        /// </summary>
        public static void ReportArrangeSkinClick(string partitionType, string operation, string skinName)
        {
            // operation fills both the Action base field and the operation key; Action receives
            // the raw value with no null fallback, while the operation key becomes empty on null.
            var eventParams = CreateBaseParams(operation, "桌面整理分区模板", "-");
            eventParams["partition_type"] = partitionType ?? string.Empty;
            eventParams["operation"] = operation ?? string.Empty;
            eventParams["skin_name"] = skinName ?? string.Empty;
            ReportEvent("SD_desktop_arrange_skin", eventParams);
        }
        #endregion

        #region 设置主窗口(Tab)

        /// <summary>
        /// 记录设置主窗口一级Tab点击。
        /// </summary>
        public static void ReportMainTabClick(string tabName, int tabIndex, string source)
        {
            // Main window tabs and settings page tabs take identical parameters but use separate
            // event names, SD_main_tab and SD_settings_tab, and different Location values.
            var eventParams = CreateBaseParams("点击", "设置主窗口Tab", "-");
            eventParams["tab_name"] = tabName ?? string.Empty;
            eventParams["tab_index"] = tabIndex;
            eventParams["source"] = source ?? string.Empty;
            ReportEvent("SD_main_tab", eventParams);
        }
        #endregion

        #region 设置页签

        /// <summary>
        /// 记录设置页签点击。
        /// </summary>
        public static void ReportSettingsTabClick(string tabName, int tabIndex, string source)
        {
            var eventParams = CreateBaseParams("点击", "设置页签", "-");
            eventParams["tab_name"] = tabName ?? string.Empty;
            eventParams["tab_index"] = tabIndex;
            eventParams["source"] = source ?? string.Empty;
            ReportEvent("SD_settings_tab", eventParams);
        }
        #endregion

        #region 托盘右键菜单

        /// <summary>
        /// 记录托盘右键菜单项点击。
        /// </summary>
        public static void ReportTrayMenuClick(string menuKey, string menuName, string source)
        {
            // Tray menu clicks get a fresh tray_task_id, and the menu key and display name are
            // sent as separate keys.
            var eventParams = CreateBaseParams("点击", "托盘右键菜单", "-");
            eventParams["tray_task_id"] = CreateEventId();
            eventParams["menu_key"] = menuKey ?? string.Empty;
            eventParams["menu_name"] = menuName ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            ReportEvent("SD_tray_menu", eventParams);
        }
        #endregion

        #region 桌面右键菜单

        /// <summary>
        /// 记录桌面右键菜单/分区右键菜单项点击。
        /// </summary>
        public static void ReportDesktopContextMenuClick(string contextType, string menuKey, string menuName, string menuCategory, string source)
        {
            // Only contextType "partition", compared ignoring case, selects the partition menu
            // Location; any other value, including null, reports the desktop menu. Example:
            // "Partition" gives 分区右键菜单, "desktop" gives 桌面右键菜单.
            string location = string.Equals(contextType, "partition", System.StringComparison.OrdinalIgnoreCase)
                ? "分区右键菜单"
                : "桌面右键菜单";
            var eventParams = CreateBaseParams("点击", location, "-");
            eventParams["desktop_context_task_id"] = CreateEventId();
            eventParams["context_type"] = contextType ?? string.Empty;
            eventParams["menu_key"] = menuKey ?? string.Empty;
            eventParams["menu_name"] = menuName ?? string.Empty;
            eventParams["menu_category"] = menuCategory ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            ReportEvent("SD_desktop_context_menu", eventParams);
        }
        #endregion
        #region 登录/个人中心

        /// <summary>
        /// 记录登录入口点击。
        /// </summary>
        public static void ReportAccountClick(string entry, bool isLogin, string platform)
        {
            // is_login is passed through as a bool next to entry and platform, and a fresh
            // account_session_id is minted for the click.
            var eventParams = CreateBaseParams("点击", "登录入口/个人中心", "-");
            eventParams["account_session_id"] = CreateEventId();
            eventParams["entry"] = entry ?? string.Empty;
            eventParams["is_login"] = isLogin;
            eventParams["platform"] = platform ?? string.Empty;
            ReportEvent("SD_account", eventParams);
        }

        /// <summary>
        /// 记录登录结果。
        /// </summary>
        public static void ReportAccountLoginState(bool isLogin, string loginMethod, string platform)
        {
            // The bool picks State: true gives 成功, false gives 失败; no error detail is sent, and
            // is_login itself is not written as a key.
            var eventParams = CreateBaseParams("-", "登录流程", isLogin ? "成功" : "失败");
            eventParams["account_session_id"] = CreateEventId();
            eventParams["login_method"] = loginMethod ?? string.Empty;
            eventParams["platform"] = platform ?? string.Empty;
            ReportEvent("SD_account", eventParams);
        }
        #endregion

        #region 会员/支付

        /// <summary>
        /// 记录会员入口点击。
        /// </summary>
        public static void ReportVipClick(string entry, string vipType, string source, bool isVip)
        {
            // Both VIP methods share parameters and the event name SD_vip; a click has Action 点击
            // and State "-", while a page display has Action "-" and State 展示.
            var eventParams = CreateBaseParams("点击", "设置主窗口/VIP 页面/挽留弹窗", "-");
            eventParams["vip_session_id"] = CreateEventId();
            eventParams["entry"] = entry ?? string.Empty;
            eventParams["vip_type"] = vipType ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            eventParams["is_vip"] = isVip;
            ReportEvent("SD_vip", eventParams);
        }

        /// <summary>
        /// 记录会员页面或提醒弹窗展示。
        /// </summary>
        public static void ReportVipPageShown(string entry, string vipType, string source, bool isVip)
        {
            var eventParams = CreateBaseParams("-", "会员商品页/提醒页", "展示");
            eventParams["vip_session_id"] = CreateEventId();
            eventParams["entry"] = entry ?? string.Empty;
            eventParams["vip_type"] = vipType ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            eventParams["is_vip"] = isVip;
            ReportEvent("SD_vip", eventParams);
        }

        /// <summary>
        /// 记录支付选择。
        /// </summary>
        public static void ReportPaymentSelect(string goodsId, string priceBucket, string vipType, string channel)
        {
            // Price arrives as a caller-supplied bucket string, not an amount, and
            // payment_session_id is created per call, so selection and result events have separate
            // ids.
            var eventParams = CreateBaseParams("选择", "会员支付页面", "-");
            eventParams["payment_session_id"] = CreateEventId();
            eventParams["goods_id"] = goodsId ?? string.Empty;
            eventParams["price_bucket"] = priceBucket ?? string.Empty;
            eventParams["vip_type"] = vipType ?? string.Empty;
            eventParams["channel"] = channel ?? string.Empty;
            ReportEvent("SD_payment", eventParams);
        }

        /// <summary>
        /// 记录支付结果。
        /// </summary>
        public static void ReportPaymentState(string state, string goodsId, string vipType, string channel, string amountBucket, string errorType = null)
        {
            // state is taken as passed; a non-blank errorType is written to both error_type and
            // error_code, otherwise neither key exists.
            var eventParams = CreateBaseParams("-", "支付流程", state);
            eventParams["payment_session_id"] = CreateEventId();
            eventParams["goods_id"] = goodsId ?? string.Empty;
            eventParams["vip_type"] = vipType ?? string.Empty;
            eventParams["channel"] = channel ?? string.Empty;
            eventParams["amount_bucket"] = amountBucket ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(errorType))
            {
                eventParams["error_type"] = errorType;
                eventParams["error_code"] = errorType;
            }
            ReportEvent("SD_payment", eventParams);
        }
        #endregion

        #region 好评

        /// <summary>
        /// 记录评价/领取试用会员弹窗展示。
        /// </summary>
        public static void PositiveReviewShown(string entry, string vipType, string source, bool isVip)
        {
            // Entry, source and VIP flag are coalesced and written in the same shape as the VIP
            // page event, but under the event name SD_PositiveReview.
            var eventParams = CreateBaseParams("-", "评价/领取试用会员", "展示");
            eventParams["vip_session_id"] = CreateEventId();
            eventParams["entry"] = entry ?? string.Empty;
            eventParams["vip_type"] = vipType ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            eventParams["is_vip"] = isVip;
            ReportEvent("SD_PositiveReview", eventParams);
        }

        #endregion


        #region OSS资源

        /// <summary>
        /// 上报 OSS 资源失败。
        /// </summary>
        /// <param name="resourceKey">OSS读取路径或对象键。</param>
        /// <param name="operation">资源操作，例如 download / request。</param>
        /// <param name="dataSource">资源缓存或数据来源。</param>
        /// <param name="durationMs">失败耗时，毫秒。</param>
        /// <param name="exception">失败异常。</param>
        /// <param name="failureReason">无异常时的失败原因分类。</param>
        public static void ReportOssResourceFailure(string resourceKey, string operation, string dataSource, long durationMs, System.Exception exception = null, string failureReason = null)
        {
            // resourceKey is reduced to a category and an extension, and the key itself is never
            // written to the event.
            var eventParams = CreateBaseParams("-", "OSS资源下载", "失败");
            eventParams["resource_type"] = GetOssResourceType(resourceKey);
            // A missing operation defaults to "download" and a missing data source to "unknown".
            eventParams["operation"] = operation ?? "download";
            eventParams["data_source"] = dataSource ?? "unknown";
            eventParams["duration_ms"] = durationMs;
            eventParams["file_ext"] = GetSafeFileExtension(resourceKey);
            // An exception wins over failureReason: with both supplied, only the exception type
            // name is reported, and with neither, no error keys are added. Example: a null
            // exception with failureReason "empty_response" writes that text to both keys.
            if (exception != null)
            {
                eventParams["error_type"] = GetErrorType(exception);
                eventParams["error_code"] = GetErrorType(exception);
            }
            else if (!string.IsNullOrWhiteSpace(failureReason))
            {
                eventParams["error_type"] = failureReason;
                eventParams["error_code"] = failureReason;
            }
            ReportEvent("SD_oss_resource", eventParams);
        }

        /// <summary>
        /// Classifies an OSS key by case-insensitive substring tests in a fixed order, returning
        /// the first match; keys matching none give "other", and blank keys give "unknown".
        /// </summary>
        private static string GetOssResourceType(string resourceKey)
        {
            if (string.IsNullOrWhiteSpace(resourceKey)) return "unknown";
            // The literal "oss_credential" must be the whole key, not a substring, so
            // "oss_credential_v2" falls through to the later tests.
            if (string.Equals(resourceKey, "oss_credential", System.StringComparison.OrdinalIgnoreCase))
            {
                return "oss_credential";
            }
            if (resourceKey.IndexOf("SkinData.json", System.StringComparison.OrdinalIgnoreCase) >= 0) return "arrange_skin_metadata";
            // Under SkinPictures/, a name containing "_SkinPreview." is a skin preview and
            // anything else a group preview. Example: "SkinPictures/blue_SkinPreview.png" gives
            // arrange_skin_preview, "SkinPictures/blue_Group1.png" gives arrange_group_preview.
            if (resourceKey.IndexOf("SkinPictures/", System.StringComparison.OrdinalIgnoreCase) >= 0) return resourceKey.IndexOf("_SkinPreview.", System.StringComparison.OrdinalIgnoreCase) >= 0 ? "arrange_skin_preview" : "arrange_group_preview";
            if (resourceKey.IndexOf("SkinDll/", System.StringComparison.OrdinalIgnoreCase) >= 0) return "arrange_skin_dll";
            // Any key containing "wallpaper_1.3/Data/" matches here, whatever prefix comes before
            // it; inside it, "_360P.jpg" marks a preview image and anything else a wallpaper file.
            if (resourceKey.IndexOf("wallpaper_1.3/Data/", System.StringComparison.OrdinalIgnoreCase) >= 0 || resourceKey.IndexOf("AbroadWallpaper/wallpaper_1.3/Data/", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return resourceKey.IndexOf("_360P.jpg", System.StringComparison.OrdinalIgnoreCase) >= 0 ? "wallpaper_preview" : "wallpaper_file";
            }
            // Tested last among the named types, so a key holding "DataBase." inside
            // wallpaper_1.3/Data/ is classified by the test above instead.
            if (resourceKey.IndexOf("DataBase.", System.StringComparison.OrdinalIgnoreCase) >= 0) return "wallpaper_metadata";
            return "other";
        }
        #endregion
        #region 三类付费流失弹窗

        /// <summary>
        /// 记录流失问卷展示。
        /// </summary>
        /// <param name="surveySessionId">当前弹窗展示会话标识。</param>
        /// <param name="surveyType">版本类型：价格版 / 非价格版。</param>
        /// <param name="source">来源：去试用 / 去购买 / 续费。</param>
        public static void ReportSurveyOpen(string surveySessionId, string surveyType, string source)
        {
            // The open event passes "show" as result, which CreateSurveyParams turns into Action
            // "-" and State 展示, and "survey_open" as entry.
            var eventParams = CreateSurveyParams(surveySessionId, surveyType, source, "show", "survey_open");
            ReportEvent("SD_survey_open", eventParams);
        }

        /// <summary>
        /// 记录流失问卷提交或跳过。
        /// </summary>
        /// <param name="surveySessionId">当前弹窗展示会话标识。</param>
        /// <param name="surveyType">版本类型：价格版 / 非价格版。</param>
        /// <param name="source">来源：去试用 / 去购买 / 续费。</param>
        /// <param name="result">提交或跳过。</param>
        /// <param name="optionCodes">稳定选项编码列表；跳过时允许为空。</param>
        /// <param name="priceCode">价格档编码；跳过时保持空字符串。</param>
        /// <param name="otherText">其他原因文本；跳过时保持空字符串。</param>
        public static void ReportSurvey(string surveySessionId, string surveyType, string source, string result, IEnumerable<string> optionCodes, string priceCode, string otherText)
        {
            // Only the exact string "submit" counts as a submission; "skip" or any other result
            // discards all option codes, the price and the free text.
            bool isSubmit = result == "submit";
            // Blank and null codes are dropped, the rest trimmed, then duplicates removed by
            // ordinal comparison after trimming. Example: [" too_expensive", "too_expensive", "",
            // null] becomes ["too_expensive"].
            string[] selectedCodes = isSubmit
                ? (optionCodes ?? Enumerable.Empty<string>())
                    .Where(code => !string.IsNullOrWhiteSpace(code))
                    .Select(code => code.Trim())
                    .Distinct(System.StringComparer.Ordinal)
                    .ToArray()
                : new string[0];
            // A submission with no valid codes but non-blank free text counts as the single code
            // "other"; a submission that already has codes does not gain "other".
            if (isSubmit && selectedCodes.Length == 0 && !string.IsNullOrWhiteSpace(otherText))
                selectedCodes = new[] { "other" };

            // The summary event uses result for both the State and entry fields, and option_count
            // is the number of codes left after filtering, which is 0 for a skip.
            var eventParams = CreateSurveyParams(surveySessionId, surveyType, source, result, result);
            eventParams["option_count"] = selectedCodes.Length;
            eventParams["price"] = isSubmit ? (priceCode ?? string.Empty) : string.Empty;
            eventParams["other_text"] = isSubmit ? (otherText ?? string.Empty) : string.Empty;
            ReportEvent("SD_survey", eventParams);

            // One SD_survey_option event follows per code, all sharing the caller's
            // surveySessionId with the summary event. Each passes "submit", so its Action is 提交
            // and its entry is the code. A skip sends none, and two codes produce three events in
            // total.
            foreach (string code in selectedCodes)
            {
                var optionParams = CreateSurveyParams(surveySessionId, surveyType, source, "submit", code);
                optionParams["option_name"] = GetSurveyOptionName(code);
                optionParams["price"] = priceCode ?? string.Empty;
                ReportEvent("SD_survey_option", optionParams);
            }
        }

        /// <summary>
        /// Shared base for every survey event: Action is 提交 for "submit", 跳过 for "skip" and "-"
        /// otherwise, while State is 展示 for "show" and the raw result string for anything else.
        /// </summary>
        private static CustomEventParams CreateSurveyParams(string surveySessionId, string surveyType, string source, string result, string entry)
        {
            string action = result == "submit" ? "提交" : result == "skip" ? "跳过" : "-";
            var eventParams = CreateBaseParams(action, "流失问卷", result == "show" ? "展示" : result);
            eventParams["survey_session_id"] = surveySessionId ?? string.Empty;
            eventParams["survey_type"] = surveyType ?? string.Empty;
            eventParams["source"] = source ?? string.Empty;
            // survey_version is the fixed string "3" on all survey events.
            eventParams["survey_version"] = "3";
            eventParams["entry"] = entry ?? string.Empty;
            // These context keys are read from global app state on each call: UI language short
            // code, abroad flag, new-user flag and platform name, with an empty or false fallback
            // when config or app info is null.
            eventParams["ui_language"] = App.Config?.Language?.ShortCode ?? string.Empty;
            eventParams["is_abroad"] = App.IsAbroad;
            eventParams["is_new_user"] = App.Config?.IsNewUser ?? false;
            eventParams["platform"] = AppManager.Current.AppInfo?.Platform.ToString() ?? string.Empty;
            return eventParams;
        }

        private static string GetSurveyOptionName(string code)
        {
            // Maps stable option codes to the Chinese labels written as option_name; unrecognised
            // codes are returned unchanged and reported as their own label.
            switch (code)
            {
                case "startup_unresponsive": return "启动黑屏或没有响应";
                case "content_not_loaded": return "壁纸 / 盒子列表空白或一直加载";
                case "download_failed": return "壁纸下载很慢或失败";
                case "performance_lag": return "电脑卡顿或资源占用过高";
                case "arrange_entry_not_found": return "找不到整理或应用按钮";
                case "arrange_apply_failed": return "点击应用后，桌面没有变化";
                case "icons_displaced": return "图标 / 文件消失或位置错乱";
                case "arrange_operation_failed": return "分类、排序或拖动不正常";
                case "dynamic_black_or_paused": return "动态壁纸黑屏或停止播放";
                case "preview_restore_failed": return "取消预览后，原桌面没有恢复";
                case "widget_not_visible": return "组件添加后没有显示";
                case "display_layout_wrong": return "多屏或缩放后显示不正常";
                case "feature_not_found": return "没有找到想要的功能";
                case "dont_know_how": return "不知道如何开始使用";
                case "language_not_understood": return "界面语言看不懂";
                case "paywall_before_trying": return "还没体验就提示开通会员";
                case "no_problem": return "没遇到问题，只是先看看";
                case "too_expensive": return "价格偏高";
                case "no_ms_account": return "不想登录微软账号";
                case "no_payment_method": return "没有方便的付款方式";
                case "want_trial": return "想先多试用几天";
                case "not_useful": return "会员功能对我用处不大";
                case "other": return "其他原因";
                default: return code;
            }
        }
        #endregion

        #region 参数辅助

        /// <summary>
        /// Every report in this class starts from these three capitalised keys; callers pass "-"
        /// when a field does not apply to the event.
        /// </summary>
        private static CustomEventParams CreateBaseParams(string action, string location, string state)
        {
            var eventParams = new CustomEventParams();
            eventParams["Action"] = action;
            eventParams["Location"] = location;
            eventParams["State"] = state;
            return eventParams;
        }

        private static string GetWallpaperUsageType(WallpaperInfo wallpaper, string source)
        {
            // Priority order: search beats custom, and custom beats the dynamic/static split.
            // Example: a custom wallpaper opened from search reports 搜索壁纸, and a non-search,
            // non-custom wallpaper of any type other than Dynamic reports 静态壁纸.
            if (wallpaper == null) return "unknown";
            if (wallpaper.IsSearchResult || string.Equals(source, "search", System.StringComparison.OrdinalIgnoreCase)) return "搜索壁纸";
            if (wallpaper.IsCustomWallpaper) return "自定义壁纸";
            return wallpaper.Type == WallpaperType.Dynamic ? "动态壁纸" : "静态壁纸";
        }

        /// <summary>
        /// 按条目运行时的属性判定搜索条目类型。
        /// </summary>
        private static string GetSearchEntryType(object entry)
        {
            // A null entry gives "unknown"; otherwise IsProgram is checked before IsFolder, so an
            // entry with both true counts as program, and one with neither, or lacking those
            // properties, counts as file.
            if (entry == null) return "unknown";
            if (GetEntryBool(entry, "IsProgram")) return "program";
            if (GetEntryBool(entry, "IsFolder")) return "folder";
            return "file";
        }

        /// <summary>
        /// 按属性名读取条目上的布尔属性；属性不存在或读取失败时返回 false。
        /// </summary>
        private static bool GetEntryBool(object entry, string propertyName)
        {
            try
            {
                // GetProperty finds a public property by exact name; a missing property, a
                // non-bool value or a false value all give false. Any reflection exception,
                // including one from a null entry, is caught and also reduced to false.
                var property = entry.GetType().GetProperty(propertyName);
                return property != null && property.GetValue(entry) is bool value && value;
            }
            catch
            {
                return false;
            }
        }

        private static string GetEntryString(object entry, string propertyName)
        {
            try
            {
                // Each step is null-conditional, so a null entry, missing property or null value
                // yields null, as does any exception; ToString is applied to whatever type the
                // property holds.
                return entry?.GetType().GetProperty(propertyName)?.GetValue(entry)?.ToString();
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
