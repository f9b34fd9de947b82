using SuperDesktop.Models;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace SuperDesktop.Tests
{
    public class AiAssistantTests
    {
        /// <summary>
        /// Create needs WPF's Application for its texts, so its switch is read from the source:
        /// the case whose value equals Widget must be the todo-on-desktop prompt.
        /// </summary>
        [Fact]
        public void WidgetPromptIsTheTodoOnDesktopPrompt()
        {
            var source = File.ReadAllLines(Path.Combine(SourceTree.Root, "SuperDesktop", "src", "Models", "AiDesktopModels.cs"));
            var cases = source
                .Select(l => (Line: l, Match: Regex.Match(l, @"case AiProactivePromptType\.(\w+):")))
                .Where(c => c.Match.Success)
                .Where(c => Enum.Parse<AiProactivePromptType>(c.Match.Groups[1].Value) == AiProactivePromptType.Widget)
                .ToList();

            var widgetCase = Assert.Single(cases);
            Assert.Contains("return new AiProactivePromptInfo(type", widgetCase.Line);
            Assert.Contains("把待办事项放到桌面上", widgetCase.Line);
        }

        [Fact]
        public void ChatWindowBindsInputAndHistoryAndWiresNewChat()
        {
            var xaml = SourceTree.Xaml("Views/AiChatWindow.xaml");
            var viewModel = SourceTree.MembersOf("SuperDesktop.ViewModels.AiChatViewModel");
            var window = SourceTree.MembersOf("SuperDesktop.Views.AiChatWindow");

            var input = (string)xaml.Named("InputBox").Attribute("Text");
            Assert.Equal("InputText", xaml.Named("InputBox").BoundPath("Text"));
            Assert.Contains("UpdateSourceTrigger=PropertyChanged", input);

            var history = Assert.Single(xaml.Descendants(), e => e.BoundPath("ItemsSource") == "Sessions");
            Assert.Equal("SelectedSession", history.BoundPath("SelectedItem"));
            Assert.Equal("Title", (string)history.Attribute("DisplayMemberPath"));
            Assert.Contains(xaml.Named("HistoryPanel").Descendants(), e => e == history);

            var newChat = Assert.Single(xaml.Descendants(), e => (string)e.Attribute("Click") == "BtnNewChat_Click");
            Assert.Contains(xaml.Named("HistoryPanel").Descendants(), e => e == newChat);

            Assert.Superset(new[] { "InputText", "Sessions", "SelectedSession", "NewChatCommand" }.ToHashSet(), viewModel);
            Assert.Contains("Title", SourceTree.MembersOf("SuperDesktop.Models.AiChatSession"));
            Assert.Contains("BtnNewChat_Click", window);
        }

        /// <summary>
        /// The window is transparent, so the ball is seen and clicked only where its image is
        /// opaque: its source must be a shipped image without an alpha channel or transparency key.
        /// </summary>
        [Fact]
        public void FloatingBallHasOpaqueFaceCarryingItsHandlersAndMenu()
        {
            var xaml = SourceTree.Xaml("Views/AIFloatingWindow.xaml");
            var ball = Assert.Single(xaml.Descendants(), e => (string)e.Attribute("MouseLeftButtonDown") == "FloatBall_MouseLeftButtonDown");
            Assert.Equal("FloatBall_ContextMenuOpening", (string)ball.Attribute("ContextMenuOpening"));
            Assert.Equal("CloseMenuItem_Click", (string)xaml.Named("closeMenuItem").Attribute("Click"));
            Assert.Contains(ball.Descendants(), e => e == xaml.Named("closeMenuItem"));
            Assert.Null(ball.Attribute("Opacity"));
            Assert.Null(ball.Attribute("Visibility"));
            Assert.Null(ball.Attribute("IsHitTestVisible"));

            var path = Path.Combine(SourceTree.Root, "SuperDesktop", "src", ((string)ball.Attribute("Source") ?? "").TrimStart('/'));
            Assert.True(File.Exists(path), path);
            var png = File.ReadAllBytes(path);
            Assert.Equal("IHDR", Encoding.ASCII.GetString(png, 12, 4));
            Assert.Contains(png[25], new byte[] { 0, 2 });
            Assert.DoesNotContain("tRNS", Encoding.ASCII.GetString(png));

            Assert.Superset(new[] { "FloatBall_MouseLeftButtonDown", "FloatBall_ContextMenuOpening", "ContextMenu_Opened", "CloseMenuItem_Click" }.ToHashSet(),
                SourceTree.MembersOf("SuperDesktop.Views.AIFloatingWindow"));
        }
    }
}
