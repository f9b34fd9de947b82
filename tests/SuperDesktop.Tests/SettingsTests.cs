using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SuperDesktop.Models;
using Xunit;

namespace SuperDesktop.Tests
{
    /// <summary>The settings, auto-start and widget screens against their view models.</summary>
    public class SettingsScreenTests
    {
        private static readonly XNamespace Interactivity = "http://schemas.microsoft.com/expression/2010/interactivity";
        private static readonly XNamespace MvvmLight = "http://www.galasoft.ch/mvvmlight";
        private const string ConfigSource = "Source={x:Static app:App.Config}";

        private static readonly ISet<string> Settings = SourceTree.MembersOf("SuperDesktop.ViewModels.SettingsViewModel");
        private static readonly ISet<string> Config = SourceTree.MembersOf("SuperDesktop.Models.ConfigInfo");

        /// <summary>The full name of the type a clr-namespace element creates.</summary>
        private static string TypeOf(XElement element) =>
            element.Name.NamespaceName.Replace("clr-namespace:", "") + "." + element.Name.LocalName;

        /// <summary>The command an element's EventToCommand runs on <paramref name="eventName"/>.</summary>
        private static XElement EventCommand(XElement element, string eventName) =>
            element.Descendants(Interactivity + "EventTrigger").Single(t => (string)t.Attribute("EventName") == eventName)
                .Element(MvvmLight + "EventToCommand");

        private static XElement GeneralTab(XDocument xaml) => xaml.Descendants(SourceTree.Wpf + "TabItem").First();

        [Fact]
        public void HotKeyBoxShowsSearchKeyStartsEditingItAndPassesEveryKeyDown()
        {
            var box = SourceTree.Xaml("Views/SettingsView.xaml").Descendants(SourceTree.Wpf + "ToggleButton").Single();

            Assert.Equal("FileSearchHotKey", box.BoundPath("Content"));
            Assert.Equal("ModifyGlobalHotkeyCommand", box.BoundPath("Command"));
            Assert.Equal("{x:Static models:HotKeyConstant.FileSearchHotKey}", (string)box.Attribute("CommandParameter"));
            // KeyboadHotKey records under this name only when it equals nameof(FileSearchHotKey).
            Assert.Equal("FileSearchHotKey", HotKeyConstant.FileSearchHotKey);
            var keyDown = EventCommand(box, "KeyDown");
            Assert.Equal("KeyboadHotKeyCommand", keyDown.BoundPath("Command"));
            Assert.Equal("True", (string)keyDown.Attribute("PassEventArgsToCommand"));
            Assert.Subset(Settings, new HashSet<string> { "FileSearchHotKey", "ModifyGlobalHotkeyCommand", "KeyboadHotKeyCommand" });
            Assert.Contains((string)box.Attribute("PreviewKeyDown"), SourceTree.MembersOf("SuperDesktop.Views.SettingsView"));
        }

        [Fact]
        public void AutoStartBoxShowsTheConfigStateTheToggleRaises()
        {
            var box = GeneralTab(SourceTree.Xaml("Views/SettingsView.xaml")).Descendants(SourceTree.Wpf + "CheckBox")
                .Single(c => (string)c.Attribute("Content") == "开机自启动");

            Assert.Equal("IsStartup", box.BoundPath("IsChecked"));
            Assert.Contains(ConfigSource, (string)box.Attribute("IsChecked"));
            Assert.Contains("IsStartup", Config);
            Assert.Equal("ToggleAutoStartCommand", box.BoundPath("Command"));
            Assert.Contains("ToggleAutoStartCommand", Settings);
        }

        [Fact]
        public void EyeCareSettingsSitInTheGeneralTabWithTheirViewModel()
        {
            var local = XNamespace.Get("clr-namespace:SuperDesktop.Views");
            Assert.Single(GeneralTab(SourceTree.Xaml("Views/SettingsView.xaml")).Descendants(local + "EyeCareSettingView"));

            var context = SourceTree.Xaml("Views/EyeCareSettingView.xaml").Root.Element(SourceTree.Wpf + "UserControl.DataContext").Elements().Single();
            Assert.Contains("OpenTimeRangeCommand", SourceTree.MembersOf(TypeOf(context)));
        }

