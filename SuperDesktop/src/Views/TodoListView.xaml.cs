using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace SuperDesktop.Views
{
    /// <summary>
    /// TodoListView.xaml 的交互逻辑
    /// </summary>
    public sealed partial class TodoListView : UserControl
    {
        /// <summary>
        /// Screen position at left button down; PreviewMouseMove measures movement from here
        /// against the system minimum drag distances.
        /// </summary>
        Point _dragStartPoint;
        TodoListViewModel ViewModel { get => App.Config.Todo; }

        readonly DispatcherTimer saveTimer;

        /// <summary>
        /// Date of the item being dragged, set in PreviewMouseMove before DoDragDrop and compared
        /// against hovered items in expander_DragOver.
        /// </summary>
        DateTime DragItemDate;
        /// <summary>
        /// Starts from the parent, so the child itself is never returned; recurses upward and
        /// yields null at the tree root.
        /// </summary>
        T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;

            if (parentObject is T parent)
                return parent;
            else
                return FindVisualParent<T>(parentObject);
        }

        DateTime mStartHoverTime = DateTime.MinValue;
        /// <summary>
        /// Adorner layer holding the drag preview while DoDragDrop runs; it is null between drags.
        /// </summary>
        AdornerLayer mAdornerLayer = null;
        
        public TodoListView()
        {
            InitializeComponent();
            this.DataContext = App.Config.Todo;

            saveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
            saveTimer.Tick += (sender, e) =>
            {
                saveTimer.Stop();
                SaveTodoConfig();
            };

            // The flag lives in the closure, so the collapse pass stops after the first time the
            // view is visible; a visibility change before that still runs it.
            bool shown = false;
            this.IsVisibleChanged += async (sender, e) =>
            {
                if (shown) return;
                if (this.IsVisible)
                    shown = true;


                // The delay and UpdateLayout let the group containers be generated before they are
                // searched for in the visual tree below.
                await Task.Delay(1000);
                                
                itemsControl.UpdateLayout();
                var view = (CollectionView)CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
                foreach (CollectionViewGroup group in view.Groups.OfType<CollectionViewGroup>())
                {
                    // Groups are named by date; today's group is always left as it is.
                    if (DateTime.Now.Date.Equals(group.Name))
                        continue;

                    // All is true when every item of that date is completed, so a past day with
                    // three done items gets its Expander collapsed.
                    var flag = App.Config.TodoItems.Where(x => x.Date.Equals(group.Name)).All(x => x.Completed);
                    if (flag)
                    {
                        var groupItem = itemsControl.FindVisualChildren<GroupItem>().FirstOrDefault(x => x.Content == group);
                        if (groupItem != null)
                            groupItem.FindVisualChild<Expander>().IsExpanded = false;
                    }
                }
            };
        }

        /// <summary>
        /// Preview handling runs before child controls see the click. A click outside the edit box
        /// of an item being edited ends that edit; the break stops after the first such item.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            foreach (var item in itemsControl.Items.OfType<TodoItem>())
            {
                if (item.IsEditing)
                {
                    var itemContainer = itemsControl.ItemContainerGenerator.ContainerFromItem(item);
                    if (itemContainer != null)
                    {
                        var textBox = itemContainer.FindVisualChild<TextBox>();
                        if (textBox != null && !textBox.IsMouseOver)
                        {
                            item.IsEditing = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resize drags update the size and the backup on each delta; writing to disk waits for
        /// SaveLayout on drag completion.
        /// </summary>
        void ResizeView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.ResizeView(sender, e);
            ConfigBackup.Instance.TodoBackup = ViewModel;
        }
        
        void SaveLayout(object sender, DragCompletedEventArgs e)
        {
            SaveTodoConfig();
        }

        void MoveView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.MoveView(sender, e);
            ConfigBackup.Instance.TodoBackup = ViewModel;
        }
        
        /// <summary>
        /// Folding saves the full height and subtracts the work area's current height; e.g. 400
        /// with a 320 high work area gives 80, and unfolding restores 400.
        /// </summary>
        void ToggleIsFold(object sender, RoutedEventArgs e)
        {
            ViewModel.IsFold = !ViewModel.IsFold;
            if (ViewModel.IsFold)
            {
                ViewModel.UnfoldHeight = ViewModel.Height;

                ViewModel.Height -= this.workSpace.ActualHeight;
            }
            else
                ViewModel.Height = ViewModel.UnfoldHeight;
            SaveTodoConfig();
        }
        
        private async void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on an item's text starts editing.
            if (e.ClickCount == 2 && sender is TextBlock textBlock && textBlock.DataContext is TodoItem item)
            {
                item.IsEditing = true;
                e.Handled = true;
                // The short wait lets the template show the TextBox before it is searched for; if
                // it is not found, the item stays in edit mode without focus.
                await Task.Delay(20);
                var todoItem = itemsControl.ItemContainerGenerator.ContainerFromItem(item);
                if (todoItem != null)
                {
                    var textBox = todoItem.FindVisualChild<TextBox>();
        
                    if(textBox != null)
                    {
                        Keyboard.Focus(textBox);
                        textBox.Focus();
                        textBox.CaretIndex = textBox.Text.Length;
                    }
                }
            }

        }
        
        /// <summary>
        /// Leaving the edit box ends editing and deletes an item whose text is empty or only
        /// whitespace before saving.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is TextBox textBox && textBox.DataContext is TodoItem item)
            {
                item.IsEditing = false;
                if (string.IsNullOrWhiteSpace(item.Todo))
                {
                    App.Config.TodoItems.Remove(item);
                }
                SaveTodoConfig();
            }
        }

        /// <summary>
        /// A new item, dated today with localized placeholder text, goes to the top of the list and
        /// is saved, then opened for editing and focused like a double-clicked one.
        /// </summary>
        private async void AddNewTodo(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("待办事项", "新建");
            TodoItem item = new()
            {
                Date = DateTime.Now.Date,
                Todo = LanguageHelper.GetResourceValue("NewTodo"),
            };

            App.Config.TodoItems.Insert(0, item);
            SaveTodoConfig();

            item.IsEditing = true;
            await Task.Delay(20);
            var todoItem = itemsControl.ItemContainerGenerator.ContainerFromItem(item);
            if (todoItem != null)
            {
                var textBox = todoItem.FindVisualChild<TextBox>();
                if(textBox != null)
                {
                    Keyboard.Focus(textBox);
                    textBox.Focus();
                    textBox.CaretIndex = textBox.Text.Length;
                }
            }
        }

        /// <summary>
        /// Escape ends editing with the typed text kept. Enter with any modifier key held inserts a
        /// line break; plain Enter ends editing. Both keys are marked handled so the TextBox does
        /// not act on them.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            switch(e.Key)
            {
                case Key.Escape:
                    ((TodoItem)textBox.DataContext).IsEditing = false;
                    e.Handled = true;
                    break;

                case Key.Enter:
                    if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.None)
                    {
                        int caretIndex = textBox.CaretIndex;
                        // E.g. with the caret at 5, "\r\n" is inserted there and the caret moves
                        // to 7, just after the break.
                        textBox.Text = textBox.Text.Insert(caretIndex, Environment.NewLine);
                        textBox.CaretIndex = caretIndex + Environment.NewLine.Length;
                    }
                    else
                        ((TodoItem)textBox.DataContext).IsEditing = false;

                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Handler on each item's DockPanel: the source comes from the drag data, the target from
        /// the panel's DataContext, and their positions in itemsControl.Items are passed to Move.
        /// </summary>
        private void ItemsControl_Drop(object sender, DragEventArgs e)
        {
            if (sender is DockPanel)
            {
                TodoItem source = e.Data.GetData(typeof(TodoItem)) as TodoItem;
                TodoItem target = ((DockPanel)sender).DataContext as TodoItem;

                if (source == null || target == null)
                {
                    return;
                }
                int sourceIndex = itemsControl.Items.IndexOf(source);
                int targetIndex = itemsControl.Items.IndexOf(target);
                DockPanel dependencyObject = FindAncestor<DockPanel>((DependencyObject)e.OriginalSource);
                if (dependencyObject != null)
                {
                    // The panel under the drop point loses the focusability DragEnter used.
                    dependencyObject.Focusable = false;
                }
                Move(source, sourceIndex, targetIndex);
            }
        }
        /// 移动动作 源对象，源索引 ， 目标索引
        private void Move(TodoItem source, int sourceIndex, int targetIndex)
        {
            // Moving down inserts after the target first, so the source index is still valid for
            // removal; e.g. source 1, target 3 inserts at 4, removes 1 and leaves the item at 3.
            if (sourceIndex < targetIndex)
            {
                //目标索引向后移动 源对象插入到目标位置之后
                App.Config.TodoItems.Insert(targetIndex + 1, source);
                //删除源对象
                App.Config.TodoItems.RemoveAt(sourceIndex);
            }
            else
            {
                //目标索引向前移动 源索引+1，因为插入操作会把数组向后移位 
                int sourceIndex2 = sourceIndex + 1;
                // Holds whenever sourceIndex is below Count.
                if (App.Config.TodoItems.Count + 1 > sourceIndex2)
                {
                    App.Config.TodoItems.Insert(targetIndex, source);
                    App.Config.TodoItems.RemoveAt(sourceIndex2);
                }
            }
            // The moved order is copied out and re-added unchanged after clearing the collection.
            var sortedItems = new List<TodoItem>();
            foreach (TodoItem item in App.Config.TodoItems) { 
                sortedItems.Add(item);
            }

            App.Config.TodoItems.Clear();
            foreach (var item in sortedItems) {
                App.Config.TodoItems.Add(item);
            }

            SaveTodoConfig();
        }

        private void TodoCompletedChanged(object sender, RoutedEventArgs e)
        {
            SaveTodoConfig();
        }

        /// <summary>
        /// Changes before the view loads are ignored. The items backup is refreshed at once, but
        /// the save waits for the debounce timer.
        /// </summary>
        private void TodoTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;

            ConfigBackup.Instance.TodoItemsBackup = App.Config.TodoItems;
            saveTimer.Stop();
            saveTimer.Start();
        }

        /// <summary>
        /// If Program.CurrentApp is null, only the backup is refreshed.
        /// </summary>
        private static void SaveTodoConfig()
        {
            ConfigBackup.Instance.TodoBackup = App.Config.Todo;
            ConfigBackup.Instance.TodoItemsBackup = App.Config.TodoItems;
            Program.CurrentApp?.publicSaveConfig();
        }

        /// <summary>
        /// The hovered item's panel takes focus while the drag passes over it.
        /// </summary>
        private void ItemsControl_DragEnter(object sender, DragEventArgs e)
        {
            if (sender is DockPanel)
            {
                var target = sender as DockPanel;
                target.Focus();
            }
        }

        private void itemsControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// A drag starts only with the left button held and movement past a system threshold; items
        /// being edited are not dragged. Any exception removes the adorner, resets state and is
        /// written to the console.
        /// </summary>
        private void itemsControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DragDropAdorner adorner = null;
            try
            {
                Point mousePos = e.GetPosition(null);
                Vector diff = _dragStartPoint - mousePos;

                if (e.LeftButton == MouseButtonState.Pressed &&
                    (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    // Get the ContentPresenter that was being dragged
                    ContentPresenter cp = FindVisualParent<ContentPresenter>((DependencyObject)e.OriginalSource);

                    if (!(cp.DataContext is TodoItem todoItem)) return;
                    DragItemDate = todoItem.Date;

                    if (todoItem.IsEditing) return;

                    Point point = e.GetPosition(this.itemsControl as IInputElement);
                    HitTestResult Result = VisualTreeHelper.HitTest(this.itemsControl, point);
                    if (Result == null) return;

                    var uiContainerForCorrespondingItemToAdorn = FindAncestor<ContentPresenter>(Result.VisualHit); // HitTesting gives us the exact visual element that were hovering over

                    adorner = new DragDropAdorner(uiContainerForCorrespondingItemToAdorn);
                    mAdornerLayer = AdornerLayer.GetAdornerLayer(this.first); // FrameworkElement is just a Visual element that has Adorner layer on top of it.
                    mAdornerLayer.Add(adorner);

                    // Initialize the drag & drop operation
                    DataObject dragData = new DataObject(todoItem);
                    // DoDragDrop blocks until the drop or cancel, so the adorner removal below
                    // runs after the drag has ended.
                    DragDrop.DoDragDrop(this.itemsControl, dragData, DragDropEffects.Copy);
                    mStartHoverTime = DateTime.MinValue; // Reset starting time
                                                         // Clean up the adorner
                    mAdornerLayer.Remove(adorner);
                    mAdornerLayer = null; // Set to null so that it isn't updating unnecessarily during idle.
                }
            }
            catch (Exception ex)
            {
                if (adorner != null)
                    mAdornerLayer?.Remove(adorner);
                mAdornerLayer = null;
                mStartHoverTime = DateTime.MinValue;
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Unlike FindVisualParent, this checks the starting element itself first and walks upward
        /// in a loop.
        /// </summary>
        static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Drops are accepted only on items whose date equals the dragged item's date, so
        /// reordering stays inside one day's group.
        /// </summary>
        private void expander_DragOver(object sender, DragEventArgs e)
        {
            ContentPresenter cp = this.FindVisualParent<ContentPresenter>((DependencyObject)e.OriginalSource);
            if(cp.DataContext is TodoItem todoItem && DragItemDate == todoItem.Date)
            {
                cp.AllowDrop = true;
            }
            else
            {
                cp.AllowDrop = false;
            }
        }

        private void itemsControl_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Runs repeatedly during DoDragDrop and repaints the adorner layer holding the drag
            // preview.
            mAdornerLayer.Update();
        }
    }
}
