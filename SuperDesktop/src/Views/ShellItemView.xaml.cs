/*
 * Code-behind for a single file or folder item bound to a ShellItemViewModel. Mouse and drag enter
 * and leave set the hover and text-hit flags on the view model. Mouse down, move and up are raised
 * again as ItemMouseDown, ItemMouseMove and ItemMouseUp, with this control as sender. Inline
 * rename starts when the text box becomes visible. Enter or losing focus commits the text, while
 * Tab or Escape ends with null. Pasted text has invalid file-name characters removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views
{
    /// <summary>
    /// 文件条目的用户控件。
    /// </summary>
    public sealed partial class ShellItemView : UserControl
    {
        /****************************** 构造器 ******************************/

        #region 构造器

        /// <summary>
        /// 初始化用户控件。
        /// </summary>
        public ShellItemView()
        {
            InitializeComponent();
        }

        #endregion

        /****************************** 属性 ******************************/

        #region 属性

        /// <summary>
        /// 文件条目的视图模型。
        /// </summary>
        public ShellItemViewModel ViewModel => this.DataContext as ShellItemViewModel;

        #endregion

        /******************************* 事件 ******************************/

        #region 事件

        /// <summary>
        /// 项的鼠标按下事件。
        /// </summary>
        public event MouseButtonEventHandler ItemMouseDown;

        /// <summary>
        /// 项的鼠标移动事件。
        /// </summary>
        public event MouseEventHandler ItemMouseMove;

        /// <summary>
        /// 项的鼠标抬起事件。
        /// </summary>
        public event MouseButtonEventHandler ItemMouseUp;

        #endregion

        /******************************* 方法 ******************************/

        #region 公共方法

        /// <summary>
        /// 将项滚动到可见范围内。
        /// </summary>
        public void BringItemIntoView()
        {
            this.border.BringIntoView();
        }

        #endregion

        #region 事件处理

        private void Border_DragEnter(object sender, DragEventArgs e)
        {
            this.ViewModel.IsHovered = true;
        }

        private void Border_DragLeave(object sender, DragEventArgs e)
        {
            if (this.ViewModel != null)
                this.ViewModel.IsHovered = false;
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ViewModel.IsHovered = true;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.ViewModel != null)
                this.ViewModel.IsHovered = false;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Subscribers get this control as sender, not the inner border.
            this.ItemMouseDown?.Invoke(this, e);
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            this.ItemMouseMove?.Invoke(this, e);
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ItemMouseUp?.Invoke(this, e);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The commit only happens while the box is visible, so a focus loss after it has been
            // hidden does not call EndRename again.
            if (textBox.IsVisible)
                this.ViewModel?.EndRename(this.textBox.Text);
        }

        private void TitleGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ViewModel.IsHitTestText = true;
        }

        private void TitleGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.ViewModel != null)
                this.ViewModel.IsHitTestText = false;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return commits the typed name. Tab and Escape pass null, and all other keys pass
                // through untouched.
                case Key.Return:
                    this.ViewModel.EndRename(this.textBox.Text);
                    break;
                case Key.Tab:
                case Key.Escape:
                    this.ViewModel.EndRename(null);
                    break;
            }
        }

        private void TextBox_CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is offered only while the box has focus and the clipboard holds text.
            e.CanExecute = this.textBox.IsFocused && Clipboard.ContainsText();
        }

        private void TextBox_PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
            {
                var text = Clipboard.GetText();

                // Splitting on invalid characters and joining the pieces removes them: "a/b:c.txt"
                // becomes "abc.txt".
                text = string.Concat(text.Split(System.IO.Path.GetInvalidFileNameChars()));

                // The pasted text replaces the selection. For example, with Text "report.txt",
                // caret 0 and selection "report", left is "" and right is ".txt". Pasting
                // "summary" gives "summary.txt" with the caret at 7.
                int caret = this.textBox.CaretIndex;
                string left = this.textBox.Text.Substring(0, caret);
                string right = this.textBox.Text.Substring(caret + this.textBox.SelectedText.Length);

                this.textBox.Text = left + text + right;
                this.textBox.CaretIndex = caret + text.Length;
            }

            // The event is always marked handled, even when nothing was inserted, so the default
            // paste never adds unfiltered text.
            e.Handled = true;
        }

        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.textBox.IsVisible)
            {
                // The box starts from the displayed name. UpdateLayout runs before focusing and
                // selecting, and both logical and keyboard focus are set.
                this.textBox.Text = this.textBlock.Text;
                this.textBox.UpdateLayout();
                this.textBox.Focus();
                Keyboard.Focus(this.textBox);
                // Folders select the whole name; files select only the part before the extension,
                // so "notes.txt" gives Select(0, 5). The length comes from DisplayName, not from
                // the box text.
                if (this.ViewModel.IsFolder) textBox.SelectAll();
                else textBox.Select(0, System.IO.Path.GetFileNameWithoutExtension(this.ViewModel.DisplayName).Length);
            }
        }

        #endregion
    }
}