        [Fact]
        public void LanguageListOffersConfigLanguagesAndRunsTheCommandOnAChoice()
        {
            var xaml = SourceTree.Xaml("Views/SettingsView.xaml");
            var list = GeneralTab(xaml).Descendants(SourceTree.Wpf + "ComboBox").Single();

            Assert.Equal("Languages", list.BoundPath("ItemsSource"));
            Assert.Contains(ConfigSource, (string)list.Attribute("ItemsSource"));
            Assert.Equal("Language", list.BoundPath("SelectedItem"));
            Assert.Subset(Config, new HashSet<string> { "Languages", "Language" });
            var choice = EventCommand(list, "SelectionChanged");
            Assert.Equal("LanguageChangedCommand", choice.BoundPath("Command"));
            Assert.Contains("LanguageChangedCommand", Settings);
            Assert.Equal($"{{Binding SelectedItem, ElementName={(string)list.Attribute(SourceTree.X + "Name")}}}", (string)choice.Attribute("CommandParameter"));
        }

        /// <summary>A window's view model, and that each listed command is bound with the window itself as parameter.</summary>
        private static (XDocument xaml, ISet<string> members) AssertWindowCommands(string path, string viewModel, params string[] commands)
        {
            var xaml = SourceTree.Xaml(path);
            var context = xaml.Root.Element(SourceTree.Wpf + "Window.DataContext").Elements().Single();
            Assert.Equal(viewModel, TypeOf(context));
            var members = SourceTree.MembersOf(viewModel);
            var window = $"{{Binding ElementName={(string)xaml.Root.Attribute(SourceTree.X + "Name")}}}";
            foreach (var command in commands)
            {
                var button = xaml.Descendants(SourceTree.Wpf + "Button").Single(b => b.BoundPath("Command") == command);
                Assert.Equal(window, (string)button.Attribute("CommandParameter"));
                Assert.Contains(command, members);
            }
            return (xaml, members);
        }

        [Fact]
        public void DisableAutoStartDialogOffersKeepAndDisable()
        {
            AssertWindowCommands("Views/DisableAutoStartConfirmDialog.xaml", "SuperDesktop.ViewModels.DisableAutoStartConfirmDialogViewModel",
                "KeepAutoStartCommand", "DisableAutoStartCommand");
        }

        [Fact]
        public void AutoStartPopupOffersNotPromptAgainConfirmAndClose()
        {
            var (xaml, members) = AssertWindowCommands("Views/PopUpSetWindow.xaml", "SuperDesktop.ViewModels.PopUpSetWindowModel",
                "ConfirmCommand", "CloseCommand");

            Assert.Equal("NotPromptAgain", xaml.Descendants(SourceTree.Wpf + "CheckBox").Single().BoundPath("IsChecked"));
            Assert.Contains("NotPromptAgain", members);
        }

        [Fact]
        public void NotesAndScreenshotFollowTheirVisibilityFlagsLikeClockAndTodo()
        {
            var xaml = SourceTree.Xaml("Views/WidgetRootView.xaml");
            var local = XNamespace.Get("clr-namespace:SuperDesktop.Views");
            string VisibilityOf(string view) => (string)xaml.Descendants(local + view).Single().Attribute("Visibility");

            Assert.Equal(VisibilityOf("ClockView").Replace("ClockVisible", "ScreenshotVisible"), VisibilityOf("ScreenshotPreviewView"));
            var notes = xaml.Named("notesItemsControl");
            Assert.Equal("{x:Static app:App.Config}", (string)notes.Parent.Attribute("DataContext"));
            Assert.Equal("NoteVisible", notes.BoundPath("Visibility"));
            Assert.Contains("BooleanToVisibilityConverter", (string)notes.Attribute("Visibility"));
            Assert.Subset(Config, new HashSet<string> { "NoteVisible", "ScreenshotVisible", "ClockVisible" });
        }
    }
}
