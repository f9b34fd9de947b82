/*
 * Test window whose buttons forward to Program.CurrentApp. They force-show each proactive prompt
 * type, clear the desktop-arrange prompt record, or run the desktop-arrange and wallpaper-widget
 * prompt checks immediately. The window can also be dragged and closed.
 */
using System.Windows;
using System.Windows.Input;
using SuperDesktop.Models;

namespace SuperDesktop.Views
{
    public partial class AIProactivePromptTestWindow : Window
    {
        public AIProactivePromptTestWindow()
        {
            InitializeComponent();
        }

        private void DesktopArrangeButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the app-level entry point rather than a prompt window directly, so the
            // same path the app uses is exercised.
            Program.CurrentApp.ShowAIProactivePrompt(AiProactivePromptType.DesktopArrange);
        }

        private void ClearDesktopArrangePromptRecordButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the record lets the desktop-arrange prompt be checked again as if it had
            // never been shown.
            Program.CurrentApp.ClearAIProactiveDesktopArrangePromptRecord();
        }

        private void CheckDesktopArrangePromptButton_Click(object sender, RoutedEventArgs e)
        {
            Program.CurrentApp.CheckAIProactiveDesktopArrangePromptNow();
        }

        private void CheckWallpaperWidgetPromptButton_Click(object sender, RoutedEventArgs e)
        {
            Program.CurrentApp.CheckAIProactiveWallpaperWidgetPromptNow();
        }

        private void WallpaperButton_Click(object sender, RoutedEventArgs e)
        {
            Program.CurrentApp.ShowAIProactivePrompt(AiProactivePromptType.Wallpaper);
        }

        private void FeatureDiscoveryButton_Click(object sender, RoutedEventArgs e)
        {
            Program.CurrentApp.ShowAIProactivePrompt(AiProactivePromptType.FeatureDiscovery);
        }

        private void EyeCareButton_Click(object sender, RoutedEventArgs e)
        {
            Program.CurrentApp.ShowAIProactivePrompt(AiProactivePromptType.EyeCare);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove is called only while the left button is pressed, since WPF's DragMove
                // throws InvalidOperationException otherwise.
                DragMove();
            }
        }
    }
}
