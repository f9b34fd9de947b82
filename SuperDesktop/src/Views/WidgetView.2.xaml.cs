using HandyControl.Controls;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SuperDesktop.Views
{
    /// <summary>
    /// WidgetView.xaml 的交互逻辑
    /// </summary>
    public sealed partial class WidgetView : UserControl
    {
        /// <summary>
        /// True while code itself changes an item's IsSelected. The selection handler checks it
        /// first, so those changes do not re-enter UseWidget or the close paths.
        /// </summary>
        private bool isApplyingWidget;

        public WidgetView()
        {
            InitializeComponent();
            Loaded += WidgetView_Loaded;
        }

        private void WidgetView_Loaded(object sender, RoutedEventArgs e)
        {
            // Search is hidden on the Microsoft platform, and the screenshot item is shown only
            // there, and then only when screenshot URLs exist.
            if (Netpower.AppBase.AppManager.Current.AppInfo?.Platform == Netpower.Models.App.PublishPlatform.Microsoft)
            {
                searchItem.Visibility = Visibility.Collapsed;
            }

            if (Netpower.AppBase.AppManager.Current.AppInfo?.Platform != Netpower.Models.App.PublishPlatform.Microsoft)
            {
                screenshotItem.Visibility = Visibility.Collapsed;
            }

            if(!ScreenshotUrlReader.ScreenshotUrlsExist())
            {
                screenshotItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaced with freshly read paths each time the screenshot widget is applied, and empty
        /// until then.
        /// </summary>
        public List<string> ScreenshotImagePaths { get; private set;} = new List<string>();

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isApplyingWidget)
            {
                return;
            }

            // Deselecting the AI item is handled before the mouse check, so it applies however the
            // selection changed. For a non-VIP user the tip path reselects the item instead of
            // closing the assistant.
            if (e.RemovedItems.Contains(aiItem))
            {
                CloseAiAssistant();
                return;
            }

            // All other selection changes count only when the pointer is over the list, so changes
            // not caused by a click in the list are ignored.
            if (!listBox.IsMouseOver)
            {
                return;
            }

            if (e.RemovedItems.Contains(fishItem))
            {
                CloseFishWidget();
                return;
            }

            // Deselecting the clock stops its timer but does not end the handler, so an item added
            // in the same change is still applied.
            if (e.RemovedItems.Contains(clockItem)) App.Config.Clock.Timer.Stop();

            // Only the first added ListBoxItem is used, even if several were selected at once.
            var item = e.AddedItems.OfType<ListBoxItem>().FirstOrDefault();
            if (item != null)
            {
                UseWidget(item);
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks that land on a button inside an item are left to that button's own handler,
            // such as the preview or use button.
            if (IsFromButton(e.OriginalSource as DependencyObject))
            {
                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            if (sender is ListBoxItem item)
            {
                // For a non-VIP user, a click on the selected AI item shows the cancel tip, and
                // marking the event handled keeps the ListBox from deselecting the item.
                if (IsAiWidget(item) && item.IsSelected && !App.IsCurrentUserVip())
                {
                    e.Handled = true;
                    ShowAiAssistantCancelVipTip();
                    return;
                }

                // A second click on a selected eye-care item turns it off and saves. The item is
                // deselected here, and marking the event handled stops the ListBox toggling it.
                if (item == protectionItem && item.IsSelected)
                {
                    e.Handled = true;
                    App.Config.ProtectionVisible = false;
                    item.IsSelected = false;
                    Program.CurrentApp?.publicSaveConfig();
                    return;
                }

                // A click on an already selected item returns without marking the event handled,
                // so the ListBox's default handling still runs.
                if (item.IsSelected)
                {
                    return;
                }

                // A click on an unselected item previews it instead of using it. The Handled flag
                // below stops the ListBox from selecting the item itself, so selection then comes
                // only from ApplyWidget.
                PreviewWidget(item);
            }

            e.Handled = true;
        }

        private void PreviewWidget_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // The button sits inside the item template, so the owning ListBoxItem is found by
            // walking up from the button.
            var item = FindAncestor<ListBoxItem>(sender as DependencyObject);
            if (item == null)
            {
                return;
            }

            PreviewWidget(item);
            e.Handled = true;
        }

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
            // A widget the user may use is applied as real use even from the preview button, which
            // saves the config while still showing the preview message.
            if (CanUseWidget(item))
            {
                ApplyWidget(item, true, widgetTaskId, true);
                return;
            }

            // When this call returns true, nothing is applied and no countdown starts.
            if (Program.CurrentApp.TryInterceptPreviewModeVipDirectly("PreviewModeABTest"))
            {
                return;
            }

            // Non-VIP preview: the widget is applied without saving, and the preview countdown
            // starts after it is shown.
            ApplyWidget(item, false, widgetTaskId, true);
            Program.CurrentApp.StartPreviewModeCountDown();
        }

        private void UseWidget_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            var item = FindAncestor<ListBoxItem>(sender as DependencyObject);
            if (item == null)
            {
                return;
            }

            var widgetName = GetWidgetName(item);
            // Only the fish widget's click label gets the use prefix; other widgets report their
            // bare name.
            GeneralHelper.ReportButtonClickEvent("桌面组件", IsFishWidget(item) ? "使用-" + widgetName : widgetName);
            var widgetTaskId = SDTrackHelper.CreateEventId();
            SDTrackHelper.ReportWidgetClick(widgetName, GetWidgetType(item), "use_button", widgetTaskId);
            // A widget the user may not use is recorded as a permission failure under the same
            // task id as the click, and the VIP page opens instead.
            if (!CanUseWidget(item))
            {
                SDTrackHelper.ReportWidgetState(widgetName, GetWidgetType(item), "权限不足", widgetTaskId, errorCode: "vip_required");
                VIPManagHelper.OpenDefaultVIP("WidgetUse");
                e.Handled = true;
                return;
            }

            ApplyWidget(item, true, widgetTaskId);
            e.Handled = true;
        }

        private void UseWidget(ListBoxItem item)
        {
            // The AI item goes straight to OpenAiAssistant and never reaches the VIP check,
            // matching IsFreeWidget.
            if (IsAiWidget(item))
            {
                OpenAiAssistant();
            }
            else if (!CanUseWidget(item))
            {
                // A fresh event id is created here because this path reports no click event to
                // pair with.
                SDTrackHelper.ReportWidgetState(GetWidgetName(item), GetWidgetType(item), "权限不足", SDTrackHelper.CreateEventId(), errorCode: "vip_required");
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
        /// Shorthand for ApplyWidget that creates a new tracking id and treats the call as not
        /// being a preview.
        /// </summary>
        private void ApplyWidget(ListBoxItem item, bool isUse)
        {
            ApplyWidget(item, isUse, SDTrackHelper.CreateEventId(), false);
        }

        private void ApplyWidget(ListBoxItem item, bool isUse, string widgetTaskId, bool isPreview = false)
        {
            if (item == null)
            {
                return;
            }

            // The AI assistant has its own show path and is not timed or reported by this method.
            if (IsAiWidget(item))
            {
                OpenAiAssistant();
                return;
            }

            var widgetName = GetWidgetName(item);
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Set before any IsSelected change so the resulting SelectionChanged is ignored. The
            // finally block clears it on every exit, including the early return and exceptions.
            isApplyingWidget = true;
            try
            {
                if (item == todoItem)
                {
                    if (App.Config.TodoItems.Count == 0)
                    {
                        var finishedTodo = new TodoItem { Date = DateTime.Now.Date, Todo = LanguageHelper.GetResourceValue("FinishedTodo"), Completed = true };
                        var newTodo = new TodoItem { Date = DateTime.Now.Date, Todo = LanguageHelper.GetResourceValue("NewTodo") };
                        App.Config.TodoItems.Add(finishedTodo);
                        App.Config.TodoItems.Add(newTodo);
                    }

                    // Each branch below sets its widget's visible flag and copies the relevant
                    // config values into ConfigBackup.
                    ConfigBackup.Instance.TodoBackup = App.Config.Todo;
                    ConfigBackup.Instance.TodoItemsBackup = App.Config.TodoItems;
                    App.Config.TodoVisible = true;
                    ConfigBackup.Instance.TodoVisibleBackup = App.Config.TodoVisible;
                }
                else if (item == noteItem)
                {
                    if (App.Config.Notes.Count == 0)
                    {
                        var newNote = new NoteViewModel { Note = LanguageHelper.GetResourceValue("NewNote") };
                        App.Config.Notes.Add(newNote);
                    }

                    ConfigBackup.Instance.NotesBackup = App.Config.Notes;
                    App.Config.NoteVisible = true;
                    ConfigBackup.Instance.NoteVisibleBackup = App.Config.NoteVisible;
                }
                else if (item == clockItem)
                {
                    // The clock is set one second ahead before its timer starts. Deselecting the
                    // clock item stops the timer again.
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
                    App.Config.ProtectionVisible = true;

                    // 只有真正使用时才保存配置，预览时不保存，实现预览后自动关闭
                    if (isUse)
                        Program.CurrentApp?.publicSaveConfig();
                }
                else if (item == screenshotItem)
                {
                    // Screenshot paths are read again on every apply, so the view's list matches
                    // the current URL source.
                    this.ScreenshotImagePaths = ScreenshotUrlReader.GetScreenshotImagePaths();

                    // 刷新截图预览试用数据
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
                    // An item not matched above is neither selected nor reported, and the finally
                    // block still clears the flag.
                    return;
                }

                item.IsSelected = true;

                // 根据是预览还是真正使用来设置不同的购买来源
                App.Config.PurchaseSource = isUse ? "桌面组件 - " + widgetName : "桌面组件 - 预览 - " + widgetName;

                // The fish widget uses its own window, eye care shows no host view, and every
                // other widget appears in the shared widget root view.
                if (item == fishItem)
                {
                    Program.CurrentApp.ShowFishWindow(true);
                }
                else if (item != protectionItem)
                {
                    Program.CurrentApp.ShowWidgetRootView();
                }

                // 只有真正使用时才保存配置
                if (isUse)
                    Program.CurrentApp?.publicSaveConfig();

                stopwatch.Stop();
                // The reported duration covers the whole apply, including the save.
                SDTrackHelper.ReportWidgetState(widgetName, GetWidgetType(item), "成功", widgetTaskId, durationMs: stopwatch.ElapsedMilliseconds);

                // 根据是预览还是真正使用显示不同的消息
                Growl.Success(isPreview ? string.Format(LanguageHelper.GetResourceValue("L_Ui_WidgetPreviewedSuccessfully"), widgetName) : LanguageHelper.GetResourceValue("L_Ui_WidgetAddedSuccessfully"));
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                // Failures are reported with the elapsed time and are not rethrown, so no success
                // message is shown for them.
                SDTrackHelper.ReportWidgetFailure(widgetName, GetWidgetType(item), widgetTaskId, stopwatch.ElapsedMilliseconds, ex);
            }
            finally
            {
                isApplyingWidget = false;
            }
        }

        private bool CanUseWidget(ListBoxItem item)
        {
            // A widget is usable if it is the clock or AI, or if the logged-in account is VIP.
            return IsFreeWidget(item) || Netpower.AppBase.AppManager.Current.Account.User.IsVip;
        }

        private bool IsFreeWidget(ListBoxItem item)
        {
            return item == clockItem || IsAiWidget(item);
        }

        private bool IsAiWidget(ListBoxItem item)
        {
            return item == aiItem;
        }

        private bool IsFishWidget(ListBoxItem item)
        {
            return item == fishItem;
        }

        private string GetWidgetType(ListBoxItem item)
        {
            // These strings are the widget type values sent to tracking; an item not listed
            // reports "unknown".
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

        private void CloseAiAssistant()
        {
            // A non-VIP user cannot turn the assistant off. The tip path shows it again and
            // reselects its item.
            if (!App.IsCurrentUserVip())
            {
                ShowAiAssistantCancelVipTip();
                return;
            }

            SetAiAssistantVisible(false, false);
        }

        private void ShowAiAssistantCancelVipTip()
        {
            // The assistant is shown first, without activating it, so it stays visible and its
            // item stays selected while the dialog is open.
            SetAiAssistantVisible(true, false);

            var msgBox = new MsgBoxDialog()
            {
                OKText = LanguageHelper.GetResourceValue("PreviewModeUpgrade"),
                ShowCancel = false,
                ShowNotPromptAgain = false
            };

            // Only a true result from the dialog opens the VIP page.
            if (msgBox.ShowDialog(LanguageHelper.GetResourceValue("L_Ui_ThisFeatureIsBuiltIntoTheProduct"), LanguageHelper.GetResourceValue("L_Ui_DisablingThisFeatureRequiresVIPMembership")))
            {
                VIPManagHelper.OpenDefaultVIP("WidgetAiAssistantCancel");
            }
        }

        private void SetAiAssistantVisible(bool visible, bool activate)
        {
            // The flag guards the aiItem.IsSelected change below so it does not re-enter
            // ListBox_SelectionChanged.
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

        private void CloseFishWidget()
        {
            // The flag guards the fishItem deselection below so it does not re-enter
            // ListBox_SelectionChanged and close the fish window a second time.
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

        private static string GetWidgetName(ListBoxItem item)
        {
            // The item's tooltip serves as its display name for tracking and messages, and is
            // empty when the item has no tooltip.
            return item?.ToolTip?.ToString() ?? string.Empty;
        }

        private static bool IsFromButton(DependencyObject source)
        {
            return FindAncestor<ButtonBase>(source) != null;
        }

        private static T FindAncestor<T>(DependencyObject source) where T : DependencyObject
        {
            // The walk starts with the source itself, so a source that is already of type T is
            // returned unchanged. It returns null once no parent is left.
            while (source != null)
            {
                if (source is T result)
                {
                    return result;
                }

                source = GetParent(source);
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject source)
        {
            if (source == null)
            {
                return null;
            }

            // VisualTreeHelper.GetParent throws InvalidOperationException for objects that are not
            // visuals, such as content elements. That exception is swallowed so the logical parent
            // is tried instead.
            try
            {
                var visualParent = VisualTreeHelper.GetParent(source);
                if (visualParent != null)
                {
                    return visualParent;
                }
            }
            catch (InvalidOperationException)
            {
            }

            // When there is no visual parent, the logical parent is used, which lets the walk
            // continue from content elements inside templates.
            if (source is FrameworkElement frameworkElement)
            {
                return frameworkElement.Parent;
            }

            if (source is FrameworkContentElement frameworkContentElement)
            {
                return frameworkContentElement.Parent;
            }

            return null;
        }
    }
}
