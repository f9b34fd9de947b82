/*
 * Builds analytics events for desktop features such as arranging, file search, wallpapers,
 * widgets, the AI assistant, partitions, menus, account, VIP, payment and resource downloads, and
 * hands each one to GeneralHelper.ReportCustomEvent. Each public Report method gets a dictionary
 * from CreateBaseParams with the Action, Location and State keys filled in, adds its own
 * snake_case keys, and passes the event name and dictionary to ReportEvent. Private helpers turn
 * raw inputs into short labels: extensions, exception type names, wallpaper usage type, a search
 * entry type read by reflection, and a resource category taken from substrings of a key. The class
 * keeps no state between calls, and every id from CreateEventId is new for each call.
 */
using Netpower.Analysis.Models;
using SuperDesktop.Models;
using System;
using System.IO;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Has no fields, so each method's output depends only on its arguments and a freshly generated
    /// id.
    /// </summary>
    public static class SDTrackHelper
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens. Report methods that call this get a
        /// new id for every event, so two events sent by separate calls never share an id made
        /// here.
        /// </summary>
        public static string CreateEventId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Every event goes out through this method. A blank name or a null dictionary returns
        /// without sending, and any exception from GeneralHelper.ReportCustomEvent is caught and
        /// discarded, so a failed report never reaches the calling UI code.
        /// </summary>
        public static void ReportEvent(string eventName, CustomEventParams eventParams)
        {
            if (string.IsNullOrWhiteSpace(eventName) || eventParams == null)
                return;

            try
            {
                GeneralHelper.ReportCustomEvent(eventName, eventParams);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reduces a file name to its lower-cased extension, leading dot included: "Report.PDF"
        /// gives ".pdf". A null or blank name gives "unknown", a name with no extension gives
        /// "none", and if Path.GetExtension throws the result is also "unknown".
        /// </summary>
        public static string GetSafeFileExtension(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return "unknown";
            try
            {
                string extension = Path.GetExtension(fileName);
                return string.IsNullOrWhiteSpace(extension) ? "none" : extension.ToLowerInvariant();
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>
        /// Only the short type name is reported, for example "IOException" for
        /// System.IO.IOException; the message and stack trace are left out. A null exception gives
        /// "unknown".
        /// </summary>
        public static string GetErrorType(Exception exception)
        {
            return exception == null ? "unknown" : exception.GetType().Name;
        }

        /// <summary>
        /// Gives lower-case text, unlike bool.ToString(), which returns "True" or "False".
        /// </summary>
        public static string GetBoolText(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Reports one stage of an arrange task. The caller chooses the state, and Action is always
        /// "-". duration_ms is added only when a value is passed in, and the two error keys only
        /// when an exception is passed in.
        /// </summary>
        public static void ReportDesktopArrange(
            string location,
            string state,
            string arrangeTaskId,
            string entry,
            bool isVip,
            int ruleCount,
            int itemCount,
            long? durationMs = null,
            Exception exception = null)
        {
            var parameters = CreateBaseParams("-", location, state);
            parameters["arrange_task_id"] = arrangeTaskId;
            parameters["entry"] = entry;
            parameters["is_vip"] = isVip;
            parameters["rule_count"] = ruleCount;
            parameters["item_count"] = itemCount;
            if (durationMs.HasValue)
                parameters["duration_ms"] = durationMs.Value;
            if (exception != null)
            {
                // error_code and error_type both get the exception's type name from GetErrorType.
                parameters["error_code"] = GetErrorType(exception);
                parameters["error_type"] = GetErrorType(exception);
            }
            ReportEvent("SD_desktop_arrange", parameters);
        }

        /// <summary>
        /// Uses the same event name as ReportDesktopArrange. It differs by its click Action literal
        /// and a State of "-", and it never adds duration or error keys.
        /// </summary>
        public static void ReportDesktopArrangeClick(string location, string arrangeTaskId, string entry, bool isVip, int ruleCount, int itemCount)
        {
            var parameters = CreateBaseParams("点击", location, "-");
            parameters["arrange_task_id"] = arrangeTaskId;
            parameters["entry"] = entry;
            parameters["is_vip"] = isVip;
            parameters["rule_count"] = ruleCount;
            parameters["item_count"] = itemCount;
            ReportEvent("SD_desktop_arrange", parameters);
        }

        /// <summary>
        /// entry is an untyped object read by reflection, so any result type with IsProgram,
        /// IsFolder or FullFileName properties can be passed in. A rank of -1 is sent unchanged
        /// when the caller gives no position, and size_bucket is always "unknown".
        /// </summary>
        public static void ReportFileSearchClick(string source, object entry, int rank = -1)
        {
            var parameters = CreateBaseParams("点击", "文件搜索结果列表", "-");
            // The session id is made here, so this click event carries a different
            // search_session_id from the result event of the same search.
            parameters["search_session_id"] = CreateEventId();
            parameters["source"] = source;
            parameters["entry_type"] = GetSearchEntryType(entry);
            // If entry is null, has no FullFileName property, or that value is null,
            // GetEntryString returns null and the extension becomes "unknown".
            parameters["file_ext"] = GetSafeFileExtension(GetEntryString(entry, "FullFileName"));
            parameters["result_rank"] = rank;
            parameters["size_bucket"] = "unknown";
            ReportEvent("SD_file_search", parameters);
        }

        /// <summary>
        /// State uses the success literal when resultCount is above 0 and the empty-result literal
        /// otherwise. A count of 0, or a negative count, takes the second branch.
        /// </summary>
        public static void ReportFileSearchResult(string source, int keywordLength, int resultCount, long durationMs)
        {
            var parameters = CreateBaseParams("-", "文件搜索窗口", resultCount > 0 ? "成功" : "空结果");
            parameters["search_session_id"] = CreateEventId();
            parameters["source"] = source;
            parameters["keyword_length"] = keywordLength;
            parameters["result_count"] = resultCount;
            parameters["duration_ms"] = durationMs;
            ReportEvent("SD_file_search", parameters);
        }

        /// <summary>
        /// GetErrorType turns a null exception into "unknown", so this method still reports when it
        /// gets no exception.
        /// </summary>
        public static void ReportFileSearchFailure(string source, int keywordLength, long durationMs, Exception exception)
        {
            var parameters = CreateBaseParams("-", "文件搜索窗口", "失败");
            parameters["search_session_id"] = CreateEventId();
            parameters["source"] = source;
            parameters["keyword_length"] = keywordLength;
            parameters["duration_ms"] = durationMs;
            parameters["error_code"] = GetErrorType(exception);
            parameters["error_type"] = GetErrorType(exception);
            ReportEvent("SD_file_search", parameters);
        }

        /// <summary>
        /// The enum is sent as its member name through ToString(). A null category, sort type or
        /// entry is sent as an empty string.
        /// </summary>
        public static void ReportWallpaperSwitch(WallpaperType wallpaperType, string category, string sortType, string entry)
        {
            var parameters = CreateBaseParams("切换", "桌面壁纸页面", "-");
            parameters["wallpaper_session_id"] = CreateEventId();
            parameters["wallpaper_type"] = wallpaperType.ToString();
            parameters["category"] = category ?? string.Empty;
            parameters["sort_type"] = sortType ?? string.Empty;
            parameters["entry"] = entry ?? string.Empty;
            ReportEvent("SD_wallpaper", parameters);
        }

        /// <summary>
        /// wallpaper may be null. In that case wallpaper_type is "unknown", is_custom and is_vip
        /// are false, usage type is "unknown", and is_search_result is true only if source equals
        /// "search" ignoring case. A null source is sent as "card".
        /// </summary>
        public static void ReportWallpaperUse(WallpaperInfo wallpaper, string source, string wallpaperTaskId)
        {
            var parameters = CreateBaseParams("点击", "壁纸卡片/横幅/自定义壁纸入口", "-");
            parameters["wallpaper_task_id"] = wallpaperTaskId;
            parameters["wallpaper_type"] = wallpaper?.Type.ToString() ?? "unknown";
            parameters["source"] = source ?? "card";
            parameters["is_custom"] = wallpaper?.IsCustomWallpaper ?? false;
            // When wallpaper is not null, its own IsSearchResult is used and source is ignored for
            // this key, but GetWallpaperUsageType still checks source. With IsSearchResult false
            // and source "Search", this key is false while the usage type is the search label.
            parameters["is_search_result"] = wallpaper?.IsSearchResult ?? string.Equals(source, "search", StringComparison.OrdinalIgnoreCase);
            parameters["wallpaper_usage_type"] = GetWallpaperUsageType(wallpaper, source);
            parameters["is_vip"] = wallpaper?.IsVipWallpaper ?? false;
            ReportEvent("SD_wallpaper", parameters);
        }

        /// <summary>
        /// Sends the same keys as ReportWallpaperUse, with a caller-supplied session id in place of
        /// a task id and a shorter location literal.
        /// </summary>
        public static void ReportWallpaperPreview(WallpaperInfo wallpaper, string source, string wallpaperSessionId)
        {
            var parameters = CreateBaseParams("点击", "壁纸卡片/横幅", "-");
            parameters["wallpaper_session_id"] = wallpaperSessionId;
            parameters["wallpaper_type"] = wallpaper?.Type.ToString() ?? "unknown";
            parameters["source"] = source ?? "card";
            parameters["is_custom"] = wallpaper?.IsCustomWallpaper ?? false;
            parameters["is_search_result"] = wallpaper?.IsSearchResult ?? string.Equals(source, "search", StringComparison.OrdinalIgnoreCase);
            parameters["wallpaper_usage_type"] = GetWallpaperUsageType(wallpaper, source);
            parameters["is_vip"] = wallpaper?.IsVipWallpaper ?? false;
            ReportEvent("SD_wallpaper", parameters);
        }

        /// <summary>
        /// The caller supplies the state, and duration_ms is always included. Unlike use and
        /// preview, this event has no is_vip key, and it adds the error keys only when an exception
        /// is given.
        /// </summary>
        public static void ReportWallpaperState(WallpaperInfo wallpaper, string state, string source, string wallpaperTaskId, long durationMs, Exception exception = null)
        {
            var parameters = CreateBaseParams("-", "壁纸设置流程", state);
            parameters["wallpaper_task_id"] = wallpaperTaskId;
            parameters["wallpaper_type"] = wallpaper?.Type.ToString() ?? "unknown";
            parameters["source"] = source ?? "card";
            parameters["is_custom"] = wallpaper?.IsCustomWallpaper ?? false;
            parameters["is_search_result"] = wallpaper?.IsSearchResult ?? string.Equals(source, "search", StringComparison.OrdinalIgnoreCase);
            parameters["wallpaper_usage_type"] = GetWallpaperUsageType(wallpaper, source);
            parameters["duration_ms"] = durationMs;
            if (exception != null)
            {
                parameters["error_code"] = GetErrorType(exception);
                parameters["error_type"] = GetErrorType(exception);
            }
            ReportEvent("SD_wallpaper", parameters);
        }

        /// <summary>
        /// is_vip is always false here. widgetType is sent as given, even when it is null, while
        /// name and source are replaced by empty strings when null.
        /// </summary>
        public static void ReportWidgetClick(string widgetName, string widgetType, string source, string widgetTaskId)
        {
            var parameters = CreateBaseParams("点击", "桌面组件页面", "-");
            parameters["widget_task_id"] = widgetTaskId;
            parameters["widget_type"] = widgetType;
            parameters["widget_name"] = widgetName ?? string.Empty;
            parameters["source"] = source ?? string.Empty;
            parameters["is_vip"] = false;
            ReportEvent("SD_widget", parameters);
        }

        public static void ReportWidgetState(string widgetName, string widgetType, string state, string widgetTaskId, long? durationMs = null, string interceptReason = null)
        {
            // Location depends on an exact, case-sensitive == comparison of state with one
            // literal. That value puts the event on the widget page location, and any other state,
            // null included, puts it on the apply-flow location.
            var parameters = CreateBaseParams("-", state == "权限不足" ? "桌面组件页面" : "组件应用流程", state);
            parameters["widget_task_id"] = widgetTaskId;
            parameters["widget_type"] = widgetType;
            parameters["widget_name"] = widgetName ?? string.Empty;
            // Optional keys are added only when given: duration when it has a value,
            // intercept_reason when it is not blank.
            if (durationMs.HasValue)
                parameters["duration_ms"] = durationMs.Value;
            if (!string.IsNullOrWhiteSpace(interceptReason))
                parameters["intercept_reason"] = interceptReason;
            ReportEvent("SD_widget", parameters);
        }

        /// <summary>
        /// Unlike ReportWidgetState, duration_ms and both error keys are always present, and the
        /// State is fixed to the failure literal.
        /// </summary>
        public static void ReportWidgetFailure(string widgetName, string widgetType, string widgetTaskId, long durationMs, Exception exception)
        {
            var parameters = CreateBaseParams("-", "组件应用流程", "失败");
            parameters["widget_task_id"] = widgetTaskId;
            parameters["widget_type"] = widgetType;
            parameters["widget_name"] = widgetName ?? string.Empty;
            parameters["duration_ms"] = durationMs;
            parameters["error_code"] = GetErrorType(exception);
            parameters["error_type"] = GetErrorType(exception);
            ReportEvent("SD_widget", parameters);
        }

        /// <summary>
        /// Every AI assistant event makes a new ai_session_id, so a click, a submit and a prompt in
        /// the same conversation can't be linked by this id.
        /// </summary>
        public static void ReportAiAssistantClick(string entry, string promptType, string source)
        {
            var parameters = CreateBaseParams("点击", "AI 助手入口/桌面组件/浮窗", "-");
            parameters["ai_session_id"] = CreateEventId();
            parameters["entry"] = entry ?? string.Empty;
            parameters["prompt_type"] = promptType ?? string.Empty;
            parameters["source"] = source ?? string.Empty;
            ReportEvent("SD_ai_assistant", parameters);
        }

        /// <summary>
        /// Only the message length is sent, not its text, and conversation_type is always "chat".
        /// </summary>
        public static void ReportAiMessageSubmit(int messageLength, string source)
        {
            var parameters = CreateBaseParams("提交", "AI 助手对话框", "-");
            parameters["ai_session_id"] = CreateEventId();
            parameters["message_length"] = messageLength;
            parameters["conversation_type"] = "chat";
            parameters["source"] = source ?? string.Empty;
            ReportEvent("SD_ai_assistant", parameters);
        }

        public static void ReportAiPromptShown(string promptType, string triggerSource, bool isFirstOpen)
        {
            var parameters = CreateBaseParams("-", "AI 主动提示气泡", "展示");
            parameters["ai_session_id"] = CreateEventId();
            parameters["prompt_type"] = promptType ?? string.Empty;
            parameters["trigger_source"] = triggerSource ?? string.Empty;
            parameters["is_first_open"] = isFirstOpen;
            ReportEvent("SD_ai_assistant", parameters);
        }

        public static void ReportAiPromptButtonClick(string promptType, string buttonType, string source)
        {
            var parameters = CreateBaseParams("点击", "AI 主动提示气泡", "-");
            parameters["ai_session_id"] = CreateEventId();
            parameters["prompt_type"] = promptType ?? string.Empty;
            parameters["button_type"] = buttonType ?? string.Empty;
            parameters["source"] = source ?? string.Empty;
            ReportEvent("SD_ai_assistant", parameters);
        }

        /// <summary>
        /// The partition_task_id is made here, so it does not match the id on any later
        /// ReportDesktopPartitionState event.
        /// </summary>
        public static void ReportDesktopPartitionClick(string operation, int partitionCount, string source)
        {
            var parameters = CreateBaseParams("点击", "桌面分区菜单", "-");
            parameters["partition_task_id"] = CreateEventId();
            parameters["operation"] = operation ?? string.Empty;
            parameters["partition_count"] = partitionCount;
            parameters["source"] = source ?? string.Empty;
            ReportEvent("SD_desktop_partition", parameters);
        }

        /// <summary>
        /// The caller supplies state and operation count. duration_ms is always included, and there
        /// are no error keys.
        /// </summary>
        public static void ReportDesktopPartitionState(string operation, string state, int partitionCount, long durationMs)
        {
            var parameters = CreateBaseParams("-", "分区操作流程", state);
            parameters["partition_task_id"] = CreateEventId();
            parameters["operation"] = operation ?? string.Empty;
            parameters["partition_count"] = partitionCount;
            parameters["duration_ms"] = durationMs;
            ReportEvent("SD_desktop_partition", parameters);
        }

        /// <summary>
        /// operation is used twice: as the raw Action value, which may be null, and as the
        /// operation key, where null becomes an empty string.
        /// </summary>
        public static void ReportArrangeSkinClick(string partitionType, string operation, string skinName)
        {
            var parameters = CreateBaseParams(operation, "桌面整理分区模板", "-");
            parameters["partition_type"] = partitionType ?? string.Empty;
            parameters["operation"] = operation ?? string.Empty;
            parameters["skin_name"] = skinName ?? string.Empty;
            ReportEvent("SD_desktop_arrange_skin", parameters);
        }

        public static void ReportMainTabClick(string tabName, int tabIndex, string source)
        {
            var parameters = CreateBaseParams("点击", "设置主窗口Tab", "-");
            parameters["tab_name"] = tabName ?? string.Empty;
            parameters["tab_index"] = tabIndex;
            parameters["source"] = source ?? string.Empty;
            ReportEvent("SD_main_tab", parameters);
        }

        public static void ReportSettingsTabClick(string tabName, int tabIndex, string source)
        {
            var parameters = CreateBaseParams("点击", "设置页签", "-");
            parameters["tab_name"] = tabName ?? string.Empty;
            parameters["tab_index"] = tabIndex;
            parameters["source"] = source ?? string.Empty;
            ReportEvent("SD_settings_tab", parameters);
        }

        public static void ReportTrayMenuClick(string menuKey, string menuName, string source)
        {
            var parameters = CreateBaseParams("点击", "托盘右键菜单", "-");
            parameters["tray_task_id"] = CreateEventId();
            parameters["menu_key"] = menuKey ?? string.Empty;
            parameters["menu_name"] = menuName ?? string.Empty;
            parameters["source"] = source ?? string.Empty;
            ReportEvent("SD_tray_menu", parameters);
        }

        /// <summary>
        /// contextType picks the location. "partition", ignoring case, gives the partition menu
        /// literal, and any other value, null included, gives the desktop menu literal.
        /// </summary>
        public static void ReportDesktopContextMenuClick(string contextType, string menuKey, string menuName, string menuCategory, string source)
        {
            string location = string.Equals(contextType, "partition", StringComparison.OrdinalIgnoreCase)
                ? "分区右键菜单"
                : "桌面右键菜单";
            var parameters = CreateBaseParams("点击", location, "-");
            parameters["desktop_context_task_id"] = CreateEventId();
            parameters["context_type"] = contextType ?? string.Empty;
            parameters["menu_key"] = menuKey ?? string.Empty;
            parameters["menu_name"] = menuName ?? string.Empty;
            parameters["menu_category"] = menuCategory ?? string.Empty;
            parameters["source"] = source ?? string.Empty;
            ReportEvent("SD_desktop_context_menu", parameters);
        }

        /// <summary>
        /// is_login is sent as a bool value, not through GetBoolText.
        /// </summary>
        public static void ReportAccountClick(string entry, bool isLogin, string platform)
        {
            var parameters = CreateBaseParams("点击", "登录入口/个人中心", "-");
            parameters["account_session_id"] = CreateEventId();
            parameters["entry"] = entry ?? string.Empty;
            parameters["is_login"] = isLogin;
            parameters["platform"] = platform ?? string.Empty;
            ReportEvent("SD_account", parameters);
        }

        /// <summary>
        /// State comes from isLogin: true gives the success literal, false the failure literal. The
        /// bool itself is not added as a separate key.
        /// </summary>
        public static void ReportAccountLoginState(bool isLogin, string loginMethod, string platform)
        {
            var parameters = CreateBaseParams("-", "登录流程", isLogin ? "成功" : "失败");
            parameters["account_session_id"] = CreateEventId();
            parameters["login_method"] = loginMethod ?? string.Empty;
            parameters["platform"] = platform ?? string.Empty;
            ReportEvent("SD_account", parameters);
        }

        /// <summary>
        /// Click and page-shown events each make their own vip_session_id, so a click and the page
        /// it opens carry different ids.
        /// </summary>
        public static void ReportVipClick(string entry, string vipType, string source, bool isVip)
        {
            var parameters = CreateBaseParams("点击", "设置主窗口/VIP 页面/挽留弹窗", "-");
            parameters["vip_session_id"] = CreateEventId();
            parameters["entry"] = entry ?? string.Empty;
            parameters["vip_type"] = vipType ?? string.Empty;
            parameters["source"] = source ?? string.Empty;
            parameters["is_vip"] = isVip;
            ReportEvent("SD_vip", parameters);
        }

        public static void ReportVipPageShown(string entry, string vipType, string source, bool isVip)
        {
            var parameters = CreateBaseParams("-", "会员商品页/提醒页", "展示");
            parameters["vip_session_id"] = CreateEventId();
            parameters["entry"] = entry ?? string.Empty;
            parameters["vip_type"] = vipType ?? string.Empty;
            parameters["source"] = source ?? string.Empty;
            parameters["is_vip"] = isVip;
            ReportEvent("SD_vip", parameters);
        }

        /// <summary>
        /// The price goes under price_bucket here, while ReportPaymentState uses amount_bucket.
        /// </summary>
        public static void ReportPaymentSelect(string goodsId, string priceBucket, string vipType, string channel)
        {
            var parameters = CreateBaseParams("选择", "会员支付页面", "-");
            parameters["payment_session_id"] = CreateEventId();
            parameters["goods_id"] = goodsId ?? string.Empty;
            parameters["price_bucket"] = priceBucket ?? string.Empty;
            parameters["vip_type"] = vipType ?? string.Empty;
            parameters["channel"] = channel ?? string.Empty;
            ReportEvent("SD_payment", parameters);
        }

        /// <summary>
        /// The caller passes errorType as a string, not an exception. It is written to both error
        /// keys only when it is not blank.
        /// </summary>
        public static void ReportPaymentState(
            string state,
            string goodsId,
            string vipType,
            string channel,
            string amountBucket,
            string errorType = null)
        {
            var parameters = CreateBaseParams("-", "支付流程", state);
            parameters["payment_session_id"] = CreateEventId();
            parameters["goods_id"] = goodsId ?? string.Empty;
            parameters["vip_type"] = vipType ?? string.Empty;
            parameters["channel"] = channel ?? string.Empty;
            parameters["amount_bucket"] = amountBucket ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(errorType))
            {
                parameters["error_type"] = errorType;
                parameters["error_code"] = errorType;
            }
            ReportEvent("SD_payment", parameters);
        }

        /// <summary>
        /// An exception takes priority over failureReason, and with neither one no error keys are
        /// sent. A null operation becomes "download" and a null dataSource "unknown". file_ext
        /// comes from the key itself, so "x_360P.jpg" gives ".jpg".
        /// </summary>
        public static void ReportOssResourceFailure(
            string resourceKey,
            string operation,
            string dataSource,
            long durationMs,
            Exception exception = null,
            string failureReason = null)
        {
            var parameters = CreateBaseParams("-", "OSS资源下载", "失败");
            parameters["resource_type"] = GetOssResourceType(resourceKey);
            parameters["operation"] = operation ?? "download";
            parameters["data_source"] = dataSource ?? "unknown";
            parameters["duration_ms"] = durationMs;
            parameters["file_ext"] = GetSafeFileExtension(resourceKey);
            if (exception != null)
            {
                parameters["error_type"] = GetErrorType(exception);
                parameters["error_code"] = GetErrorType(exception);
            }
            else if (!string.IsNullOrWhiteSpace(failureReason))
            {
                parameters["error_type"] = failureReason;
                parameters["error_code"] = failureReason;
            }

            ReportEvent("SD_oss_resource", parameters);
        }

        /// <summary>
        /// Checks run in order and the first match wins, all ignoring case.
        /// "SkinPictures/a_SkinPreview.png" gives arrange_skin_preview, while "SkinPictures/a.png"
        /// gives arrange_group_preview. Because of the order, a key containing "SkinData.json" is
        /// classed as metadata even if it also contains a later folder name.
        /// </summary>
        private static string GetOssResourceType(string resourceKey)
        {
            if (string.IsNullOrWhiteSpace(resourceKey))
                return "unknown";
            if (string.Equals(resourceKey, "oss_credential", StringComparison.OrdinalIgnoreCase))
                return "oss_credential";
            if (resourceKey.IndexOf("SkinData.json", StringComparison.OrdinalIgnoreCase) >= 0)
                return "arrange_skin_metadata";
            if (resourceKey.IndexOf("SkinPictures/", StringComparison.OrdinalIgnoreCase) >= 0)
                return resourceKey.IndexOf("_SkinPreview.", StringComparison.OrdinalIgnoreCase) >= 0
                    ? "arrange_skin_preview"
                    : "arrange_group_preview";
            if (resourceKey.IndexOf("SkinDll/", StringComparison.OrdinalIgnoreCase) >= 0)
                return "arrange_skin_dll";
            // Inside the wallpaper data folders, the "_360P.jpg" suffix separates previews from
            // full files. "wallpaper_1.3/Data/abc_360P.jpg" gives wallpaper_preview, and
            // "wallpaper_1.3/Data/abc.mp4" gives wallpaper_file.
            if (resourceKey.IndexOf("wallpaper_1.3/Data/", StringComparison.OrdinalIgnoreCase) >= 0
                || resourceKey.IndexOf("AbroadWallpaper/wallpaper_1.3/Data/", StringComparison.OrdinalIgnoreCase) >= 0)
                return resourceKey.IndexOf("_360P.jpg", StringComparison.OrdinalIgnoreCase) >= 0
                    ? "wallpaper_preview"
                    : "wallpaper_file";
            // Checked only after the folder patterns, so a key containing "DataBase." inside a
            // wallpaper data folder is classed as a wallpaper file or preview, not as metadata.
            if (resourceKey.IndexOf("DataBase.", StringComparison.OrdinalIgnoreCase) >= 0)
                return "wallpaper_metadata";
            return "other";
        }

        /// <summary>
        /// Capitalised shared keys are set first, and callers then add their own snake_case keys to
        /// the returned dictionary. Callers pass "-" for whichever of action or state does not
        /// apply.
        /// </summary>
        private static CustomEventParams CreateBaseParams(string action, string location, string state)
        {
            var parameters = new CustomEventParams();
            parameters["Action"] = action;
            parameters["Location"] = location;
            parameters["State"] = state;
            return parameters;
        }

        /// <summary>
        /// Order sets precedence: null gives "unknown", a search match on the flag or on source
        /// "search" (ignoring case) comes before the custom flag, and only then does Type choose
        /// dynamic or static. A custom wallpaper found through search gets the search label.
        /// </summary>
        private static string GetWallpaperUsageType(WallpaperInfo wallpaper, string source)
        {
            if (wallpaper == null)
                return "unknown";
            if (wallpaper.IsSearchResult || string.Equals(source, "search", StringComparison.OrdinalIgnoreCase))
                return "搜索壁纸";
            if (wallpaper.IsCustomWallpaper)
                return "自定义壁纸";
            // Every WallpaperType other than Dynamic falls into the static label.
            return wallpaper.Type == WallpaperType.Dynamic ? "动态壁纸" : "静态壁纸";
        }

        /// <summary>
        /// IsProgram is checked before IsFolder, so an object with both true counts as a program.
        /// An object with neither property true, including one with neither property at all, counts
        /// as a file.
        /// </summary>
        private static string GetSearchEntryType(object entry)
        {
            if (entry == null)
                return "unknown";
            if (GetEntryBool(entry, "IsProgram"))
                return "program";
            if (GetEntryBool(entry, "IsFolder"))
                return "folder";
            return "file";
        }

        /// <summary>
        /// Returns true only when the property exists and its value is a boxed bool equal to true.
        /// A missing property, a null value, a non-bool value or any exception from the lookup or
        /// the getter gives false.
        /// </summary>
        private static bool GetEntryBool(object entry, string propertyName)
        {
            try
            {
                var property = entry.GetType().GetProperty(propertyName);
                return property != null && property.GetValue(entry) is bool value && value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when entry is null, the property is missing or its value is null, and also
        /// when the lookup or getter throws. Otherwise it returns the value's ToString() text.
        /// </summary>
        private static string GetEntryString(object entry, string propertyName)
        {
            try
            {
                return entry?.GetType().GetProperty(propertyName)?.GetValue(entry)?.ToString();
            }
            catch
            {
                return null;
            }
        }
    }
}
