/*
 * Chat window bound to its own AiChatViewModel. It keeps the message list scrolled to the bottom
 * by listening for added messages and for Content changes on each message, and it detaches those
 * handlers and cancels the view model when closed. It also handles header dragging, sending with
 * Enter, and collapsing the history column.
 */
using SuperDesktop.Helpers;
using SuperDesktop.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SuperDesktop.Views
{
    public partial class AiChatWindow : Window
    {
        private readonly AiChatViewModel viewModel = new AiChatViewModel();
        private bool isHistoryPanelCollapsed;

        public AiChatWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.Messages.CollectionChanged += Messages_CollectionChanged;
            Closed += AiChatWindow_Closed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void BtnNewChat_Click(object sender, RoutedEventArgs e)
        {
            viewModel.NewChatCommand.Execute(null);
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks and presses that start on a button are ignored, so header buttons
            // still receive their clicks.
            if (e.ChangedButton != MouseButton.Left || e.ClickCount > 1 || IsFromButton(e.OriginalSource as DependencyObject))
            {
                return;
            }

            // DragMove throws InvalidOperationException if the button is no longer pressed. That
            // case is swallowed.
            try
            {
                DragMove();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void InputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Plain Enter sends the message, and Shift+Enter passes through to the input box.
            // Because only an exact Shift match is checked, other combinations such as Ctrl+Enter
            // still send.
            if (e.Key != Key.Return || Keyboard.Modifiers == ModifierKeys.Shift)
            {
                return;
            }

            // Marking the key handled stops the Enter key from also reaching the input box.
            viewModel.SendMessageCommand.Execute(null);
            e.Handled = true;
        }

        private void ToggleHistoryPanel_Click(object sender, RoutedEventArgs e)
        {
            isHistoryPanelCollapsed = !isHistoryPanelCollapsed;
            // The collapsed column is 44 wide and the expanded one 176. The full and collapsed
            // panels swap visibility to match.
            HistoryColumn.Width = isHistoryPanelCollapsed
                ? new GridLength(44)
                : new GridLength(176);
            HistoryPanel.Visibility = isHistoryPanelCollapsed
                ? Visibility.Collapsed
                : Visibility.Visible;
            HistoryCollapsedPanel.Visibility = isHistoryPanelCollapsed
                ? Visibility.Visible
                : Visibility.Collapsed;
            HistoryToggleText.Text = isHistoryPanelCollapsed ? ">" : "<";
            HistoryToggleButton.ToolTip = isHistoryPanelCollapsed
                ? LanguageHelper.GetResourceValue("L_Ui_ExpandHistory")
                : LanguageHelper.GetResourceValue("L_Ui_CollapseHistory");
        }

        private void Messages_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Added messages are subscribed and removed ones unsubscribed, so later Content
            // updates on a message also trigger a scroll.
            if (e.NewItems != null)
            {
                foreach (Models.AiChatMessage item in e.NewItems)
                {
                    item.PropertyChanged += Message_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (Models.AiChatMessage item in e.OldItems)
                {
                    item.PropertyChanged -= Message_PropertyChanged;
                }
            }

            ScrollToEnd();
        }

        private void Message_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Models.AiChatMessage.Content))
            {
                ScrollToEnd();
            }
        }

        private void ScrollToEnd()
        {
            // Background priority defers the scroll until layout has taken in the new content, so
            // it reaches the real end.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MessagesScrollViewer?.ScrollToEnd();
            }), DispatcherPriority.Background);
        }

        private void AiChatWindow_Closed(object sender, EventArgs e)
        {
            // Cancels any work in progress in the view model, then detaches every handler this
            // window attached.
            viewModel.Cancel();
            viewModel.Messages.CollectionChanged -= Messages_CollectionChanged;
            foreach (Models.AiChatMessage item in viewModel.Messages)
            {
                item.PropertyChanged -= Message_PropertyChanged;
            }
        }

        private static bool IsFromButton(DependencyObject source)
        {
            // Walks up the visual tree from the click source and returns true as soon as any
            // ancestor is a ButtonBase.
            while (source != null)
            {
                if (source is System.Windows.Controls.Primitives.ButtonBase)
                {
                    return true;
                }

                source = VisualTreeHelper.GetParent(source);
            }

            return false;
        }
    }
}
