/*
 * Base view model for skinned desktop windows: position, size, fold, lock and skin are public
 * properties that Newtonsoft serializes, while PageName and ChangeSkinCommand are excluded. New
 * windows start at a random spot on the primary screen, and the command reports the click under
 * PageName and opens SkinView as a dialog. ResizeView and MoveView turn Thumb drag deltas into
 * position and size changes unless IsLock is set.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using SuperDesktop.Views;
using Newtonsoft.Json;

namespace SuperDesktop.ViewModels
{
    public class SkinViewModelBase : ViewModelBase
    {
        /// <summary>最新窗口的最小宽度（即：只有图标的宽度）</summary>
        private const double MinimumWidth = 340.0;
        private double left = 6.0;
        private double top = 6.0;
        private double width = 340.0;
        private double height = 330.0;
        private double unfoldHeight = 330.0;
        private GroupSkin skin;
        private bool isFold;
        private bool isLock;

        public double Left
        {
            get => left;
            set => this.Set(ref left, value);
        }

        public double Top
        {
            get => top;
            set => this.Set(ref top, value);
        }

        public double Width
        {
            get => width;
            // Widths below the 340 minimum are clamped, so assigning 200 stores 340.
            set => this.Set(ref width, Math.Max(MinimumWidth, value));
        }

        public double Height
        {
            get => height;
            set => this.Set(ref height, value);
        }

        /// <summary>窗口展开时的高度</summary>
        public double UnfoldHeight
        {
            get => unfoldHeight;
            set => this.Set(ref unfoldHeight, value);
        }

        public GroupSkin Skin
        {
            get => skin;
            set => this.Set(ref skin, value);
        }

        /// <summary>是否折叠</summary>
        public bool IsFold
        {
            get => isFold;
            set => this.Set(ref isFold, value);
        }

        public bool IsLock
        {
            get => isLock;
            set => this.Set(ref isLock, value);
        }

        [JsonIgnore]
        public string PageName { get; set; }
        [JsonIgnore]
        public RelayCommand ChangeSkinCommand { get; }

        public SkinViewModelBase()
        {
            Random random = new Random();
            // The upper bounds subtract the default width and height, so a default-sized window
            // lands fully on the primary screen; Random.Next excludes the upper bound.
            Left = random.Next(6, (int)SystemParameters.PrimaryScreenWidth - 340);
            Top = random.Next(6, (int)SystemParameters.PrimaryScreenHeight - 330);
            ChangeSkinCommand = new RelayCommand(() =>
            {
                GeneralHelper.ReportButtonClickEvent(PageName, "更改皮肤");
                new SkinView().ShowDialog(this);
            });
        }

        /// <summary>调整视图尺寸（拖动框的大小回调方法）</summary>
        public void ResizeView(object sender, DragDeltaEventArgs e)
        {
            if (IsLock) return;

            Thumb thumb = (Thumb)sender;

            const double minHeight = 140.0;

            // The thumb's alignment names the dragged edge; a corner thumb has both alignments and
            // changes both axes.
            switch (thumb.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    {
                        // Dragging the left edge moves Left by the width change so the right edge
                        // stays put: with Width 400 and a change of -20, newWidth is 420 and Left
                        // moves by -20; with a change of +100 the width stops at 340 and Left
                        // moves by 60.
                        var newWidth = Math.Max(MinimumWidth, Width - e.HorizontalChange);  //计算新的窗口宽度
                        if (newWidth != Width)
                        {
                            Left += Width - newWidth;  //调整位置
                            Width = newWidth;
                        }
                        break;
                    }
                case HorizontalAlignment.Right:
                    {
                        Width = Math.Max(MinimumWidth, Width + e.HorizontalChange); //计算新的窗口宽度
                        break;
                    }
            }

            // Height is only resized while the window is unfolded.
            if (!IsFold)
            {
                switch (thumb.VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        {
                            double newHeight = Height - e.VerticalChange;
                            // A top drag is ignored unless more than 140 pixels remain; with
                            // Height 300 and a change of 50, Top moves down 50 and Height becomes
                            // 250, both truncated to whole pixels.
                            if (newHeight > minHeight)
                            {
                                Top += (int)e.VerticalChange;
                                Height = (int)newHeight;
                            }
                            break;
                        }

                    case VerticalAlignment.Bottom:
                        {
                            // The bottom edge only changes Height, clamped to at least 140 and
                            // truncated to an integer.
                            Height = (int)Math.Max(minHeight, Height + e.VerticalChange);
                            break;
                        }
                }
            }
        }

        /// <summary>移动视图，Thumb拖动的方式。</summary>
        public void MoveView(object sender, DragDeltaEventArgs e)
        {
            if (IsLock) return;
            // Deltas are truncated to whole pixels before being added.
            Left += (int)e.HorizontalChange; //新的窗体x坐标
            Top += (int)e.VerticalChange; //新的窗体y坐标
        }
    }
}
