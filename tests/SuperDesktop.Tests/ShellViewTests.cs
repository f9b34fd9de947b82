using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SuperDesktop.Tests
{
    /// <summary>The desktop shell and groups, read from ShellView's XAML, its view models and App's IL.</summary>
    public class ShellViewTests
    {
        [Fact]
        public void DraggingAnItemFindsABorderBrushItCanFade()
        {
            // CreateDragImage sets border.BorderBrush.Opacity; a hex colour gives a brush that is
            // not frozen (a named one is), and a missing brush is null.
            var border = SourceTree.Xaml("Views/ShellItemView.xaml").Named("border");
            Assert.Matches("^#([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$", (string)border.Attribute("BorderBrush"));
            Assert.Contains("border", SourceTree.MembersOf("SuperDesktop.Views.ShellItemView"));
            Assert.Contains("CreateDragImage", SourceTree.MembersOf("SuperDesktop.Views.ShellView"));
        }

        [Fact]
        public void EmptySpaceInABoxTakesClicksAndDrops()
        {
            var xaml = SourceTree.Xaml("Views/ShellView.xaml");
            Assert.Equal("True", (string)xaml.Root.Attribute("AllowDrop"));
            // The main box sits in a transparent layered window, where a fully transparent pixel
            // lets the click through to the desktop below.
            Assert.Matches("^#([0-9A-Fa-f]{6}|(?!00)[0-9A-Fa-f]{8})$", (string)xaml.Named("rootGrid").Attribute("Background"));
            Assert.Superset(new HashSet<string> { "OnDragEnter", "OnDrop", "OnMouseDown", "OnMouseMove", "OnMouseUp" },
                SourceTree.MembersOf("SuperDesktop.Views.ShellView").ToHashSet());
        }

        [Fact]
        public void ItemsSitWhereTheViewModelPlacesThem()
        {
            var xaml = SourceTree.Xaml("Views/ShellView.xaml");
            var itemsControl = xaml.Named("itemsControl");
            string Setter(XElement scope, string property) =>
                (string)scope.Descendants(SourceTree.Wpf + "Setter").Single(s => (string)s.Attribute("Property") == property).Attribute("Value");

            // Main box: a Canvas with each container at the item's DesktopDisplayPosition.
            var containerStyle = itemsControl.Element(SourceTree.Wpf + "ItemsControl.ItemContainerStyle");
            Assert.Equal("{Binding DesktopDisplayPosition.X}", Setter(containerStyle, "Canvas.Left"));
            Assert.Equal("{Binding DesktopDisplayPosition.Y}", Setter(containerStyle, "Canvas.Top"));
            var style = itemsControl.Element(SourceTree.Wpf + "ItemsControl.Style").Element(SourceTree.Wpf + "Style");
            var mainBox = style.Descendants(SourceTree.Wpf + "DataTrigger").Single();
            Assert.Equal(("{Binding IsMainBox}", "True"), ((string)mainBox.Attribute("Binding"), (string)mainBox.Attribute("Value")));
            Assert.Single(mainBox.Descendants(SourceTree.Wpf + "Canvas"));
            // Groups: wrapped, over the items sorted live on PositionIndex.
            Assert.Single(style.Element(SourceTree.Wpf + "Setter").Descendants(SourceTree.Wpf + "WrapPanel"));
            var key = System.Text.RegularExpressions.Regex.Match((string)itemsControl.Attribute("ItemsSource"), @"StaticResource (\w+)").Groups[1].Value;
            var source = xaml.Descendants(SourceTree.Wpf + "CollectionViewSource").Single(e => (string)e.Attribute(SourceTree.X + "Key") == key);
            Assert.Equal(("{Binding ShellItems}", "True"), ((string)source.Attribute("Source"), (string)source.Attribute("IsLiveSortingRequested")));
            Assert.Equal("PositionIndex", (string)source.Descendants().Single(e => e.Name.LocalName == "SortDescription").Attribute("PropertyName"));

            // Rectangle selection and the drag image read Canvas.GetLeft/GetTop of the item's border.
            var border = SourceTree.Xaml("Views/ShellItemView.xaml").Named("border");
            Assert.Equal("{Binding DesktopDisplayPosition.X}", (string)border.Attribute("Canvas.Left"));
            Assert.Equal("{Binding DesktopDisplayPosition.Y}", (string)border.Attribute("Canvas.Top"));

            Assert.Superset(new HashSet<string> { "DesktopDisplayPosition", "PositionIndex" },
                SourceTree.MembersOf("SuperDesktop.ViewModels.ShellItemViewModel").ToHashSet());
            Assert.Superset(new HashSet<string> { "IsMainBox", "ShellItems" },
                SourceTree.MembersOf("SuperDesktop.ViewModels.ShellViewModel").ToHashSet());
        }

        [Fact]
        public void ASecondLaunchRunsItsCommandThroughTheAppsDispatcher()
        {
            // StartupNextInstance arrives on a pool thread: RunApp must hand the forwarded command
            // to the App's Dispatcher instead of starting it on that thread.
            var called = SourceTree.CalledBy("SuperDesktop.App", "RunApp");
            Assert.Contains("get_Dispatcher", called);
            Assert.Contains("BeginInvoke", called);
            Assert.DoesNotContain("RunCommandAfterStartupAsync", called);
        }
    }
}
