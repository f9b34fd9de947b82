/*
 * Holds the eye-care settings control and a dialog for choosing a reminder time range. The dialog
 * takes start and end in minutes and splits each into an hour and a quarter-hour part in its own
 * view model. The lists bind to those parts, and StartMinute and EndMinute recombine them
 * afterwards. DialogResult tells the caller whether the chosen values should be read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views
{
    /// <summary>
    /// EyeCareSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class EyeCareSettingView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// 初始化 <see cref="EyeCareSettingView"/>。
        /// </summary>
        public EyeCareSettingView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// 护眼提醒时段选择窗口。
    /// </summary>
    public partial class EyeCareTimeRangeWindow : Window
    {
        /// <summary>
        /// 初始化护眼提醒时段选择窗口。
        /// </summary>
        /// <param name="startMinute">开始时间，单位分钟。</param>
        /// <param name="endMinute">结束时间，单位分钟。</param>
        public EyeCareTimeRangeWindow(int startMinute, int endMinute)
        {
            InitializeComponent();
            viewModel = new EyeCareTimeRangeViewModel(startMinute, endMinute);
            DataContext = viewModel;
            // Scrolling waits for Loaded because the list items are not generated before then.
            Loaded += (_, __) => ScrollSelectedItemsIntoView();
        }

        private readonly EyeCareTimeRangeViewModel viewModel;

        /// <summary>
        /// 获取用户选择的开始时间，单位分钟。
        /// </summary>
        public int StartMinute => viewModel.StartHour * 60 + viewModel.StartMinutePart;

        /// <summary>
        /// 获取用户选择的结束时间，单位分钟。
        /// </summary>
        public int EndMinute => viewModel.EndHour * 60 + viewModel.EndMinutePart;

        /// <summary>
        /// 确认时间选择。
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 取消时间选择。
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// 打开时让当前时间进入时间滚轮列表的可见区域。
        /// </summary>
        private void ScrollSelectedItemsIntoView()
        {
            StartHourList.ScrollIntoView(viewModel.StartHour);
            StartMinuteList.ScrollIntoView(viewModel.StartMinutePart);
            EndHourList.ScrollIntoView(viewModel.EndHour);
            EndMinuteList.ScrollIntoView(viewModel.EndMinutePart);
        }
    }

    internal sealed class EyeCareTimeRangeViewModel : Mvvm.ViewModelBase
    {
        public EyeCareTimeRangeViewModel(int startMinute, int endMinute)
        {
            // Hours runs from 0 to 23 and Minutes holds only quarter hours, so each stored part
            // must be one of these values for ScrollIntoView to find a matching item.
            Hours = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(0, 24));
            Minutes = new System.Collections.Generic.List<int> { 0, 15, 30, 45 };
            // Example: startMinute 1330 gives hour 22 and remainder 10. NormalizeMinute turns the
            // 10 into 15, so StartMinute later reads 1335 rather than 1330.
            StartHour = startMinute / 60;
            StartMinutePart = NormalizeMinute(startMinute % 60);
            EndHour = endMinute / 60;
            EndMinutePart = NormalizeMinute(endMinute % 60);
        }

        public System.Collections.Generic.IList<int> Hours { get; }
        public System.Collections.Generic.IList<int> Minutes { get; }

        public int StartHour
        {
            get => startHour;
            set => Set(nameof(StartHour), ref startHour, value);
        }

        public int StartMinutePart
        {
            get => startMinutePart;
            set => Set(nameof(StartMinutePart), ref startMinutePart, value);
        }

        public int EndHour
        {
            get => endHour;
            set => Set(nameof(EndHour), ref endHour, value);
        }

        public int EndMinutePart
        {
            get => endMinutePart;
            set => Set(nameof(EndMinutePart), ref endMinutePart, value);
        }

        private static int NormalizeMinute(int minute)
        {
            // Rounds to the nearest listed quarter: 0–7 become 0, 8–22 become 15 and 23–37 become
            // 30. Everything from 38 up becomes 45, so 55 stays in the same hour instead of
            // rounding up.
            if (minute < 8) return 0;
            if (minute < 23) return 15;
            if (minute < 38) return 30;
            return 45;
        }

        private int startHour;
        private int startMinutePart;
        private int endHour;
        private int endMinutePart;
    }
}
