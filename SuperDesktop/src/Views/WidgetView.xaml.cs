/*
 * Widget picker: each ListBoxItem stands for one widget. Clicking an item previews it, its use
 * button adds it, and selection changes made with the mouse apply or remove widgets. ApplyWidget
 * switches on the matching config flag, seeds default content, copies state into ConfigBackup,
 * shows the right window, saves only on real use and reports timing to telemetry. isApplyingWidget
 * stops changes to IsSelected made in code from re-entering the selection handler. The clock and
 * AI items are free; the others require VIP, and a non-VIP preview can be intercepted or starts a
 * preview countdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HandyControl.Controls;
using Netpower.AppBase;
using Netpower.Models.App;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views;

/// <summary>
/// WidgetView.xaml 的交互逻辑
/// </summary>
public sealed partial class WidgetView : UserControl
{
	/// <summary>
	/// Set around every IsSelected change made in code, and cleared in finally, so
	/// ListBox_SelectionChanged ignores those changes.
	/// </summary>
	private bool isApplyingWidget = false;

	/// <summary>
	/// Only filled when the screenshot widget is applied.
	/// </summary>
	public List<string> ScreenshotImagePaths { get; private set; } = [];

	#region Constructor
	public WidgetView()
	{
		InitializeComponent();

        Loaded += WidgetView_Loaded;
    }

    /// <summary>
    /// 根据渠道过滤可用组件
    /// </summary>
    private void WidgetView_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs on each Loaded event and only ever collapses items.
        var appinfo = AppManager.Current.AppInfo;
        if (appinfo?.Platform == PublishPlatform.FangWei)
        {
            // 该渠道版本隐藏搜索窗组件（隐私政策审核要求）
            searchItem.Visibility = Visibility.Collapsed;
        }

        // 壁纸图片：仅特定构建可用
        var editions = AppManager.Current.AppInfo?.BuildEvent;
        // The screenshot item stays visible only when the build event text contains both markers,
        // compared without regard to case. A null build event also hides it.
        if (editions == null || !editions.Contains("Netpower.Win360", StringComparison.OrdinalIgnoreCase) || !editions.Contains(".zp", StringComparison.OrdinalIgnoreCase))
        {
            screenshotItem.Visibility = Visibility.Collapsed;
        }
    }
    #endregion

    #region Private Methods 主逻辑

    /// <summary>
    /// Order matters: the reentrancy guard comes first, then AI removal, then the mouse-over check
    /// that drops programmatic changes, then fish removal, and finally stopping the clock and
    /// applying the newly added item.
    /// </summary>
    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (isApplyingWidget)
        {
            return;
        }

        // Sits before the mouse check, so any deselection of the AI item, including by keyboard,
        // goes through CloseAiAssistant, which may select it again for non-VIP users.
        if (e.RemovedItems.Contains(aiItem))
        {
            CloseAiAssistant();
            return;
        }

        //Ignore programmatical
        if (!listBox.IsMouseOver) return;


        // A fish removal only closes the fish window; any item added in the same event is not
        // applied.
        if (e.RemovedItems.Contains(fishItem))
        {
          CloseFishWidget();
        }
        else
        {
            if (e.RemovedItems.Contains(clockItem))
            {
                // Stopping the clock's timer here pairs with the Timer.Start call in ApplyWidget.
                App.Config.Clock.Timer.Stop();
            }

            var item = e.AddedItems.OfType<ListBoxItem>().FirstOrDefault();
            if (item != null)
            {
                UseWidget(item);
            }
        }
    }

    /// <summary>
    /// 预览依赖这个事件；选择事件仅处理未在该事件中标记为已处理的选择。
    /// </summary>
    private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Clicks inside a button are left unhandled, so tunnelling continues to the button's own
        // preview or use handler.
        if (IsFromButton(e.OriginalSource as DependencyObject))
            return;
        if (e.ChangedButton != MouseButton.Left) return;

        if (sender is ListBoxItem item)
        {
            // A non-VIP click on the selected AI item shows the upgrade tip, and Handled keeps the
            // ListBox from deselecting the item.
            if (IsAiWidget(item) && item.IsSelected && !App.IsCurrentUserVip())
            {
                e.Handled = true;
                ShowAiAssistantCancelVipTip();
                return;
            }

            // A click on the selected eye-care item switches it off and saves directly, without
            // going through a selection change.
            if (item == protectionItem && item.IsSelected)
            {
                e.Handled = true;
                App.Config.ProtectionVisible = false;
                isApplyingWidget = true;
                try
                {
                    item.IsSelected = false;
                }
                finally
                {
                    isApplyingWidget = false;
                }
                Program.CurrentApp?.publicSaveConfig();
                return;
            }

            //Ignore selected
            if (item.IsSelected) return;

            // Clicks on selected items returned above without setting Handled, so the ListBox
            // handles them. Clicks on unselected items preview, and Handled then blocks the
            // ListBox's own selection.
            PreviewWidget(item);
        }

        e.Handled = true;
    }

    /// <summary>
    /// 预览覆盖按钮本身，不依赖 ListBoxItem 是否已送达点击事件。
    /// </summary>
    private void PreviewWidget_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left) return;

        // Walks up from the clicked button to the item that contains it.
        var item = FindAncestor<ListBoxItem>(sender as DependencyObject);
        if (item == null) return;

        PreviewWidget(item);
        e.Handled = true;
    }

    /// <summary>
    /// The AI item opens directly. Eligible users get a full apply (saved) with the preview
    /// message. Others get an in-memory apply plus a countdown, unless the interceptor handles it.
    /// </summary>
    private void PreviewWidget(ListBoxItem item)
    {
        if (IsAiWidget(item))
        {
            OpenAiAssistant();
            return;
        }

        var widgetName = GetWidgetName(item);
        GeneralHelper.ReportButtonClickEvent("桌面组件", "预览-" + widgetName);
        var widgetTaskId = SDTrackHelper.CreateEventId();
        SDTrackHelper.ReportWidgetClick(widgetName, GetWidgetType(item), "preview", widgetTaskId);
        if (CanUseWidget(item))
        {
            ApplyWidget(item, true, widgetTaskId, true);
        }
        else
        {
            // When the interceptor returns true, nothing is applied.
            if (Program.CurrentApp.TryInterceptPreviewModeVipDirectly("PreviewModeABTest"))
            {
                return;
            }

            // isUse false: the config is changed but not saved, and PurchaseSource is tagged as a
            // preview.
            ApplyWidget(item, false, widgetTaskId, true);
            Program.CurrentApp.StartPreviewModeCountDown(false);
        }
    }

    private void UseWidget_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left) return;

        var item = FindAncestor<ListBoxItem>(sender as DependencyObject);
        if (item == null) return;

        // Only the use-button path records the survey click; selection-driven use in UseWidget
        // does not.
        SurveyExitHelper.RecordSurveyApplyClick();
        var widgetName = GetWidgetName(item);
        GeneralHelper.ReportButtonClickEvent("桌面组件", IsFishWidget(item) ? "使用-" + widgetName : widgetName);
        var widgetTaskId = SDTrackHelper.CreateEventId();
        SDTrackHelper.ReportWidgetClick(widgetName, GetWidgetType(item), "use_button", widgetTaskId);
        // Users without access get the VIP page and nothing is applied.
        if (!CanUseWidget(item))
        {
            SDTrackHelper.ReportWidgetState(widgetName, GetWidgetType(item), "权限不足", widgetTaskId, null, "vip_required");
            VIPManagHelper.OpenDefaultVIP("WidgetUse");
        }
        else
        {
            ApplyWidget(item, true, widgetTaskId);
        }

        e.Handled = true;
    }

    /// <summary>
    /// Reached from a mouse selection change. Unlike the button path, the AI item here opens the
    /// assistant instead of being applied.
    /// </summary>
    private void UseWidget(ListBoxItem item)
    {
        if (IsAiWidget(item))
        {
            OpenAiAssistant();
        }
        else if (!CanUseWidget(item))
        {
            SDTrackHelper.ReportWidgetState(GetWidgetName(item), GetWidgetType(item), "权限不足", SDTrackHelper.CreateEventId(), null, "vip_required");
            VIPManagHelper.OpenDefaultVIP("WidgetUse");
        }
        else
        {
            var widgetName = GetWidgetName(item);
            GeneralHelper.ReportButtonClickEvent("桌面组件", IsFishWidget(item) ? "使用-" + widgetName : widgetName);
            var widgetTaskId = SDTrackHelper.CreateEventId();
            SDTrackHelper.ReportWidgetClick(widgetName, GetWidgetType(item), "selection", widgetTaskId);
            ApplyWidget(item, true, widgetTaskId);
        }
    }

    /// <summary>
    /// Convenience overload: it uses a fresh telemetry id and isPreview false.
    /// </summary>
    private void ApplyWidget(ListBoxItem item, bool isUse)
    {
        ApplyWidget(item, isUse, SDTrackHelper.CreateEventId());
    }

    /// <summary>
    /// The null check and the AI redirect come before the guard. Every other path sets
    /// isApplyingWidget so that the later IsSelected change does not re-enter selection handling.
    /// </summary>
    private void ApplyWidget(ListBoxItem item, bool isUse, string widgetTaskId, bool isPreview = false)
    {
        if (item == null)
        {
            return;
        }

        if (IsAiWidget(item))
        {
            OpenAiAssistant();
            return;
        }

        var widgetName = GetWidgetName(item);
        var stopwatch = Stopwatch.StartNew();
        isApplyingWidget = true;
        try
        {
            // An empty to-do list is seeded with two entries dated today, one completed and one
            // open; the note branch below seeds one note in the same way.
            if (item == todoItem)
            {
                //添加备份并还原
                if (App.Config.TodoItems.Count == 0)
                {
                    var todo = new TodoItem
                    {
                        Date = DateTime.Now.Date,
                        Todo = LanguageHelper.GetResourceValue("FinishedTodo"),
                        Completed = true
                    };

                    var todo2 = new TodoItem
                    {
                        Date = DateTime.Now.Date,
                        Todo = LanguageHelper.GetResourceValue("NewTodo"),
                    };

                    App.Config.TodoItems.Add(todo);
                    App.Config.TodoItems.Add(todo2);
                }

                ConfigBackup.Instance.TodoBackup = App.Config.Todo;
                ConfigBackup.Instance.TodoItemsBackup = App.Config.TodoItems;

                App.Config.TodoVisible = true;
                ConfigBackup.Instance.TodoVisibleBackup = App.Config.TodoVisible;
            }
            else if (item == noteItem)
            {
                if (App.Config.Notes.Count == 0)
                {
                    NoteViewModel note = new() { Note = LanguageHelper.GetResourceValue("NewNote") };
                    App.Config.Notes.Add(note);
                }

                ConfigBackup.Instance.NotesBackup = App.Config.Notes;

                App.Config.NoteVisible = true;
                ConfigBackup.Instance.NoteVisibleBackup = App.Config.NoteVisible;
            }
            else if (item == clockItem)
            {
                // The clock is set one second ahead before its timer restarts.
                App.Config.Clock.DateTime = DateTime.Now.AddSeconds(1);
                App.Config.Clock.Timer.Start();

                ConfigBackup.Instance.ClockBackup = App.Config.Clock;

                App.Config.ClockVisible = true;
                ConfigBackup.Instance.ClockVisibleBackup = App.Config.ClockVisible;
            }
            else if (item == searchItem)
            {
                App.Config.SearchVisible = true;
                Program.CurrentApp.SearchViewVisibility(true);
                ConfigBackup.Instance.SearchVisibleBackup = App.Config.SearchVisible;
            }
            else if (item == protectionItem)
            {
                // Eye-care has no backup and no window to show, and it is saved here only when
                // isUse is true.
                App.Config.ProtectionVisible = true;
                if (isUse)
                    Program.CurrentApp?.publicSaveConfig();
            }
            else if (item == screenshotItem)
            {
                ScreenshotImagePaths = ScreenshotUrlReader.GetScreenshotImagePaths();
                App.Config.ScreenshotPreview.RefreshScreenshotImagePaths();
                App.Config.ScreenshotVisible = true;
                ConfigBackup.Instance.ScreenshotVisibleBackup = App.Config.ScreenshotVisible;
                ConfigBackup.Instance.ScreenshotPreviewBackup = App.Config.ScreenshotPreview;
            }
            else if (item == fishItem)
            {
                App.Config.FishVisible = true;
                ConfigBackup.Instance.FishVisibleBackup = App.Config.FishVisible;
            }
            else
            {
                // An item not recognised above exits without selection, telemetry or toast;
                // finally still clears the guard.
                return;
            }

            // Set while the guard is up, so ListBox_SelectionChanged ignores this change.
            item.IsSelected = true;

            App.Config.PurchaseSource = isUse ? "桌面组件 - " + widgetName : "桌面组件 - 预览 - " + widgetName;

            // The fish widget has its own window, eye-care shows none, and every other widget
            // shows the root overlay.
            if (item == fishItem)
                Program.CurrentApp.ShowFishWindow(true);
            else if (item != protectionItem)
                Program.CurrentApp.ShowWidgetRootView();

            // Only real use persists the config; a preview leaves the changes in memory.
            if (isUse)
                Program.CurrentApp?.publicSaveConfig();
            stopwatch.Stop();
            SDTrackHelper.ReportWidgetState(widgetName, GetWidgetType(item), "成功", widgetTaskId, stopwatch.ElapsedMilliseconds);
            // Previews name the widget in the message, while adds show a generic message.
            Growl.Success(isPreview
                ? string.Format(LanguageHelper.GetResourceValue("L_Ui_WidgetPreviewedSuccessfully"), widgetName)
                : LanguageHelper.GetResourceValue("L_Ui_WidgetAddedSuccessfully"));
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            SDTrackHelper.ReportWidgetFailure(widgetName, GetWidgetType(item), widgetTaskId, stopwatch.ElapsedMilliseconds, ex);
        }
        finally
        {
            isApplyingWidget = false;
        }
    }

    /// <summary>
    /// Example: a non-VIP user with the to-do item gets false, and the VIP page opens; with the
    /// clock item the result is true.
    /// </summary>
    private bool CanUseWidget(ListBoxItem item)
    {
        return IsFreeWidget(item) || AppManager.Current.Account.User.IsVip;
    }

    private bool IsFreeWidget(ListBoxItem item)
    {
        return item == clockItem
               || IsAiWidget(item);
    }

    private bool IsAiWidget(ListBoxItem item)
    {
        return item == aiItem;
    }

    private bool IsFishWidget(ListBoxItem item)
    {
        return item == fishItem;
    }

    /// <summary>
    /// Stable type keys sent to telemetry. Any item not listed maps to "unknown".
    /// </summary>
    private string GetWidgetType(ListBoxItem item)
    {
        if (item == todoItem) return "todo";
        if (item == noteItem) return "note";
        if (item == clockItem) return "clock";
        if (item == searchItem) return "search";
        if (item == protectionItem) return "eye_care";
        if (item == screenshotItem) return "screenshot";
        if (item == fishItem) return "fish";
        if (IsAiWidget(item)) return "ai_assistant";
        return "unknown";
    }

    private void OpenAiAssistant()
    {
        GeneralHelper.ReportButtonClickEvent("桌面组件", "AI助手");
        SDTrackHelper.ReportAiAssistantClick("widget", "manual", "desktop_widget");
        SetAiAssistantVisible(true, true);
    }

    /// <summary>
    /// Non-VIP users cannot turn the assistant off: the tip re-shows it and it stays selected.
    /// </summary>
    private void CloseAiAssistant()
    {
        if (!App.IsCurrentUserVip())
        {
            ShowAiAssistantCancelVipTip();
            return;
        }

        SetAiAssistantVisible(false);
    }

    private void ShowAiAssistantCancelVipTip()
    {
        // The item is selected again before the dialog, so the list shows the assistant as still
        // on. Choosing OK opens the VIP page.
        SetAiAssistantVisible(true, false);

        var dialog = new MsgBoxDialog
        {
            OKText = LanguageHelper.GetResourceValue("PreviewModeUpgrade"),
            ShowCancel = false,
            ShowNotPromptAgain = false
        };

        if (dialog.ShowDialog(
                LanguageHelper.GetResourceValue("L_Ui_ThisFeatureIsBuiltIntoTheProduct"),
                LanguageHelper.GetResourceValue("L_Ui_DisablingThisFeatureRequiresVIPMembership")))
        {
            VIPManagHelper.OpenDefaultVIP("WidgetAiAssistantCancel");
        }
    }

    /// <summary>
    /// The guard matters most here: clearing aiItem.IsSelected would otherwise reach the AI removal
    /// branch and call CloseAiAssistant again.
    /// </summary>
    private void SetAiAssistantVisible(bool visible, bool activate = false)
    {
        isApplyingWidget = true;
        try
        {
            if (visible)
            {
                Program.CurrentApp.ShowAIFloatingWindow(activate, true);
            }
            else
            {
                Program.CurrentApp.HideAIFloatingWindow(true);
            }

            aiItem.IsSelected = visible;
        }
        finally
        {
            isApplyingWidget = false;
        }
    }

    /// <summary>
    /// Called from mouse-driven fish removal. The guard stops the deselection from triggering
    /// another selection pass.
    /// </summary>
    private void CloseFishWidget()
    {
        isApplyingWidget = true;
        try
        {
            Program.CurrentApp.CloseFishWindow(true);
            fishItem.IsSelected = false;
        }
        finally
        {
            isApplyingWidget = false;
        }
    }

    /// <summary>
    /// The tooltip text serves as both the display name and the telemetry name, and is empty when
    /// there is no tooltip.
    /// </summary>
    private static string GetWidgetName(ListBoxItem item)
    {
        return item?.ToolTip?.ToString() ?? string.Empty;
    }

    private static bool IsFromButton(DependencyObject source)
    {
        return FindAncestor<System.Windows.Controls.Primitives.ButtonBase>(source) != null;
    }

    /// <summary>
    /// Returns the nearest T at or above source, or null when the chain ends without a match.
    /// </summary>
    private static T FindAncestor<T>(DependencyObject source) where T : DependencyObject
    {
        while (source != null)
        {
            if (source is T target)
                return target;
            source = GetParent(source);
        }

        return null;
    }

    /// <summary>
    /// VisualTreeHelper.GetParent throws InvalidOperationException for elements that are not Visual
    /// or Visual3D, so those elements fall back to their logical parent.
    /// </summary>
    private static DependencyObject GetParent(DependencyObject source)
    {
        if (source == null)
            return null;

        try
        {
            var parent = VisualTreeHelper.GetParent(source);
            if (parent != null)
                return parent;
        }
        catch (InvalidOperationException)
        {
        }

        if (source is FrameworkElement element)
            return element.Parent;
        if (source is FrameworkContentElement contentElement)
            return contentElement.Parent;

        return null;
    }
    #endregion
}
